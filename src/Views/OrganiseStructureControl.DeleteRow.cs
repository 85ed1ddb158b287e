using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using WritingHelper.Models;

namespace WritingHelper.Views
{ 
    public partial class OrganiseStructureControl : UserControl
    { 
        //Handles deleting the selected element when delete button is clicked 
        private void deleteRowButton(object sender, MouseButtonEventArgs e)
        {
            // The key state is handled before anything else, so it is processed even when no valid
            // row is selected or the removal is cancelled.
            handleKeys();

            Action act = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };

            // Queued at idle priority so the button's released look is applied only after the
            // deletion and the menu-button refresh below have finished.
            this.Dispatcher.BeginInvoke(act, DispatcherPriority.ApplicationIdle);

            //if selected row is valid proceed
            if (isSelectedRowValid()){
                //if section selected is a section model
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel selectedSectionModel = selectedRow as SectionModel;

                    //Confirm deletion of model
                    if (!confirmSectionRemoval(selectedSectionModel)){
                        // Cancelling clears the delete flag and leaves the project untouched; the
                        // queued button restyle still runs.
                        delete = false;
                        return;
                    }

                    // The parent is looked up only after the content has been handed over, because
                    // the hand-over may insert a section next to the one being removed.
                    object parent;

                    //if tasks and child sections are present a orphan sections is created and added to the front page ( after front page )

                    if (ProjectProperty.Sections.Contains(selectedSectionModel) &&
                        ProjectProperty.Sections.IndexOf(selectedSectionModel) == 2)
                    {
                        //transfer snippets to the front page 
                        foreach (SnippetModel snippets in selectedSectionModel.Snippets)
                        {
                            // The top-level section at index 2 gets its own handling. Its snippets
                            // always go to the first section; its tasks and child sections go into
                            // a new "Orphaned" section instead of a neighbour.
                            ProjectProperty.Sections[0].Snippets.Add(snippets);
                        }
                        
                        //transfer of child sections to a new section if any child sections exist
                        //create new orphaned section
   
                        if (selectedSectionModel.ChildSections.Count > 0 || selectedSectionModel.Tasks.Count > 0)
                        {
                            //creates new selection holding the old model's content
                            SectionModel handOver = new SectionModel() { Name = "Orphaned", Colour = "#FFFFFF9F", ChildSections = selectedSectionModel.ChildSections, Tasks = selectedSectionModel.Tasks };

                            //makes sure that the colour of all children match the orphaned section
                            foreach (SectionModel section in handOver.getDescendants(handOver))
                            {
                                // Every descendant takes the orphan colour, so the moved subtree
                                // looks like one block.
                                section.Colour = handOver.Colour;
                            }

                            // The orphan goes into slot 2, which pushes the deleted section to
                            // slot 3. The removal below finds that section by reference, so the
                            // orphan ends up where it was. The orphan holds the same ChildSections
                            // and Tasks collections, not copies.
                            ProjectProperty.Sections.Insert(2, handOver);

                            // Selecting the orphan keeps the moved content highlighted. Because
                            // selectedRow is set to null at the end, this selection lasts only
                            // until then.
                            selectedRow = handOver;

                            highlightOnlySelectedRow();

                            if (inSnippetsTab) { updateSnippetPanel(); }

                        }


                    }

                    //if above conditions are not met
                    //tasks and child sections are transferred to the previous section
                    else
                    {
                        //transfer snippets to the front page by default
             
                        foreach (SnippetModel snippets in selectedSectionModel.Snippets)
                        {
                            // Snippets from any other section also go to the first section,
                            // whichever branch follows.
                            ProjectProperty.Sections[0].Snippets.Add(snippets);
                        }

                        //if the section is on top level
                        if (ProjectProperty.Sections.Contains(selectedSectionModel))
                        {
                            //store the previous section
                            SectionModel section = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(selectedSectionModel) - 1];

                            // Tasks go to the previous top-level section. If that section has
                            // children, they go to its last child instead, which is the row shown
                            // just above the deleted section.
                            SectionModel currentSection;

                            if (section.ChildSections.Count > 0)
                            {
                                currentSection = section.ChildSections[section.ChildSections.Count - 1];
                            }
                            else
                            {
                                currentSection = section;
                            }

                            foreach (TaskModel task in selectedSectionModel.Tasks)
                            {
                                currentSection.Tasks.Add(task);
                            }

                            // Child sections always go to the previous top-level section itself,
                            // not to its last child, and are recoloured to match it.
                            foreach (SectionModel childSection in selectedSectionModel.ChildSections)
                            {
                                childSection.Colour = section.Colour;
                                section.ChildSections.Add(childSection);
                            }

                        }

                        else
                        {
                            //store the parent section
                            SectionModel section =
                            selectedSectionModel.getParent(ProjectProperty) as SectionModel;

                            // For a nested section, tasks go to the sibling just above it. If it
                            // is the first child, they go to its parent. Child sections move up
                            // into the parent, in the removed section's place.
                            SectionModel currentSection;

                            if (section.ChildSections.IndexOf(selectedSectionModel) > 0)
                            {
                                currentSection = section.ChildSections[section.ChildSections.IndexOf(selectedSectionModel) - 1];
                            }
                            else
                            {
                                currentSection = section;
                            }
                            foreach (TaskModel task in selectedSectionModel.Tasks)
                            {
                                currentSection.Tasks.Add(task);
                            }

                            int insertIndex = section.ChildSections.IndexOf(selectedSectionModel) + 1;
                            foreach (SectionModel childSection in selectedSectionModel.ChildSections)
                            {
                                childSection.Colour = section.Colour;
                                section.ChildSections.Insert(insertIndex++, childSection);
                            }

                        }
                    }

