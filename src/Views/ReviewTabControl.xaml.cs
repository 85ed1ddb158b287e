/*
 * Drives the Review screen's outline toolbar: each button handler first calls
 * ReviewOutputControl.handleKeys, acts on the selected row only when isSelectedRowValid agrees,
 * and ends by calling setAvaliableMenuButtons to refresh which buttons are enabled. Adding rows is
 * handed to ReviewOutputControl, while indenting and outdenting rewrite
 * Globals.ProjectData.Sections and the ChildSections and Tasks lists directly. Moving and deleting
 * both go through moveRow with a target row and a "Top" or "Bottom" side, and the shared delete
 * flag chooses between the two. Setting droppedRow after a change lets the selection be redrawn on
 * the row in its new place, and each pressed button's raised look is restored by a call queued at
 * ApplicationIdle.
 */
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
    /// <summary>
    /// Interaction logic for ReviewTabControl.xaml: the Review screen. Its outline buttons act on
    /// the row selected in ReviewOutputControl, which enables and disables them.
    /// </summary>
    public partial class ReviewTabControl : UserControl
    {
        /// <summary>
        /// The toolbar Borders and ReviewOutput used by every handler below exist only once
        /// InitializeComponent has built the XAML tree.
        /// </summary>
        public ReviewTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each time the screen is shown, a missing title or author flashes once the project row
        /// has been laid out.
        /// </summary>
        private void this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true when the screen becomes visible; hiding it does nothing.
            if ((bool)e.NewValue == true)
            {
                Action check = () => { ReviewOutput.checkRequiredFields(); };
                // Queued rather than called at once, because the visibility change fires before
                // layout; ContextIdle runs after layout and rendering work already queued, so the
                // rows checkRequiredFields looks at exist.
                this.Dispatcher.BeginInvoke(check, DispatcherPriority.ContextIdle);
            }
        }

        #region buttons

        private void addSectionButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            // BeginInvoke returns at once, so although this is queued before the action, the
            // button's raised look is put back only after this handler and the layout it causes
            // have finished; sender is the button's Border.
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // The new row goes below the selected one.
            if (review.isSelectedRowValid())
            {
                // Every add button passes "Bottom", so the new row is placed relative to the
                // selected row's element as found by getRow.
                review.AddSection(review.getRow(review.selectedRow), "Bottom");
            }
            // Runs even when no row was valid, so the buttons always match the selection after a
            // click.
            review.setAvaliableMenuButtons();
        }

        private void addSubsectionButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                // Same pattern as addSectionButton; only the ReviewOutputControl method called
                // differs.
                review.AddSubsection(review.getRow(review.selectedRow), "Bottom");
            }
            review.setAvaliableMenuButtons();
        }

        private void addTaskButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                // A task is added at the "Bottom" side of the selected row, like the other add
                // buttons.
                review.AddTask(review.getRow(review.selectedRow), "Bottom");
            }
            review.setAvaliableMenuButtons();
        }

        private void addSnippetButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                // A snippet is added at the "Bottom" side of the selected row, like the other add
                // buttons.
                review.AddSnippet(review.getRow(review.selectedRow), "Bottom");
            }
            review.setAvaliableMenuButtons();
        }

        /// <summary>
        /// Deletes the selected row through ReviewOutputControl.moveRow's delete branch, which
        /// sends snippets to the bin and rehomes a section's tasks and subsections.
        /// </summary>
        private void deleteRowButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                FrameworkElement selectedElement = review.getRow(review.selectedRow);
                if (selectedElement != null)
                {
                    // The flag makes moveRow take its delete branch instead of moving; the row is
                    // passed as both source and target since no target is needed.
                    review.delete = true;
                    review.moveRow(selectedElement, selectedElement, "Top");
                    // moveRow clears delete when the user keeps the section.
                    if (review.delete == false)
                    {
                        // This early return also skips setAvaliableMenuButtons, so the buttons
                        // stay as they were before the click.
                        return;
                    }
                    // Cleared so a later moveRow call is not taken as a delete.
                    review.delete = false;
                    // The selected model has been removed or replaced.
                    review.selectedRow = null;
                    // Redraws the highlight for the now-empty selection.
                    review.highlightOnlySelectedRow();
                }
            }
            review.setAvaliableMenuButtons();
        }

        /// <summary>
        /// A subsection becomes a top-level section after its parent, taking the siblings below it
        /// as its subsections; a task becomes a subsection taking the tasks below it.
        /// </summary>
        private void moveLeftButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                object selectedRow = review.selectedRow;
                // The row's type is told apart by its ToString text, so these checks rely on
                // ToString containing the class name.
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionRow = selectedRow as SectionModel;
                    // Only a subsection moves left; a top-level section is left as it is.
                    if (Globals.ProjectData.Sections.Contains(sectionRow) == false)
                    {
                        SectionModel currentParent = sectionRow.getParent() as SectionModel;
                        int position = currentParent.ChildSections.IndexOf(sectionRow);
                        // Later siblings are appended after any subsections the row already has,
                        // keeping their order.
                        foreach (SectionModel sibling in currentParent.ChildSections)
                        {
                            if (currentParent.ChildSections.IndexOf(sibling) > position)
                            {
                                sectionRow.ChildSections.Add(sibling);
                            }
                        }
                        // Removes from the row's own position to the end, so the row leaves its
                        // parent with the siblings it took. Example: children [A, B, C, D] with B
                        // selected (position 1): C and D join B, indices 3, 2 and 1 are removed,
                        // leaving [A].
                        for (int i = currentParent.ChildSections.Count - 1; i >= 0; i--)
                        {
                            if (i >= position)
                            {
                                currentParent.ChildSections.RemoveAt(i);
                            }
                        }
                        // As a new top-level section it gets a colour of its own, which its
                        // subsections then share.
                        sectionRow.Colour = Globals.ProjectData.getNewColour().ToString();
                        // Inserted directly after its former parent in the top-level list.
                        Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(currentParent) + 1, sectionRow);
                        foreach (SectionModel child in sectionRow.ChildSections)
                        {
                            child.Colour = sectionRow.Colour;
                        }
                        // Only the default name is changed; a name the user typed is kept.
                        if (sectionRow.Name == "New Subsection")
                        {
                            sectionRow.Name = "New Section";
                        }
                        // Lets the selection be redrawn on the row once it has been laid out in
                        // its new place.
                        review.droppedRow = sectionRow;
                    }
                }
                else if (selectedRow.ToString().Contains("TaskModel"))
                {
                    TaskModel taskRow = selectedRow as TaskModel;
                    SectionModel currentParent = taskRow.getParentSection();
                    int position = currentParent.Tasks.IndexOf(taskRow);
                    // The new subsection is named after the task's content, takes the parent's
                    // colour and takes over the task's snippets.
                    SectionModel newSection = new SectionModel
                    {
                        Name = taskRow.Content, Colour = currentParent.Colour, Snippets = taskRow.Snippets,
                    };
                    // Tasks after the selected one move under the new subsection, in order.
                    foreach (TaskModel sibling in currentParent.Tasks)
                    {
                        if (currentParent.Tasks.IndexOf(sibling) > position)
                        {
                            newSection.Tasks.Add(sibling);
                        }
                    }
                    // Removes from the task's position to the end, the task itself included.
                    // Example: tasks [T0, T1, T2] with T1 selected: T2 moves to the new subsection
                    // and [T0] stays.
                    for (int i = currentParent.Tasks.Count - 1; i >= 0; i--)
                    {
                        if (i >= position)
                        {
                            currentParent.Tasks.RemoveAt(i);
                        }
                    }
                    // Under a top-level section the task becomes its first subsection; under a
                    // subsection it becomes the next sibling.
                    if (Globals.ProjectData.Sections.Contains(currentParent))
                    {
                        currentParent.ChildSections.Insert(0, newSection);
                    }
                    else
                    {
                        // The parent is a subsection here, so its own parent is taken as a section
                        // to hold the new sibling.
                        SectionModel grandparentSection = currentParent.getParent() as SectionModel;
                        // Placed right after the former parent among the grandparent's
                        // subsections.
                        grandparentSection.ChildSections.Insert(grandparentSection.ChildSections.IndexOf(currentParent) + 1, newSection);
                    }
                    if (newSection.Name == "New Task")
                    {
                        newSection.Name = "New Subsection";
                    }
                    // The task model no longer exists in the outline, so the selection moves to
                    // the section that replaced it.
                    review.selectedRow = newSection;
                    review.droppedRow = newSection;
                }
            }
            review.setAvaliableMenuButtons();
        }

        /// <summary>
        /// A top-level section from index 3 on becomes the last subsection of the section above,
        /// its own subsections following it; a subsection becomes a task of the subsection above
        /// it (or of its parent), its tasks following it.
        /// </summary>
        private void moveRightButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (review.isSelectedRowValid())
            {
                object selectedRow = review.selectedRow;
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionRow = selectedRow as SectionModel;
                    if (Globals.ProjectData.Sections.Contains(sectionRow))
                    {
                        // Indices 0 to 2 are never nested. Example: a section at index 4 becomes
                        // the last subsection of the section at index 3.
                        if (Globals.ProjectData.Sections.IndexOf(sectionRow) > 2)
                        {
                            SectionModel newParent = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(sectionRow) - 1)];
                            // Added before the section is removed from the top-level list, and
                            // before its own subsections are moved.
                            newParent.ChildSections.Add(sectionRow);
                            sectionRow.Colour = newParent.Colour;
                            Globals.ProjectData.Sections.Remove(sectionRow);
                            // Its subsections are flattened into the new parent after it, since a
                            // subsection holds no subsections here; they take the new parent's
                            // colour.
                            foreach (SectionModel child in sectionRow.ChildSections)
                            {
                                newParent.ChildSections.Add(child);
                                child.Colour = newParent.Colour;
                            }
                            // Emptied with a new list because its former subsections now belong to
                            // newParent.
                            sectionRow.ChildSections = new ObservableCollection<SectionModel>();
                            if (sectionRow.Name == "New Section")
                            {
                                sectionRow.Name = "New Subsection";
                            }
                            // The moved section keeps its model, so only droppedRow is set for the
                            // redraw.
                            review.droppedRow = sectionRow;
                        }
                    }
                    else
                    {
                        SectionModel currentParent = sectionRow.getParent() as SectionModel;
                        // The subsection becomes a task with its name as content, taking over its
                        // snippets.
                        TaskModel newTask = new TaskModel
                        {
                            Content = sectionRow.Name, Snippets = sectionRow.Snippets,
                        };
                        // Example: with children [A, B], B becomes the last task of A, followed by
                        // B's own tasks; A, at index 0, has no sibling above, so its task goes to
                        // the end of the parent's own tasks.
                        if (currentParent.ChildSections.IndexOf(sectionRow) != 0)
                        {
                            SectionModel newTaskParent = currentParent.ChildSections[currentParent.ChildSections.IndexOf(sectionRow) - 1];
                            newTaskParent.Tasks.Add(newTask);
                            foreach (TaskModel child in sectionRow.Tasks)
                            {
                                newTaskParent.Tasks.Add(child);
                            }
                        }
                        else
                        {
                            currentParent.Tasks.Add(newTask);
                            foreach (TaskModel child in sectionRow.Tasks)
                            {
                                currentParent.Tasks.Add(child);
                            }
                        }
                        // Any child sections it still had move up to take its place in the parent.
                        int childIndex = currentParent.ChildSections.IndexOf(sectionRow) + 1;
                        foreach (SectionModel item in sectionRow.ChildSections)
                        {
                            item.Colour = currentParent.Colour;
                            currentParent.ChildSections.Insert(childIndex, item);
                            childIndex++;
                        }
                        // Removed last, after the indices above have been used.
                        currentParent.ChildSections.Remove(sectionRow);
                        if (newTask.Content == "New Subsection")
                        {
                            newTask.Content = "New Task";
                        }
                        // The section model is gone from the outline, so the selection moves to
                        // the task that replaced it.
                        review.selectedRow = newTask;
                        review.droppedRow = newTask;
                    }
                }
            }
            review.setAvaliableMenuButtons();
        }

        /// <summary>
        /// Moves the selected row above the row before it, through ReviewOutputControl.moveRow.
        /// </summary>
        private void moveUpButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // Cleared so that moveRow moves the row instead of deleting it.
            review.delete = false;
            if (review.isSelectedRowValid())
            {
                object selectedRow = review.selectedRow;
                FrameworkElement selectedElement = review.getRow(selectedRow);
                // The model of the row shown above the selected one, or null when there is none;
                // nothing moves then.
                var previousElement = review.previousRowContext(selectedElement);

                if (selectedRow.ToString().Contains("SectionModel") && previousElement != null)
                {
                    if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel) != true)
                    {
                        // A subsection moves above the section-level row that owns the row before it.
                        if (previousElement.ToString().Contains("TaskModel"))
                        {
                            SectionModel parent = (previousElement as TaskModel).getParentSection();
                            if (parent != null)
                            {
                                FrameworkElement grandParentElement = review.getRow(parent);
                                if (grandParentElement != null)
                                {
                                    review.moveRow(selectedElement, grandParentElement, "Top");
                                }
                            }
                        }
                        // For a snippet above, the target is the section that owns it, directly or
                        // through its task.
                        if (previousElement.ToString().Contains("SnippetModel"))
                        {
                            var parent = (previousElement as SnippetModel).getParent();
                            if (parent != null)
                            {
                                if (parent.ToString().Contains("SectionModel"))
                                {
                                    FrameworkElement parentElement = review.getRow(parent);
                                    if (parentElement != null)
                                    {
                                        review.moveRow(selectedElement, parentElement, "Top");
                                    }
                                }
                                if (parent.ToString().Contains("TaskModel"))
                                {
                                    SectionModel grandParent = (parent as TaskModel).getParentSection();
                                    if (grandParent != null)
                                    {
                                        FrameworkElement parentElement = review.getRow(grandParent);
                                        if (parentElement != null)
                                        {
                                            review.moveRow(selectedElement, parentElement, "Top");
                                        }
                                    }
                                }
                            }
                        }
                        // A section row above is itself the target.
                        if (previousElement.ToString().Contains("SectionModel"))
                        {
                            FrameworkElement previousParentElement = review.getRow(previousElement);
                            if (previousParentElement != null)
                            {
                                review.moveRow(selectedElement, previousParentElement, "Top");
                            }
                        }
                    }
                    else
                    {
                        // The top-level section at index 2 stays first.
                        if (Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) != 2)
                        {
                            // Example: a section at index 4 moves to the "Top" of the row of the
                            // section at index 3.
                            FrameworkElement newParentElement = review.getRow(Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) - 1)]);
                            if (newParentElement != null)
                            {
                                review.moveRow(selectedElement, newParentElement, "Top");
                            }
                        }
                    }
                }
                else if (previousElement != null)
                {
                    // A task or snippet moves above whatever row comes before it.
                    FrameworkElement rowBeforeElement = review.getRow(previousElement);
                    if (rowBeforeElement != null)
                    {
                        review.moveRow(selectedElement, rowBeforeElement, "Top");
                    }
                }
                // The selection is redrawn once the moved row has been laid out.
                review.droppedRow = selectedRow;
                // Unlike the other buttons, the refresh here runs only when a row was valid.
                review.setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Moves the selected row below the row after it, through ReviewOutputControl.moveRow. A
        /// task skips past the next row's snippets.
        /// </summary>
        private void moveDownButton(object sender, MouseButtonEventArgs e)
        {
            ReviewOutputControl review = ReviewOutput;
            review.handleKeys();
            Action action = () => { MenuButton_MouseUp(sender as Border); };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // Cleared so that moveRow moves the row instead of deleting it.
            review.delete = false;
            if (review.isSelectedRowValid())
            {
                object selectedRow = review.selectedRow;
                FrameworkElement selectedElement = review.getRow(selectedRow);
                // The model of the row below the selected one; its second argument is false here
                // and true in the snippet case further down.
                var nextElement = review.nextRowContext(selectedElement, false);

                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel))
                    {
                        // A top-level section drops below the lowest row of the next one.
                        if (Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) != (Globals.ProjectData.Sections.Count - 1))
                        {
                            // lowestChildRowContext finds the deepest last row under the next
                            // section, so the moved section goes below everything it holds. A
                            // section that is last in the list stays.
                            var nextSection = review.lowestChildRowContext(Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) + 1)]);
                            FrameworkElement nextSectionElement = review.getRow(nextSection);
                            if (nextSectionElement != null)
                            {
                                review.moveRow(selectedElement, nextSectionElement, "Bottom");
                            }
                        }
                    }
                    else
                    {
                        SectionModel parent = (selectedRow as SectionModel).getParent() as SectionModel;
                        if (parent.ChildSections.IndexOf(selectedRow as SectionModel) != (parent.ChildSections.Count - 1))
                        {
                            // Not the last subsection: it goes below the lowest row of its next
                            // sibling.
                            SectionModel nextSection = parent.ChildSections[(parent.ChildSections.IndexOf(selectedRow as SectionModel) + 1)];
                            FrameworkElement nextSectionElement = review.getRow(review.lowestChildRowContext(nextSection));
                            if (nextSectionElement != null)
                            {
                                review.moveRow(selectedElement, nextSectionElement, "Bottom");
                            }
                        }
                        else if (Globals.ProjectData.Sections.IndexOf(parent) != (Globals.ProjectData.Sections.Count - 1))
                        {
                            // The last subsection of its parent crosses into the next top-level
                            // section; a parent that is last in the list leaves it in place.
                            SectionModel nextBiggestSection = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(parent) + 1)];
                            // With no subsections there, it goes below that section's lowest row.
                            if (nextBiggestSection.ChildSections.Count == 0)
                            {
                                FrameworkElement nextSectionElement = review.getRow(review.lowestChildRowContext(nextBiggestSection));
                                if (nextSectionElement != null)
                                {
                                    review.moveRow(selectedElement, nextSectionElement, "Bottom");
                                }
                            }
                            else
                            {
                                FrameworkElement nextSectionElement = review.getRow(nextBiggestSection.ChildSections[0]);
                                if (nextSectionElement != null)
                                {
                                    // Otherwise it goes above the first subsection, becoming the
                                    // first one there.
                                    review.moveRow(selectedElement, nextSectionElement, "Top");
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool handledWithSnippets = false;
                    if (selectedRow.ToString().Contains("TaskModel") && (review.inSnippetsTab || review.inReviewTab))
                    {
                        // Snippets are shown here, so a task drops below the next row's last
                        // snippet rather than among them.
                        handledWithSnippets = true;
                        nextElement = review.nextRowContext(selectedElement, true);
                        if (nextElement != null)
                        {
                            object lowerElement = null;
                            if (nextElement.ToString().Contains("SectionModel"))
                            {
                                SectionModel section = nextElement as SectionModel;
                                // Example: if the next section has three snippets, the target is
                                // the third; with none, the section's own row is the target.
                                lowerElement = section.Snippets.Count == 0 ? (object)section : section.Snippets[section.Snippets.Count - 1];
                            }
                            if (nextElement.ToString().Contains("TaskModel"))
                            {
                                TaskModel task = nextElement as TaskModel;
                                lowerElement = task.Snippets.Count == 0 ? (object)task : task.Snippets[task.Snippets.Count - 1];
                            }
                            FrameworkElement nextSectionElement = review.getRow(lowerElement);
                            if (nextSectionElement != null)
                            {
                                review.moveRow(selectedElement, nextSectionElement, "Bottom");
                            }
                        }
                    }
                    // Any other row, or a task while snippets are hidden, moves below the next
                    // row.
                    if (!handledWithSnippets && nextElement != null)
                    {
                        FrameworkElement nextSectionElement = review.getRow(nextElement);
                        if (nextSectionElement != null)
                        {
                            review.moveRow(selectedElement, nextSectionElement, "Bottom");
                        }
                    }
                }
                // The moved row keeps its model, so it is also the row to redraw.
                review.droppedRow = selectedRow;
            }
            review.setAvaliableMenuButtons();
        }

        #endregion

        #region button looks

        /// <summary>
        /// Shared by every look: a background from the application resources, a three-pixel shadow
        /// and a margin whose bottom is 5 when raised and 0 when pressed.
        /// </summary>
        private void setButtonLook(Border border, string backgroundKey, string shadowColour, int direction, double bottomMargin)
        {
            border.Background = (SolidColorBrush)Application.Current.Resources[backgroundKey];
            border.Effect = new DropShadowEffect()
            {
                Color = (Color)ColorConverter.ConvertFromString(shadowColour),
                Direction = direction,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            // The top margin is always 5; only the bottom changes with the look.
            border.Margin = new Thickness(0, 5, 5, bottomMargin);
            // A button switched off meanwhile keeps its disabled look.
            if (!border.IsEnabled)
            {
                // The disabled look overrides any look just set, with the raised shadow and
                // margin.
                border.Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
                border.Effect = new DropShadowEffect()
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

        // Restores the raised look once a button's action has run.
        private void MenuButton_MouseUp(Border border)
        {
            // Not an event handler: it is the call queued at ApplicationIdle by every button
            // handler, once its action has run.
            setButtonLook(border, "ButtonSecondaryBase_Background", "#172B4D", 270, 5);
        }

        // The pressed look.
        private void MenuButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            setButtonLook(sender as Border, "ButtonSecondaryBase_Background", "Transparent", 90, 0);
        }

        private void MenuButton_MouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held, the button keeps its pressed look; otherwise it shows
            // the hover look.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                setButtonLook(sender as Border, "ButtonSecondaryBase_Background", "Transparent", 90, 0);
            }
            else
            {
                setButtonLook(sender as Border, "ButtonSecondaryHover_Background", "#38578C", 270, 5);
            }
        }

        private void MenuButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the button puts back the raised look, so a press dragged away does not stay
            // pressed.
            setButtonLook(sender as Border, "ButtonSecondaryBase_Background", "#172B4D", 270, 5);
        }

        #endregion
    }
}
