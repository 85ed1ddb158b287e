/*
 * Deletes the selected table row (a section, task or snippet) from the project model and moves its
 * contents elsewhere, inserts new tasks next to a given row, styles the menu border buttons on
 * mouse events, and opens the structure help window. Model types are told apart by whether
 * ToString() contains the type name. Sections[0] of Globals.ProjectData is used as the bucket that
 * receives snippets from deleted rows. Both deleteRowButton and AddTask change the model first,
 * then update selectedRow, the highlighting and the available menu buttons, so the view follows
 * the new model state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using WritingHelper.Models;
using WritingHelper.Properties;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Threading.Timer;

namespace WritingHelper.Views
{
    public partial class TableStructureControl : UserControl
    {
        #region buttons

        /// <summary>
        /// Works on selectedRow, which is set elsewhere. Only the branch whose type name matches
        /// the row's ToString() text does any work. Apart from a cancelled section removal, the
        /// method ends by clearing selectedRow and recalculating the menu buttons, and the
        /// recalculation runs even when no valid row was selected.
        /// </summary>
        private void deleteRowButton(object sender, MouseButtonEventArgs e)
        {
            //handle the keys first before finding the row so the highlights update correctly
            handleKeys();

            //close the foldout menu
            Action MouseUp = () => { MenuButton_MouseUp(sender as Border); };
            // The restyle is queued at ApplicationIdle, so it runs after this handler and its
            // model changes have finished.
            this.Dispatcher.BeginInvoke(MouseUp, DispatcherPriority.ApplicationIdle);


            //find the selected row
            if (isSelectedRowValid())
            {
                // Relies on ToString() giving the type name, which is what object.ToString()
                // returns when it is not overridden.
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionToDelete = selectedRow as SectionModel;
                    // If the user declines, the flag is cleared and the method returns at once, so
                    // selectedRow is kept and the menu buttons are not recalculated.
                    if (!confirmSectionRemoval(sectionToDelete))
                    {
                        delete = false;
                        return;
                    }
                    // A top-level section at index 2 gets special handling. Instead of handing its
                    // tasks and children to the previous top-level section, it creates a new
                    // "Orphaned" section at index 2. Example: [bucket, X, S, T] becomes [bucket,
                    // X, Orphaned, S, T] after the insert, and [bucket, X, Orphaned, T] after the
                    // removal at the end.
                    if (Globals.ProjectData.Sections.Contains(sectionToDelete) &&
                        Globals.ProjectData.Sections.IndexOf(sectionToDelete) == 2)
                    {
                        //Move any snippet content to the snippet bucket
                        foreach (SnippetModel snippet in sectionToDelete.Snippets)
                        {
                            // The snippet objects themselves are appended to the bucket section's
                            // list. No copies are made.
                            Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                        }
                        //Move any tasks or child sections to an orphaned section
                        if (sectionToDelete.ChildSections.Count > 0 || sectionToDelete.Tasks.Count > 0)
                        {
                            var addedSection = new SectionModel() {Name="Orphaned",Colour="#FFFFFF9F" };
                            // Assigns the collection instances, not copies, so the orphan section
                            // takes over the deleted section's child and task lists as they are.
                            addedSection.ChildSections = sectionToDelete.ChildSections;
                            addedSection.Tasks = sectionToDelete.Tasks;
                            // Every descendant of the orphan section is recoloured to the orphan's
                            // colour, which keeps the moved subtree visually consistent.
                            foreach(SectionModel section in addedSection.getDescendants(addedSection))
                            {
                                section.Colour = addedSection.Colour;
                            }
                            Globals.ProjectData.Sections.Insert(2, addedSection);
                            // The highlight moves to the new orphan section. selectedRow is still
                            // set to null at the end of this method.
                            selectedRow = addedSection;
                            highlightOnlySelectedRow();
                            if(inSnippetsTab)
                            {
                                updateSnippetPanel(true);
                            }
                        }
                    }
                    else
                    {
                        //Move any snippet content to the bucket
                        foreach (SnippetModel snippet in sectionToDelete.Snippets)
                        {
                            Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                        }

                        // Top-level section at any index other than 2. Its content goes to the
                        // top-level section just before it, looked up by index while the deleted
                        // section is still in the list.
                        if (Globals.ProjectData.Sections.Contains(sectionToDelete))
                        {
                            //Move any tasks or child sections to a subsection of the previous sibling, or its parent
                            SectionModel section = Globals.ProjectData.Sections[
                                Globals.ProjectData.Sections.IndexOf(sectionToDelete) - 1];
                            SectionModel targetSection;
                            // Tasks go to the last child of the preceding section if it has
                            // children, otherwise to the preceding section itself. Example: if the
                            // preceding section P has children [C1, C2], the tasks are appended to
                            // C2.
                            if(section.ChildSections.Count > 0)
                            {
                                targetSection = section.ChildSections[section.ChildSections.Count - 1];

                            }
                            else
                            {
                                targetSection = section;
                            }
                            foreach (var task in sectionToDelete.Tasks)
                            {
                                targetSection.Tasks.Add(task);
                            }

                            // Child sections are always appended to the preceding section itself,
                            // not to targetSection, and take its colour.
                            foreach (var child in sectionToDelete.ChildSections)
                            {
                                child.Colour = section.Colour;
                                section.ChildSections.Add(child);
                            }
                        }
                        else
                        {
                            //Move any tasks or child sections to the previous sibling, or the parent
                            SectionModel parentSection = sectionToDelete.getParent() as SectionModel;
                            // A nested section gives its content to the sibling just before it. If
                            // it is the parent's first child, the content goes to the parent.
                            SectionModel section;
                            if(parentSection.ChildSections.IndexOf(sectionToDelete) > 0)
                            {
                                section = parentSection.ChildSections[
                                    parentSection.ChildSections.IndexOf(sectionToDelete) - 1];
                            }
                            else
                            {
                                section = parentSection;
                            }
                            // Tasks and child sections are appended after whatever the receiving
                            // section already holds. Moved children take the receiver's colour.
                            foreach (var task in sectionToDelete.Tasks)
                            {
                                section.Tasks.Add(task);
                            }

                            foreach (var child in sectionToDelete.ChildSections)
                            {
                                child.Colour = section.Colour;
                                section.ChildSections.Add(child);
                            }
                        }
                    }

                    //finally remove the section from the parent
                    object parent = sectionToDelete.getParent();
                    // The removal happens only after the content is moved, because the sibling
                    // lookups above use IndexOf and need the section still in its list. The
                    // parent's type decides which collection it is removed from.
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        ((SectionModel) parent).ChildSections.Remove(sectionToDelete);
                    }

                    if (parent.ToString().Contains("ProjectDataModel"))
                    {
                        ((ProjectDataModel) parent).Sections.Remove(sectionToDelete);
                    }
                }

                // A deleted task gives its snippets to the bucket in Sections[0], then leaves its
                // parent section's task list.
                if (selectedRow.ToString().Contains("TaskModel"))
                {
                    TaskModel taskToDelete = selectedRow as TaskModel;
                    foreach(SnippetModel snippet in taskToDelete.Snippets)
                    {
                        Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                    }
                    taskToDelete.getParentSection().Tasks.Remove(taskToDelete);
                }

                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    SnippetModel snippetToDelete = selectedRow as SnippetModel;
                    // In the snippets tab, walks up the logical tree to the first ancestor whose
                    // ToString() contains the SnippetsTabControl type name. If that tab is showing
                    // this snippet, its selection is cleared with updateSelectedSnippet(null,
                    // true).
                    if(inSnippetsTab)
                    {
                        //get the snippets tab
                        var snippetsTab = LogicalTreeHelper.GetParent(this);

                        while (snippetsTab != null &&
                               !snippetsTab.ToString()
                                   .Contains("WritingHelper.Views.SnippetsTabControl"))
                        {
                            snippetsTab = LogicalTreeHelper.GetParent(snippetsTab);
                        }

                        if (snippetsTab != null)
                        {
                            var snippetControl = snippetsTab as SnippetsTabControl;

                            if(snippetToDelete == snippetControl.selectedSnippet)
                        {
                                snippetControl.updateSelectedSnippet(null, true);
                            }
                         
                        }
                    }

                    //delete the snippet highlight
                    snippetToDelete.getParent();
                    // The parent may be a section or a task, and each case below removes the
                    // snippet from that parent's own Snippets list.
                    object parent = snippetToDelete.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        // For each highlight in the snippet's source whose HightlightID matches
                        // the snippet's HighlightID, the snippet's ID is taken off its associated
                        // GUID list. The highlight itself stays in place.
                        foreach (HighlightModel highlight in snippetToDelete.GetSource().Highlights)
                        {
                            if (highlight.HightlightID == snippetToDelete.HighlightID)
                            {
                                highlight.AssociatedSnippetGuids.Remove(snippetToDelete.SnippetID);
                            }
                        }

                        ((SectionModel) parent).Snippets.Remove(snippetToDelete);
                    }

                    // Same unlinking as the section case, for a snippet that belongs to a task.
                    if (parent.ToString().Contains("TaskModel"))
                    {
                        foreach (HighlightModel highlight in snippetToDelete.GetSource().Highlights)
                        {
                            if (highlight.HightlightID == snippetToDelete.HighlightID)
                            {
                                highlight.AssociatedSnippetGuids.Remove(snippetToDelete.SnippetID);
                            }
                        }

                        ((TaskModel) parent).Snippets.Remove(snippetToDelete);
                    }
                }

                // Cleared after any successful deletion, so no deleted object stays selected.
                selectedRow = null;

            }
            // Refreshes which menu buttons are enabled. This matters most after selectedRow has
            // been cleared.
            setAvaliableMenuButtons();
        }

        #endregion

        #region helper functions

        // This function changes the menu button on mouse release
        private void MenuButton_MouseUp(Border border)
        {
            // Restores the resting look: base background, a dark shadow with Direction 270 (below
            // the button) and a bottom margin of 5.
            border.Background =
                (SolidColorBrush) Application.Current.Resources["ButtonSecondaryBase_Background"];
            border.Effect = new DropShadowEffect()
            {
                Color = (Color) ColorConverter.ConvertFromString("#172B4D"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            // The pressed look uses a bottom margin of 0 and a transparent shadow, so putting 5
            // back here is what makes the release visible.
            border.Margin = new Thickness(0, 5, 5, 5);

            //In the case that this is a button inside a foldout, make sure we are disabled
            if (!border.IsEnabled)
            {
                // The disabled style is applied after the enabled one and overwrites it, so a
                // disabled border never keeps the normal styling.
                border.Background =
                    (SolidColorBrush) Application.Current.Resources["ButtonDisabled_Background"];
                border.Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                border.Margin = new Thickness(0, 5, 5, 5);
            }
        }

        // This function changes the menu button on mouse click
        private void MenuButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Border).Background =
                (SolidColorBrush) Application.Current.Resources["ButtonSecondaryBase_Background"];
            (sender as Border).Effect = new DropShadowEffect()
            {
                Color = (Color) ColorConverter.ConvertFromString("Transparent"),
                Direction = 90,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            (sender as Border).Margin = new Thickness(0, 5, 5, 0);

            //In the case that this is a button inside a foldout, make sure we are disabled
            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background =
                    (SolidColorBrush) Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        // This function changes the menu button while the mouse moves over it
        private void MenuButton_MouseMove(object sender, MouseEventArgs e)
        {
            // If the left button is still pressed while the mouse moves, the pressed look is kept
            // (transparent shadow, Direction 90, bottom margin 0). Otherwise the hover background
            // and a lighter shadow are shown. In both cases the disabled check below overrides the
            // result.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                (sender as Border).Background =
                    (SolidColorBrush) Application.Current.Resources[
                        "ButtonSecondaryBase_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("Transparent"),
                    Direction = 90,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 0);
            }
            else
            {
                (sender as Border).Background =
                    (SolidColorBrush) Application.Current.Resources[
                        "ButtonSecondaryHover_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("#38578C"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }

            //In the case that this is a button inside a foldout, make sure we are disabled
            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background =
                    (SolidColorBrush) Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        //Reset the menu button when the mouse leaves its bounds
        private void MenuButton_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background =
                (SolidColorBrush) Application.Current.Resources["ButtonSecondaryBase_Background"];
            (sender as Border).Effect = new DropShadowEffect()
            {
                Color = (Color) ColorConverter.ConvertFromString("#172B4D"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            (sender as Border).Margin = new Thickness(0, 5, 5, 5);

            //In the case that this is a button inside a foldout, make sure we are disabled
            if (!(sender as Border).IsEnabled)
            {
                (sender as Border).Background =
                    (SolidColorBrush) Application.Current.Resources["ButtonDisabled_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color) ColorConverter.ConvertFromString("#6F6F6F"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 5, 5);
            }
        }

        /// <summary>
        /// Opens the structure help onboarding window without blocking (Show, not ShowDialog),
        /// owned by the main window, with the first help page's XML path and an empty bool list.
        /// </summary>
        private void StructureHelp_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            var onboardingWindow =
                new OnboardingWindow("Resources/Onboarding/Structure/StructureHelp1.xml", new List<bool>())
                {
                    Owner = Globals.MainWindow
                };
            onboardingWindow.Show();
        }
        /// <summary>
        /// Adds a "New Task" next to row, which must be "Top" or "Bottom" of that row. Where the
        /// task goes depends on the row's DataContext type. The task is then focused for editing
        /// and selected.
        /// </summary>
        public void AddTask(UIElement row, string position)
        {
            #region Errors

            // Checked before the null-row test, so a wrong position string throws even when row is
            // null.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            //If no row exists, we do not do anything
            if (row == null)
                return;

            #endregion

            #region Model
            TaskModel task = new TaskModel();

            // Task row. "Top" inserts the new task just before it. "Bottom" gives the new task the
            // row task's snippet collection, gives the row task a new empty collection, and
            // inserts the new task just after it. Example: Bottom on B in [A, B, C] gives [A, B,
            // new, C], with new holding B's former snippets.
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                TaskModel taskToInsert = (row as FrameworkElement).DataContext as TaskModel;
                SectionModel taskParent = taskToInsert.getParentSection();
                task.Content = "New Task";
                if (position == "Top")
                {
                    taskParent.Tasks.Insert(taskParent.Tasks.IndexOf(taskToInsert), task);
                }

                if (position == "Bottom")
                {
                    task.Snippets = taskToInsert.Snippets;
                    taskToInsert.Snippets = new ObservableCollection<SnippetModel>();
                    if (taskParent.Tasks.IndexOf(taskToInsert) == taskParent.Tasks.Count - 1)
                        taskParent.Tasks.Add(task);
                    else
                        taskParent.Tasks.Insert(taskParent.Tasks.IndexOf(taskToInsert) + 1, task);
                }
            }

            // Section row. "Bottom" hands the section's own snippets to the new task and makes it
            // the section's first task.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                SectionModel SectionOfTask = (row as FrameworkElement).DataContext as SectionModel;
                task.Content = "New Task";

                if (position == "Bottom")
                {
                    //Move the section's snippets to the new task
                    task.Snippets = SectionOfTask.Snippets;
                    SectionOfTask.Snippets = new ObservableCollection<SnippetModel>();
                    SectionOfTask.Tasks.Insert(0,task);
                }


                // "Top" on a section row appends the task to whatever comes before the row.
                // previousRowContext gives that row's model. A snippet is replaced by its parent,
                // so the task ends up at the end of the section or of the task's parent section.
                if (position == "Top")
                {
                    //Get the model of the row above
                    object previousRowModel = previousRowContext(row);

                    //Handle the top of a section or a snippet
                    if(previousRowModel.ToString().Contains("SnippetModel")) {
                        previousRowModel = ((SnippetModel)previousRowModel).getParent();
                    }
                    if (previousRowModel.ToString().Contains("SectionModel"))
                    {
                        SectionModel sectionToDrop = previousRowModel as SectionModel;
                        task.Content = "New Task";
                        sectionToDrop.Tasks.Add(task);
                    }

                    if (previousRowModel.ToString().Contains("TaskModel"))
                    {
                        SectionModel sectionToDrop = (previousRowModel as TaskModel).getParentSection();
                        task.Content = "New Task";
                        sectionToDrop.Tasks.Add(task);
                    }
                }
            }

            // Snippet row. The parent's snippets are split after the row snippet, and the trailing
            // ones move into the new task. With "Top", the row snippet moves too and becomes the
            // new task's first snippet.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                SnippetModel snippetToInsert = (row as FrameworkElement).DataContext as SnippetModel;
                object taskOfSnippet = snippetToInsert.getParent();

                // Example: the section has snippets [s0, s1, s2, s3] and the row is s1. The first
                // loop copies s2 and s3 into the task. In the second loop, only i = 2 and i = 3
                // pass i > 1, and each pass removes the element at index 2, leaving [s0, s1].
                // "Top" then gives task [s1, s2, s3] and section [s0].
                if (taskOfSnippet.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionToDrop = (taskOfSnippet as SectionModel);
                    task.Content = "New Task";
                    for (int i = sectionToDrop.Snippets.IndexOf(snippetToInsert) + 1;
                        i < sectionToDrop.Snippets.Count;
                        i++)
                    {
                        task.Snippets.Add(sectionToDrop.Snippets[i]);
                    }

                    // The count is taken once before the loop, because each removal shrinks the
                    // list while the loop still needs the original number of passes.
                    int snippetCount = sectionToDrop.Snippets.Count;
                    for (int i = 0; i < snippetCount; i++)
                    {
                        if (i > sectionToDrop.Snippets.IndexOf(snippetToInsert))
                        {
                            sectionToDrop.Snippets.Remove(
                                sectionToDrop.Snippets[sectionToDrop.Snippets.IndexOf(snippetToInsert) + 1]);
                        }
                    }

                    if (position == "Top")
                    {
                        //Move the dropped snippet to the new task
                        task.Snippets.Insert(0, snippetToInsert);
                        //Remove it from the old section
                        sectionToDrop.Snippets.Remove(snippetToInsert);
                    }

                    // A task made from a section-level snippet becomes the section's first task.
                    sectionToDrop.Tasks.Insert(0, task);
                }

                // Same split for a snippet inside a task. The new task is placed directly after
                // the task that held the snippet.
                if (taskOfSnippet.ToString().Contains("TaskModel"))
                {
                    TaskModel taskToDrop = (taskOfSnippet as TaskModel);
                    SectionModel sectionToDrop = taskToDrop.getParentSection();
                    task.Content = "New Task";
                    for (int i = taskToDrop.Snippets.IndexOf(snippetToInsert) + 1;
                        i < taskToDrop.Snippets.Count;
                        i++)
                    {
                        task.Snippets.Add(taskToDrop.Snippets[i]);
                    }

                    int snippetCount = taskToDrop.Snippets.Count;
                    for (int i = 0; i < snippetCount; i++)
                    {
                        if (i > taskToDrop.Snippets.IndexOf(snippetToInsert))
                        {
                            taskToDrop.Snippets.Remove(
                                taskToDrop.Snippets[taskToDrop.Snippets.IndexOf(snippetToInsert) + 1]);
                        }
                    }

                    if (position == "Top")
                    {
                        //Move the dropped snippet to the new task
                        task.Snippets.Insert(0, snippetToInsert);
                        //Remove it from the old task
                        taskToDrop.Snippets.Remove(snippetToInsert);
                    }

                    if (sectionToDrop.Tasks.IndexOf(taskToDrop) != sectionToDrop.Tasks.Count - 1)
                    {
                        sectionToDrop.Tasks.Insert(sectionToDrop.Tasks.IndexOf(taskToDrop) + 1, task);
                    }
                    else
                    {
                        sectionToDrop.Tasks.Add(task);
                    }
                }
            }

            #endregion

            #region View

            // View part: looks up the row generated for the new model task. If the row or its name
            // cell is not found, no textbox gets focus, but the selection below is still updated.
            var newRow = getRow(task);
            if (newRow != null)
            {
                FrameworkElement rowName = findVisualByName(newRow, "TaskNameCell");
                if (rowName != null)
                {
                    // The task name textbox is the first child of the first child of the
                    // "TaskNameCell" element.
                    TextBox taskTextBox =
                        VisualTreeHelper.GetChild((VisualTreeHelper.GetChild(rowName, 0) as FrameworkElement), 0) as
                            TextBox;
                    if (taskTextBox != null)
                    {
                        //Focus the textbox of the new task
                        taskTextBox.Focusable = true;
                        Action focusTaskContent  = () => { taskTextBox.Focus();  };
                        // Focus is queued until the dispatcher is idle, while the text selection
                        // and the black caret are set straight away. clickedTextBox records the
                        // textbox being edited.
                        this.Dispatcher.BeginInvoke(focusTaskContent, DispatcherPriority.ApplicationIdle);
                        taskTextBox.SelectAll();
                        taskTextBox.CaretBrush = (Brush) new BrushConverter().ConvertFromString("Black");
                        clickedTextBox = taskTextBox;
                    }
                }
            }

            // The new task becomes both the dropped and the selected row. Existing highlighting is
            // cleared only outside the snippets tab, and then the selected row is highlighted and
            // the menu buttons are refreshed.
            droppedRow = task;
            selectedRow = task;
            if(!inSnippetsTab)
            {
                removeHighlighting();
            }            
            highlightSelectedRow();
            setAvaliableMenuButtons();

            #endregion
        }
        

        #endregion
        
    }
}