                    //and the section is removed
                    parent = selectedSectionModel.getParent(ProjectProperty);
                    //if of type sectionmodel
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        (parent as SectionModel).ChildSections.Remove(selectedSectionModel);
                    }
                    //otherwise remove from the project model
                    if (parent.ToString().Contains("ProjectDataModel"))
                    {
                        (parent as ProjectDataModel).Sections.Remove(selectedSectionModel);
                    }

                }
                //if task selected
                if (selectedRow.ToString().Contains("TaskModel"))
                {
                    // Deleting a task keeps its snippets by moving them to the first section.
                    TaskModel selectedTaskModel = selectedRow as TaskModel;
                    foreach (SnippetModel snippets in selectedTaskModel.Snippets)
                    {
                        ProjectProperty.Sections[0].Snippets.Add(snippets);
                    }
                    //remove task model from its parent section
                    selectedTaskModel.getParentSection(ProjectProperty).Tasks.Remove(selectedTaskModel);
                }
                //if a snippet is selected
                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    SnippetModel selectedSnippetModel = selectedRow as SnippetModel;

                    if (inSnippetsTab)
                    {
                        //find snippet tab control
                        DependencyObject parentControl = LogicalTreeHelper.GetParent(this);
                        // The snippets tab control is found by walking up the logical tree and
                        // matching its type name as text.
                        while (parentControl != null && !parentControl.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                        {
                            parentControl = LogicalTreeHelper.GetParent(parentControl);
                        }

                        if (parentControl != null)
                        {
                            SnippetsTabControl snippetsTabControl = (parentControl as SnippetsTabControl);

                            if (selectedSnippetModel == snippetsTabControl.selectedSnippet)
                            {
                                // If the snippet being deleted is open in the snippets tab, that
                                // view is cleared first so it does not keep showing a removed
                                // snippet.
                                snippetsTabControl.updateSelectedSnippet(null, false);
                            }
                        }
                    }
           

                    object parent = selectedSnippetModel.getParent();

                    //remove snippet id from highlight model
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        // The snippet's ID is removed from the highlights in its source that carry
                        // its HighlightID. This unlinks the highlight before the snippet leaves
                        // its section or task.
                        foreach (HighlightModel highlight in selectedSnippetModel.GetSource().Highlights)
                        {
                            if (highlight.HightlightID == selectedSnippetModel.HighlightID)
                            {
                                highlight.AssociatedSnippetGuids.Remove(selectedSnippetModel.SnippetID);
                            }
                        }

                        (parent as SectionModel).Snippets.Remove(selectedSnippetModel);
                    }

                    if (parent.ToString().Contains("TaskModel"))
                    {
                        foreach (HighlightModel highlight in selectedSnippetModel.GetSource().Highlights)
                        {
                            if (highlight.HightlightID == selectedSnippetModel.HighlightID)
                            {
                                highlight.AssociatedSnippetGuids.Remove(selectedSnippetModel.SnippetID);
                            }
                        }

                        (parent as TaskModel).Snippets.Remove(selectedSnippetModel);
                    }
                }
                // The selection is cleared after any kind of deletion. The menu buttons are
                // refreshed even when the selected row was not valid.
                selectedRow = null;
            }
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Restores the resting look: base colour, a dark shadow below and a bottom margin of 5. A
        /// disabled button gets the grey styling instead.
        /// </summary>
        private void MenuButton_MouseUp(Border border)
        {
            //hover effect
            border.Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryBase_Background"];
            border.Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#172B4D"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            border.Margin = new Thickness(0, 5, 5, 5);


            // The disabled check comes last, so it overrides the styling set above.
            if (!border.IsEnabled)
            {
                border.Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
                border.Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                border.Margin = new Thickness(0, 5, 5, 5);
            }
        }

        /// <summary>
        /// Pressed look: a transparent shadow and a bottom margin of 0 instead of 5, so the button
        /// appears to sink.
        /// </summary>
        private void MenuButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //sink effect on menu button
            (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryClick_Background"];
            (sender as Border).Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("Transparent"),
                Direction = 90,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            (sender as Border).Margin = new Thickness(0, 5, 5, 0);

            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        private void MenuButton_MouseMove(object sender, MouseEventArgs e)
        {
            // While dragging with the button held, the pressed look stays; otherwise the hover
            // look is shown.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryClick_Background"];
                (sender as Border).Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("Transparent"),
                    Direction = 90,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 0);
            }
            else
            {
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryHover_Background"];
                (sender as Border).Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#38578C"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }

            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        /// <summary>
        /// Leaving the button resets it to the resting look, so a press that ends outside the
        /// button does not leave it sunk.
        /// </summary>
        private void MenuButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryBase_Background"];
            (sender as Border).Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#172B4D"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            (sender as Border).Margin = new Thickness(0, 5, 5, 5);

            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        //Adds a new task above or below an existing object 
        public void AddTask(UIElement row, string position)
        {
            //if the position isn't top or bottom in state returns an error
            if (!(position == "Top" || position == "Bottom"))
                throw new InvalidOperationException();

            // The position check comes before the null check, so a bad position throws even when
            // the row is null. The position must be exactly "Top" or "Bottom", case-sensitive.
            if (row == null)
                return;

            TaskModel newTask = new TaskModel();

            //if the attempting to add new task via one of the tasks
            if (((row as FrameworkElement).DataContext).ToString().Contains("TaskModel"))
            {
                //get row data context and extract task model
                TaskModel task = (row as FrameworkElement).DataContext as TaskModel;

                //get task parent section
                SectionModel sectionModel = task.getParentSection(ProjectProperty);

                //set new task title
                newTask.Content = "New Task";

                // "Top" on a task inserts the new task at the task's own index, which shifts the
                // task down by one.
                if (position == "Top")
                {
                    //put new task right before the task
                    sectionModel.Tasks.Insert(sectionModel.Tasks.IndexOf(task), newTask);
                }

                // "Bottom" on a task hands over the task's snippet collection itself and gives the
                // task an empty one. For example, task T with snippets [a, b] becomes T []
                // followed by a new task [a, b].
                if (position == "Bottom")
                {
                    //transfer snippets head task to new tasks
                    newTask.Snippets = task.Snippets;
                    //clear task snippets
                    task.Snippets = new ObservableCollection<SnippetModel>();

                    if (sectionModel.Tasks.IndexOf(task) == sectionModel.Tasks.Count - 1)
                    {
                        //Task is the last element in the section, hence just adding the new task in order works
                        sectionModel.Tasks.Add(newTask);
                    }
                    else
                    {
                        //If the task is not last, order must be specified
                        sectionModel.Tasks.Insert(sectionModel.Tasks.IndexOf(task) + 1, newTask);
                    }
                }
            }

            //if section
            if (((row as FrameworkElement).DataContext).ToString().Contains("SectionModel"))
            {
                //get row data context and extract section model
                SectionModel sectionModel = (row as FrameworkElement).DataContext as SectionModel;

                //set new task title
                newTask.Content = "New Task";

                // "Bottom" on a section moves the section's own snippets into a new task. That
                // task goes first in the task list, ahead of the section's existing tasks.
                if (position == "Bottom")
                {
                    //transfer snippets head task to new tasks
                    newTask.Snippets = sectionModel.Snippets;
                    //clear task snippets
                    sectionModel.Snippets = new ObservableCollection<SnippetModel>();

                    //make sure new tasks is at the top of the list
                    sectionModel.Tasks.Insert(0, newTask);
                }

                // "Top" on a section appends the new task to whatever contains the row above: the
                // section itself, or the section of the task above. A snippet row above is first
                // resolved to its owner.
                if (position == "Top")
                {
                    //store the previous rows data context
                    object previousRow = previousRowContext(row);
                    //if it contains a snippet model
                    if (previousRow.ToString().Contains("SnippetModel"))
                    {
                        //hence previous row is a snippet, get the snippets parent object
                        previousRow = (previousRow as SnippetModel).getParent();
                    }

                    //if the parent is a section
                    if (previousRow.ToString().Contains("SectionModel"))
                    {
                        SectionModel parentSectionModel = previousRow as SectionModel;

                        //set new task title
                        newTask.Content = "New Task";

                        //add task to end of list
                        parentSectionModel.Tasks.Add(newTask);
                    }
                    //if the parent is a task
                    if (previousRow.ToString().Contains("TaskModel"))
                    {
                        TaskModel parentTaskModel = previousRow as TaskModel;

                        SectionModel parentSectionModel = parentTaskModel.getParentSection(ProjectProperty);

                        //set new task title
                        newTask.Content = "New Task";

                        //add task to end of list
                        parentSectionModel.Tasks.Add(newTask);
                    }

                }
            }

            //if snippet
            if (((row as FrameworkElement).DataContext).ToString().Contains("SnippetModel"))
            {
                //get row data context and extract snippet model
                SnippetModel snippetModel = (row as FrameworkElement).DataContext as SnippetModel;

                //get snippet parent
                object parent = snippetModel.getParent();

                //if the snippets parent is a section
                if (parent.ToString().Contains("SectionModel"))
                {
                    // The new task takes the snippets after the clicked one and is placed first
                    // among the section's tasks.
                    SectionModel parentSectionModel = parent as SectionModel;

                    //set new task title
                    newTask.Content = "New Task";

                    //transfer all snippets after the snippet to the new task

                    //Get all snippets after clicked element

                    for (int i = parentSectionModel.Snippets.IndexOf(snippetModel) + 1; i < parentSectionModel.Snippets.Count; i++)
                    {
                        //add snippet to new task
                        newTask.Snippets.Add(parentSectionModel.Snippets[i]);

                    }

                    //remove the snippets which were passed on from the section
                    int containerLength = parentSectionModel.Snippets.Count;

                    // Each pass removes the element right after the clicked snippet, so the loop
                    // removes exactly the snippets copied above. For example, with [a, b, c, d]
                    // and b clicked, the new task gets [c, d] and the section keeps [a, b]. With
                    // "Top", b also moves, giving the new task [b, c, d] and leaving the section
                    // [a].
                    for (int i = 0; i < containerLength; i++)
                    {
                        if (i > parentSectionModel.Snippets.IndexOf(snippetModel))
                        {
                            // Removing by position after the clicked snippet keeps its index fixed
                            // while the list shrinks.
                            parentSectionModel.Snippets.Remove(parentSectionModel.Snippets[parentSectionModel.Snippets.IndexOf(snippetModel) + 1]);
                        }
                    }

                    //when inserting on top of a snippet we need to move the first snippets into the task
                    if (position == "Top")
                    {
                        //move snippets to the new task
                        newTask.Snippets.Insert(0, snippetModel);

                        //and remove the snippet from the section
                        parentSectionModel.Snippets.Remove(snippetModel);
                    }
                    //if this action was performed when positioned at the bottom the snippet itself is kept in the section,
                    //because the order of the elements is fine already

                    //add task to start of list
                    parentSectionModel.Tasks.Insert(0, newTask);

                }
                //if the snippets parent is a task
                if (parent.ToString().Contains("TaskModel"))
                {
                    TaskModel parentTaskModel = parent as TaskModel;

                    //get parent sectionmodel of the task
                    SectionModel parentSectionModel = parentTaskModel.getParentSection(ProjectProperty);

                    //set new task title
                    newTask.Content = "New Task";

                    //transfer all snippets after the snippet to the new task

                    //Get all snippets after clicked element
                    for (int i = parentTaskModel.Snippets.IndexOf(snippetModel) + 1; i < parentTaskModel.Snippets.Count; i++)
                    {
                        //add snippet to new task
                        newTask.Snippets.Add(parentTaskModel.Snippets[i]);

                    }

                    //remove the snippets which were passed on from the previous task
                    int containerLength = parentTaskModel.Snippets.Count;

                    // Same split as for a section: the task keeps the snippets before the click
                    // point, and the new task receives the rest.
                    for (int i = 0; i < containerLength; i++)
                    {
                        if (i > parentTaskModel.Snippets.IndexOf(snippetModel))
                        {
                            parentTaskModel.Snippets.Remove(parentTaskModel.Snippets[parentTaskModel.Snippets.IndexOf(snippetModel) + 1]);
                        }
                    }

                    //when inserting on top of a snippet we need to move the first snippets into the task
                    if (position == "Top")
                    {
                        //move snippets to the new task
                        newTask.Snippets.Insert(0, snippetModel);

                        //and remove the snippet from the previous task
                        parentTaskModel.Snippets.Remove(snippetModel);
                    }


                    // The new task goes directly after the task it was split from, so the snippets
                    // stay in order.
                    if (parentSectionModel.Tasks.IndexOf(parentTaskModel) != parentSectionModel.Tasks.Count - 1)
                    {
                        //If the task is not last, order must be specified
                        parentSectionModel.Tasks.Insert(parentSectionModel.Tasks.IndexOf(parentTaskModel) + 1, newTask);
                    }
                    else
                    {
                        //Task is the last element in the section, hence just adding the new task in order works
                        parentSectionModel.Tasks.Add(newTask);
                    }
                }
            }

            // The row is looked up after the model change. If the row or its name box cannot be
            // found, the task is still added but not put into editing.
            var newTaskRow = getRow(newTask);
            if (newTaskRow != null)
            {
                var content = findVisualByName(newTaskRow, "TaskNameCell");
                if (content != null)
                {
                    // Assumes the TaskNameCell's first child's first child is the TextBox.
                    TextBox taskTextBox = (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(content, 0) as FrameworkElement, 0) as TextBox);
                    if (taskTextBox != null)
                    {
                        taskTextBox.Focusable = true;

                        Action act = () =>
                        {
                            taskTextBox.Focus();
                        };

                        // Focus is queued at idle priority so it runs after the current input and
                        // layout work. SelectAll and the caret brush are applied right away.
                        this.Dispatcher.BeginInvoke(act, DispatcherPriority.ApplicationIdle);
                        
                        taskTextBox.SelectAll();
                        taskTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                        // Remembered as the text box being edited, so later handlers treat it as
                        // the active one.
                        clickedTextBox = taskTextBox;
                    }
                }
            }

            droppedRow = newTask;
            selectedRow = newTask;
            // In the snippets tab the existing highlighting is left in place. Elsewhere only the
            // new task stays highlighted.
            if(!inSnippetsTab)removeHighlighting();
            highlightSelectedRow();
            setAvaliableMenuButtons();
        }
    }
}
