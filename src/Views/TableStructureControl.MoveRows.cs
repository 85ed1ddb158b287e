/*
 * Handles drag-and-drop of section, task and snippet rows in this control, moving, copying or
 * deleting the dragged item in the model tree under Globals.ProjectData. moveRow is the entry
 * point: it classifies the source and target by the ToString text of their DataContext and hands
 * the drop to moveSection, moveTask or moveSnippet, cloning the source first when the copy flag is
 * set. When the delete flag is set it instead removes the source, passing snippets to the first
 * top-level section and tasks and child sections to a neighbouring or new section, then clears the
 * flag. moveTask and moveSnippet check the placement, take the item out of its current list and
 * insert it into the target list, reading indexes with that removal in mind. Each dispatching
 * branch of moveRow ends by calling setAvaliableMenuButtons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for TableStructureControl.xaml
    /// </summary>
    public partial class TableStructureControl : UserControl
    {
        /// <summary>
        /// Handles one drop of the source row onto the target row or, when delete is set, removes
        /// the source row. Only the first matching branch below runs, because each one ends with
        /// setAvaliableMenuButtons and a return. With copy set, the item handed to the move helpers
        /// is a clone of the dragged model.
        /// </summary>
        public void moveRow(FrameworkElement source, FrameworkElement target, string position)
        {
            // Only the two drop positions are accepted; any other string throws an
            // InvalidOperationException instead of being ignored.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            // A drop with a missing element, or an element with no bound model, is ignored without
            // refreshing the menu buttons.
            if (source == null || source.DataContext == null || target == null || target.DataContext == null)
            {
                return;
            }

            // The three source slots are filled by testing the text returned by
            // DataContext.ToString, not its type; a slot that does not match stays null, and the
            // branches below test these nulls to choose the kind of move.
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

            // The target row is classified with the same ToString test.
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

            // A section dropped on a snippet is moved only when that snippet is the last item of
            // its owner, as checked separately for section and task owners below; moveSection is
            // then called with indirect set to true.
            if (sourceSection != null && targetSnippet != null && !delete)
            {
                object snippetOwner = targetSnippet.getParent();
                SectionModel parSection = null;
                TaskModel parTask = null;
                // Dropping a section above a snippet never moves anything; the buttons are still
                // refreshed before leaving.
                if (position == "Top")
                {
                    setAvaliableMenuButtons();
                    return;
                }
                // Owner is a section: that section becomes the target passed to moveSection.
                if (snippetOwner.ToString().Contains("SectionModel"))
                {
                    parSection = snippetOwner as SectionModel;
                    // For a top-level owner that has child sections, the snippet must be its last
                    // snippet and the owner must have no tasks; otherwise nothing happens.
                    if (Globals.ProjectData.Sections.Contains(parSection) && parSection.ChildSections.Count > 0)
                    {
                        if (parSection.Snippets.IndexOf(targetSnippet) == parSection.Snippets.Count - 1
                            && parSection.Tasks.Count == 0)
                        {
                            if (!copy)
                            {
                                moveSection(sourceSection, parSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), parSection, position, true);
                            }
                        }
                    }
                    else if (parSection.Snippets.IndexOf(targetSnippet) == parSection.Snippets.Count - 1 
                        && parSection.Tasks.Count == 0 && parSection.ChildSections.Count == 0)
                    {
                        if (!Globals.ProjectData.Sections.Contains(sourceSection))
                        {
                            if (!copy)
                            {
                                moveSection(sourceSection, parSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), parSection, position, true);
                            }
                        }
                        else if (Globals.ProjectData.Sections.Contains(parSection))
                        {
                            if (!copy)
                            {
                                moveSection(sourceSection, parSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), parSection, position, true);
                            }
                        }
                        else
                        {
                            object grandSection = parSection.getParent();
                            if (!copy)
                            {
                                moveSection(sourceSection, parSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), parSection, position, true);
                            }
                        }
                    }
                }
                // Owner is a task: the section is moved relative to the task's section, but only
                // if the snippet is the task's last snippet and the task is the last task of that
                // section. Example: section S with tasks [T1, T2]; a drop under T2's final snippet
                // moves the section relative to S, while the same drop under T1's snippets does
                // nothing.
                if (snippetOwner.ToString().Contains("TaskModel"))
                {
                    parTask = snippetOwner as TaskModel;
                    // getParentSection supplies the section holding the task, whose Tasks list is
                    // used for the last-task test.
                    SectionModel parTaskSection = parTask.getParentSection();
                    if (parTask.Snippets.IndexOf(targetSnippet) == parTask.Snippets.Count - 1 
                        && parTaskSection.Tasks.IndexOf(parTask) == parTaskSection.Tasks.Count - 1)
                    {
                        if (!copy)
                        {
                            moveSection(sourceSection, parTaskSection, position, true);
                        }
                        else
                        {
                            moveSection(sourceSection.clone(), parTaskSection, position, true);
                        }
                    }
                }
                
                // The buttons are refreshed even when none of the conditions above allowed a move.
                setAvaliableMenuButtons();
                return;
            }
            // A task dropped on a snippet is placed only when the snippet is the last one of its
            // owner; the drop is then forwarded to moveTask as a Bottom drop with indirect set,
            // which skips moveTask's AllowSnippets checks.
            if (sourceTask != null && targetSnippet != null && !delete)
            {
                object snippetOwner = targetSnippet.getParent();
                SectionModel parSection = null;
                TaskModel parTask = null;
                // Section owner: with targetTask null, moveTask inserts the task at index 0 of
                // parSection's tasks.
                if (snippetOwner.ToString().Contains("SectionModel"))
                {
                    parSection = snippetOwner as SectionModel;
                    if (parSection.Snippets.IndexOf(targetSnippet) == parSection.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            moveTask(sourceTask, null, targetTask, parSection, "Bottom", true);
                        }
                        else
                        {
                            moveTask(sourceTask.clone(), null, targetTask, parSection, "Bottom", true);
                        }
                    }
                }
                // Task owner: parTask becomes the target task, so moveTask inserts the dragged
                // task directly after parTask in parTask's section. Example: tasks [A, B, C];
                // dropping D under B's last snippet gives [A, B, D, C].
                if (snippetOwner.ToString().Contains("TaskModel"))
                {
                    parTask = snippetOwner as TaskModel;
                    if (parTask.Snippets.IndexOf(targetSnippet) == parTask.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            moveTask(sourceTask, null, parTask, targetSection, "Bottom", true);
                        }
                        else
                        {
                            moveTask(sourceTask.clone(), null, parTask, targetSection, "Bottom", true);
                        }
                    }
                }

                setAvaliableMenuButtons();
                return;
            }
            // Section onto section is handed to moveSection unchanged, with indirect false.
            if (sourceSection != null && targetSection != null && !delete)
            {
                if (!copy)
                {
                    moveSection(sourceSection, targetSection, position, false);
                }
                else
                {
                    moveSection(sourceSection.clone(), targetSection, position, false);
                }
                setAvaliableMenuButtons();
                return;
            }
            // Task onto a task or section row. Because the task-onto-snippet branch returned
            // above, targetSnippet is always null when this branch is reached, and moveTask
            // applies its full set of checks since indirect is false.
            if (sourceTask != null && !delete)
            {
                if (!copy)
                {
                    moveTask(sourceTask, targetSnippet, targetTask, targetSection, position, false);
                }
                else
                {
                    moveTask(sourceTask.clone(), targetSnippet, targetTask, targetSection, position, false);
                }
                setAvaliableMenuButtons();
                return;
            }
            // Section onto a task row: the section is moved only after the last task (Bottom) or
            // before the first task (Top) of the task's section, and then relative to that
            // section. Drops between tasks reach the button refresh with no change. Since the
            // task-source branch returned above, the sourceTask == null test always holds here.
            if (targetTask != null && sourceTask == null && sourceSection != null && !delete)
            {
                SectionModel parSection = targetTask.getParentSection();
                if (position == "Bottom" && parSection.Tasks.IndexOf(targetTask) == parSection.Tasks.Count - 1)//move section to bottom task
                {
                    if (!copy)
                    {
                        moveSection(sourceSection, parSection, position, true);
                    }
                    else
                    {
                        moveSection(sourceSection.clone(), parSection, position, true);
                    }
                }
                else if (position == "Top" && parSection.Tasks.IndexOf(targetTask) == 0)
                {
                    if (!copy)
                    {
                        moveSection(sourceSection, parSection, position, true);
                    }
                    else
                    {
                        moveSection(sourceSection.clone(), parSection, position, true);
                    }
                }
                setAvaliableMenuButtons();
                return;
            }
            // A snippet source goes to moveSnippet with whichever target slots were filled;
            // moveSnippet handles task, section and snippet targets in turn.
            if (sourceSnippet != null && !delete)
            {
                if (!copy)
                {
                    moveSnippet(sourceSnippet, targetSnippet, targetTask, targetSection, position);
                }
                else
                {
                    moveSnippet(sourceSnippet.clone(), targetSnippet, targetTask, targetSection, position);
                }
                setAvaliableMenuButtons();
                return;
            }
            // Delete mode: the source row is removed rather than moved. Snippets held by a deleted
            // section or task are appended to the snippets of the first top-level section,
            // Sections[0], instead of being discarded.
            if (delete)
            {
                if (sourceSection != null)
                {
                    if (!confirmSectionRemoval(sourceSection))//gives pop up warning and confirmation box
                    {
                        // Declining clears delete, so later drops are treated as moves again.
                        delete = false;
                        setAvaliableMenuButtons();
                        return;
                    }
                    
                    // Clearing selectedRow keeps the selection from pointing at a row that is
                    // about to leave the tree.
                    if (sourceSection == selectedRow)
                    {
                        selectedRow = null;
                    }
                    // The top-level section at index 2 is handled separately: instead of handing
                    // its tasks and child sections to the section before it, they are moved into a
                    // new Orphaned section inserted at index 2.
                    if (Globals.ProjectData.Sections.Contains(sourceSection) && Globals.ProjectData.Sections.IndexOf(sourceSection) == 2)
                    {
                        foreach (SnippetModel s in sourceSection.Snippets)
                        {
                            Globals.ProjectData.Sections[0].Snippets.Add(s);
                        }
                        // A new section is created only when there are tasks or child sections to
                        // hold; a section with nothing but snippets is simply removed.
                        if (sourceSection.ChildSections.Count > 0 || sourceSection.Tasks.Count > 0)
                        {
                            // Orphaned takes over the deleted section's ChildSections and Tasks
                            // collections themselves rather than copies of their items.
                            SectionModel orphaned = new SectionModel()
                            {
                                Name = "Orphaned",
                                Colour = "#FFFFFF9F",
                                ChildSections = sourceSection.ChildSections,
                                Tasks = sourceSection.Tasks
                            };
                            // Every descendant of the new section is recoloured to its colour so
                            // the subtree matches its new parent.
                            foreach (SectionModel desc in orphaned.getDescendants(orphaned))
                            {
                                desc.Colour = orphaned.Colour;
                            }
                            // Inserting at index 2 shifts the deleted section to index 3; it is
                            // removed by reference further down, so the shift does not matter.
                            Globals.ProjectData.Sections.Insert(2, orphaned);
                            // The new section becomes the selected row and the only highlighted
                            // one; the snippet panel is refreshed only inside the snippets tab.
                            selectedRow = orphaned;
                            highlightOnlySelectedRow();

                            if (inSnippetsTab)
                            {
                                updateSnippetPanel(true);
                            }
                        }
                    }
                    else
                    {
                        foreach (SnippetModel s in sourceSection.Snippets)
                        {
                            Globals.ProjectData.Sections[0].Snippets.Add(s);
                        }
                        // Any other top-level section hands its contents to the section directly
                        // before it in Sections.
                        if (Globals.ProjectData.Sections.Contains(sourceSection))
                        {
                            SectionModel parentSection = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(sourceSection) - 1];
                            SectionModel finalParTasksSection;
                            // Tasks go to the previous section's last child if it has children,
                            // otherwise to the previous section itself. Example: Sections [.., P,
                            // X] with P.ChildSections [c1, c2]; deleting X appends X's tasks to
                            // c2.Tasks and X's child sections after c2 in P.ChildSections.
                            if (parentSection.ChildSections.Count > 0)
                            {
                                finalParTasksSection = parentSection.ChildSections[parentSection.ChildSections.Count - 1];
                            }
                            else
                            {
                                finalParTasksSection = parentSection;
                            }
                            foreach (TaskModel t in sourceSection.Tasks)
                            {
                                finalParTasksSection.Tasks.Add(t);
                            }
                            // Promoted child sections take the colour of their new parent.
                            foreach (SectionModel childSection in sourceSection.ChildSections)
                            {
                                childSection.Colour = parentSection.Colour;
                                parentSection.ChildSections.Add(childSection);
                            }
                        }
                        else
                        {
                            // A nested section hands its tasks to the previous sibling, or to the
                            // parent when it is the first child, and its own child sections follow
                            // them there.
                            SectionModel parentSection = sourceSection.getParent() as SectionModel;
                            SectionModel finalParTasksSection;
                            if (parentSection.ChildSections.IndexOf(sourceSection) > 0)
                            {
                                finalParTasksSection = parentSection.ChildSections[parentSection.ChildSections.IndexOf(sourceSection) - 1];
                            }
                            else
                            {
                                finalParTasksSection = parentSection;
                            }
                            foreach (TaskModel t in sourceSection.Tasks)
                            {
                                finalParTasksSection.Tasks.Add(t);
                            }
                            foreach (SectionModel child in sourceSection.ChildSections)
                            {
                                // Moved children are recoloured to the section that now holds
                                // them.
                                child.Colour = finalParTasksSection.Colour;
                                finalParTasksSection.ChildSections.Add(child);
                            }
                        }
                    }

                    // Removal happens last, after all contents have been handed over; the parent's
                    // kind is again found from its ToString text, and a parent matching neither
                    // name leaves the section where it is.
                    object parent = sourceSection.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        (parent as SectionModel).ChildSections.Remove(sourceSection);
                    }
                    if (parent.ToString().Contains("ProjectDataModel"))
                    {
                        (parent as ProjectDataModel).Sections.Remove(sourceSection);
                    }
                }
                // Deleting a task moves its snippets to Sections[0] and then removes the task from
                // its section's Tasks; the task's own Snippets list is not emptied.
                if (sourceTask != null)
                {
                    if (sourceTask == selectedRow)
                    {
                        selectedRow = null;
                    }
                    foreach (SnippetModel s in sourceTask.Snippets)
                    {
                        Globals.ProjectData.Sections[0].Snippets.Add(s);
                    }
                    sourceTask.getParentSection().Tasks.Remove(sourceTask);
                }
                // Deleting a snippet clears any selection of it, both in this control and in the
                // enclosing snippets tab, unlinks it from its highlight and finally removes it
                // from its owner.
                if (sourceSnippet != null)
                {
                    if (sourceSnippet == selectedRow)
                    {
                        selectedRow = null;
                    }
                    if (inSnippetsTab)
                    {
                        // The enclosing snippets tab is found by walking up the logical tree and
                        // matching each ancestor's ToString text; if no ancestor matches, the
                        // tab's selection is left alone.
                        DependencyObject snippetsTab = LogicalTreeHelper.GetParent(this);
                        while (snippetsTab != null && !snippetsTab.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                        {
                            snippetsTab = LogicalTreeHelper.GetParent(snippetsTab);
                        }
                        if (snippetsTab != null)
                        {
                            SnippetsTabControl stc = snippetsTab as SnippetsTabControl;//TableStucture control parent window is a Snippets tab
                            // If the tab currently shows the deleted snippet, its selection is
                            // cleared through updateSelectedSnippet.
                            if (sourceSnippet == stc.selectedSnippet)
                            {
                                stc.updateSelectedSnippet(null, true);
                            }
                        }
                    }
                    object snippetParent = sourceSnippet.getParent();

                    // The snippet's ID is removed from AssociatedSnippetGuids of every highlight
                    // in its source whose HightlightID equals the snippet's HighlightID, so no
                    // highlight keeps referring to it. A snippet with no source skips this step.
                    if (snippetParent.ToString().Contains("SectionModel"))
                    {
                        SourceModel snippetSource = sourceSnippet.GetSource();
                        if (snippetSource != null)
                        {
                            foreach (HighlightModel highlight in snippetSource.Highlights)
                            {
                                if (highlight.HightlightID == sourceSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(sourceSnippet.SnippetID);
                                }
                            }
                        }
                        (snippetParent as SectionModel).Snippets.Remove(sourceSnippet);
                    }
                    // Same unlinking and removal for a snippet owned by a task.
                    if (snippetParent.ToString().Contains("TaskModel"))
                    {
                        SourceModel snippetSource = sourceSnippet.GetSource();
                        if (snippetSource != null)
                        {
                            foreach (HighlightModel highlight in snippetSource.Highlights)
                            {
                                if (highlight.HightlightID == sourceSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(sourceSnippet.SnippetID);
                                }
                            }
                        }
                        (snippetParent as TaskModel).Snippets.Remove(sourceSnippet);
                    }
                }
                // delete is cleared after every delete pass, so each delete request affects a
                // single drop.
                delete = false;
                setAvaliableMenuButtons();
                return;
            }
        }

        /// <summary>
        /// Places sourceSnippet relative to a task, a section or a snippet row. The three target
        /// blocks are separate ifs, not else-ifs, so each non-null target is processed in order. In
        /// each block the snippet is first removed from the parent that getParent reports and then
        /// inserted at its new place.
        /// </summary>
        private void moveSnippet(SnippetModel sourceSnippet, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, String position)
        {
            if (sourceSnippet == null)
            {
                return;
            }
            // Task target: Top appends the snippet to the section's own snippets when the task is
            // the first task, otherwise to the previous task's snippets; Bottom makes it the
            // task's first snippet. Example: tasks [T0, T1, T2]; Top of T2 appends to T1.Snippets,
            // Top of T0 appends to the section's Snippets.
            if (targetTask != null)
            {
                object parent = sourceSnippet.getParent();//can be a section or a task
                SectionModel pSection = null;
                TaskModel pTask = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    pSection = parent as SectionModel;
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    pTask = parent as TaskModel;
                }

                SectionModel parSection = targetTask.getParentSection();
                if (pSection != null)
                {
                    pSection.Snippets.Remove(sourceSnippet);
                }
                if (pTask != null)
                {
                    pTask.Snippets.Remove(sourceSnippet);
                }
                if (position == "Top")
                {
                    if (parSection.Tasks.IndexOf(targetTask) == 0)
                    {
                        parSection.Snippets.Add(sourceSnippet);
                    }
                    else
                    {
                        parSection.Tasks[parSection.Tasks.IndexOf(targetTask) - 1].Snippets.Add(sourceSnippet);
                    }
                }
                if (position == "Bottom")
                {
                    targetTask.Snippets.Insert(0, sourceSnippet);
                }
            }
            // Section target: the snippet is detached from its current parent, and for a Top drop
            // targetSection's own parent decides which list receives it.
            if (targetSection != null)
            {
                object parent = sourceSnippet.getParent();
                SectionModel pSection = null;
                TaskModel pTask = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    pSection = parent as SectionModel;
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    pTask = parent as TaskModel;
                }

                // grandParent is targetSection's own parent, either a section or the project.
                object grandParent = targetSection.getParent();
                SectionModel gSection = null;
                ProjectDataModel gProject = null;
                if (grandParent.ToString().Contains("SectionModel"))
                {
                    gSection = grandParent as SectionModel;
                }
                if (grandParent.ToString().Contains("ProjectDataModel"))
                {
                    gProject = grandParent as ProjectDataModel;
                }

                //if targetSection is section 3, position != "Top"
                bool validPlacement = true;
                // A Top drop on the top-level section at index 2 is refused; every other drop
                // keeps validPlacement true.
                if (gProject != null)
                {
                    if (gProject.Sections[2] == targetSection && position == "Top")
                    {
                        validPlacement = false;
                    }
                }

                if (validPlacement)
                {
                    if (pSection != null)
                    {
                        pSection.Snippets.Remove(sourceSnippet);
                    }
                    if (pTask != null)
                    {
                        pTask.Snippets.Remove(sourceSnippet);
                    }
                    // Top with a section parent: for the first child, the snippet goes to the
                    // parent's last task, or to the parent's snippets if it has no tasks;
                    // otherwise it goes to the previous sibling's last task, or to that sibling's
                    // snippets when it has none. The sibling's child sections are not searched.
                    if (position == "Top")
                    {
                        if (gSection != null)
                        {
                            if (gSection.ChildSections.IndexOf(targetSection) == 0)
                            {
                                if (gSection.Tasks.Count > 0)
                                {
                                    gSection.Tasks[gSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    gSection.Snippets.Add(sourceSnippet);
                                }
                            }
                            else
                            {
                                SectionModel sibling = gSection.ChildSections[gSection.ChildSections.IndexOf(targetSection) - 1];
                                if (sibling.Tasks.Count == 0)
                                {
                                    sibling.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    sibling.Tasks[sibling.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                        }
                        // Top with the project as parent: the previous top-level section receives
                        // the snippet, or its last child (nephew) if it has children, again
                        // preferring the last task over the snippet list. Example: Sections [..,
                        // P, X], P.ChildSections [c1, c2], c2.Tasks [t1]: Top of X appends the
                        // snippet to t1.Snippets.
                        if (gProject != null)
                        {
                            if (gProject.Sections.IndexOf(targetSection) == 2)//first section
                            {
                                return;
                            }
                            else
                            {
                                SectionModel sibling = gProject.Sections[gProject.Sections.IndexOf(targetSection) - 1];
                                if (sibling.ChildSections.Count == 0)
                                {
                                    if (sibling.Tasks.Count == 0)
                                    {
                                        sibling.Snippets.Add(sourceSnippet);
                                    }
                                    else
                                    {
                                        sibling.Tasks[sibling.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                    }
                                }
                                else
                                {
                                    SectionModel nephew = sibling.ChildSections[sibling.ChildSections.Count - 1];
                                    if (nephew.Tasks.Count == 0)
                                    {
                                        nephew.Snippets.Add(sourceSnippet);
                                    }
                                    else
                                    {
                                        nephew.Tasks[nephew.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                    }
                                }
                            }
                        }
                    }
                    // Bottom makes the snippet the first snippet of the target section.
                    if (position == "Bottom")
                    {
                        targetSection.Snippets.Insert(0, sourceSnippet);
                    }
                }
                else if (copy)
                {
                    // When the placement was refused in copy mode, the snippet is still detached
                    // from the parent getParent reports for it.
                    if (pSection != null)
                    {
                        pSection.Snippets.Remove(sourceSnippet);
                    }
                    if (pTask != null)
                    {
                        pTask.Snippets.Remove(sourceSnippet);
                    }
                }
            }
            // Snippet target: both parents are resolved and the target's index is read before
            // anything is removed, so the insert positions below must allow for the removal
            // shifting indexes in a shared list.
            if (targetSnippet != null)
            {
                object sourceSnippetParent = sourceSnippet.getParent();
                SectionModel sSection = null;
                TaskModel sTask = null;
                if (sourceSnippetParent.ToString().Contains("SectionModel"))
                {
                    sSection = sourceSnippetParent as SectionModel;
                }
                if (sourceSnippetParent.ToString().Contains("TaskModel"))
                {
                    sTask = sourceSnippetParent as TaskModel;
                }

                object targetSnippetParent = targetSnippet.getParent();
                SectionModel tSection = null;
                TaskModel tTask = null;
                if (targetSnippetParent.ToString().Contains("SectionModel"))
                {
                    tSection = targetSnippetParent as SectionModel;
                }
                if (targetSnippetParent.ToString().Contains("TaskModel"))
                {
                    tTask = targetSnippetParent as TaskModel;
                }

                // sameParent is true only when both snippets sit in the same section or in the
                // same task; the index-shift cases below depend on it.
                bool sameParent = false;
                if ((sSection != null && tSection != null && sSection == tSection) || (sTask != null && tTask != null && sTask == tTask))
                {
                    sameParent = true;
                }
                int targetSnippetIndex = 0;
                if (tSection != null)
                {
                    targetSnippetIndex = tSection.Snippets.IndexOf(targetSnippet);
                }
                if (tTask != null)
                {
                    targetSnippetIndex = tTask.Snippets.IndexOf(targetSnippet);
                }

                // Dropping a snippet on itself changes nothing.
                if (sourceSnippet != null && targetSnippet != null && sourceSnippet != targetSnippet)
                {
                    // Within one parent, a drop that would leave the order unchanged is refused:
                    // Top on the snippet right after the source, or Bottom on the one right before
                    // it. Example: in [a, s, b], Top of b (2 == 1 + 1) and Bottom of a (0 == 1 -
                    // 1) do nothing.
                    bool canPlace = true;
                    if (sameParent)
                    {
                        if (tSection != null)
                        {
                            if (position == "Top")
                            {
                                if (targetSnippetIndex == tSection.Snippets.IndexOf(sourceSnippet) + 1)
                                {
                                    canPlace = false;
                                }
                            }
                            if (position == "Bottom")
                            {
                                if (targetSnippetIndex == tSection.Snippets.IndexOf(sourceSnippet) - 1)
                                {
                                    canPlace = false;
                                }
                            }
                        }
                        if (tTask != null)
                        {
                            if (position == "Top")
                            {
                                if (targetSnippetIndex == tTask.Snippets.IndexOf(sourceSnippet) + 1)
                                {
                                    canPlace = false;
                                }
                            }
                            if (position == "Bottom")
                            {
                                if (targetSnippetIndex == tTask.Snippets.IndexOf(sourceSnippet) - 1)
                                {
                                    canPlace = false;
                                }
                            }
                        }
                    }

                    if (canPlace)
                    {
                        // True when the target lies after the source in the target's list. IndexOf
                        // returns -1 when the source is in another list, so across parents this is
                        // true for every target, but it is read only in the same-parent branch.
                        bool targetSnippetIndexIsGreater = false;
                        if (tSection != null)
                        {
                            if (targetSnippetIndex > tSection.Snippets.IndexOf(sourceSnippet))
                            {
                                targetSnippetIndexIsGreater = true;
                            }
                        }
                        if (tTask != null)
                        {
                            if (targetSnippetIndex > tTask.Snippets.IndexOf(sourceSnippet))
                            {
                                targetSnippetIndexIsGreater = true;
                            }
                        }

                        // Removing the source here is what shifts the target one place left when
                        // both share a list and the target came after the source.
                        if (sSection != null)
                        {
                            sSection.Snippets.Remove(sourceSnippet);
                        }
                        if (sTask != null)
                        {
                            sTask.Snippets.Remove(sourceSnippet);
                        }
                        if (!sameParent)
                        { //can insert into target snippet parent normally (between [x,y] ==> (BOT) [x,source,y] (TOP) [source,x,y]
                            // Different parents: the removal did not move the target, so Top
                            // inserts at the target's index, pushing the target down, and Bottom
                            // inserts just after it, appending when the target is last.
                            if (tSection != null)
                            {
                                if (position == "Top")
                                {
                                    if (tSection.Snippets.IndexOf(targetSnippet) == 0)
                                    {
                                        tSection.Snippets.Insert(0, sourceSnippet);
                                        return;
                                    }
                                    else
                                    {
                                        tSection.Snippets.Insert(tSection.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                        return;
                                    }
                                }
                                else if (tSection.Snippets.IndexOf(targetSnippet) == tSection.Snippets.Count - 1)
                                {
                                    tSection.Snippets.Add(sourceSnippet);
                                    return;
                                }
                                else
                                {
                                    tSection.Snippets.Insert(tSection.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                    return;
                                }
                            }
                            if (tTask != null)
                            {
                                if (position == "Top")
                                {
                                    if (tTask.Snippets.IndexOf(targetSnippet) == 0)
                                    {
                                        tTask.Snippets.Insert(0, sourceSnippet);
                                        return;
                                    }
                                    else
                                    {
                                        tTask.Snippets.Insert(tTask.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                        return;
                                    }
                                }
                                else if (tTask.Snippets.IndexOf(targetSnippet) == tTask.Snippets.Count - 1)
                                {
                                    tTask.Snippets.Add(sourceSnippet);
                                    return;
                                }
                                else
                                {
                                    tTask.Snippets.Insert(tTask.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                    return;
                                }
                            }
                        }
                        else //is in same parent,but hops over and must be placed between [x,source,y]/[source,x,y] ==> (BOT) [x,y,source] (TOP) [source,x,y]
                        {
                            // Target came after the source, so after the removal it sits at
                            // targetSnippetIndex - 1. Top inserts there, just before the target;
                            // Bottom inserts at targetSnippetIndex, just after it. Example: [s, x,
                            // y], Top of y: index 2, removal gives [x, y], insert at 1 gives [x,
                            // s, y]; Bottom of y: 2 equals the new Count, so s is appended, giving
                            // [x, y, s].
                            if (targetSnippetIndexIsGreater)
                            {
                                if (position == "Top")
                                {
                                    if (targetSnippetIndex - 1 == 0)
                                    {
                                        if (tSection != null)
                                        {
                                            tSection.Snippets.Insert(0, sourceSnippet);
                                        }
                                        if (tTask != null)
                                        {
                                            tTask.Snippets.Insert(0, sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        if (tSection != null)
                                        {
                                            tSection.Snippets.Insert(targetSnippetIndex - 1, sourceSnippet);
                                        }
                                        if (tTask != null)
                                        {
                                            tTask.Snippets.Insert(targetSnippetIndex - 1, sourceSnippet);
                                        }
                                    }
                                }
                                else if (position == "Bottom")
                                {
                                    if (tSection != null)
                                    {
                                        if (targetSnippetIndex == tSection.Snippets.Count)
                                        {
                                            tSection.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            tSection.Snippets.Insert(targetSnippetIndex, sourceSnippet);
                                        }
                                    }
                                    if (tTask != null)
                                    {
                                        if (targetSnippetIndex == tTask.Snippets.Count)
                                        {
                                            tTask.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            tTask.Snippets.Insert(targetSnippetIndex, sourceSnippet);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Target came before the source, so the removal left its index
                                // unchanged: Top inserts at that index and Bottom at the next one.
                                // Example: [x, y, s], Top of x gives [s, x, y]; Bottom of x
                                // inserts at 1, giving [x, s, y].
                                if (position == "Top")
                                {
                                    if (targetSnippetIndex == 0)
                                    {
                                        if (tSection != null)
                                        {
                                            tSection.Snippets.Insert(0, sourceSnippet);
                                        }
                                        if (tTask != null)
                                        {
                                            tTask.Snippets.Insert(0, sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        if (tSection != null)
                                        {
                                            tSection.Snippets.Insert(targetSnippetIndex, sourceSnippet);
                                        }
                                        if (tTask != null)
                                        {
                                            tTask.Snippets.Insert(targetSnippetIndex, sourceSnippet);
                                        }
                                    }
                                }
                                else if (position == "Bottom")
                                {
                                    if (tSection != null)
                                    {
                                        if (targetSnippetIndex == tSection.Snippets.Count)
                                        {
                                            tSection.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            tSection.Snippets.Insert(targetSnippetIndex + 1, sourceSnippet);
                                        }
                                    }
                                    if (tTask != null)
                                    {
                                        if (targetSnippetIndex == tTask.Snippets.Count)
                                        {
                                            tTask.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            tTask.Snippets.Insert(targetSnippetIndex + 1, sourceSnippet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// Moves sourceTask relative to a task, a section or a snippet. Placement is checked first,
        /// and a refused drop leaves the task in place unless copy is set. moveRow passes indirect
        /// as true only from its task-onto-snippet branch, which skips the AllowSnippets checks
        /// below.
        /// </summary>
        private void moveTask(TaskModel sourceTask, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, String position, bool indirect)
        {
            if (sourceTask != null)
            {
                bool validPlacement = true;
                // Refused drops: Top on the top-level section at index 2, a task dropped on
                // itself, and a drop on a snippet that is not the last one of its task or section.
                if (targetSection != null && Globals.ProjectData.Sections.Contains(targetSection) && Globals.ProjectData.Sections.IndexOf(targetSection) == 2 && position == "Top")
                {
                    validPlacement = false;
                }
                if (sourceTask == targetTask)
                {
                    validPlacement = false;
                }
                if (targetSnippet != null)
                {
                    object snippetParent = targetSnippet.getParent();
                    if (snippetParent.ToString().Contains("SectionModel") && ((SectionModel)snippetParent).Snippets.IndexOf(targetSnippet) != ((SectionModel)snippetParent).Snippets.Count - 1)
                    {
                        validPlacement = false;
                    }
                    if (snippetParent.ToString().Contains("TaskModel") && ((TaskModel)snippetParent).Snippets.IndexOf(targetSnippet) != ((TaskModel)snippetParent).Snippets.Count - 1)
                    {
                        validPlacement = false;
                    }
                }
                if (!indirect)
                {
                    // For direct drops with AllowSnippets set, a Bottom drop on a section or task
                    // that already has snippets is refused.
                    if (position == "Bottom" && targetSection != null && AllowSnippets && targetSection.Snippets.Count > 0)
                    {
                        validPlacement = false;
                    }
                    if (targetTask != null && position == "Bottom" && targetTask.Snippets.Count > 0 && AllowSnippets)
                    {
                        validPlacement = false;
                    }
                }
                if (validPlacement)
                {
                    // The task leaves its section before any target index is read, so the indexes
                    // below are taken on the list without it. Example: tasks [A, B, C], moving A
                    // to Bottom of B: after removal B is at 0 and not last, so A is inserted at 1,
                    // giving [B, A, C].
                    sourceTask.getParentSection().Tasks.Remove(sourceTask);
                    // A snippet target is replaced by its owner and the drop becomes Bottom; an
                    // owner task becomes targetTask, an owner section becomes targetSection, and
                    // an already set targetTask still takes precedence below.
                    if (targetSnippet != null)
                    {
                        object snippetParent = targetSnippet.getParent();
                        if (snippetParent.ToString().Contains("SectionModel"))
                        {
                            targetSection = snippetParent as SectionModel;
                            position = "Bottom";
                        }
                        if (snippetParent.ToString().Contains("TaskModel"))
                        {
                            targetTask = snippetParent as TaskModel;
                            position = "Bottom";
                        }
                    }
                    // Task target: Top inserts just before it and Bottom just after it, appending
                    // when it is the last task.
                    if (targetTask != null)
                    {
                        SectionModel parSection = targetTask.getParentSection();
                        if (position == "Top")
                        {
                            parSection.Tasks.Insert(parSection.Tasks.IndexOf(targetTask), sourceTask);
                        }
                        if (position == "Bottom")
                        {
                            if (parSection.Tasks.IndexOf(targetTask) != parSection.Tasks.Count - 1)
                            {
                                parSection.Tasks.Insert(parSection.Tasks.IndexOf(targetTask) + 1, sourceTask);
                            }
                            else
                            {
                                parSection.Tasks.Add(sourceTask);
                            }
                        }
                    }
                    else if (targetSection != null)
                    {
                        // Section target, Bottom: the task becomes the section's first task.
                        if (position == "Bottom")
                        {
                            targetSection.Tasks.Insert(0, sourceTask);
                        }
                        // Section target, Top: the task is appended to whatever precedes the
                        // section. getPathToSection returns a list of sections; with more than one
                        // entry its second-to-last entry is used as targetSection's parent, and a
                        // single entry is treated as a top-level section.
                        if (position == "Top")
                        {
                            List<SectionModel> path = getPathToSection(targetSection.SectionID.ToString());
                            if (path.Count > 0)
                            {
                                if (path.Count > 1)
                                {
                                    SectionModel parent = path[path.Count - 2];
                                    // Nested target: appended to the previous sibling's tasks, or
                                    // to the parent's tasks when the target is the first child.
                                    if (parent.ChildSections.Count > 1 && parent.ChildSections.IndexOf(targetSection) != 0)
                                    {
                                        parent.ChildSections[parent.ChildSections.IndexOf(targetSection) - 1].Tasks.Add(sourceTask);
                                    }
                                    else if (parent.ChildSections.IndexOf(targetSection) == 0)
                                    {
                                        parent.Tasks.Add(sourceTask);
                                    }
                                }
                                else
                                {
                                    // Top-level target: appended to the previous top-level
                                    // section, or to its last child when it has children; with
                                    // NestedSubsections set, the search follows last children down
                                    // to the deepest one. Example: previous section P, last child
                                    // c, c's last child d: without NestedSubsections the task goes
                                    // to c, with it to d.
                                    ProjectDataModel pdm = Globals.ProjectData;
                                    SectionModel sibling = null;
                                    if (pdm.Sections.Count > 1 && pdm.Sections.IndexOf(targetSection) != 0)
                                    {
                                        sibling = pdm.Sections[pdm.Sections.IndexOf(targetSection) - 1];
                                        if (sibling.ChildSections.Count > 0)
                                        {
                                            if (!NestedSubsections)
                                            {
                                                sibling.ChildSections[sibling.ChildSections.Count - 1].Tasks.Add(sourceTask);
                                            }
                                            else
                                            {
                                                SectionModel nTask = sibling;
                                                while (nTask.ChildSections.Count > 0)
                                                {
                                                    nTask = nTask.ChildSections[nTask.ChildSections.Count - 1];
                                                }
                                                nTask.Tasks.Add(sourceTask);
                                            }
                                        }
                                        else
                                        {
                                            sibling.Tasks.Add(sourceTask);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (copy)
                {
                    // A refused placement in copy mode still removes sourceTask from the section
                    // getParentSection reports for it.
                    sourceTask.getParentSection().Tasks.Remove(sourceTask);
                }
            }
        }
    }
}
