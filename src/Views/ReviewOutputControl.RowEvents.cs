/*
 * Handles the row events of the review output view: clicks select a row, double-clicks open a
 * snippet editor, and drops either delete the dragged row's model or, on the bottom grid, move it
 * to the end. Deleting a row rehomes what it held: snippets go to Sections[0], and tasks and child
 * sections pass to a neighbouring or parent section or to a new "Orphaned" section. The drop
 * handlers share the class fields draggedRow, delete, targetRow, targetRowRelativePosition and
 * droppedRowHeight, which are set elsewhere in the class, and each handler clears draggedRow when
 * it finishes. The selected row is marked by an adorner drawn at ContextIdle priority, and two
 * parallel lists track that adorner so it can be removed later. displayColumn walks the visual
 * tree to hide or show tagged columns and shifts their width onto sibling columns by rebuilding
 * those columns' width bindings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ReviewOutputControl.xaml
    /// </summary>
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// Handles a drop on a row. The model changes only when the delete flag is set, which
        /// happens elsewhere; any other drop here just ends the drag and collapses the gap that was
        /// opened for it.
        /// </summary>
        private void Row_Drop(object sender, DragEventArgs e)
        {
            // With no drag in progress, a drop does nothing, and the state fields are left alone.
            if (draggedRow != null)
            {
                // Collapses the gap that was opened above or below the target row, using the side
                // recorded during the drag.
                resetRow(targetRowRelativePosition);

                removeRowAdorners("");
                // Kept because animateMargin falls back to droppedRowHeight once draggedRow has
                // been set to null at the end of this handler.
                droppedRowHeight = draggedRow.ActualHeight;

                if (delete)
                {
                    // The model type is read from the text of the data context's ToString. WPF
                    // gives a detached item container the {DisconnectedItem} placeholder as its
                    // context, so such rows are skipped and nothing is deleted.
                    if (draggedRow.DataContext.ToString().Contains("{DisconnectedItem}") == false)
                    {
                        // Each type test below relies on the model's ToString containing its class
                        // name. At most one of the three branches matches a given row.
                        if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = draggedRow.DataContext as SectionModel;
                            //If there are any tasks or snippets associated with a section the system
                            //moves the snippets to the orphaned bin and the child tasks become
                            //the child tasks of the parent section
                            if (!confirmSectionRemoval(section))
                            {
                                // delete is reset on cancel so that a later ordinary drop is not
                                // treated as a delete, and the dragged row is let go.
                                delete = false;
                                draggedRow = null;
                                return;
                            }
                            // Cleared so the selection adorner is not redrawn for a section that
                            // is about to leave the tree.
                            if (section == selectedRow)//If the row being deleted is the selected section
                            {
                                selectedRow = null;//Empty the selected row object
                            }
                            // Index 2 holds the first section the user sees: SectionFilter hides
                            // the first two, and Sections[0] serves as the bin for orphaned
                            // snippets. The first user section has no earlier user section to take
                            // its tasks and child sections.
                            if (Globals.ProjectData.Sections.Contains(section) && Globals.ProjectData.Sections.IndexOf(section) == 2)//The user is trying to delete a top level section
                            {
                                //All snippets in the section to be deleted are moved to the orphaned snippets section
                                foreach (SnippetModel snippet in section.Snippets)
                                {
                                    // The snippets are added to the bin while the section still
                                    // holds them. They leave the section only when the section
                                    // itself is removed at the end of this branch.
                                    Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                                }
                                //Child tasks and sections are transformed into a section called "Orphaned"
                                if (section.ChildSections.Count > 0 || section.Tasks.Count > 0)
                                {
                                    // Built only when there are tasks or child sections to rehome.
                                    // A first section that holds nothing but snippets is removed
                                    // with nothing put in its place.
                                    SectionModel orphaned = new SectionModel()
                                    {
                                        Name = "Orphaned",
                                        Colour = "#FFFFFF9F",
                                        ChildSections = section.ChildSections,
                                        Tasks = section.Tasks
                                    };
                                    // Gives every section returned by getDescendants the Orphaned
                                    // colour, so the whole rehomed subtree is drawn alike.
                                    foreach (SectionModel childSection in orphaned.getDescendants(orphaned))
                                    {
                                        childSection.Colour = orphaned.Colour;//Update the colours of all child sections
                                    }
                                    // Inserting at 2 pushes the deleted section to index 3, so it
                                    // is no longer the first section. Example: [bin, x, A, B]
                                    // becomes [bin, x, Orphaned, A, B], and removing A leaves
                                    // [bin, x, Orphaned, B].
                                    Globals.ProjectData.Sections.Insert(2, orphaned);
                                    // Selects the new section in place of the deleted one.
                                    // highlightOnlySelectedRow will then mark it.
                                    selectedRow = orphaned;//It needs to be selected after the deletion of the top level section
                                }
                            }
                            else
                            {
                                foreach (SnippetModel snippet in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                                }
                                SectionModel parent;
                                if (Globals.ProjectData.Sections.Contains(section))//The deleted section is a top level section
                                {
                                    // For a top-level section at index k above 2, the section at
                                    // k-1 is the one shown just above it. That section becomes the
                                    // parent for the rehomed tasks and child sections.
                                    parent = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(section) - 1)];
                                    SectionModel belowparentSection;
                                    // The tasks go to whatever is shown last above the deleted
                                    // section: the parent's last child section, or the parent
                                    // itself if it has no children.
                                    if (parent.ChildSections.Count > 0)
                                    {
                                        belowparentSection = parent.ChildSections[parent.ChildSections.Count - 1];
                                    }
                                    else
                                    {
                                        belowparentSection = parent;
                                    }
                                    // Tasks are moved before the child sections are appended.
                                    // Doing it in this order places them in the parent's
                                    // previously last child, not in a child that came over from
                                    // the deleted section.
                                    foreach (TaskModel task in section.Tasks)//transfer orphaned tasks to the bottom subsection of the parent
                                    {
                                        belowparentSection.Tasks.Add(task);
                                    }
                                    foreach (SectionModel childSection in section.ChildSections)//transfer orphaned sections to the bottom of the parent as a sibling
                                    {
                                        childSection.Colour = parent.Colour;//Update the colour to match the parents colour
                                        parent.ChildSections.Add(childSection);
                                    }
                                }
                                else//The parent section had sections so the orphaned tasks can be added to the above section
                                {
                                    // This branch assumes getParent() returns a SectionModel for a
                                    // nested section. The section's own child sections move up to
                                    // the end of its parent, and its tasks are moved below.
                                    var part = section.getParent() as SectionModel;
                                    // The child sections are appended after the existing children.
                                    // The deleted section is still in this list, so its index used
                                    // below stays the same.
                                    foreach (SectionModel childSection in section.ChildSections)//transfer orphaned sections to the bottom of the parent as a sibling
                                    {
                                        childSection.Colour = part.Colour;//Update the colour to match the parents colour
                                        part.ChildSections.Add(childSection);
                                    }
                                    SectionModel abovepartSection;
                                    // Example: with children [S0, S1, S2], deleting S1 sends its
                                    // tasks to S0, and deleting S0 sends them to the parent
                                    // section itself.
                                    if (part.ChildSections.IndexOf(section) > 0)//Task can be moved to the sibling above the deleted section
                                    {
                                        abovepartSection = part.ChildSections[part.ChildSections.IndexOf(section) - 1];
                                    }
                                    else
                                    {
                                        abovepartSection = part;//Task can be moved to the parent
                                    }
                                    foreach (TaskModel task in section.Tasks)//transfer orphaned tasks to the bottom subsection of the parent
                                    {
                                        abovepartSection.Tasks.Add(task);
                                    }
                                }
                            }
                            //The section can now be removed from the parents list of child sections
                            var parentsSection = section.getParent();
                            if (parentsSection.ToString().Contains("SectionModel"))
                            {
                                (parentsSection as SectionModel).ChildSections.Remove(section);
                            }
                            if (parentsSection.ToString().Contains("ProjectDataModel"))
                            {
                                (parentsSection as ProjectDataModel).Sections.Remove(section);
                            }
                        }
                        // Deleting a task moves its snippets to the bin in Sections[0], then takes
                        // the task out of the section that getParentSection returns.
                        if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                        {
                            TaskModel task = draggedRow.DataContext as TaskModel;
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(snippet);//transfer the task's snippets to the orphaned snippets section
                            }
                            task.getParentSection().Tasks.Remove(task);
                        }
                        // A deleted snippet is not kept in the bin. Its link to its highlight is
                        // removed, then the snippet is removed from the section or task that holds
                        // it.
                        if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                        {
                            SnippetModel snippet = draggedRow.DataContext as SnippetModel;
                            var sourceRow = snippet.getParent();
                            var parent = snippet.getParent();
                            if (parent.ToString().Contains("SectionModel"))
                            {
                                // Searches the highlights of the snippet's source for the one
                                // whose ID matches the snippet's HighlightID, then drops the
                                // snippet's ID from that highlight's list of associated snippets.
                                foreach (HighlightModel highlight in snippet.GetSource().Highlights)
                                {
                                    if (highlight.HightlightID == snippet.HighlightID)
                                    {
                                        highlight.AssociatedSnippetGuids.Remove(snippet.SnippetID);//disconnect the deleted snippet from the related highlight
                                    }
                                }
                                (parent as SectionModel).Snippets.Remove(snippet);
                            }
                            // Follows the same steps as the section branch above, for a snippet
                            // that sits under a task.
                            if (parent.ToString().Contains("TaskModel"))
                            {
                                foreach (HighlightModel highlight in snippet.GetSource().Highlights)
                                {
                                    if (highlight.HightlightID == snippet.HighlightID)
                                    {
                                        highlight.AssociatedSnippetGuids.Remove(snippet.SnippetID);//disconnect the deleted snippet from the related highlight
                                    }
                                }
                                (parent as TaskModel).Snippets.Remove(snippet);
                            }
                        }
                        // Reset only after a deletion has finished, so the next drop is treated as
                        // an ordinary drop unless delete is set again.
                        delete = false;
                    }
                }
                // Clearing this ends the drag. Later calls to animateMargin then size themselves
                // from droppedRowHeight.
                draggedRow = null;
            }
        }

        /// <summary>
        /// Makes the clicked row's model the selection and redraws the selection adorner around it.
        /// </summary>
        private void Row_MouseUp(object sender, MouseButtonEventArgs e)
        {
            selectedRow = ((FrameworkElement)sender).DataContext;
            highlightOnlySelectedRow();
            // Leaves the event unhandled so it keeps routing to other handlers.
            e.Handled = false;
        }

        /// <summary>
        /// Opens the snippet editor as a modal window for a snippet row. Double-clicks on other
        /// rows do nothing.
        /// </summary>
        private void Row_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (((FrameworkElement)sender).DataContext.ToString().Contains("SnippetModel") == true)
                {
                    SnippetModel snippet = ((FrameworkElement)sender).DataContext as SnippetModel;
                    if (snippet != null)
                    {
                        // ShowDialog blocks until the editor closes. Setting the main window as
                        // owner keeps the dialog above it.
                        SnippetEditorWindow diag = new SnippetEditorWindow(snippet);
                        diag.Owner = (Window)Globals.MainWindow;
                        diag.ShowDialog();
                    }
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// Finds the model shown at the very bottom of the list, which bottomGrid_Drop uses as its
        /// drop target. It returns null when only the two reserved sections exist.
        /// </summary>
        private object getLastRowDataContext()
        {
            if (Globals.ProjectData.Sections.Count > 2)
            {
                // Only the last top-level section is searched, and at most one level of child
                // sections below it. Tasks take precedence over a section's own snippets.
                SectionModel section = Globals.ProjectData.Sections[Globals.ProjectData.Sections.Count - 1];
                if (section.ChildSections.Count == 0)
                {
                    if (section.Tasks.Count == 0)
                    {
                        if (section.Snippets.Count == 0)
                        {
                            return section; //empty section containing no tasks or child sections
                        }
                        else
                        {
                            return section.Snippets[section.Snippets.Count - 1];
                        }
                    }
                    else
                    {
                        TaskModel task = section.Tasks[section.Tasks.Count - 1];
                        if (task.Snippets.Count == 0)
                        {
                            return task;
                        }
                        else
                        {
                            return task.Snippets[task.Snippets.Count - 1];
                        }
                    }
                }
                else
                {
                    // Example: if the last section's last child C has tasks and its last task T
                    // has three snippets, the result is T.Snippets[2]. If T had no snippets, the
                    // result would be T.
                    SectionModel childSection = section.ChildSections[section.ChildSections.Count - 1];
                    if (childSection.Tasks.Count == 0)
                    {
                        if (childSection.Snippets.Count == 0)
                        {
                            return childSection;
                        }
                        else
                        {
                            return childSection.Snippets[childSection.Snippets.Count - 1];
                        }
                    }
                    else
                    {
                        TaskModel task = childSection.Tasks[childSection.Tasks.Count - 1];
                        if (task.Snippets.Count == 0)
                        {
                            return task;
                        }
                        else
                        {
                            return task.Snippets[task.Snippets.Count - 1];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Handles a drop below the last row by moving the dragged row after the bottom-most model.
        /// There is no delete check here, so every drop on this grid is treated as a move.
        /// </summary>
        private void bottomGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                // A new, unparented element is made only to carry the target model as its
                // DataContext into moveRow.
                FrameworkElement lastrow = new FrameworkElement();
                lastrow.DataContext = getLastRowDataContext();
                moveRow(draggedRow, lastrow, "Bottom");
                droppedRowHeight = draggedRow.ActualHeight;
            }
            // The gap is collapsed whether or not a drag was in progress. resetRow does nothing
            // when targetRow is null.
            resetRow("Bottom");

            removeRowAdorners("");
            draggedRow = null;
        }

        /// <summary>
        /// Animates the target's margin from its current value to a new one over 250 ms to open or
        /// close a gap the height of a row. In every case the right margin ends at 0.
        /// </summary>
        private void animateMargin(System.Windows.FrameworkElement target, string action)
        {
            SplineThicknessKeyFrame skf1 = null;
            SplineThicknessKeyFrame skf2 = null;
            TimeSpan duration = TimeSpan.FromMilliseconds(250);


            Storyboard sb = new Storyboard();
            // Uses the live dragged row while a drag is in progress, and the height saved at the
            // last drop once the drag has ended.
            double height = 0;
            if (draggedRow != null)
            {
                height = draggedRow.ActualHeight;
            }
            else
            {
                height = droppedRowHeight;
            }
            switch (action)
            {
                case "Expand_Top":
                    skf1 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = TimeSpan.FromSeconds((double)0),
                        Value = new Thickness(target.Margin.Left, target.Margin.Top, 0, target.Margin.Bottom)
                    };
                    skf2 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = duration,
                        Value = new Thickness(target.Margin.Left, height, 0, 0)
                    };
                    break;
                case "Collapse_Top":
                    skf1 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = TimeSpan.FromSeconds((double)0),
                        Value = new Thickness(target.Margin.Left, target.Margin.Top, 0, target.Margin.Bottom)
                    };
                    skf2 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = duration,
                        Value = new Thickness(target.Margin.Left, 4, 0, 0)
                    };
                    break;
                case "Expand_Bottom":
                    skf1 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = TimeSpan.FromSeconds((double)0),
                        Value = new Thickness(target.Margin.Left, target.Margin.Top, 0, target.Margin.Bottom)
                    };
                    skf2 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = duration,
                        Value = new Thickness(target.Margin.Left, 4, 0, height)
                    };
                    break;
                case "Collapse_Bottom":
                    skf1 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = TimeSpan.FromSeconds((double)0),
                        Value = new Thickness(target.Margin.Left, target.Margin.Top, 0, target.Margin.Bottom)
                    };
                    skf2 = new SplineThicknessKeyFrame()
                    {
                        KeyTime = duration,
                        Value = new Thickness(target.Margin.Left, 4, 0, 0)
                    };
                    break;
            }
            ThicknessKeyFrameCollection frames = new ThicknessKeyFrameCollection();
            frames.Add(skf1);
            frames.Add(skf2);

            ThicknessAnimationUsingKeyFrames ta = new ThicknessAnimationUsingKeyFrames()
            {
                BeginTime = System.TimeSpan.FromSeconds(0d),
                KeyFrames = frames
            };
            // The animation targets MarginProperty directly on the element it was given.
            Storyboard.SetTarget(ta, target);
            Storyboard.SetTargetProperty(ta, new PropertyPath(MarginProperty));
            sb.Children.Add(ta);
            // The rows move during the animation, so the selection adorner is redrawn once the
            // animation completes.
            sb.Completed += new EventHandler(Sb_Completed);
            sb.Begin();
        }

        /// <summary>
        /// Redraws the selection adorner at the rows' final positions once a margin animation has
        /// finished.
        /// </summary>
        private void Sb_Completed(object sender, EventArgs e)
        {
            highlightOnlySelectedRow();
        }

        /// <summary>
        /// Closes the gap on targetRow on the side it was opened: "Top" or "Bottom". Any other
        /// value, or a null targetRow, does nothing.
        /// </summary>
        public void resetRow(string previous_position)
        {
            if (targetRow != null)
            {
                if (previous_position == "Top")
                {
                    animateMargin(targetRow, "Collapse_Top");
                }
                if (previous_position == "Bottom")
                {
                    animateMargin(targetRow, "Collapse_Bottom");
                }
            }
        }

        /// <summary>
        /// Handles a drop that lands on the parent grid and not on a row. It follows the same
        /// delete steps as Row_Drop, so a change to one handler needs the same change in the other.
        /// </summary>
        private void ParentGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
                droppedRowHeight = draggedRow.ActualHeight;

                if (delete)
                {
                    // Detached containers report {DisconnectedItem}, and such rows are skipped as
                    // in Row_Drop.
                    if (draggedRow.DataContext.ToString().Contains("{DisconnectedItem}") == false)
                    {
                        if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = draggedRow.DataContext as SectionModel;
                            //If there are any tasks or snippets associated with a section the system
                            //moves the snippets to the orphaned bin and the child tasks become
                            //the child tasks of the parent section
                            if (!confirmSectionRemoval(section))
                            {
                                delete = false;
                                draggedRow = null;
                                return;
                            }
                            if (section == selectedRow)//If the row being deleted is the selected section
                            {
                                selectedRow = null;//Empty the selected row object
                            }
                            // Index 2 is the first user section. Its tasks and child sections go
                            // into a new Orphaned section, because no earlier user section can
                            // take them.
                            if (Globals.ProjectData.Sections.Contains(section) && Globals.ProjectData.Sections.IndexOf(section) == 2)//The user is trying to delete a top level section
                            {
                                //All snippets in the section to be deleted are moved to the orphaned snippets section
                                foreach (SnippetModel snippet in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                                }
                                //Child tasks and sections are transformed into a section called "Orphaned"
                                if (section.ChildSections.Count > 0 || section.Tasks.Count > 0)
                                {
                                    SectionModel orphaned = new SectionModel()
                                    {
                                        Name = "Orphaned",
                                        Colour = "#FFFFFF9F",
                                        ChildSections = section.ChildSections,
                                        Tasks = section.Tasks
                                    };
                                    foreach (SectionModel childSection in orphaned.getDescendants(orphaned))
                                    {
                                        childSection.Colour = orphaned.Colour;//Update the colours of all child sections
                                    }
                                    // Placing the Orphaned section at 2 moves the deleted section
                                    // to index 3 until it is removed below.
                                    Globals.ProjectData.Sections.Insert(2, orphaned);
                                    selectedRow = orphaned;//It needs to be selected after the deletion of the top level section
                                }
                            }
                            else
                            {
                                foreach (SnippetModel snippet in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                                }
                                SectionModel parent;
                                if (Globals.ProjectData.Sections.Contains(section))//The deleted section is a top level section
                                {
                                    // Any other top-level section passes its content to the
                                    // section just above it, at index k-1.
                                    parent = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(section) - 1)];
                                    SectionModel belowparentSection;
                                    if (parent.ChildSections.Count > 0)
                                    {
                                        belowparentSection = parent.ChildSections[parent.ChildSections.Count - 1];
                                    }
                                    else
                                    {
                                        belowparentSection = parent;
                                    }
                                    // Tasks go to the last child section of that section before
                                    // the deleted section's own children are appended.
                                    foreach (TaskModel task in section.Tasks)//transfer orphaned tasks to the bottom subsection of the parent
                                    {
                                        belowparentSection.Tasks.Add(task);
                                    }
                                    foreach (SectionModel childSection in section.ChildSections)//transfer orphaned sections to the bottom of the parent as a sibling
                                    {
                                        childSection.Colour = parent.Colour;//Update the colour to match the parents colour
                                        parent.ChildSections.Add(childSection);
                                    }
                                }
                                else//The parent section had sections so the orphaned tasks can be added to the above section
                                {
                                    var part = section.getParent() as SectionModel;
                                    foreach (SectionModel childSection in section.ChildSections)//transfer orphaned sections to the bottom of the parent as a sibling
                                    {
                                        childSection.Colour = part.Colour;//Update the colour to match the parents colour
                                        part.ChildSections.Add(childSection);
                                    }
                                    SectionModel abovepartSection;
                                    // The tasks go to the sibling just above the deleted section,
                                    // or to the parent section when it was the first child.
                                    if (part.ChildSections.IndexOf(section) > 0)//Task can be moved to the sibling above the deleted section
                                    {
                                        abovepartSection = part.ChildSections[part.ChildSections.IndexOf(section) - 1];
                                    }
                                    else
                                    {
                                        abovepartSection = part;//Task can be moved to the parent
                                    }
                                    foreach (TaskModel task in section.Tasks)//transfer orphaned tasks to the bottom subsection of the parent
                                    {
                                        abovepartSection.Tasks.Add(task);
                                    }
                                }
                            }
                            //The section can now be removed from the parents list of child sections
                            var parentsSection = section.getParent();
                            if (parentsSection.ToString().Contains("SectionModel"))
                            {
                                (parentsSection as SectionModel).ChildSections.Remove(section);
                            }
                            if (parentsSection.ToString().Contains("ProjectDataModel"))
                            {
                                (parentsSection as ProjectDataModel).Sections.Remove(section);
                            }
                        }
                        if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                        {
                            TaskModel task = draggedRow.DataContext as TaskModel;
                            // The task's snippets go to the bin in Sections[0] before the task is
                            // removed.
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(snippet);//transfer the task's snippets to the orphaned snippets section
                            }
                            task.getParentSection().Tasks.Remove(task);
                        }
                        if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                        {
                            SnippetModel snippet = draggedRow.DataContext as SnippetModel;
                            var sourceRow = snippet.getParent();
                            var parent = snippet.getParent();
                            if (parent.ToString().Contains("SectionModel"))
                            {
                                // Removes the snippet's ID from the matching highlight before
                                // removing the snippet from its section.
                                foreach (HighlightModel highlight in snippet.GetSource().Highlights)
                                {
                                    if (highlight.HightlightID == snippet.HighlightID)
                                    {
                                        highlight.AssociatedSnippetGuids.Remove(snippet.SnippetID);//disconnect the deleted snippet from the related highlight
                                    }
                                }
                                (parent as SectionModel).Snippets.Remove(snippet);
                            }
                            if (parent.ToString().Contains("TaskModel"))
                            {
                                foreach (HighlightModel highlight in snippet.GetSource().Highlights)
                                {
                                    if (highlight.HightlightID == snippet.HighlightID)
                                    {
                                        highlight.AssociatedSnippetGuids.Remove(snippet.SnippetID);//disconnect the deleted snippet from the related highlight
                                    }
                                }
                                (parent as TaskModel).Snippets.Remove(snippet);
                            }
                        }
                        // Reset after a finished deletion, as in Row_Drop.
                        delete = false;
                    }
                }
                draggedRow = null;
            }
        }

        /// <summary>
        /// Filter for the sections collection view. It rejects items by how many it has seen, not
        /// by their content: starting from a filterItemIndex of 0, the first two items are rejected
        /// and every later one is accepted.
        /// </summary>
        private void SectionFilter(object sender, FilterEventArgs e)
        {
            if (filterItemIndex <= 1)
            {
                e.Accepted = false;
            }
            else
            {
                e.Accepted = true;
            }
            filterItemIndex++;
        }

        /// <summary>
        /// Hides the columns tagged HeaderCol2 and Col3 in the sender's subtree, and gives their
        /// width to HeaderCol1 and Col2.
        /// </summary>
        private void setAllowSnippets(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject)
            {
                displayColumn(((DependencyObject)sender), "HeaderCol2", "Col3", false, "HeaderCol1", "Col2");
            }
        }

        private void displayColumn(DependencyObject visualRoot, string columnHeaderTag, string columnIndexTag, bool display, string soleSizeInheritorHeaderTag, string soleSizeInheritorIndexTag)
        {
            // Depth first: all descendants are visited before the element itself, so every tagged
            // column in the subtree is toggled.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visualRoot); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(visualRoot, i);
                if (child != null)
                {
                    displayColumn(child, columnHeaderTag, columnIndexTag, display, soleSizeInheritorHeaderTag, soleSizeInheritorIndexTag);
                }
            }
            if (visualRoot is FrameworkElement)
            {
                if (((FrameworkElement)visualRoot).Tag != null)
                {
                    if (((FrameworkElement)visualRoot).Tag.ToString() == columnHeaderTag ||
                        ((FrameworkElement)visualRoot).Tag.ToString() == columnIndexTag)
                    {
                        var bindingExpression = ((FrameworkElement)visualRoot).GetBindingExpression(WidthProperty);
                        if (bindingExpression != null)
                        {
                            // Example: with a parameter of 0.3 and headerColumnCount 4, each of
                            // the other three header columns changes by 0.1.
                            double maxWidth = Convert.ToDouble(bindingExpression.ParentBinding.ConverterParameter.ToString(), CultureInfo.InvariantCulture);//Width of the column being toggled
                            double individualWidth = 0; //Width of an individual header column
                            if (((FrameworkElement)visualRoot).Tag.ToString() == columnHeaderTag)
                            {
                                // A count of 1 or less leaves individualWidth at 0, so the sibling
                                // columns keep their widths.
                                if (headerColumnCount > 1)
                                {
                                    individualWidth = maxWidth / (headerColumnCount - 1);

                                }
                            }
                            else if (((FrameworkElement)visualRoot).Tag.ToString() == columnIndexTag)
                            {
                                if (contentColumnCount > 1)
                                {
                                    individualWidth = maxWidth / (contentColumnCount - 1);

                                }
                            }
                            var parent = VisualTreeHelper.GetParent(visualRoot);
                            if ((parent as FrameworkElement).Name != "ProjectRowContent")//ProjectRowContent. ElementName=ContentViewer doesn't work hence why this hardcoded string is needed. Subsection level columns break if this if statement is removed.
                            {
                                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                                {
                                    if (VisualTreeHelper.GetChild(parent, i) != visualRoot)
                                    {
                                        var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                                        // A column already in updatedColumns is not adjusted
                                        // again, even if several toggled columns share its parent.
                                        if (!updatedColumns.Contains(child))
                                        {
                                            var bindingExpression2 = child.GetBindingExpression(WidthProperty);
                                            if (bindingExpression2 != null)
                                            {
                                                // With no sole inheritor given, every sibling takes
                                                // an equal share of the width. With one given, only
                                                // the siblings tagged with the inheritor tags gain
                                                // or lose the whole maxWidth.
                                                if (soleSizeInheritorHeaderTag == "" && soleSizeInheritorIndexTag == "")
                                                {
                                                    Binding b = bindingExpression2.ParentBinding;
                                                    double w = Convert.ToDouble(b.ConverterParameter.ToString(), CultureInfo.InvariantCulture);
                                                    // Showing a column takes width back from its
                                                    // siblings, and hiding it gives width to them.
                                                    if (display == true)
                                                    {
                                                        w = w - individualWidth;
                                                    }
                                                    else
                                                    {
                                                        w = w + individualWidth;
                                                    }
                                                    // WPF does not allow a binding to be changed once it
                                                    // is in use, so a new binding is built with the same
                                                    // path, mode, converter and element name. Only the
                                                    // width parameter differs.
                                                    Binding binding = new Binding();
                                                    binding.Path = b.Path;
                                                    binding.Mode = b.Mode;
                                                    binding.Converter = b.Converter;
                                                    binding.ElementName = b.ElementName;
                                                    binding.ConverterParameter = w;
                                                    child.SetBinding(WidthProperty, binding);
                                                    updatedColumns.Add(child);
                                                }
                                                else
                                                {
                                                    if (child.Tag.ToString() == soleSizeInheritorHeaderTag ||
                                                        child.Tag.ToString() == soleSizeInheritorIndexTag)
                                                    {

                                                        // The sole inheritor takes the whole toggled width.
                                                        // Example: with a parameter of 0.5 and a maxWidth of
                                                        // 0.3, hiding the column sets the inheritor to 0.8.
                                                        Binding b = bindingExpression2.ParentBinding;
                                                        double w = Convert.ToDouble(b.ConverterParameter.ToString(), CultureInfo.InvariantCulture);
                                                        if (display == true)
                                                        {
                                                            w = w - maxWidth;
                                                        }
                                                        else
                                                        {
                                                            w = w + maxWidth;
                                                        }
                                                        Binding binding = new Binding();
                                                        binding.Path = b.Path;
                                                        binding.Mode = b.Mode;
                                                        binding.Converter = b.Converter;
                                                        binding.ElementName = b.ElementName;
                                                        binding.ConverterParameter = w;
                                                        child.SetBinding(WidthProperty, binding);
                                                        updatedColumns.Add(child);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Visibility changes only for tagged columns that have a width
                            // binding. Tagged columns without one are left as they are.
                            if (display == true)
                            {
                                ((FrameworkElement)visualRoot).Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ((FrameworkElement)visualRoot).Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Binds the items control to the validSections resource. It then selects the first user
        /// section, Sections[2], so a row is marked as selected from the start.
        /// </summary>
        private void SectionItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            Binding binding = new Binding();
            binding.Source = this.Resources["validSections"];
            ((ItemsControl)sender).SetBinding(ItemsControl.ItemsSourceProperty, binding);
            // Queued at ContextIdle so it runs after higher-priority work such as layout, when the
            // row containers exist for getRow to find.
            Dispatcher.Invoke(() =>
            {
                if (Globals.ProjectData.Sections.Count > 2)
                {
                    selectedRow = Globals.ProjectData.Sections[2];
                    highlightOnlySelectedRow();
                }
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Colours a task row with the colour of its section. It walks up the visual tree to the
        /// element named SectionTasksItemControl and reads the section from that element's
        /// DataContext.
        /// </summary>
        private void SetTaskBackground(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = VisualTreeHelper.GetParent((sender as DependencyObject));
            while (parent != null && ((FrameworkElement)parent).Name != "SectionTasksItemControl")
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            // If no such ancestor is found, the background is left as it is.
            if (parent != null)
            {
                (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString((((FrameworkElement)parent).DataContext as SectionModel).Colour);
            }
        }

        /// <summary>
        /// Colours a snippet row from the SnippetItemControl above it. A snippet under a section
        /// uses that section's colour, and a snippet under a task uses the colour of the task's
        /// parent section.
        /// </summary>
        private void SetSnippetBackground(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = VisualTreeHelper.GetParent((sender as DependencyObject));
            while (parent != null && ((FrameworkElement)parent).Name != "SnippetItemControl")
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent != null)
            {
                if (((FrameworkElement)parent).DataContext.ToString().Contains("SectionModel"))
                {
                    (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString((((FrameworkElement)parent).DataContext as SectionModel).Colour);
                }
                if (((FrameworkElement)parent).DataContext.ToString().Contains("TaskModel"))
                {
                    SectionModel section = (((FrameworkElement)parent).DataContext as TaskModel).getParentSection();
                    (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(section.Colour);
                }
            }
        }

        /// <summary>
        /// Asks the snippet to refresh its metadata state each time its indicator border is loaded.
        /// </summary>
        private void SnippetIndicatorsLoaded(object sender, RoutedEventArgs e)
        {
            ((SnippetModel)((Border)sender).DataContext).updateMetaDataComplete();
        }

        /// <summary>
        /// Binds the sender TextBox to the project as a whole, not to the row item it would
        /// otherwise inherit.
        /// </summary>
        private void setProjectAsDataContext(object sender, RoutedEventArgs e)
        {
            (sender as TextBox).DataContext = Globals.ProjectData;
        }

        /// <summary>
        /// Applies the NestedSubsections setting to every nested subsection element registered so
        /// far.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement nestedSubsection in nestedSubsectionsList)
            {
                if (NestedSubsections == true)
                {
                    nestedSubsection.Visibility = Visibility.Visible;
                }
                else
                {
                    nestedSubsection.Visibility = Visibility.Collapsed;
                }
            }

        }

        /// <summary>
        /// Registers each nested subsection as it loads, so that CheckBox_Checked can toggle it
        /// later. Hidden at once when the setting is off.
        /// </summary>
        private void NestedSubsection_Loaded(object sender, RoutedEventArgs e)
        {
            nestedSubsectionsList.Add(sender as FrameworkElement);
            if (NestedSubsections == false)
            {
                (sender as FrameworkElement).Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Appends a new section with the next colour from the project. The section goes at the
        /// end, after the two reserved entries at indexes 0 and 1.
        /// </summary>
        private void AddNewSection(object sender, RoutedEventArgs e)
        {
            SectionModel section = new SectionModel()
            {
                Name = "My first Section",
                Colour = Globals.ProjectData.getNewColour().ToString()
            };
            Globals.ProjectData.Sections.Add(section);
        }
        /// <summary>
        /// Redraws the selection adorner for selectedRow. It does nothing more when the selection
        /// is not valid or has no visible row container.
        /// </summary>
        public void highlightOnlySelectedRow()
        {
            // Removes the previous selection adorner first, so at most one is added per call.
            removeSelectedRowAdorners("selectionAdorner");
            if (isSelectedRowValid())
            {
                var lcRow = getRow(selectedRow);
                if (lcRow != null)
                {
                    // Runs at ContextIdle so the row has been laid out before its position is
                    // measured.
                    Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Gives the row's top-left corner relative to contentContainer. The
                            // adorner is placed on the container at that offset, not on the row
                            // itself.
                            Point relativeLocation = lcRow.TransformToAncestor(contentContainer).Transform(new Point(0, 0));
                            AdornerLayer al = AdornerLayer.GetAdornerLayer(contentContainer);
                            rowReview_SelectionAdorner sa = new rowReview_SelectionAdorner(((FrameworkElement)contentContainer), lcRow, relativeLocation, selectedRow);
                            sa.Name = "selectionAdorner";
                            if (al != null)
                            {
                                al.Add(sa);
                            }
                            // The layer and the adorned element are recorded in matching lists so
                            // that removeSelectedRowAdorners can find the adorner again.
                            AdornerLayers_SelectedRows.Add(al);
                            AdornedItems_SelectedRows.Add(((FrameworkElement)contentContainer));
                        }
                        catch (System.InvalidOperationException ex)
                        {
                            // TransformToAncestor throws InvalidOperationException when the row is
                            // not inside contentContainer. In that case nothing is drawn and the
                            // message is written to the console.
                            System.Console.WriteLine(ex.Message);
                        }

                    }, System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }

        }
        /// <summary>
        /// Removes adorners from each recorded layer and element pair: those with the given name,
        /// or all of them when the name is empty.
        /// </summary>
        public void removeSelectedRowAdorners(string adornerName)
        {
            for (int i = 0; i < AdornerLayers_SelectedRows.Count; i++)
            {
                var adl = AdornerLayers_SelectedRows[i];
                for (int ii = 0; ii < AdornedItems_SelectedRows.Count; ii++)
                {
                    var ad = AdornedItems_SelectedRows[ii];
                    Adorner[] adorners = adl.GetAdorners(ad);
                    if (adorners != null)
                    {
                        foreach (Adorner a in adorners)
                        {
                            if (adornerName == "")
                            {
                                adl.Remove(a);
                            }
                            else
                            {
                                if (a.Name == adornerName)
                                {
                                    adl.Remove(a);
                                }
                            }
                        }
                        // GetAdorners returns null once an element has no adorners left. At that
                        // point the layer and element entries are dropped from their lists.
                        adorners = adl.GetAdorners(ad);
                        if (adorners == null)
                        {
                            AdornerLayers_SelectedRows.RemoveAt(i);
                            AdornedItems_SelectedRows.RemoveAt(ii);
                        }
                    }
                }
            }
        }
    }
}
