/*
 * Shows where a dragged row would land in the structure view, scrolls the view while dragging, and
 * decides whether a dragged row may be dropped above or below another row. applyRowAdorner puts
 * one hit-box marker on the upper or lower half of the row under the pointer and records the layer
 * and row as a pair in the parallel lists AdornerLayers_Rows and AdornedItems_Rows.
 * removeRowAdorners later walks those lists to take the markers off, and also removes the ghost
 * image held in dragRowAdorner and dragRowAdorner_Layer. The drag-over handlers move the ghost to
 * the pointer and scroll when it nears the top or bottom of parentGrid, and the mouse-move handler
 * clears the ghost once the left button is up. isValidDrop takes the dragged row, the target row
 * and "Top" or "Bottom", then runs a chain of early-return rules keyed on whether each row holds a
 * section, task or snippet, on the copy, delete and AllowSnippets flags, and on sibling order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public partial class OrganiseStructureControl : UserControl
    {
        // Define an adorner for drop targeting
        private void applyRowAdorner(FrameworkElement row, DragEventArgs e)
        {
            // The position is relative to the row, so Y runs from 0 at the row's top edge to
            // ActualHeight at its bottom edge.
            var mousePos = e.GetPosition(row);

            // AdornerLayer.GetAdornerLayer looks up the visual tree from the row for the layer
            // that will host the marker.
            var layer = AdornerLayer.GetAdornerLayer(row);
            // Both markers are built on every call, but only the one for the half under the
            // pointer is added below; the other is dropped.
            rowOrganise_DragDropAdorner topAdorner = new rowOrganise_DragDropAdorner(row, "Top", this);
            rowOrganise_DragDropAdorner bottomAdorner = new rowOrganise_DragDropAdorner(row, "Bottom", this);

            // Both markers share one name, so a single removeRowAdorners("rowHitBoxAdorner") call
            // clears whichever one was added.
            topAdorner.Name = "rowHitBoxAdorner";
            bottomAdorner.Name = "rowHitBoxAdorner";

            if (draggedRow != null)
            {
                // Clearing the tracked rows first means that, as the pointer crosses rows or
                // halves, only the newest hit-box marker stays visible.
                removeRowAdorners("rowHitBoxAdorner");
                
                // Example: for a 40-pixel row, a pointer at Y 15 is above the midpoint of 20, so
                // the top marker is shown; at Y 20 or more the bottom marker is shown.
                if (mousePos.Y < row.ActualHeight / 2.0)
                {
                    layer.Add(topAdorner);
                }
                else
                {
                    layer.Add(bottomAdorner);
                }

                // The layer and row are appended at the same index, and removeRowAdorners relies
                // on the two lists staying in step. A pair is appended on every call, so the same
                // row can appear more than once.
                AdornerLayers_Rows.Add(layer);
                AdornedItems_Rows.Add(row);
            }
        }

        // Remove adorners from all currently adorned items.
        public void removeRowAdorners(string adornerName)
        {
            // Walking from the last index down lets RemoveAt drop the current pair without
            // shifting pairs that have not been visited yet.
            for (int x = AdornerLayers_Rows.Count - 1; x >= 0; x--)
            {
                AdornerLayer layer = AdornerLayers_Rows[x];

                FrameworkElement row = AdornedItems_Rows[x];

                // GetAdorners returns null rather than an empty array when the row has no
                // adorners, so such a row is skipped and its pair is kept.
                Adorner[] listOfAdorners = layer.GetAdorners(row);
                if (listOfAdorners != null)
                {
                    foreach (Adorner adorner in listOfAdorners)
                    {
                        // An empty name works as a wildcard and removes every adorner on the row;
                        // otherwise only adorners whose Name matches are removed.
                        if (adornerName == "")
                        {
                            layer.Remove(adorner);
                        }
                        else if (adorner.Name == adornerName)
                        {
                            layer.Remove(adorner);
                        }

                        // The ghost is kept in its own fields rather than in the tracked lists, so
                        // it is removed here for the ghost name or the wildcard. Because this runs
                        // inside the loop, it only happens while some tracked row still carries an
                        // adorner. Nulling both fields stops the drag-over handlers from moving
                        // it.
                        if (adornerName == "rowGhostAdorner" || adornerName == "")
                        {
                            if (dragRowAdorner != null)
                            {
                                dragRowAdorner_Layer.Remove(dragRowAdorner);
                                dragRowAdorner = null;
                                dragRowAdorner_Layer = null;
                            }
                        }
                    }

                    // The row is queried again after removal, and its pair leaves both lists only
                    // when no adorners of any name remain on it.
                    listOfAdorners = layer.GetAdorners(row);
                    if (listOfAdorners == null)
                    {
                        AdornerLayers_Rows.RemoveAt(x);
                        AdornedItems_Rows.RemoveAt(x);
                    }
                }
            }
        }

        public void handleKeys()
        {
        }

        /// <summary>
        /// mousePos is expected relative to parentGrid, as the drag-over handler passes it. Each
        /// call moves the view by one step, so scrolling goes on only as long as drag-over events
        /// keep arriving inside an edge band.
        /// </summary>
        public void updateScrollbar(Point mousePos)
        {
            //Is user drag item top or bottom
            double scrollMargin = 8;

            if (draggedRow != null)
            {
                // The row type is detected from the text of the DataContext's ToString; snippet
                // rows get twice the base margin and so scroll twice as fast.
                if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                {
                    scrollMargin = 16;
                }
            }

            // The step scales with the viewer's height: a 600-pixel viewer gives 600 × 8 / 600 = 8
            // pixels per call, or 16 for a snippet, and a 300-pixel viewer gives 4 or 8.
            double scrollSpeed = scrollViewer.ActualHeight * (scrollMargin / 600);

            // The lower band starts 50 pixels plus twice the grid's bottom margin above the grid's
            // bottom edge. For example, a 700-pixel grid with a 10-pixel bottom margin scrolls
            // down once Y exceeds 630. The upper band covers the header height plus 50 pixels.
            if (mousePos.Y > this.parentGrid.ActualHeight - this.parentGrid.Margin.Bottom * 2 - 50)
            {
                //scroll down
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollSpeed);
            }
            else if (mousePos.Y < 50 + this.structureHeader.ActualHeight)
            {
                //scroll up
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollSpeed);
            }

        }

        /// <summary>
        /// Runs on every drag-over of the grid. While a row is dragged and its ghost exists, it
        /// moves the ghost to the pointer and applies the height-scaled edge scrolling.
        /// </summary>
        private void ParentGrid_DragOver(object sender, DragEventArgs e)
        {
            // Both draggedRow and the ghost are needed; with a dragged row but no ghost, nothing
            // moves or scrolls.
            if (draggedRow != null)
            {
                if (dragRowAdorner != null)
                {
                    var mousePos = e.GetPosition(this.parentGrid);
                    //Keep colour updated
                    handleKeys();

                    //Move ghost adorner
                    dragRowAdorner.updateMousePosition(mousePos);

                    //Scroll
                    updateScrollbar(mousePos);

                }
            }
            else
            {
                // With no row being dragged, any leftover ghost is cleared instead.
                removeRowAdorners("rowGhostAdorner");
            }

            // Leaving the event unhandled lets it continue routing to other DragOver handlers
            // along its path.
            e.Handled = false;
        }

        private void ParentGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A mouse move with the left button up means no drag is under way, so a leftover ghost
            // is cleared. The count check skips the call when no rows are tracked, since
            // removeRowAdorners could not reach the ghost then anyway.
            if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
            {
                if (AdornerLayers_Rows.Count > 0)
                {
                    removeRowAdorners("rowGhostAdorner");
                }
            }
        }

        /// <summary>
        /// Tracks the ghost the same way as ParentGrid_DragOver, but scrolls by the ScrollViewer's
        /// fixed line step instead of the height-scaled step in updateScrollbar.
        /// </summary>
        private void This_DragOver(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                if (dragRowAdorner != null)
                {
                    var mousePos = e.GetPosition(this.parentGrid);
                    //Keep colour updated
                    handleKeys();


                    //Move ghost adorner
                    dragRowAdorner.updateMousePosition(mousePos);

                    // The edge bands match those in updateScrollbar and are measured against
                    // parentGrid, even though this handler belongs to the whole control.
                    if (e.GetPosition(this.parentGrid).Y > this.parentGrid.ActualHeight - this.parentGrid.Margin.Bottom * 2 - 50)
                    {
                        scrollViewer.LineDown();
                    }
                    else if (e.GetPosition(this.parentGrid).Y < 50 + this.structureHeader.ActualHeight)
                    {
                        scrollViewer.LineUp();
                    }
                }
            }

            // The event is left unhandled here too, so other drag-over handlers on the route still
            // receive it.
            e.Handled = false;
        }

        /// <summary>
        /// Rules are checked in order and the first one that matches decides the result. A snippet
        /// source is settled early; a snippet target is settled in one later block; section and
        /// task sources fall through to the section and task rules, and anything not refused is
        /// allowed.
        /// </summary>
        private bool isValidDrop(FrameworkElement source, FrameworkElement target, string position)
        {
            // Any position other than "Top" or "Bottom" throws InvalidOperationException instead
            // of returning false.
            if (position != "Top" && position != "Bottom")
            {
                throw new System.InvalidOperationException();
            }

            // No drop is valid while delete is set.
            if (this.delete == true)
            {
                return false;
            }

            // The rows just after and just before the target are fetched so that a move that would
            // leave the source where it already is can be refused.
            object nextTargetContext = nextRowContext(target, false);
            object previousTargetContext = previousRowContext(target);

            List<object> ignoreContext = new List<object>();

            // When moving rather than copying, a bottom drop inserts just before the next row. If
            // that next row, or one of its ancestors, is the source, the order would not change.
            // Example: with rows A then B, dragging B onto the bottom of A finds B as A's next row
            // and returns false.
            if (this.copy == false && position == "Bottom" && nextTargetContext != null)
            {
                ignoreContext.Add(nextTargetContext);

                // For a snippet row, the chain added is the snippet, its parent task or section,
                // that task's section, and the section's own parent when the section is nested. A
                // source matching any of these is refused.
                if (nextTargetContext.ToString().Contains("SnippetModel"))
                {

                    SnippetModel nextTargetContext2 = nextTargetContext as SnippetModel;
                    object nextTargetContext2_Parent = nextTargetContext2.getParent();

                    ignoreContext.Add(nextTargetContext2_Parent);

                    if (nextTargetContext2_Parent.ToString().Contains("TaskModel"))
                    {

                        TaskModel nextTargetContext2_Parent2 = nextTargetContext2_Parent as TaskModel;
                        SectionModel nextTargetContext2_Parent2_Parent = nextTargetContext2_Parent2.getParentSection(ProjectProperty);

                        ignoreContext.Add(nextTargetContext2_Parent2_Parent);

                        // A section missing from ProjectProperty.Sections is nested rather than
                        // top-level, so its parent section is added as well.
                        if (ProjectProperty.Sections.Contains(nextTargetContext2_Parent2_Parent) == false)
                        {
                            ignoreContext.Add(nextTargetContext2_Parent2_Parent.getParent(ProjectProperty));
                        }
                    }

                    if (nextTargetContext2_Parent.ToString().Contains("SectionModel"))
                    {

                        SectionModel sectionParent = nextTargetContext2_Parent as SectionModel;

                        if (ProjectProperty.Sections.Contains(sectionParent) == false)
                        {
                            ignoreContext.Add(sectionParent.getParent(ProjectProperty));
                        }
                    }
                }

                if (ignoreContext.Contains(source.DataContext))
                {
                    return false;
                }
            }

            // Mirror of the bottom check: a top drop inserts right after the previous row, so a
            // source that is that row or one of its ancestors is refused when moving.
            if (this.copy == false && position == "Top" && previousTargetContext != null)
            {
                ignoreContext.Add(previousTargetContext);

                if (previousTargetContext.ToString().Contains("SnippetModel"))
                {

                    SnippetModel prevTargetContext2 = previousTargetContext as SnippetModel;
                    object prevTargetContext2_Parent = prevTargetContext2.getParent();

                    ignoreContext.Add(prevTargetContext2_Parent);

                    if (prevTargetContext2_Parent.ToString().Contains("TaskModel"))
                    {

                        TaskModel prevTargetContext2_Parent2 = prevTargetContext2_Parent as TaskModel;
                        SectionModel prevTargetContext2_Parent2_Parent = prevTargetContext2_Parent2.getParentSection(ProjectProperty);

                        ignoreContext.Add(prevTargetContext2_Parent2_Parent);

                        if (ProjectProperty.Sections.Contains(prevTargetContext2_Parent2_Parent) == false)
                        {
                            ignoreContext.Add(prevTargetContext2_Parent2_Parent.getParent(ProjectProperty));
                        }
                    }

                    if (prevTargetContext2_Parent.ToString().Contains("SectionModel"))
                    {

                        SectionModel sectionParent = prevTargetContext2_Parent as SectionModel;

                        if (ProjectProperty.Sections.Contains(sectionParent) == false)
                        {
                            ignoreContext.Add(sectionParent.getParent(ProjectProperty));
                        }
                    }
                }

                if (ignoreContext.Contains(source.DataContext))
                {
                    return false;
                }
            }

            // Each of the three variables is set when its type name appears in the DataContext's
            // ToString text, and the rules below test which of them is non-null.
            SectionModel sourceSection = null;
            TaskModel sourceTask = null;
            SnippetModel sourceSnippet = null;

            if (source.DataContext.ToString().Contains("SectionModel"))
            {
                sourceSection = source.DataContext as SectionModel;
            }

            if (source.DataContext.ToString().Contains("TaskModel"))
            {
                sourceTask = source.DataContext as TaskModel;
            }

            if (source.DataContext.ToString().Contains("SnippetModel"))
            {
                sourceSnippet = source.DataContext as SnippetModel;
            }

            SectionModel targetSection = null;
            TaskModel targetTask = null;
            SnippetModel targetSnippet = null;

            if (target.DataContext.ToString().Contains("SectionModel"))
            {
                targetSection = target.DataContext as SectionModel;
            }
            if (target.DataContext.ToString().Contains("TaskModel"))
            {
                targetTask = target.DataContext as TaskModel;
            }
            if (target.DataContext.ToString().Contains("SnippetModel"))
            {
                targetSnippet = target.DataContext as SnippetModel;
            }

            // Every snippet source returns from this block, so the rules after it only see section
            // or task sources, with sourceSnippet null.
            if (sourceSnippet != null)
            {
                //If to drop before snippets(4) i.e. in section description, we dont want to allow that
                if (targetSection != null && ProjectProperty.Sections.Contains(targetSection) && ProjectProperty.Sections.IndexOf(targetSection) == 2 && position == "Top")
                {
                    // The section matched here must be top-level and sit at index 2 in
                    // ProjectProperty.Sections.
                    return false;
                }

                //Valid drops (unless copy state) onto a source(dragged) snippet
                if (targetSnippet != null && sourceSnippet == targetSnippet && this.copy == false)
                {
                    return false;
                }

                // Any other snippet drop is allowed, including above or below sections, tasks and
                // other snippets, and onto the same snippet in copy mode.
                return true;
            }

            //Section or Task Source
            if (targetSection != null && position == "Bottom")
            {
                //Dropping a section/task onto a section with existing snippets that ISNT snippets
                if (sourceSnippet == null && targetSection.Snippets.Count > 0 && this.AllowSnippets)
                {
                    // Below a section that already has snippets, while AllowSnippets is on, no
                    // section or task may land. Below a section that has tasks, only a task may
                    // land.
                    return false;
                }
                if (sourceTask == null && targetSection.Tasks.Count > 0)
                {
                    return false;
                }
            }

            // Below a task that has snippets, while AllowSnippets is on, any section or task
            // source is refused, because only snippets reach here as non-sources.
            if (targetTask != null && position == "Bottom")
            {

                //Dropping a section/task onto a task with existing snippets that ISNT snippets
                if (sourceSnippet == null && targetTask.Snippets.Count > 0 && this.AllowSnippets)
                {
                    return false;
                }
            }

            if (targetSnippet != null)
            {
                // The parent is either a section or a task, found by the same ToString text test,
                // and the rules depend on where the snippet sits within it.
                object targetSnippetParent = targetSnippet.getParent();

                if (targetSnippetParent.ToString().Contains("SectionModel"))
                {
                    // Above a section's first snippet no section or task may land. Below any
                    // snippet of a section that also has tasks, only a task may land.
                    if ((targetSnippetParent as SectionModel).Snippets.IndexOf(targetSnippet) == 0 && position == "Top" && sourceSnippet == null)
                    {
                        return false;
                    }

                    if ((targetSnippetParent as SectionModel).Tasks.Count > 0 && position == "Bottom" && sourceSnippet == null && sourceTask == null)
                    {
                        return false;
                    }
                }

                if (targetSnippetParent.ToString().Contains("TaskModel"))
                {

                    // Above a task's first snippet only a task may land.
                    if ((targetSnippetParent as TaskModel).Snippets.IndexOf(targetSnippet) == 0 && position == "Top" && sourceSnippet == null && sourceTask == null)
                    {
                        return false;
                    }

                    // Below a snippet, a section source is allowed only when the snippet is its
                    // task's last and that task is its section's last. Example: with tasks T1 and
                    // T2 in one section, a section may drop below T2's last snippet but not below
                    // T1's.
                    if ((targetSnippetParent as TaskModel).Snippets.IndexOf(targetSnippet) != (targetSnippetParent as TaskModel).Snippets.Count - 1
                        || (targetSnippetParent as TaskModel).getParentSection(ProjectProperty).Tasks.IndexOf(targetSnippetParent as TaskModel) != (targetSnippetParent as TaskModel).getParentSection(ProjectProperty).Tasks.Count - 1)
                    {
                        if (position == "Bottom" && sourceSnippet == null && sourceTask == null)
                        {
                            return false;
                        }
                    }





                }
            }

            if (targetTask != null)
            {
                // Above the first task of a section, a section source is refused.
                if ((targetTask.getParentSection(ProjectProperty).Tasks.IndexOf(targetTask) == 0 && position == "Top" && sourceTask == null && sourceSnippet == null))
                {
                    return false;
                }
            }

            if (targetSection != null)
            {
                // A section source may not drop below a section that has tasks, or below one that
                // has snippets while AllowSnippets is on.
                if (sourceSection != null && position == "Bottom" && targetSection.Tasks.Count > 0)
                {
                    return false;
                }

                if (sourceSection != null && position == "Bottom" && targetSection.Snippets.Count > 0 && this.AllowSnippets)
                {
                    return false;
                }

            }

            if (targetSnippet != null)
            {

                // This block ends with a return on every path, so every snippet target is settled
                // here.
                object TargetsParent = targetSnippet.getParent();
                SectionModel Source_ParentSection = null;
                TaskModel Source_ParentTask = null;

                if (TargetsParent.ToString().Contains("SectionModel"))
                {

                    Source_ParentSection = TargetsParent as SectionModel;

                    // A section may not be dropped among its own snippets, nor among the snippets
                    // of a nested section it directly contains.
                    if (sourceSection == Source_ParentSection)
                    {
                        return false;
                    }



                    if (ProjectProperty.Sections.Contains(Source_ParentSection) == false && sourceSection == Source_ParentSection.getParent(ProjectProperty) as SectionModel)
                    {
                        return false;
                    }

                }

                if (TargetsParent.ToString().Contains("TaskModel"))
                {
                    Source_ParentTask = TargetsParent as TaskModel;


                    // A task may not drop among its own snippets. A section may not drop among the
                    // snippets of a task it holds, or of a task in a nested section it directly
                    // contains.
                    if (sourceTask == Source_ParentTask)
                    {
                        return false;
                    }

                    SectionModel Source_ParentTaskSection = Source_ParentTask.getParentSection(ProjectProperty);

                    if (sourceSection == Source_ParentTaskSection)
                    {
                        return false;
                    }

                    if (ProjectProperty.Sections.Contains(Source_ParentTaskSection) == false && sourceSection == Source_ParentTaskSection.getParent(ProjectProperty) as SectionModel)
                    {
                        return false;
                    }
                }

                //Valid drops for source snippet
                if (position == "Bottom")
                {
                    // Below the last snippet of its parent, a section or task source is allowed.
                    // Any other snippet position is allowed only when copy is set.
                    if (Source_ParentSection != null && Source_ParentSection.Snippets.IndexOf(targetSnippet) == Source_ParentSection.Snippets.Count - 1)
                    {
                        return true;
                    }

                    if (Source_ParentTask != null && Source_ParentTask.Snippets.IndexOf(targetSnippet) == Source_ParentTask.Snippets.Count - 1)
                    {
                        return true;
                    }
                }

                //Allow all other valid drops when copying is true
                if (this.copy == false)
                {
                    return false;
                }

                return true;
            }


            // Both rows are sections. getPathToSection gives a list whose element before the last
            // is used as the containing section. A one-element path means the target is top-level,
            // and it is indexed in ProjectProperty.Sections instead.
            if (sourceSection != null && targetSection != null)
            {
                if (delete == false)
                {
                    List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                    List<SectionModel> targetPath = getPathToSection(targetSection.SectionID.ToString());

                    SectionModel sourcePathPrevSection = null;
                    SectionModel targetPathPrevSection = null;
                    ProjectDataModel targetProject = null;



                    if (sourcePath.Count > 1)
                    {
                        sourcePathPrevSection = sourcePath[sourcePath.Count - 2];
                    }


                    if (targetPath.Count > 1)
                    {
                        targetPathPrevSection = targetPath[targetPath.Count - 2];
                    }
                    else
                    {
                        targetProject = ProjectProperty;
                    }

                    // targetIndex is the target's position among its siblings, used below to spot
                    // a drop next to the source.
                    int targetIndex = 0;
                    if (targetPathPrevSection != null)
                    {
                        targetIndex = targetPathPrevSection.ChildSections.IndexOf(targetSection);
                    }
                    else
                    {
                        targetIndex = targetProject.Sections.IndexOf(targetSection);
                    }


                    // A section cannot be moved onto itself.
                    if (sourceSection == targetSection && this.copy == false)
                    {
                        return false;
                    }

                    //If dropping onto section with same parent
                    if (sourcePathPrevSection != null && targetPathPrevSection != null)
                    {
                        // Between siblings, a top drop on the sibling right after the source, or a
                        // bottom drop on the sibling right before it, puts the source back where
                        // it was. Example: with siblings S0, S1, S2 and source S1, Top of S2 gives
                        // 2 == 1 + 1 and Bottom of S0 gives 0 == 1 - 1, so both are refused.
                        if (sourcePathPrevSection == targetPathPrevSection)
                        {
                            if (position == "Top" && targetIndex == targetPathPrevSection.ChildSections.IndexOf(sourceSection) + 1 && this.copy == false)
                            {
                                return false;
                            }
                            else if (position == "Bottom" && targetIndex == targetPathPrevSection.ChildSections.IndexOf(sourceSection) - 1 && this.copy == false)
                            {
                                return false;
                            }
                        }
                    }
                    else if (sourcePathPrevSection == null && targetPathPrevSection == null)
                    {
                        // This is the same adjacency test for two top-level sections. If only one
                        // of the two is top-level, no adjacency test applies.
                        if (position == "Top" && targetIndex == targetProject.Sections.IndexOf(sourceSection) + 1 && this.copy == false)
                        {
                            return false;
                        }
                        else if (position == "Bottom" && targetIndex == targetProject.Sections.IndexOf(sourceSection) - 1 && this.copy == false)
                        {
                            return false;
                        }
                    }

                    //Prevent parenting with own child becoming child of own parent
                    if (sourceSection.getDescendants(sourceSection).Contains(targetSection) && this.copy == false)
                    {
                        // Reached when getDescendants reports the target inside the source's
                        // subtree; moving a section beneath itself is refused.
                        return false;
                    }

                }

            }

            // For a task source, dropping above the top-level section at index 2 is refused and a
            // task cannot be moved onto itself. Other task drops that get this far are allowed by
            // the final return.
            if (sourceTask != null)
            {

                if (delete == false)
                {
                    //If to drop before snippets(4) i.e. in section description, we dont want to allow that
                    if (targetSection != null && ProjectProperty.Sections.Contains(targetSection) && ProjectProperty.Sections.IndexOf(targetSection) == 2 && position == "Top")
                    {
                        return false;
                    }

                    if (sourceTask == targetTask && this.copy == false)
                    {
                        return false;
                    }
                }


            }

            // A section dropped on a task is treated as a drop on the edge of the task's section.
            // Bottom is allowed only on that section's last task and Top only on its first; then
            // the section-onto-section checks run against targetSectionTask.
            if (targetTask != null && sourceTask == null && sourceSection != null)
            {
                if (delete == false)
                {

                    SectionModel targetSectionTask = targetTask.getParentSection(ProjectProperty);

                    if (position == "Bottom")
                    {
                        // Example: with sibling sections S0 and S1 and source S1, a drop below
                        // S0's last task gives 0 == 1 - 1 and is refused as a drop that changes
                        // nothing.
                        if (targetSectionTask.Tasks.IndexOf(targetTask) == targetSectionTask.Tasks.Count - 1)
                        {
                            List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                            List<SectionModel> targetPath = getPathToSection(targetSectionTask.SectionID.ToString());

                            SectionModel sourcePathPrevSection = null;
                            SectionModel targetPathPrevSection = null;
                            ProjectDataModel targetProject = null;

                            if (sourcePath.Count > 1)
                            {
                                sourcePathPrevSection = sourcePath[sourcePath.Count - 2];
                            }


                            if (targetPath.Count > 1)
                            {
                                targetPathPrevSection = targetPath[targetPath.Count - 2];
                            }
                            else
                            {
                                targetProject = ProjectProperty;
                            }

                            int targetIndex = 0;
                            if (targetPathPrevSection != null)
                            {
                                targetIndex = targetPathPrevSection.ChildSections.IndexOf(targetSectionTask);
                            }
                            else
                            {
                                targetIndex = targetProject.Sections.IndexOf(targetSectionTask);
                            }


                            if (sourceSection == targetSectionTask && this.copy == false)
                            {
                                return false;
                            }

                            //If dropping onto section with same parent
                            if (sourcePathPrevSection != null && targetPathPrevSection != null)
                            {
                                if (sourcePathPrevSection == targetPathPrevSection)
                                {
                                    if (position == "Top" && targetIndex == targetPathPrevSection.ChildSections.IndexOf(sourceSection) + 1 && this.copy == false)
                                    {
                                        return false;
                                    }
                                    else if (position == "Bottom" && targetIndex == targetPathPrevSection.ChildSections.IndexOf(sourceSection) - 1 && this.copy == false)
                                    {
                                        return false;
                                    }
                                }
                            }
                            else if (sourcePathPrevSection == null && targetPathPrevSection == null)
                            {
                                if (position == "Top" && targetIndex == targetProject.Sections.IndexOf(sourceSection) + 1 && this.copy == false)
                                {
                                    return false;
                                }
                                else if (position == "Bottom" && targetIndex == targetProject.Sections.IndexOf(sourceSection) - 1 && this.copy == false)
                                {
                                    return false;
                                }
                            }

                            if (sourceSection.getDescendants(sourceSection).Contains(targetSectionTask) && this.copy == false)
                            {
                                return false;
                            }



                        }
                        else
                        {
                            // Below any task except its section's last, a section source is
                            // refused.
                            return false;
                        }

                    }
                    else if (position == "Top")
                    {
                        // Above a section's first task, only the case where the task's section
                        // sits right before the source is checked. Example: with siblings S0 and
                        // S1 and source S1, a drop above S0's first task gives 0 == 1 - 1 and is
                        // refused.
                        if (targetSectionTask.Tasks.IndexOf(targetTask) == 0)
                        {
                            List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                            List<SectionModel> targetPath = getPathToSection(targetSectionTask.SectionID.ToString());

                            SectionModel sourcePathPrevSection = null;
                            SectionModel targetPathPrevSection = null;
                            ProjectDataModel targetProject = null;

                            if (sourcePath.Count > 1)
                            {
                                sourcePathPrevSection = sourcePath[sourcePath.Count - 2];
                            }


                            if (targetPath.Count > 1)
                            {
                                targetPathPrevSection = targetPath[targetPath.Count - 2];
                            }
                            else
                            {
                                targetProject = ProjectProperty;
                            }

                            int targetIndex = 0;
                            if (targetPathPrevSection != null)
                            {
                                targetIndex = targetPathPrevSection.ChildSections.IndexOf(targetSectionTask);
                            }
                            else
                            {
                                targetIndex = targetProject.Sections.IndexOf(targetSectionTask);
                            }


                            if (sourceSection == targetSectionTask && this.copy == false)
                            {
                                return false;
                            }

                            //If dropping onto section with same parent
                            if (sourcePathPrevSection != null && targetPathPrevSection != null)
                            {
                                if (sourcePathPrevSection == targetPathPrevSection)
                                {
                                    if (targetIndex == targetPathPrevSection.ChildSections.IndexOf(sourceSection) - 1 && this.copy == false)
                                    {
                                        return false;
                                    }
                                }
                            }
                            else if (sourcePathPrevSection == null && targetPathPrevSection == null)
                            {
                                if (targetIndex == targetProject.Sections.IndexOf(sourceSection) - 1 && this.copy == false)
                                {
                                    return false;
                                }
                            }

                            if (sourceSection.getDescendants(sourceSection).Contains(targetSectionTask) && this.copy == false)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Above any task except its section's first, a section source is
                            // refused.
                            return false;
                        }
                    }

                }


            }

            // Any drop not refused above is valid, such as a task dropped above a different task,
            // or a section placed between sections where no adjacency rule applies.
            return true;
        }
    }
}
