/*
 * Handles mouse and drag-and-drop interaction for the rows of the project structure table, plus
 * column width redistribution and a few Loaded-event bindings. Moving over a row with the left
 * button pressed starts a WPF drag with that row as draggedRow. DragOver then picks targetRow and
 * whether the drop lands above or below it, and opens a gap there with a margin animation. The
 * drop handlers either delete the dragged section, task or snippet when the delete flag is set, or
 * hand placement to moveRow. The drag state (draggedRow, targetRow, targetRowRelativePosition,
 * droppedRowHeight, delete) is shared by all these handlers. Top-level sections from index 2 on
 * form the visible structure, and Sections[0] collects the snippets of deleted items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Threading;
using WritingHelper.Models;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;
using System.Windows.Input.StylusPlugIns;
using System.Drawing;
using Point = System.Windows.Point;
using DataFormat = System.Windows.DataFormat;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using System.Linq;
using System.IO;
using Newtonsoft.Json;

namespace WritingHelper.Views
{
    public partial class TableStructureControl : UserControl
    {


        /// <summary>
        /// Runs on every pointer move over a row. With the left button held it starts a drag.
        /// Without it, it shows the row's menu adorner at the pointer.
        /// </summary>
        private void Row_MouseMove(object sender, MouseEventArgs e)
        {
            // Elements that were made hit-test invisible elsewhere get hit testing back on the
            // next move, and the list is emptied so each element is restored only once.
            if (hitDisabled.Count > 0)
            {
                foreach (UIElement el in hitDisabled)
                {
                    el.IsHitTestVisible = true;
                }
                hitDisabled.Clear();
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only when no text box is being edited and no drag is already in
                // progress. This keeps text selection inside a cell from turning into a row drag,
                // and stops repeated move events from starting a second drag.
                if (clickedTextBox == null && draggedRow == null)
                {
                    // The row's height is recorded before the drag begins. draggedRow must be set
                    // before the ghost adorner is applied and before DoDragDrop runs, because the
                    // DragOver and Drop handlers read it while the drag is active.
                    initialHeight = (sender as FrameworkElement).ActualHeight;
                    draggedRow = sender as FrameworkElement;
                    Point p = e.GetPosition(parentGrid);
                    removeRowAdorners("");
                    applyGhostAdorner(parentGrid, draggedRow, p);
                    try
                    {
                        // DoDragDrop blocks until the drag ends. Any code after it in this lambda
                        // therefore runs only after the drop, or after the drag is cancelled.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DragDropEffects result = DragDrop.DoDragDrop(sender as DependencyObject, sender as DependencyObject, DragDropEffects.Move | DragDropEffects.Copy);
                            // None means no drop target accepted the data, for example when the
                            // drag is cancelled with Escape or released outside the control. In
                            // that case the gap and adorners are cleaned up here instead of in a
                            // drop handler.
                            if (result == DragDropEffects.None)
                            {
                                // The drop handlers set draggedRow to null when they finish. This
                                // check keeps cleanup from running a second time, and from reading
                                // ActualHeight on a null row.
                                if (draggedRow != null)
                                {
                                    resetRow(targetRowRelativePosition);
                                    removeRowAdorners("");
                                    // The dropped row's height is kept so that later margin
                                    // animations, which run after draggedRow is cleared, can still
                                    // size the gap.
                                    droppedRowHeight = draggedRow.ActualHeight;
                                    draggedRow = null;
                                }
                            }
                        }, DispatcherPriority.ApplicationIdle);
                    }
                    catch (InvalidOperationException)
                    {
                        // If the drag cannot start or fails with InvalidOperationException, the
                        // same cleanup runs so draggedRow does not stay set. A row left set would
                        // block every later drag, because of the draggedRow == null check above.
                        if (draggedRow != null)
                        {
                            resetRow(targetRowRelativePosition);
                            removeRowAdorners("");
                            droppedRowHeight = draggedRow.ActualHeight;
                            draggedRow = null;
                        }
                    }
                }
            }
            else
            {
                // With no button pressed, adorners from any other row are removed first, so only
                // the row under the pointer shows a menu.
                removeRowAdorners("");
                applyMenuAdorner(sender as FrameworkElement, e.GetPosition(sender as FrameworkElement));
            }
            // Leaving the event unhandled lets it keep routing to parent elements.
            e.Handled = false;
        }

        /// <summary>
        /// Called repeatedly while a drag passes over a row. It moves the drop indicator to the
        /// current row and to its upper or lower half.
        /// </summary>
        private void Row_DragOver(object sender, DragEventArgs e)
        {
            // No drop preview is shown while a text box is being edited.
            if (clickedTextBox != null)
            {
                return;
            }
            // The gap opened on the previously targeted row is closed first, using the position
            // stored on the last call. This ensures only one row is expanded at a time.
            if (targetRow != null)
            {
                resetRow(targetRowRelativePosition);
            }
            targetRow = sender as FrameworkElement;
            // The position is measured relative to the target row. For a row 40 high, p.Y = 15 is
            // below the midpoint of 20 and gives "Top", while p.Y = 25 gives "Bottom".
            Point p = e.GetPosition(targetRow);
            if (draggedRow != null)
            {
                if (p.Y < targetRow.ActualHeight / 2)
                {
                    targetRowRelativePosition = "Top";
                    // The gap only opens where isValidDrop allows the move. The row adorner is
                    // still applied whether or not the drop is valid.
                    if (isValidDrop(draggedRow, targetRow, "Top") == true)
                    {
                        animateMargin(targetRow, "Expand_Top");
                    }
                    applyRowAdorner(targetRow, e);
                }
                else
                {
                    // targetRowRelativePosition is stored so that resetRow, called later from the
                    // drop, cancel and next-DragOver paths, knows which margin to collapse.
                    targetRowRelativePosition = "Bottom";
                    if (isValidDrop(draggedRow, targetRow, "Bottom") == true)
                    {
                        animateMargin(targetRow, "Expand_Bottom");
                    }
                    applyRowAdorner(targetRow, e);
                }
            }
        }

        /// <summary>
        /// Removes the dragged item from the project model when a drag ends on a row with the
        /// delete flag set. Without the flag, it only clears the drag visuals and state.
        /// </summary>
        private void Row_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
                droppedRowHeight = draggedRow.ActualHeight;
                // delete is set outside these handlers. It turns a drop into a removal of the
                // dragged item instead of a move.
                if (delete == true)
                {
                    // WPF gives a container whose item was removed from its collection the
                    // sentinel DataContext whose text is "{DisconnectedItem}". Such rows have no
                    // model object left to delete.
                    if (!draggedRow.DataContext.ToString().Contains("{DisconnectedItem}"))
                    {
                        // The kind of row is chosen by looking for the model type name in the
                        // DataContext's ToString text. Only the branch for the matching type does
                        // anything.
                        if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = draggedRow.DataContext as SectionModel;
                            // If the user declines, the delete flag and draggedRow are cleared and
                            // the method returns.
                            if (!confirmSectionRemoval(section))
                            {
                                delete = false;
                                draggedRow = null;
                                return;
                            }

                            // If the deleted section was selected, the selection is dropped so
                            // nothing keeps pointing at a removed section.
                            if (section == selectedRow)
                            {
                                selectedRow = null;
                            }

                            // Index 2 is the first visible top-level section, so there is no
                            // earlier visible section to take over its contents. Its snippets go
                            // to Sections[0].
                            if (Globals.ProjectData.Sections.Contains(section) && Globals.ProjectData.Sections.IndexOf(section) == 2)
                            {
                                foreach (SnippetModel sn in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(sn);
                                }

                                // A new section is only needed when there is something to hand
                                // over. A first section with neither child sections nor tasks is
                                // simply removed below.
                                if (section.ChildSections.Count > 0 || section.Tasks.Count > 0)
                                {
                                    // The new "Orphaned" section takes the deleted section's
                                    // ChildSections and Tasks collections themselves, not copies.
                                    // Removing the old section afterwards leaves that content
                                    // attached to the new one.
                                    SectionModel orphanedSection = new SectionModel
                                    {
                                        Name = "Orphaned",
                                        Colour = "#FFFFFF9F",
                                        ChildSections = section.ChildSections,
                                        Tasks = section.Tasks
                                    };

                                    // Every descendant is recoloured to the orphaned section's
                                    // colour, so all nested rows share it.
                                    foreach (SectionModel s in orphanedSection.getDescendants(orphanedSection))
                                    {
                                        s.Colour = orphanedSection.Colour;
                                    }
                                    

                                    // The new section is inserted at index 2, which pushes the
                                    // deleted section to index 3 before it is removed below. The
                                    // orphaned section then becomes the first visible section and
                                    // is selected.
                                    Globals.ProjectData.Sections.Insert(2,orphanedSection);
                                    selectedRow = orphanedSection;
                                    highlightOnlySelectedRow();

                                    if (inSnippetsTab == true)
                                    {
                                        updateSnippetPanel(false);
                                    }
                                }

                            }
                            else
                            {
                                // A top-level section after index 2, or any subsection, hands its
                                // snippets to Sections[0] first.
                                foreach (SnippetModel sn in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(sn);
                                }

                                if (Globals.ProjectData.Sections.Contains(section))
                                {
                                    // Tasks go to the last child of the preceding top-level
                                    // section, or to that section if it has no children. Child
                                    // sections are appended to the preceding section and take its
                                    // colour. For example, deleting D in [S0, S1, C, D], where C
                                    // has subsections [x, y], sends D's tasks to y and adds D's
                                    // subsections after y.
                                    SectionModel previous_section = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) - 1];
                                    SectionModel last_subsection;

                                    if (previous_section.ChildSections.Count > 0)
                                    {
                                        last_subsection = previous_section.ChildSections[previous_section.ChildSections.Count - 1];
                                    }
                                    else
                                    {
                                        last_subsection = previous_section;
                                    }

                                    foreach (TaskModel t in section.Tasks)
                                    {
                                        last_subsection.Tasks.Add(t);
                                    }

                                    foreach (SectionModel subsection in section.ChildSections)
                                    {
                                        subsection.Colour = previous_section.Colour;
                                        previous_section.ChildSections.Add(subsection);
                                    }
                                }
                                else
                                {
                                    // A subsection's tasks go to its preceding sibling, or to its
                                    // parent when it is the first child, and its own child sections
                                    // follow them there.
                                    SectionModel parent_section = section.getParent() as SectionModel;
                                    // For example, deleting the second child b of a parent with
                                    // children [a, b, c] moves b's tasks and children into a,
                                    // while deleting a moves them into the parent.
                                    SectionModel backup_section;
                                    if (parent_section.ChildSections.IndexOf(section) > 0)
                                    {
                                        backup_section = parent_section.ChildSections[parent_section.ChildSections.IndexOf(section) - 1];
                                    }
                                    else
                                    {
                                        backup_section = parent_section;
                                    }
                                    foreach (TaskModel t in section.Tasks)
                                    {
                                        backup_section.Tasks.Add(t);
                                    }
                                    foreach (SectionModel child in section.ChildSections)
                                    {
                                        child.Colour = backup_section.Colour;
                                        backup_section.ChildSections.Add(child);
                                    }
                                }
                            }
                            // The section is removed from whichever owner getParent reports: a
                            // parent section's ChildSections or the project's top-level Sections.
                            var parent = section.getParent();

                            if (parent.ToString().Contains("SectionModel"))
                            {
                                (parent as SectionModel).ChildSections.Remove(section);
                            }
                            if (parent.ToString().Contains("ProjectDataModel"))
                            {
                                (parent as ProjectDataModel).Sections.Remove(section);
                            }
                        }

                        // A deleted task's snippets are kept by moving them into Sections[0]
                        // before the task is removed from its parent section.
                        if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                        {
                            TaskModel t = draggedRow.DataContext as TaskModel;
                            foreach (SnippetModel sn in t.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(sn);
                            }
                            t.getParentSection().Tasks.Remove(t);
                        }

                        // Deleting a snippet also clears it from the snippets tab selection, from
                        // matching highlights, and from its owning section or task.
                        if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                        {
                            SnippetModel sn = draggedRow.DataContext as SnippetModel;
                            // In the snippets tab, the logical tree is walked up to the enclosing
                            // SnippetsTabControl. If the deleted snippet is the one shown there,
                            // that control's selection is cleared.
                            if (inSnippetsTab == true)
                            {
                                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                                while(parent != null && !parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                                {
                                    parent = LogicalTreeHelper.GetParent(parent);
                                }

                                if (parent != null)
                                {
                                    if (sn == (parent as SnippetsTabControl).selectedSnippet)
                                    {
                                        (parent as SnippetsTabControl).updateSelectedSnippet(null, true);
                                    }
                                }
                            }
                            sn.getParent();
                            var parent1 = sn.getParent();
                            if (parent1.ToString().Contains("SectionModel"))
                            {
                                // Each highlight in the snippet's source whose HightlightID
                                // matches the snippet's HighlightID drops this snippet's
                                // SnippetID, so no highlight stays linked to a deleted snippet.
                                foreach (HighlightModel h in sn.GetSource().Highlights)
                                {
                                    if (h.HightlightID == sn.HighlightID)
                                    {
                                        h.AssociatedSnippetGuids.Remove(sn.SnippetID);
                                    }
                                }
                                (parent1 as SectionModel).Snippets.Remove(sn);
                            }
                            if (parent1.ToString().Contains("TaskModel"))
                            {
                                foreach (HighlightModel h in sn.GetSource().Highlights)
                                {
                                    if (h.HightlightID == sn.HighlightID)
                                    {
                                        h.AssociatedSnippetGuids.Remove(sn.SnippetID);
                                    }
                                }
                                (parent1 as TaskModel).Snippets.Remove(sn);
                            }
                        }
                    }
                    // The flag is reset only after a deletion attempt, so the next drop is a
                    // normal one unless delete is set again.
                    delete = false;
                }
                draggedRow = null;
            }
        }

        /// <summary>
        /// Selects the clicked row and refreshes the highlighting. In the snippets tab it also
        /// updates the snippet panel and counts clicks on snippets.
        /// </summary>
        private void Row_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (inSnippetsTab == true)
            {
                selectedRow = (sender as FrameworkElement).DataContext;
                removeHighlighting();
                highlightSelectedRow();
                updateSnippetPanel(true);
                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    // The count restarts when it has reached 2 or a different snippet is clicked,
                    // and only left clicks add to it. Clicking snippet A three times gives 1, 2,
                    // then back to 1. Clicking A and then B gives 1 and then 1.
                    if (snippetClickCount == 2 || ClickCountSnippet != selectedRow)
                    {
                        ClickCountSnippet = selectedRow;
                        snippetClickCount = 0;
                    }

                    if (e.ChangedButton == MouseButton.Left)
                    {
                        snippetClickCount += 1;
                    }

                    // Focus moves to rewording and citing only for snippets that are not quotes
                    // and have not been reworded yet.
                    if ((selectedRow as SnippetModel).IsQuote == false)
                    {
                        if ((selectedRow as SnippetModel).HasBeenReworded == false)
                        {
                            moveFocusToRewordingAndCiting();
                        }
                    }
                }
            }
            else
            {
                selectedRow = (sender as FrameworkElement).DataContext;
                removeHighlighting();
                highlightSelectedRow();
            }
            // The event is left unhandled so it keeps routing after selection.
            e.Handled = false;
        }

        /// <summary>
        /// Finds the data item shown as the bottom row by following the last top-level section. It
        /// descends at most one level into subsections, then into the last task, then into the last
        /// snippet.
        /// </summary>
        private object getLastRowDataContext()
        {
            // With two or fewer top-level sections there is nothing at index 2 or after, so no
            // visible row exists and null is returned.
            if (Globals.ProjectData.Sections.Count <= 2)
            {
                return null;
            }
            SectionModel last_section = Globals.ProjectData.Sections[Globals.ProjectData.Sections.Count - 1];
            // A section's own snippets are returned only when it has no tasks; otherwise the last
            // task and its snippets decide. For example, a last section with tasks [t1, t2], where
            // t2 holds snippets [s1, s2], gives s2. If t2 has no snippets, t2 is returned.
            if (last_section.ChildSections.Count == 0)
            {
                if(last_section.Tasks.Count == 0)
                {
                    if(last_section.Snippets.Count == 0)
                    {
                        return last_section;
                    }
                    else
                    {
                        return last_section.Snippets[last_section.Snippets.Count - 1];
                    }
                }
                else
                {
                    TaskModel last_task = last_section.Tasks[last_section.Tasks.Count - 1];
                    if(last_task.Snippets.Count == 0)
                    {
                        return last_task;
                    }
                    else
                    {
                        return last_task.Snippets[last_task.Snippets.Count - 1];
                    }
                }
            }
            else
            {
                // Only the last direct child section is examined. Deeper nesting below it is not
                // followed.
                SectionModel last_subsection = last_section.ChildSections[last_section.ChildSections.Count - 1];
                if (last_subsection.Tasks.Count == 0)
                {
                    if (last_subsection.Snippets.Count == 0)
                    {
                        return last_subsection;
                    }
                    else
                    {
                        return last_subsection.Snippets[last_subsection.Snippets.Count - 1];
                    }
                }
                else
                {
                    TaskModel last_task = last_subsection.Tasks[last_subsection.Tasks.Count - 1];
                    if (last_task.Snippets.Count == 0)
                    {
                        return last_task;
                    }
                    else
                    {
                        return last_task.Snippets[last_task.Snippets.Count - 1];
                    }
                }
            }
        }

        /// <summary>
        /// A drop on the empty area under the table places the dragged row after the current bottom
        /// row.
        /// </summary>
        private void bottomGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                // moveRow takes a FrameworkElement target, so a bare element is created to carry
                // the bottom row's data item as its DataContext.
                var relative_target = new FrameworkElement();
                relative_target.DataContext = getLastRowDataContext();
                moveRow(draggedRow, relative_target, "Bottom");
                droppedRowHeight = draggedRow.ActualHeight;
            }
            // Cleanup runs whether or not a drag was active, so a drop without a drag still clears
            // leftover gaps and adorners.
            resetRow("Bottom");
            removeRowAdorners("");
            draggedRow = null;
        }

        /// <summary>
        /// A drop on the header places the dragged row above Sections[2], the first visible
        /// section. When there are no visible sections, only the cleanup runs.
        /// </summary>
        private void structureHeader_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null && Globals.ProjectData.Sections.Count > 2)
            {
                var relative_target = new FrameworkElement();
                relative_target.DataContext = Globals.ProjectData.Sections[2];
                moveRow(draggedRow, relative_target, "Top");
                droppedRowHeight = draggedRow.ActualHeight;
            }
            resetRow("Top");
            removeRowAdorners("");
            draggedRow = null;
        }


        /// <summary>
        /// Animates the target row's Margin over 250 ms from its current value to a gap-open or
        /// gap-closed value. Callers in this partial class pass the four actions handled by the
        /// switch.
        /// </summary>
        private void animateMargin(FrameworkElement target, string action)
        {
            SplineThicknessKeyFrame keyFrame = null;
            SplineThicknessKeyFrame keyFrame1 = null;
            TimeSpan animationDuration = TimeSpan.FromMilliseconds(250);
            var storyboard = new Storyboard();
            double height;
            // During a drag the gap matches the dragged row's height. After a drop, draggedRow is
            // null and the height stored at drop time is used.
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
                // Opens a gap above the row equal to the row height, with zero bottom margin. A
                // 36-high dragged row animates to Thickness(0, 36, 0, 0).
                case "Expand_Top":
                    keyFrame = new SplineThicknessKeyFrame
                    {
                        KeyTime = TimeSpan.FromSeconds(0),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    keyFrame1 = new SplineThicknessKeyFrame
                    {
                        KeyTime = animationDuration,
                        Value = new Thickness(0, height, 0, 0)
                    };
                    break;

                // Both collapse actions return to the resting margin of 4 on top and 0 elsewhere.
                case "Collapse_Top":
                    keyFrame = new SplineThicknessKeyFrame
                    {
                        KeyTime = TimeSpan.FromSeconds(0),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    keyFrame1 = new SplineThicknessKeyFrame
                    {
                        KeyTime = animationDuration,
                        Value = new Thickness(0, 4, 0, 0)
                    };
                    break;

                // Opens a gap below the row while keeping the resting top margin of 4. A 36-high
                // row animates to Thickness(0, 4, 0, 36).
                case "Expand_Bottom":
                    keyFrame = new SplineThicknessKeyFrame
                    {
                        KeyTime = TimeSpan.FromSeconds(0),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    keyFrame1 = new SplineThicknessKeyFrame
                    {
                        KeyTime = animationDuration,
                        Value = new Thickness(0, 4, 0, height)
                    };
                    break;

                case "Collapse_Bottom":
                    keyFrame = new SplineThicknessKeyFrame
                    {
                        KeyTime = TimeSpan.FromSeconds(0),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    keyFrame1 = new SplineThicknessKeyFrame
                    {
                        KeyTime = animationDuration,
                        Value = new Thickness(0, 4, 0, 0)
                    };
                    break;
            }

            // Two key frames run from the current margin at time 0 to the end value at 250 ms.
            // SplineThicknessKeyFrame with its default KeySpline interpolates linearly.
            ThicknessKeyFrameCollection frames = new ThicknessKeyFrameCollection();
            frames.Add(keyFrame);
            frames.Add(keyFrame1);

            ThicknessAnimationUsingKeyFrames gridMovementAnimation = new ThicknessAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromSeconds(0),
                KeyFrames = frames
            };

            Storyboard.SetTarget(gridMovementAnimation, target);
            Storyboard.SetTargetProperty(gridMovementAnimation, new PropertyPath(FrameworkElement.MarginProperty));

            storyboard.Children.Add(gridMovementAnimation);
            // A Storyboard's default FillBehavior of HoldEnd keeps the final margin after the
            // animation ends. The next animation's starting frame reads that animated value from
            // target.Margin.
            storyboard.Begin();
        }

        /// <summary>
        /// Closes the gap on the current targetRow according to where it was opened. Any other
        /// string, including "", leaves the row unchanged.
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
        /// Handles a drop anywhere on the parent grid with the same deletion logic as Row_Drop.
        /// When no row is being dragged, it only clears any leftover gap and adorners.
        /// </summary>
        private void ParentGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
                droppedRowHeight = draggedRow.ActualHeight;
                if (delete == true)
                {
                    if (!draggedRow.DataContext.ToString().Contains("{DisconnectedItem}"))
                    {
                        if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = draggedRow.DataContext as SectionModel;
                            // Declining the section removal leaves the model untouched and ends
                            // the drag, with the delete flag reset.
                            if (!confirmSectionRemoval(section))
                            {
                                delete = false;
                                draggedRow = null;
                                return;
                            }

                            if (section == selectedRow)
                            {
                                selectedRow = null;
                            }

                            // Removing the first visible section moves its snippets to
                            // Sections[0]. Its child sections and tasks go into a new "Orphaned"
                            // section inserted at index 2, ahead of the section being removed.
                            if (Globals.ProjectData.Sections.Contains(section) && Globals.ProjectData.Sections.IndexOf(section) == 2)
                            {
                                foreach(SnippetModel sn in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(sn);
                                }

                                if (section.ChildSections.Count > 0 || section.Tasks.Count > 0)
                                {
                                    SectionModel orphanedSection = new SectionModel
                                    {
                                        Name = "Orphaned",
                                        Colour = "#FFFFFF9F",
                                        ChildSections = section.ChildSections,
                                        Tasks = section.Tasks
                                    };

                                    foreach (SectionModel s in orphanedSection.getDescendants(orphanedSection))
                                    {
                                        s.Colour = orphanedSection.Colour;
                                    }


                                    // The orphaned section is selected and is the only highlighted
                                    // row. The snippet panel is refreshed when this control is
                                    // shown in the snippets tab.
                                    Globals.ProjectData.Sections.Insert(2, orphanedSection);
                                    selectedRow = orphanedSection;
                                    highlightOnlySelectedRow();

                                    if (inSnippetsTab == true)
                                    {
                                        updateSnippetPanel(false);
                                    }
                                }

                            }
                            else
                            {
                                foreach (SnippetModel sn in section.Snippets)
                                {
                                    Globals.ProjectData.Sections[0].Snippets.Add(sn);
                                }

                                if (Globals.ProjectData.Sections.Contains(section))
                                {
                                    // The preceding top-level section takes over the tasks, in its
                                    // last child if it has one, and the child sections, which take
                                    // its colour.
                                    SectionModel previous_section = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) - 1];
                                    SectionModel last_subsection;

                                    if (previous_section.ChildSections.Count > 0)
                                    {
                                        last_subsection = previous_section.ChildSections[previous_section.ChildSections.Count - 1];
                                    }
                                    else
                                    {
                                        last_subsection = previous_section;
                                    }

                                    foreach(TaskModel t in section.Tasks)
                                    {
                                        last_subsection.Tasks.Add(t);
                                    }

                                    foreach (SectionModel subsection in section.ChildSections)
                                    {
                                        subsection.Colour = previous_section.Colour;
                                        previous_section.ChildSections.Add(subsection);
                                    }
                                }
                                else
                                {
                                    // A subsection passes its tasks and children to its previous
                                    // sibling, or to its parent when it is the first child.
                                    SectionModel parent_section = section.getParent() as SectionModel;
                                    SectionModel backup_section;
                                    if (parent_section.ChildSections.IndexOf(section) > 0)
                                    {
                                        backup_section = parent_section.ChildSections[parent_section.ChildSections.IndexOf(section) - 1];
                                    }
                                    else
                                    {
                                        backup_section = parent_section;
                                    }
                                    foreach (TaskModel t in section.Tasks)
                                    {
                                        backup_section.Tasks.Add(t);
                                    }
                                    foreach (SectionModel child in section.ChildSections)
                                    {
                                        child.Colour = backup_section.Colour;
                                        backup_section.ChildSections.Add(child);
                                    }
                                }
                            }
                            var parent = section.getParent();

                            if (parent.ToString().Contains("SectionModel"))
                            {
                                (parent as SectionModel).ChildSections.Remove(section);
                            }
                            if (parent.ToString().Contains("ProjectDataModel"))
                            {
                                (parent as ProjectDataModel).Sections.Remove(section);
                            }
                        }

                        // A task's snippets move to Sections[0] before the task is removed from
                        // its parent section.
                        if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                        {
                            TaskModel t = draggedRow.DataContext as TaskModel;
                            foreach (SnippetModel sn in t.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(sn);
                            }
                            t.getParentSection().Tasks.Remove(t);
                        }

                        if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                        {
                            // The snippet is cleared from the snippets tab selection and from
                            // matching highlights before it is removed from its owning section or
                            // task.
                            SnippetModel sn = draggedRow.DataContext as SnippetModel;
                            if (inSnippetsTab == true)
                            {
                                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                                while (parent != null && !parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                                {
                                    parent = LogicalTreeHelper.GetParent(parent);
                                }

                                if (parent != null)
                                {
                                    if (sn == (parent as SnippetsTabControl).selectedSnippet)
                                    {
                                        (parent as SnippetsTabControl).updateSelectedSnippet(null, true);
                                    }
                                }
                            }
                            sn.getParent();
                            var parent1 = sn.getParent();
                            if (parent1.ToString().Contains("SectionModel"))
                            {
                                foreach (HighlightModel h in sn.GetSource().Highlights)
                                {
                                    if (h.HightlightID == sn.HighlightID)
                                    {
                                        h.AssociatedSnippetGuids.Remove(sn.SnippetID);
                                    }
                                }
                                (parent1 as SectionModel).Snippets.Remove(sn);
                            }
                            if (parent1.ToString().Contains("TaskModel"))
                            {
                                foreach (HighlightModel h in sn.GetSource().Highlights)
                                {
                                    if (h.HightlightID == sn.HighlightID)
                                    {
                                        h.AssociatedSnippetGuids.Remove(sn.SnippetID);
                                    }
                                }
                                (parent1 as TaskModel).Snippets.Remove(sn);
                            }
                        }
                    }
                    // The delete flag is cleared after the attempt, and draggedRow is cleared so
                    // the next move can start a new drag.
                    delete = false;
                }
                draggedRow = null;
            }
            else
            {
                // With no drag in progress, any gap still open from targetRowRelativePosition is
                // closed and adorners are removed.
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
            }
        }


        /// <summary>
        /// Acts as a collection view filter that hides the first two items by counting calls, not
        /// by inspecting e.Item. It relies on the filter running once per item in source order from
        /// filterItemIndex 0: calls 0 and 1 are rejected, and every later call is accepted. The
        /// counter is never reset here, so a refresh that does not reset it first accepts every
        /// item.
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
            filterItemIndex += 1;
        }

        /// <summary>
        /// For either value of AllowSnippets, the column tagged HeaderCol2/Col3 is hidden and its
        /// width goes to the column tagged HeaderCol1/Col2.
        /// </summary>
        private void setAllowSnippets(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject)
            {
                if (AllowSnippets == true)
                {
                    displayColumn(sender as DependencyObject, "HeaderCol2", "Col3", false, "HeaderCol1", "Col2");
                }
                else if (AllowSnippets == false)
                {
                    displayColumn(sender as DependencyObject, "HeaderCol2", "Col3", false, "HeaderCol1", "Col2");
                }
            }
        }

       
        /// <summary>
        /// Walks the visual tree depth first, children before the element itself. Each element
        /// tagged with the header or content tag that has a bound Width is shown or hidden. Its
        /// width, taken from the binding's ConverterParameter, is moved between it and its siblings
        /// in the same panel.
        /// </summary>
        private void displayColumn(DependencyObject visualRoot, string columnHeaderTag, string columnIndexTag, bool display, string soleSizeInheritorHeaderTag, string soleSizeInheritorIndexTag)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visualRoot); i++)
            {
                DependencyObject currentLayer = VisualTreeHelper.GetChild(visualRoot, i);
                if (currentLayer != null)
                {
                    displayColumn(currentLayer, columnHeaderTag, columnIndexTag, display, soleSizeInheritorHeaderTag, soleSizeInheritorIndexTag);
                }
            }
            if (visualRoot is FrameworkElement && (visualRoot as FrameworkElement).Tag != null)
            {
                if ((visualRoot as FrameworkElement).Tag.ToString() == columnHeaderTag || (visualRoot as FrameworkElement).Tag.ToString() == columnIndexTag)
                {

                    BindingExpression expr = (visualRoot as FrameworkElement).GetBindingExpression(FrameworkElement.WidthProperty);
                    if (expr != null)
                    {
                        // The column's share of width is stored as the Width binding's
                        // ConverterParameter and parsed with the invariant culture. A parameter
                        // "120" therefore reads as 120 whatever the UI culture is.
                        double total_width_to_distribute = Convert.ToDouble(expr.ParentBinding.ConverterParameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        double new_width = 0;
                        if ((visualRoot as FrameworkElement).Tag.ToString() == columnHeaderTag)
                        {
                            if (headerColumnCount > 1)
                            {
                                // When spread evenly, each of the other header columns gets an
                                // equal part. A column of 120 with headerColumnCount 4 gives 120 /
                                // 3 = 40 to each of the three others. With a count of 1 or less,
                                // new_width stays 0.
                                new_width = total_width_to_distribute / (headerColumnCount - 1);
                            }
                        }
                        else if ((visualRoot as FrameworkElement).Tag.ToString() == columnIndexTag)
                        {
                            if (contentColumnCount > 1)
                            {
                                new_width = total_width_to_distribute / (contentColumnCount - 1);
                            }
                        }


                        var parentGrid = VisualTreeHelper.GetParent(visualRoot);
                        // Siblings inside the element named ProjectRowContent are left alone; only
                        // the tagged element's visibility changes there.
                        if ((parentGrid as FrameworkElement).Name != "ProjectRowContent")
                        {
                            for (int k = 0; k < VisualTreeHelper.GetChildrenCount(parentGrid); k++)
                            {
                                if (VisualTreeHelper.GetChild(parentGrid, k) != visualRoot)
                                {
                                    FrameworkElement neighbourColumn = VisualTreeHelper.GetChild(parentGrid, k) as FrameworkElement;
                                    // updatedColumns records columns already adjusted, so a
                                    // sibling is changed at most once even when several tagged
                                    // elements share a parent. The list is not cleared in this
                                    // method.
                                    if (!updatedColumns.Contains(neighbourColumn))
                                    {
                                        BindingExpression neighbourExpr = neighbourColumn.GetBindingExpression(FrameworkElement.WidthProperty);
                                        if (neighbourExpr != null)
                                        {
                                            // With both inheritor tags empty, every bound sibling
                                            // gives up new_width when the column is shown and
                                            // gains it when it is hidden. A sibling at 200 becomes
                                            // 160 or 240 in the 40-per-column example.
                                            if (soleSizeInheritorHeaderTag == "" && soleSizeInheritorIndexTag == "")
                                            {
                                                var parentNeighbourExpr = neighbourExpr.ParentBinding;
                                                var val = Convert.ToDouble(parentNeighbourExpr.ConverterParameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                if (display == true)
                                                {
                                                    val = val - new_width;
                                                }
                                                else
                                                {
                                                    val = val + new_width;
                                                }

                                                // A binding that is already in use cannot be
                                                // modified in WPF, so a new Binding copies the path,
                                                // mode, converter and element name with the adjusted
                                                // parameter and replaces the old one.
                                                Binding newBinding = new Binding
                                                {
                                                    Path = parentNeighbourExpr.Path,
                                                    Mode = parentNeighbourExpr.Mode,
                                                    Converter = parentNeighbourExpr.Converter,
                                                    ElementName = parentNeighbourExpr.ElementName,
                                                    ConverterParameter = val
                                                };
                                                neighbourColumn.SetBinding(FrameworkElement.WidthProperty, newBinding);
                                                updatedColumns.Add(neighbourColumn);
                                            }
                                            else if (neighbourColumn.Tag.ToString() == soleSizeInheritorHeaderTag || neighbourColumn.Tag.ToString() == soleSizeInheritorIndexTag)
                                            {
                                                var parentNeighbourExpr = neighbourExpr.ParentBinding;
                                                var val = Convert.ToDouble(parentNeighbourExpr.ConverterParameter.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                if (display == true)
                                                {
                                                    val = val - total_width_to_distribute;
                                                }
                                                else
                                                {
                                                    val = val + total_width_to_distribute;
                                                }

                                                Binding newBinding = new Binding
                                                {
                                                    Path = parentNeighbourExpr.Path,
                                                    Mode = parentNeighbourExpr.Mode,
                                                    Converter = parentNeighbourExpr.Converter,
                                                    ElementName = parentNeighbourExpr.ElementName,
                                                    ConverterParameter = val
                                                };
                                                neighbourColumn.SetBinding(FrameworkElement.WidthProperty, newBinding);
                                                updatedColumns.Add(neighbourColumn);
                                            }
                                        }
                                    }
                                }
                            }
                        }


                        // The element is hidden rather than collapsed, so it still keeps its place
                        // in the layout.
                        if (display == true)
                        {
                            (visualRoot as FrameworkElement).Visibility = Visibility.Visible;
                        }
                        else
                        {
                            (visualRoot as FrameworkElement).Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In the snippets tab the title area is hidden and the grid is pulled up by its negative
        /// top margin. The method returns early, so the title text box there is never bound.
        /// </summary>
        private void projectTitleTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (inSnippetsTab == true)
            {
                projectTitleBorder.Visibility = Visibility.Hidden;
                parentGrid.Margin = new Thickness(16, -58, 16, 24);
                return;
            }
            // The title is bound two-way to ProjectTitle on the shared project data, with the
            // source set in code.
            Binding b = new Binding("ProjectTitle");
            b.Mode = BindingMode.TwoWay;
            b.Source = Globals.ProjectData;
            (sender as TextBox).SetBinding(TextBox.TextProperty, b);
        }

        /// <summary>
        /// A TextBox Text binding updates its source on lost focus by default. Pushing the source
        /// on every change keeps ProjectTitle current while typing, and the following target update
        /// shows the value the source holds.
        /// </summary>
        private void projectTitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            bindingExpression.UpdateSource();
            bindingExpression.UpdateTarget();
        }

        /// <summary>
        /// Each ItemsControl that loads with this handler gets its items from the object stored in
        /// this control's resources under "validSections".
        /// </summary>
        private void SectionItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            Binding b = new Binding();
            b.Source = this.Resources["validSections"];
            (sender as ItemsControl).SetBinding(ItemsControl.ItemsSourceProperty, b);
        }

        /// <summary>
        /// Walks up the visual tree to the nearest element named SectionTasksItemControl. The
        /// border is painted with the colour string of that element's section, for example
        /// "#FFFFFF9F". If no such element is found, the background is left unchanged.
        /// </summary>
        private void SetTaskBackground(object sender, RoutedEventArgs e)
        {
            DependencyObject visual = VisualTreeHelper.GetParent(sender as DependencyObject);
            while (visual != null && (visual as FrameworkElement).Name != "SectionTasksItemControl")
            {
                visual = VisualTreeHelper.GetParent(visual);
            }
            if (visual != null)
            {
                (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(((visual as FrameworkElement).DataContext as SectionModel).Colour);
            }
        }

        /// <summary>
        /// Walks up to the nearest element named SnippetItemControl. A snippet listed under a
        /// section uses that section's colour, and one listed under a task uses the colour of the
        /// task's parent section.
        /// </summary>
        private void SetSnippetBackground(object sender, RoutedEventArgs e)
        {
            DependencyObject visual = VisualTreeHelper.GetParent(sender as DependencyObject);
            while (visual != null && (visual as FrameworkElement).Name != "SnippetItemControl")
            {
                visual = VisualTreeHelper.GetParent(visual);
            }
            if (visual != null)
            {
                if ((visual as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(((visual as FrameworkElement).DataContext as SectionModel).Colour);
                }
                if ((visual as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    SectionModel parent = ((visual as FrameworkElement).DataContext as TaskModel).getParentSection();
                    (sender as Border).Background = (SolidColorBrush)new BrushConverter().ConvertFromString(parent.Colour);
                }
            }
        }

        /// <summary>
        /// Each time a snippet's indicator border loads, the snippet is asked to recompute its
        /// metadata-complete state, so the indicators reflect its current data.
        /// </summary>
        private void SnippetIndicatorsLoaded(object sender, RoutedEventArgs e)
        {
            ((sender as Border).DataContext as SnippetModel).updateMetaDataComplete();
        }

        /// <summary>
        /// Applies the current NestedSubsections value to every element collected in
        /// nestedSubsectionsList. Hidden elements keep their layout space instead of collapsing.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement child in nestedSubsectionsList)
            {
                if (NestedSubsections == true)
                {
                    child.Visibility = Visibility.Visible;
                }
                else
                {
                    child.Visibility = Visibility.Hidden;
                }
            }
        }
    }
}
