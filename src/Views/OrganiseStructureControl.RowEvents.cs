using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
    {
        private void Row_DragOver(object sender, DragEventArgs e)
        {
            // A drag only runs when no text box is being edited; while one is, drop targets are
            // neither animated nor reset.
            if (clickedTextBox == null)
            {
                if (targetRow != null)
                {
                    //reset the previous dropped row
                    resetRow(targetRowRelativePosition);
                }

                // The previous target is collapsed before this one is taken, so at most one row is
                // expanded at a time.
                targetRow = sender as FrameworkElement;

                Point targetPosition = e.GetPosition(targetRow);

                //if the mouse is in the top half of the row
                if (draggedRow != null)
                {
                    // Rows split at half their height: on a 40 high row, Y 19.9 is Top and Y 20 is
                    // Bottom.
                    if (targetPosition.Y < targetRow.ActualHeight / 2)
                    {
                        // The position is stored even for an invalid drop so the next DragOver or
                        // the drop resets the matching side.
                        targetRowRelativePosition = "Top";
                        if (isValidDrop(draggedRow, targetRow, "Top"))
                            animateMargin(targetRow, "Expand_Top");
                        // The adorner is applied whether or not the drop is valid; only the margin
                        // animation is gated by isValidDrop.
                        applyRowAdorner(targetRow,e);
                    }
                    else
                    {
                        targetRowRelativePosition = "Bottom";
                        if (isValidDrop(draggedRow, targetRow, "Bottom"))
                            animateMargin(targetRow, "Expand_Bottom");
                        applyRowAdorner(targetRow,e);
                    }
                }
            }
        }

        /// <summary>
        /// Dropping a dragged row onto a row deletes it, unless delete was cleared before the drop.
        /// </summary>
        private void Row_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                //remove the animation
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
                // The dragged height is kept because draggedRow is cleared at the end, and
                // animateMargin falls back to this value afterwards.
                droppedRowHeight = draggedRow.ActualHeight;
                //if 'delete' is not set to false (in the define window, the function used will set it false)
                if (delete && !draggedRow.DataContext.ToString().Contains("{DisconnectedItem}"))
                {
                    //if the row is a section,
                    if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                    {
                        //delcare the section is the dragged row datacontext (section)
                        SectionModel currentSection = (SectionModel)draggedRow.DataContext;

                        //shows a warning prompt when trying to delete a section
                        if (confirmSectionRemoval(currentSection) == false)
                        {
                            //if the response to the prompt is no
                            //set delete to false + return (returns cannot be used
                            //due to the remaining functions in this method being 
                            //relevant to dragging and will not work inside the mouse up
                            //function)
                            delete = false;
                            draggedRow = null;
                            return;
                        }

                        //if the section is being selected
                        if (currentSection == selectedRow)
                        {
                            //set the selected row to null
                            selectedRow = null;
                        }

                        // Sections[0] collects loose snippets and Sections holds real sections
                        // from index 2 onward; index 1 is skipped the same way here and in
                        // SectionFilter.
                        object dragged_section_parent;

                        //if the project contains the dragged row and the dragged row is
                        //the first section
                        if (ProjectProperty.Sections.Contains(currentSection) && ProjectProperty.Sections.IndexOf(currentSection) == 2)
                        {
                            //add the snippets in the rows to the top section snippet list
                            //these snippets are not associated with anything and are floating,
                            //thus they are shown in the empty columns in the Snippets tab
                            foreach (SnippetModel snippet in currentSection.Snippets)
                            {
                                // Snippets move to Sections[0] so deleting the section does not
                                // delete its excerpts.
                                ProjectProperty.Sections[0].Snippets.Add(snippet);
                            }

                            //if the section has child sections or tasks, add the child
                            //sections and tasks to a newly created section,
                            //and place in the position of where the dragged row was
                            if (currentSection.ChildSections.Count > 0 || currentSection.Tasks.Count > 0)
                            {
                                // The replacement section takes over the same ChildSections and
                                // Tasks collections, not copies, so the children keep their order.
                                SectionModel newSection = new SectionModel()
                                {
                                    Name = "Orphaned",
                                    Colour = "#FFFFFF9F",
                                    ChildSections = currentSection.ChildSections,
                                    Tasks = currentSection.Tasks
                                };

                                // Every descendant gets the new colour so the orphaned group reads
                                // as one block.
                                foreach (SectionModel addsection in newSection.getDescendants(newSection))
                                {
                                    addsection.Colour = newSection.Colour;
                                }

                                // Inserting at 2 puts the orphaned section where the deleted first
                                // section was, before the removal below runs.
                                ProjectProperty.Sections.Insert(2, newSection);

                                //auutomatically select the newly created section once dropped
                                selectedRow = newSection;
                                // Only the new row is highlighted; the old selection was already
                                // cleared above.
                                highlightOnlySelectedRow();

                                //if the Snippets tab is displayed, update the snippet panel so
                                //its immediatly centred in the orphaned section's column
                                if (inSnippetsTab == true)
                                {
                                    // The panel is recentred only when the Snippets tab shows this
                                    // control.
                                    updateSnippetPanel();
                                }
                            }
                        }
                        else
                        {
                            //add the snippets from the dragged row to the first section
                            //these snippets will display in the empty columns in the Snippets tab
                            foreach (SnippetModel snippet in currentSection.Snippets)
                            {
                                // Snippets of non-first sections also go to Sections[0] rather
                                // than to a neighbour.
                                ProjectProperty.Sections[0].Snippets.Add(snippet);
                            }

                            //if the dragged row was a section, add the child sections and tasks to
                            //the position the section was at (add it its previous 'parent' either a section or task)
                            if (ProjectProperty.Sections.Contains(currentSection))
                            {
                                // For a top level section that is not first, the previous top
                                // level section inherits its content; its index is at least 3
                                // here, so index - 1 is at least 2.
                                SectionModel parent = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(currentSection) - 1];
                                SectionModel tasksParent;

                                if (parent.ChildSections.Count > 0)
                                {
                                    // Tasks go to the last child section of the previous section,
                                    // so they stay after its existing rows in display order.
                                    tasksParent = parent.ChildSections[parent.ChildSections.Count - 1];
                                }
                                else
                                {
                                    tasksParent = parent;
                                }

                                //add the tasks to either the last child section or the parent section
                                //depending on how many child sections the parent section has
                                foreach (TaskModel task in currentSection.Tasks)
                                {
                                    // Tasks are added before the section is removed, so they are
                                    // never out of both lists.
                                    tasksParent.Tasks.Add(task);
                                }

                                // Child sections take the colour of their new parent so they match
                                // its block.
                                foreach (SectionModel childsection in currentSection.ChildSections)
                                {
                                    childsection.Colour = parent.Colour;
                                    parent.ChildSections.Add(childsection);
                                }

                            }
                            else
                            {
                                // A nested section's parent comes from the project tree; the code
                                // assumes it is a SectionModel.
                                SectionModel parent = currentSection.getParent(ProjectProperty) as SectionModel;
                                SectionModel tasksParent;

                                // Tasks go to the previous sibling when there is one; for the
                                // first child they go to the parent section itself.
                                if (parent.ChildSections.IndexOf(currentSection) > 0)
                                {
                                    tasksParent = parent.ChildSections[parent.ChildSections.IndexOf(currentSection) - 1];
                                }
                                else
                                {
                                    tasksParent = parent;
                                }

                                foreach (TaskModel task in currentSection.Tasks)
                                {
                                    tasksParent.Tasks.Add(task);
                                }

                                // Child sections of a nested section move to its parent, in
                                // its place, before it is removed below.
                                int childInsertIndex = parent.ChildSections.IndexOf(currentSection);
                                foreach (SectionModel childsection in currentSection.ChildSections)
                                {
                                    childsection.Colour = parent.Colour;
                                    parent.ChildSections.Insert(childInsertIndex++, childsection);
                                }
                            }
                        }

                        // The parent is looked up again after the moves, since the first-section
                        // branch inserted a new section before it.
                        dragged_section_parent = currentSection.getParent(ProjectProperty);

                        //if the dragged row's parent is a section
                        //remove the dragged row (and descendants) from the parents child sections
                        if (dragged_section_parent.ToString().Contains("SectionModel"))
                        {
                            ((SectionModel)dragged_section_parent).ChildSections.Remove(currentSection);
                        }

                        //if the dragged row's parent is the project data model
                        //remove the dragged row (through either a child section or a section)
                        if (dragged_section_parent.ToString().Contains("ProjectDataModel"))
                        {
                            ((ProjectDataModel)dragged_section_parent).Sections.Remove(currentSection);
                        }

                    }

                    //if the row is a task,
                    if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                    {
                        //delcare the task is the dragged row datacontext (task)
                        TaskModel currentTask = (TaskModel)draggedRow.DataContext;

                        //if the dragged row is a task, add the dragged rows associated snippets
                        //to the 'floating' snippet list (these snippets will display in the
                        //empty columns in Snippets tab)
                        foreach (SnippetModel snippet in currentTask.Snippets)
                        {
                            //add snippet to 'orphaned' snippet list
                            //so the snippet is not completely deleted
                            ProjectProperty.Sections[0].Snippets.Add(snippet);
                        }

                        //remove the task from the parent sections task list
                        currentTask.getParentSection(ProjectProperty).Tasks.Remove(currentTask);

                    }

                    //if the row is a snippet
                    if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                    {
                        //delcare the snippet is the dragged row datacontext (snippet)
                        SnippetModel currentSnippet = (SnippetModel)draggedRow.DataContext;

                        object dragged_parent;

                        if (inSnippetsTab == true)
                        {
                            //start at the logical parent of this control
                            DependencyObject snippetPanelParent = LogicalTreeHelper.GetParent(this);

                            //if the parent is null or not the correct object then keep going up the 
                            //tree until it finds the snippets tab
                            while (snippetPanelParent != null &&
                                    snippetPanelParent.ToString().
                                    Contains("WritingHelper.Views.SnippetsTabControl") == false)
                            {
                                //get the logical parent of the object
                                snippetPanelParent = LogicalTreeHelper.GetParent(snippetPanelParent);
                            }

                            //if the snippets tab exists
                            if (snippetPanelParent != null)
                            {
                                SnippetsTabControl snippetPanelWindow = (SnippetsTabControl)snippetPanelParent;

                                //if the snippet being deleted is the snippet
                                //selected in the snippets tab
                                if (currentSnippet == snippetPanelWindow.selectedSnippet)
                                {
                                    //clear the selected snippet
                                    snippetPanelWindow.updateSelectedSnippet(null, false);
                                }
                            }
                        }

                        currentSnippet.getParent();

                        dragged_parent = currentSnippet.getParent();

                        //if the dragged snippet is attached to a section
                        if (dragged_parent.ToString().Contains("SectionModel"))
                        {
                            foreach (HighlightModel highlight in currentSnippet.GetSource().Highlights)
                            {
                                //remove the association reference between the snippet and highlight
                                if (highlight.HightlightID == currentSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(currentSnippet.SnippetID);
                                }
                            }

                            //remove the snippet from the parent's snippet list
                            ((SectionModel)dragged_parent).Snippets.Remove(currentSnippet);
                        }

                        //if the dragged snippet is attached to a section task
                        if (dragged_parent.ToString().Contains("TaskModel"))
                        {
                            foreach (HighlightModel highlight in currentSnippet.GetSource().Highlights)
                            {
                                //remove the association reference between the snippet and highlight
                                if (highlight.HightlightID == currentSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(currentSnippet.SnippetID);
                                }
                            }

                            //remove the snippet from the parent's snippet list
                            ((TaskModel)dragged_parent).Snippets.Remove(currentSnippet);
                        }
                    }

                    // delete is cleared after each deletion so a later drop does nothing unless
                    // delete is set again.
                    delete = false;
                }

                //set the dragged row to null again so another one can be dropped if there needs to be one
                draggedRow = null;
            }
        }

        /// <summary>
        /// A click selects the row; in the Snippets tab it also recentres the panel and counts
        /// clicks on snippets.
        /// </summary>
        private void Row_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (inSnippetsTab == true)
            {
                //set the selected row in the organisation list
                //as the row that was selected
                selectedRow = ((FrameworkElement)sender).DataContext;

                //remove the orange highlighting around the list
                //rows (so that whenever one is selected its clean)
                removeHighlighting();

                //highlight the selected row and its descendants (through data
                //context assciation) so they are seen easily
                highlightSelectedRow();

                //update the location of the selected row in the Snippets
                //tab
                updateSnippetPanel();

                // Only snippet rows track a click count.
                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    // The count restarts at zero after two clicks or when a different snippet is
                    // clicked, so it stays in the range 0 to 2.
                    if (snippetClickCount == 2 || ClickCountSnippet != selectedRow)
                    {
                        ClickCountSnippet = selectedRow;
                        snippetClickCount = 0;
                    }

                    // Only left clicks count; other buttons still select the row.
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        snippetClickCount += 1;
                    }

                    // Snippets that are neither quotes nor reworded send focus to the rewording
                    // and citing area.
                    if ((selectedRow as SnippetModel).IsQuote == false && (selectedRow as SnippetModel).HasBeenReworded == false)
                    {
                        moveFocusToRewordingAndCiting();
                    }
                }
            }
            else
            {
                //set the selected row in the organisation list
                //as the row that was selected
                selectedRow = ((FrameworkElement)sender).DataContext;

                //remove the orange highlighting around the list
                //rows (so that whenever one is selected its clean)
                removeHighlighting();

                //highlight the selected row and its descendants (through data
                //context assciation) so they are seen easily
                highlightSelectedRow();
            }

            // The event is left unhandled so it keeps routing to parent elements.
            e.Handled = false;
        }

        /// <summary>
        /// Returns the data of the bottom-most visible row; null when there are no real sections
        /// (count of 2 or less).
        /// </summary>
        private object getLastRowDataContext()
        {
            // The first two entries are not real sections, so a count of 2 or less means the list
            // is empty.
            if (ProjectProperty.Sections.Count <= 2)
                return null;

            // Only the last section and its last child are checked, so the search goes two section
            // levels deep.
            SectionModel lastSection = ProjectProperty.Sections[ProjectProperty.Sections.Count - 1];

            if (lastSection.ChildSections.Count == 0)
            {
                if (lastSection.Tasks.Count == 0)
                {
                    // A section with no tasks ends with its last snippet, or with itself when
                    // there are none.
                    if (lastSection.Snippets.Count == 0)
                        return lastSection;
                    else
                        return lastSection.Snippets[lastSection.Snippets.Count - 1];
                }
                else
                {
                    // Tasks come after a section's snippets, so the last task or its last snippet
                    // is the last row.
                    TaskModel lastTask = lastSection.Tasks[lastSection.Tasks.Count - 1];

                    if (lastTask.Snippets.Count == 0)
                        return lastTask;
                    else
                        return lastTask.Snippets[lastTask.Snippets.Count - 1];
                }
            }
            else
            {
                // When there are child sections, the last child holds the last row, not the
                // parent's own tasks.
                SectionModel lastChildSection = lastSection.ChildSections[lastSection.ChildSections.Count - 1];
                if (lastChildSection.Tasks.Count == 0)
                {
                    if (lastChildSection.Snippets.Count == 0)
                        return lastChildSection;
                    else
                        return lastChildSection.Snippets[lastChildSection.Snippets.Count - 1];
                }
                else
                {
                    TaskModel lastTask = lastChildSection.Tasks[lastChildSection.Tasks.Count - 1];

                    if (lastTask.Snippets.Count == 0)
                        return lastTask;
                    else
                        return lastTask.Snippets[lastTask.Snippets.Count - 1];
                }
            }
        }

        /// <summary>
        /// Dropping on the area below the list moves the row after the last row.
        /// </summary>
        private void bottomGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                //create a placeholder framework (not used in the visual tree) so the data context does not not exist yet
                FrameworkElement tempFramework = new FrameworkElement();

                //set the datacontext the last item in the organisation list (the item being moved will be put in that position)
                tempFramework.DataContext = getLastRowDataContext();

                //move the row the the postion of the temp framework
                moveRow(draggedRow, tempFramework, "Bottom");
                // The height is read after moveRow because the collapse below animates with it.
                droppedRowHeight = draggedRow.ActualHeight;
            }

            // Reset and cleanup run even when nothing was dragged, so stray drop animations are
            // cleared.
            resetRow("Bottom");
            removeRowAdorners("");

            draggedRow = null;
        }

        /// <summary>
        /// Dropping on the header moves the row before the first real section.
        /// </summary>
        private void structureHeader_Drop(object sender, DragEventArgs e)
        {
            // With no real sections there is nothing to place before, and the drop only resets the
            // animations.
            if (draggedRow != null)
            {
                //if a section exists in the organisation list
                if (ProjectProperty.Sections.Count > 2)
                {
                    //create a placeholder framework (not used in the visual tree) so the data context does not not exist yet
                    FrameworkElement tempFramework = new FrameworkElement();

                    //set the datacontext the first item in the organisation list (the item being moved will be put in that position)
                    tempFramework.DataContext = ProjectProperty.Sections[2];

                    //move the row the the postion of the temp framework
                    moveRow(draggedRow, tempFramework, "Top");
                    // Stored so the Top collapse below can still size its animation once
                    // draggedRow is cleared.
                    droppedRowHeight = draggedRow.ActualHeight;
                }
            }

            resetRow("Top");
            removeRowAdorners("");

            draggedRow = null;
        }

        /// <summary>
        /// Animates the target row's margin over 250 ms to open or close a gap the size of the
        /// dragged row.
        /// </summary>
        private void animateMargin(FrameworkElement target, string action)
        {
            SplineThicknessKeyFrame keyframe = null;
            SplineThicknessKeyFrame secondKeyframe = null;
            TimeSpan animationDuration = TimeSpan.FromMilliseconds(250);

            Storyboard sb = new Storyboard();

            // Once draggedRow is cleared, the last dropped height is used so a collapse still has
            // a size.
            double row_height;

            if (draggedRow != null)
            {
                row_height = draggedRow.ActualHeight;
            }
            else
            {
                row_height = droppedRowHeight;
            }

            // An unknown action leaves both key frames null and adds null frames to the
            // collection.
            switch (action)
            {
                // Expand puts the gap above the row; the left and right margins are always reset
                // to 0.
                case "Expand_Top":
                    keyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    // A 30 high dragged row ends as margin (0, 30, 0, 0).
                    secondKeyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(animationDuration),
                        Value = new Thickness(0, row_height, 0, 0)
                    };
                    break;

                // Collapsing returns to a top margin of 4, the resting gap between rows.
                case "Collapse_Top":
                    keyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    secondKeyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(animationDuration),
                        Value = new Thickness(0, 4, 0, 0)
                    };
                    break;

                case "Expand_Bottom":
                    keyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    // The gap goes below the row while the top stays at the resting 4.
                    secondKeyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(animationDuration),
                        Value = new Thickness(0, 4, 0, row_height)
                    };
                    break;

                case "Collapse_Bottom":
                    keyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                        Value = new Thickness(0, target.Margin.Top, 0, target.Margin.Bottom)
                    };

                    secondKeyframe = new SplineThicknessKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(animationDuration),
                        Value = new Thickness(0, 4, 0, 0)
                    };
                    break;
            }

            // Every action starts from the current margin, so a collapse that starts mid-expand
            // has no jump.
            ThicknessKeyFrameCollection collection = new ThicknessKeyFrameCollection();

            collection.Add(keyframe);
            collection.Add(secondKeyframe);

            ThicknessAnimationUsingKeyFrames margin = new ThicknessAnimationUsingKeyFrames()
            {
                BeginTime = TimeSpan.FromSeconds(0),
                KeyFrames = collection
            };

            Storyboard.SetTarget(margin, target);
            Storyboard.SetTargetProperty(margin, new PropertyPath(FrameworkElement.MarginProperty));

            sb.Children.Add(margin);

            // A new storyboard starts on each call; the newest one controls the Margin value.
            sb.Begin();
        }

        /// <summary>
        /// Collapses the gap on the current target row; positions other than Top and Bottom do
        /// nothing.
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
        /// Same deletion as Row_Drop for drops anywhere on the parent grid, and it also clears the
        /// animations when no row is dragged.
        /// </summary>
        private void ParentGrid_Drop(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                //remove the animation
                resetRow(targetRowRelativePosition);
                removeRowAdorners("");
                droppedRowHeight = draggedRow.ActualHeight;

                //if 'delete' is not set to false (in the define window, the function used will set it false)
                if (delete && !draggedRow.DataContext.ToString().Contains("{DisconnectedItem}"))
                {
                    //if the row is a section,
                    if (draggedRow.DataContext.ToString().Contains("SectionModel"))
                    {
                        //delcare the section is the dragged row datacontext (section)
                        SectionModel currentSection = (SectionModel)draggedRow.DataContext;

                        //shows a warning prompt when trying to delete a section
                        if (confirmSectionRemoval(currentSection) == false)
                        {
                            //if the response to the prompt is no
                            //set delete to false + return (returns cannot be used
                            //due to the remaining functions in this method being 
                            //relevant to dragging and will not work inside the mouse up
                            //function)
                            delete = false;
                            draggedRow = null;
                            return;
                        }

                        //if the section is being selected
                        if (currentSection == selectedRow)
                        {
                            //set the selected row to null
                            selectedRow = null;
                        }

                        // Index 2 is the first real section, as in Row_Drop.
                        object dragged_section_parent;

                        //if the project contains the dragged row and the dragged row is
                        //the first section
                        if (ProjectProperty.Sections.Contains(currentSection) && ProjectProperty.Sections.IndexOf(currentSection) == 2)
                        {
                            //add the snippets in the rows to the top section snippet list
                            //these snippets are not associated with anything and are floating,
                            //thus they are shown in the empty columns in the Snippets tab
                            foreach (SnippetModel snippet in currentSection.Snippets)
                            {
                                ProjectProperty.Sections[0].Snippets.Add(snippet);
                            }

                            //if the section has child sections or tasks, add the child
                            //sections and tasks to a newly created section,
                            //and place in the position of where the dragged row was
                            if (currentSection.ChildSections.Count > 0 || currentSection.Tasks.Count > 0)
                            {
                                // The orphaned section shares the removed section's child
                                // collections, as in Row_Drop.
                                SectionModel newSection = new SectionModel()
                                {
                                    Name = "Orphaned",
                                    Colour = "#FFFFFF9F",
                                    ChildSections = currentSection.ChildSections,
                                    Tasks = currentSection.Tasks
                                };

                                foreach(SectionModel addsection in newSection.getDescendants(newSection))
                                {
                                    addsection.Colour = newSection.Colour;
                                }

                                // Inserted before the removal below, which then drops the original
                                // from Sections.
                                ProjectProperty.Sections.Insert(2, newSection);

                                //auutomatically select the newly created section once dropped
                                selectedRow = newSection;
                                highlightOnlySelectedRow();

                                //if the Snippets tab is displayed, update the snippet panel so
                                //its immediatly centred in the orphaned section's column
                                if(inSnippetsTab == true)
                                {
                                    updateSnippetPanel();
                                }
                            }
                        }
                        else
                        {
                            //add the snippets from the dragged row to the first section
                            //these snippets will display in the empty columns in the Snippets tab
                            foreach (SnippetModel snippet in currentSection.Snippets)
                            {
                                ProjectProperty.Sections[0].Snippets.Add(snippet);
                            }

                            //if the dragged row was a section, add the child sections and tasks to
                            //the position the section was at (add it its previous 'parent' either a section or task)
                            if (ProjectProperty.Sections.Contains(currentSection))
                            {
                                // The previous top level section takes over the contents; its
                                // index is at least 2.
                                SectionModel parent = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(currentSection) - 1];
                                SectionModel tasksParent;

                                if (parent.ChildSections.Count > 0)
                                {
                                    tasksParent = parent.ChildSections[parent.ChildSections.Count - 1];
                                }
                                else
                                {
                                    tasksParent = parent;
                                }

                                //add the tasks to either the last child section or the parent section
                                //depending on how many child sections the parent section has
                                foreach (TaskModel task in currentSection.Tasks)
                                {
                                    tasksParent.Tasks.Add(task);
                                }

                                // Child sections are recoloured to their new parent.
                                foreach (SectionModel childsection in currentSection.ChildSections)
                                {
                                    childsection.Colour = parent.Colour;
                                    parent.ChildSections.Add(childsection);
                                }

                            }
                            else
                            {
                                // A nested section's content goes to its previous sibling or to
                                // its parent.
                                SectionModel parent = currentSection.getParent(ProjectProperty) as SectionModel;
                                SectionModel tasksParent;

                                if (parent.ChildSections.IndexOf(currentSection) > 0)
                                {
                                    tasksParent = parent.ChildSections[parent.ChildSections.IndexOf(currentSection) - 1];
                                }
                                else
                                {
                                    tasksParent = parent;
                                }

                                foreach (TaskModel task in currentSection.Tasks)
                                {
                                    tasksParent.Tasks.Add(task);
                                }

                                int childInsertIndex = parent.ChildSections.IndexOf(currentSection);
                                foreach (SectionModel childsection in currentSection.ChildSections)
                                {
                                    childsection.Colour = parent.Colour;
                                    parent.ChildSections.Insert(childInsertIndex++, childsection);
                                }
                            }
                        }

                        // The parent is read after the moves, as in Row_Drop.
                        dragged_section_parent = currentSection.getParent(ProjectProperty);

                        //if the dragged row's parent is a section
                        //remove the dragged row (and descendants) from the parents child sections
                        if (dragged_section_parent.ToString().Contains("SectionModel"))
                        {
                            ((SectionModel)dragged_section_parent).ChildSections.Remove(currentSection);
                        }

                        //if the dragged row's parent is the project data model
                        //remove the dragged row (through either a child section or a section)
                        if (dragged_section_parent.ToString().Contains("ProjectDataModel"))
                        {
                            ((ProjectDataModel)dragged_section_parent).Sections.Remove(currentSection);
                        }

                    }

                    //if the row is a task,
                    if (draggedRow.DataContext.ToString().Contains("TaskModel"))
                    {
                        //delcare the task is the dragged row datacontext (task)
                        TaskModel currentTask = (TaskModel)draggedRow.DataContext;

                        //if the dragged row is a task, add the dragged rows associated snippets
                        //to the 'floating' snippet list (these snippets will display in the
                        //empty columns in Snippets tab)
                        foreach (SnippetModel snippet in currentTask.Snippets)
                        {
                            //add snippet to 'orphaned' snippet list
                            //so the snippet is not completely deleted
                            ProjectProperty.Sections[0].Snippets.Add(snippet);
                        }

                        //remove the task from the parent sections task list
                        currentTask.getParentSection(ProjectProperty).Tasks.Remove(currentTask);

                    }

                    //if the row is a snippet
                    if (draggedRow.DataContext.ToString().Contains("SnippetModel"))
                    {
                        //delcare the snippet is the dragged row datacontext (snippet)
                        SnippetModel currentSnippet = (SnippetModel)draggedRow.DataContext;

                        object dragged_parent;

                        if (inSnippetsTab == true)
                        {
                            //start at the logical parent of this control
                            DependencyObject snippetPanelParent = LogicalTreeHelper.GetParent(this);

                            //if the parent is null or not the correct object then keep going up the 
                            //tree until it finds the snippets tab
                            while (snippetPanelParent != null &&
                                    snippetPanelParent.ToString().
                                    Contains("WritingHelper.Views.SnippetsTabControl") == false)
                            {
                                //get the logical parent of the object
                                snippetPanelParent = LogicalTreeHelper.GetParent(snippetPanelParent);
                            }

                            //if the snippets tab exists
                            if (snippetPanelParent != null)
                            {
                                SnippetsTabControl snippetPanelWindow = (SnippetsTabControl)snippetPanelParent;

                                //if the snippet being deleted is the snippet
                                //selected in the snippets tab
                                if (currentSnippet == snippetPanelWindow.selectedSnippet)
                                {
                                    //clear the selected snippet
                                    snippetPanelWindow.updateSelectedSnippet(null, false);
                                }
                            }
                        }

                        // The snippet's parent is a section or a task; each one also clears the
                        // matching highlight link.
                        currentSnippet.getParent();

                        dragged_parent = currentSnippet.getParent();

                        //if the dragged snippet is attached to a section
                        if (dragged_parent.ToString().Contains("SectionModel"))
                        {
                            foreach (HighlightModel highlight in currentSnippet.GetSource().Highlights)
                            {
                                //remove the association reference between the snippet and highlight
                                if (highlight.HightlightID == currentSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(currentSnippet.SnippetID);
                                }
                            }

                            //remove the snippet from the parent's snippet list
                            ((SectionModel)dragged_parent).Snippets.Remove(currentSnippet);
                        }

                        //if the dragged snippet is attached to a section task
                        if (dragged_parent.ToString().Contains("TaskModel"))
                        {
                            foreach (HighlightModel highlight in currentSnippet.GetSource().Highlights)
                            {
                                //remove the association reference between the snippet and highlight
                                if (highlight.HightlightID == currentSnippet.HighlightID)
                                {
                                    highlight.AssociatedSnippetGuids.Remove(currentSnippet.SnippetID);
                                }
                            }

                            //remove the snippet from the parent's snippet list
                            ((TaskModel)dragged_parent).Snippets.Remove(currentSnippet);
                        }
                    }

                    // Cleared so the next drop does not delete unless delete is set again.
                    delete = false;
                }

                //set the dragged row to null again so another one can be dropped if there needs to be one
                draggedRow = null;
            }
            else
            {
                //remove the animation
                resetRow(targetRowRelativePosition);
                // Reached when nothing is dragged; only the visual drop state is cleared.
                removeRowAdorners("");
            }
        }

        /// <summary>
        /// Rejects the first two items, which are not real sections; it works only if
        /// filterItemIndex is reset to 0 before each filter pass.
        /// </summary>
        private void SectionFilter(object sender, FilterEventArgs e)
        {
            // Items 0 and 1 are hidden; the counter goes up on every call, accepted or not.
            if (filterItemIndex > 1)
                e.Accepted = true;
            else
                e.Accepted = false;

            filterItemIndex++;
        }

        private void setAllowSnippets(object sender, RoutedEventArgs e)
        {
            //hide the snippets column
            if (sender is DependencyObject)
            {
                // The condition is always true, so the snippets column is always hidden here.
                if (AllowSnippets == false || AllowSnippets == true)
                {
                    // Hides HeaderCol2 and Col3 and gives their width to HeaderCol1 and Col2.
                    displayColumn(sender as DependencyObject, "HeaderCol2", "Col3", false, "HeaderCol1", "Col2");
                }
            }
        }

        /// <summary>
        /// Walks the whole tree depth first, then shows or hides columns tagged with the header or
        /// index tag and moves their width to sibling columns.
        /// </summary>
        private void displayColumn(DependencyObject visualRoot, string columnHeaderTag, string columnIndexTag, bool display, string soleSizeInheritorHeaderTag, string soleSizeInheritorIndexTag)
        {
            //recurse through the visual children of the object
            for (int childIndex = 0; childIndex < VisualTreeHelper.GetChildrenCount(visualRoot); childIndex++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(visualRoot, childIndex);

                if (child != null)
                {
                    // Children are handled before their parent, so nested tagged columns are
                    // resized first.
                    displayColumn(child, columnHeaderTag, columnIndexTag, display, soleSizeInheritorHeaderTag, soleSizeInheritorIndexTag);
                }
            }

            if (visualRoot is FrameworkElement && ((FrameworkElement)visualRoot).Tag != null)
            {
                if (((FrameworkElement)visualRoot).Tag.ToString() == columnHeaderTag || ((FrameworkElement)visualRoot).Tag.ToString() == columnIndexTag)
                {
                    //check if the column is bound to a binding expression (relevant to links column, it is not bound and there is no need to resize)
                    BindingExpression be = ((FrameworkElement)visualRoot).GetBindingExpression(Border.WidthProperty);
                    // Unbound columns keep their width and are not hidden either, since the
                    // visibility change is inside this check.
                    if (be != null)
                    {
                        //get the desired width of the column
                        double colWidth = Convert.ToDouble(be.ParentBinding.ConverterParameter.ToString(), CultureInfo.InvariantCulture);

                        // When the count is 1 or less, split stays 0 and the other columns keep
                        // their width.
                        double split = 0;

                        if (((FrameworkElement)visualRoot).Tag.ToString() == columnHeaderTag)
                        {
                            //extract the header column count and check if it is greater than 1
                            //(it is grid thus 'more than 1' means if a header column is hidden
                            //there is at least 1 visible and a adjustment should be made to widen
                            //them)
                            if (headerColumnCount > 1)
                            {
                                //split the column (effectively shortening it) the the count of displayed columns
                                split = colWidth / (headerColumnCount - 1);
                            }
                        }
                        else if (((FrameworkElement)visualRoot).Tag.ToString() == columnIndexTag)
                        {
                            //extract the content column count and check if it is greater than 1
                            //(it is grid thus 'more than 1' means if a header column is hidden
                            //there is at least 1 visible and a adjustment should be made to widen
                            //them)
                            if (contentColumnCount > 1)
                            {
                                //split the column (effectively shortening it) the the count of displayed columns
                                split = colWidth / (contentColumnCount - 1);
                            }
                        }

                        //define the parent of the visual root (current column)
                        DependencyObject parent = VisualTreeHelper.GetParent(visualRoot);

                        // Width changes are not shared out inside ProjectRowContent; the column is
                        // only shown or hidden.
                        if (((FrameworkElement)parent).Name != "ProjectRowContent")
                        {
                            //for each child element in the parent (children controlling the rest
                            //of the columns)
                            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                            {
                                //ignore the visual root as it has already been changed
                                //if the column has already been changed, prevents the scenario of
                                //multiple header or index columns
                                if (VisualTreeHelper.GetChild(parent, i) != visualRoot)
                                {
                                    //get the control column
                                    FrameworkElement child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;

                                    // updatedColumns stops a column from being resized twice when
                                    // several tagged siblings share one parent.
                                    if (updatedColumns.Contains(child) == false)
                                    {
                                        //get the expression of the control column
                                        BindingExpression controlBe = child.GetBindingExpression(Border.WidthProperty);

                                        //check if the column is bound to a binding expression (relevant to links column, it is not bound and there is no need to resize)
                                        if (controlBe != null)
                                        {
                                            //if the information passed onto the method does not have any
                                            //stipulations about an 'overwriting' column -> the script will ensure
                                            //the next opposite header/cell is put back to where it was before (it got
                                            //eaten when the opposite header/cell collapsed)
                                            if (soleSizeInheritorHeaderTag == "" && soleSizeInheritorIndexTag == "")
                                            {
                                                //assign controlled column binding to another property
                                                Binding colBin = controlBe.ParentBinding;

                                                //suplus the current control binding width setting as a double
                                                double currentKeepWidth = Convert.ToDouble(colBin.ConverterParameter.ToString(), CultureInfo.InvariantCulture);

                                                //if the display is true (in the process of being shown)
                                                if (display == true)
                                                {
                                                    //subtract the parent column width (modified by the iterations it goes down during
                                                    //the loop) from its child counterpart
                                                    currentKeepWidth = currentKeepWidth - split;
                                                }
                                                else
                                                {
                                                    //add the parent column width (modified by the iterations it goes down durintg
                                                    //the loop) to its child counterpart
                                                    currentKeepWidth = currentKeepWidth + split;
                                                }

                                                //create a new binding with the same settings as the original
                                                Binding changesBinding = new Binding
                                                {
                                                    Path = colBin.Path,
                                                    Mode = colBin.Mode,
                                                    Converter = colBin.Converter,
                                                    ElementName = colBin.ElementName,
                                                    //add the new keep width of the header or cell for them to have the
                                                    //same width
                                                    ConverterParameter = currentKeepWidth
                                                };

                                                //set the binding to the child element
                                                child.SetBinding(Border.WidthProperty, changesBinding);

                                                // The list is never cleared here, so each column is
                                                // resized at most once for the life of the control.
                                                updatedColumns.Add(child);
                                            }
                                            //if it is a sole size inheritor column (its going to overtake the entire list)
                                            else if (child.Tag.ToString() == soleSizeInheritorHeaderTag || child.Tag.ToString() == soleSizeInheritorIndexTag)
                                            {
                                                //assign controlled column binding to another property
                                                Binding colBin = controlBe.ParentBinding;

                                                //suplus the current control binding width setting as a double
                                                double currentKeepWidth = Convert.ToDouble(colBin.ConverterParameter.ToString(), CultureInfo.InvariantCulture);

                                                //if the display is true (in the process of being shown)
                                                if (display == true)
                                                {
                                                    //give the column width back to the shown column
                                                    currentKeepWidth = currentKeepWidth - colWidth;
                                                }
                                                else
                                                {
                                                    //take over the width of the hidden column
                                                    currentKeepWidth = currentKeepWidth + colWidth;
                                                }

                                                //create a new binding with the same settings as the original
                                                Binding changesBinding = new Binding
                                                {
                                                    Path = colBin.Path,
                                                    Mode = colBin.Mode,
                                                    Converter = colBin.Converter,
                                                    ElementName = colBin.ElementName,
                                                    //add the new keep width of the header or cell for them to have the
                                                    //same width
                                                    ConverterParameter = currentKeepWidth
                                                };

                                                //set the binding to the child element
                                                child.SetBinding(Border.WidthProperty, changesBinding);

                                                updatedColumns.Add(child);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //if the visual root is intended to be displayed or not displayed
                        if (display == true)
                        {
                            ((FrameworkElement)visualRoot).Visibility = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            ((FrameworkElement)visualRoot).Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        private void projectTitleTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // In the Snippets tab the title is hidden, and a negative top margin pulls the grid up
            // into its space.
            if (inSnippetsTab == true)
            {
                projectTitleBorder.Visibility = System.Windows.Visibility.Collapsed;
                // Margins are left, top, right, bottom; -58 moves the grid up over the collapsed
                // title.
                parentGrid.Margin = new Thickness(16, -58, 16, 24);
            }
            else
            {
                //attach the textbox to the project model instance
                Binding entitledIndexBinding = new Binding("ProjectTitle");
                // Two-way binding writes typed titles back to ProjectTitle on the model.
                entitledIndexBinding.Mode = BindingMode.TwoWay;

                //set the binding source to the project model intsance
                entitledIndexBinding.Source = ProjectProperty;

                ((TextBox)sender).SetBinding(TextBox.TextProperty, entitledIndexBinding);
            }
        }

        private void projectTitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Pushes each change to the model at once and reads it back, so the box shows the
            // value the model keeps.
            BindingExpression be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);

            //bind the textboxes back
            be.UpdateSource();
            // The binding is set in Loaded; outside the Snippets tab be is not null, inside it is.
            be.UpdateTarget();
        }

        private void SectionItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The items come from the control's validSections resource and are bound when the item
            // control loads.
            Binding validSectionsBinding = new Binding();
            validSectionsBinding.Source = Resources["validSections"];
            ((ItemsControl)sender).SetBinding(ItemsControl.ItemsSourceProperty, validSectionsBinding);
        }

        private void SetTaskBackground(object sender, RoutedEventArgs e)
        {
            // Finds the closest SectionTasksItemControl above the task and uses that section's
            // colour.
            DependencyObject visualRoot = VisualTreeHelper.GetParent((DependencyObject)sender);

            // Every ancestor on the way is assumed to be a FrameworkElement.
            while (visualRoot != null && ((FrameworkElement)visualRoot).Name != "SectionTasksItemControl")
            {
                visualRoot = VisualTreeHelper.GetParent(visualRoot);
            }

            // When no such ancestor is found the background stays as it is.
            if (visualRoot != null)
            {
                ((Border)sender).Background = (Brush)new BrushConverter().ConvertFromString(((SectionModel)((FrameworkElement)visualRoot).DataContext).Colour);
            }
        }

        private void SetSnippetBackground(object sender, RoutedEventArgs e)
        {
            // Finds the snippet's owner list; a section owner gives its colour, a task owner gives
            // its parent section's colour.
            DependencyObject visualRoot = VisualTreeHelper.GetParent((DependencyObject)sender);

            while (visualRoot != null && ((FrameworkElement)visualRoot).Name != "SnippetItemControl")
            {
                visualRoot = VisualTreeHelper.GetParent(visualRoot);
            }

            if (visualRoot != null)
            {
                // Types are told apart by the data context's ToString text, as elsewhere in this
                // control.
                if (((FrameworkElement)visualRoot).DataContext.ToString().Contains("SectionModel"))
                {
                    ((Border)sender).Background = (Brush)new BrushConverter().ConvertFromString(((SectionModel)((FrameworkElement)visualRoot).DataContext).Colour);
                }

                if (((FrameworkElement)visualRoot).DataContext.ToString().Contains("TaskModel"))
                {
                    // A task has no colour of its own, so it shows its parent section's colour.
                    SectionModel parent = ((TaskModel)((FrameworkElement)visualRoot).DataContext).getParentSection(ProjectProperty);
                    ((Border)sender).Background = (Brush)new BrushConverter().ConvertFromString(parent.Colour);
                }
            }
        }

        /// <summary>
        /// Meta data is updated as each snippet's indicator loads.
        /// </summary>
        private void SnippetIndicatorsLoaded(object sender, RoutedEventArgs e)
        {
            ((SnippetModel)((Border)sender).DataContext).updateMetaDataComplete();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Applies the NestedSubsections setting to every nested subsection row loaded so far.
            foreach (FrameworkElement framework in nestedSubsectionsList)
            {
                if (NestedSubsections == true)
                    framework.Visibility = Visibility.Visible;
                else
                    framework.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each nested row is recorded for CheckBox_Checked and starts hidden when the option is
        /// off.
        /// </summary>
        private void NestedSubsection_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows are added on every Loaded and never removed, so a reloaded row can appear more
            // than once.
            nestedSubsectionsList.Add(sender as FrameworkElement);

            if (NestedSubsections == false)
                ((FrameworkElement)sender).Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds a section at the end, with a colour from the ImportStructureControl three logical
        /// parents up.
        /// </summary>
        private void AddNewSection(object sender, RoutedEventArgs e)
        {
            // The three-level parent chain must end at an ImportStructureControl, or the cast
            // gives null before getUnusedColour.
            SectionModel section = new SectionModel()
            {
                Name = "My first Section",
                Colour = (LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(this.@this) as FrameworkElement) as FrameworkElement) as ImportStructureControl).getUnusedColour(true).ToString()
            };

            // Added at the end, after the two entries kept at the start of Sections.
            ProjectProperty.Sections.Add(section);
        }

        /// <summary>
        /// The first real section, at index 2, is selected when the list loads.
        /// </summary>
        private void ProjectItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            //if a section exists
            if (ProjectProperty.Sections.Count > 2)
            {
                //select it
                selectedRow = ProjectProperty.Sections[2];

                //highlight it
                highlightOnlySelectedRow();
            }
        }

        /// <summary>
        /// The first size change is the first time rows have a size, so the initial highlight is
        /// applied then and only once.
        /// </summary>
        private void Snippet_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (initialHighlight == false)
            {
                highlightSelectedRow();
                initialHighlight = true;
            }
        }

        /// <summary>
        /// Highlights the selected row without clearing other highlighting first.
        /// </summary>
        public void highlightOnlySelectedRow()
        {
            if (isSelectedRowValid() == true)
            {
                // getRow can return null when the row has no element yet; nothing is highlighted
                // then.
                FrameworkElement selRow = getRow(selectedRow);

                if (selRow != null)
                {
                    highlightRow(selRow, false, ((SolidColorBrush)Application.Current.Resources["Text_Selected"]).Color.ToString());
                }
            }
        }

        /// <summary>
        /// In the Snippets tab earlier highlighting is cleared first; otherwise the row is
        /// highlighted on top of what is there.
        /// </summary>
        public void highlightSelectedRow()
        {
            // The two branches cannot both run, since inSnippetsTab is either true or false.
            if (isSelectedRowValid() == true && inSnippetsTab == true)
            {
                FrameworkElement selRow = getRow(selectedRow);

                if (selRow != null)
                {
                    //clear the existing highlighting first
                    removeHighlighting();

                    // The colour comes from the app resource Text_Selected, which must be a
                    // SolidColorBrush.
                    highlightRow(selRow, false, ((SolidColorBrush)Application.Current.Resources["Text_Selected"]).Color.ToString());
                }
            }

            if (isSelectedRowValid() == true && inSnippetsTab == false)
            {
                FrameworkElement selRow = getRow(selectedRow);

                if (selRow != null)
                {
                    //highlight the selected row and its descendants (through data
                    //context assciation) so they are seen easily
                    highlightRow(selRow, false, ((SolidColorBrush)Application.Current.Resources["Text_Selected"]).Color.ToString());
                }
            }
        }
    }
}
