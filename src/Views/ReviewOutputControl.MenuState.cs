/*
 * Drives the review tab's row menu and several row-level event handlers for the project outline of
 * sections, subsections, tasks and snippets. setAvaliableMenuButtons reads the selected row and
 * its place in Globals.ProjectData.Sections, and turns each menu button on or off through
 * enableButton and disableButton. Those calls work on reviewTab, which this_Loaded assigns, so the
 * control must be loaded before any button state is computed. Other handlers share the droppedRow
 * and selectRowText flags, which this_LayoutUpdated acts on once and then clears. The remaining
 * handlers open dialogs, set row backgrounds and flash empty required fields.
 */
namespace WritingHelper.Views
{
    using HtmlAgilityPack;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using WritingHelper.Models;
    using WritingHelper.Views.SourceCreation;

    /// <summary>
    /// Interaction logic for ReviewOutputControl.xaml
    /// </summary>
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// Rebuilds the whole button state on every call, so nothing carries over from the previous
        /// selection. With no selected row, every button stays disabled. The row's type is found by
        /// looking for the model's class name in its ToString text. The three type tests are
        /// separate ifs, not else-ifs, so each one is checked in turn.
        /// </summary>
        public void setAvaliableMenuButtons()
        {
            disableAllMenuButtons();

            if (this.selectedRow != null)
            {
                if (this.selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel section = this.selectedRow as SectionModel;

                    // Membership in the top-level Sections list is what separates a top-level
                    // section from a nested subsection. MoveLeft is never enabled on this path.
                    if (Globals.ProjectData.Sections.Contains(section))
                    {
                        this.enableButton(this.reviewTab.MoveUpButton);
                        this.enableButton(this.reviewTab.MoveDownButton);
                        this.enableButton(this.reviewTab.MoveRightButton);
                        this.enableButton(this.reviewTab.AddSectionButton);
                        this.enableButton(this.reviewTab.AddSubsectionButton);
                        this.enableButton(this.reviewTab.AddTaskButton);
                        this.enableButton(this.reviewTab.AddSnippetButton);
                        this.enableButton(this.reviewTab.DeleteRowButton);

                        // Move up and move right are blocked for the section at index 2. For
                        // example, with five top-level sections, index 2 loses MoveUp and
                        // MoveRight and index 4 loses MoveDown. With exactly three sections, index
                        // 2 loses all three.
                        if (Globals.ProjectData.Sections.IndexOf(section) == 2)
                        {
                            this.disableButton(this.reviewTab.MoveUpButton);
                            this.disableButton(this.reviewTab.MoveRightButton);
                        }

                        if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                        {
                            this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                        }
                    }
                    else
                    {
                        // A nested subsection starts with all nine buttons enabled, including both
                        // MoveLeft and MoveRight.
                        this.enableAllMenuButtons();

                        // getParent returns an object, so a parent that is not a SectionModel
                        // becomes null and no restriction is applied.
                        SectionModel parent = section.getParent() as SectionModel;
                        if (parent != null)
                        {
                            // Only the last subsection of the last top-level section has moving
                            // down blocked. A last subsection under any earlier section can still
                            // move down.
                            if (Globals.ProjectData.Sections.IndexOf(parent) == Globals.ProjectData.Sections.Count - 1 && parent.ChildSections.IndexOf(section) == parent.ChildSections.Count - 1)
                            {
                                this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                            }
                        }
                    }
                }
                // Tasks can move left but never right, because MoveRightButton is left disabled
                // here.
                if (this.selectedRow.ToString().Contains("TaskModel"))
                {
                    TaskModel task = this.selectedRow as TaskModel;

                    this.enableButton(this.reviewTab.MoveUpButton);
                    this.enableButton(this.reviewTab.MoveDownButton);
                    this.enableButton(this.reviewTab.MoveLeftButton);
                    this.enableButton(this.reviewTab.AddSectionButton);
                    this.enableButton(this.reviewTab.AddSubsectionButton);
                    this.enableButton(this.reviewTab.AddTaskButton);
                    this.enableButton(this.reviewTab.AddSnippetButton);
                    this.enableButton(this.reviewTab.DeleteRowButton);

                    SectionModel parent = task.getParentSection();
                    if (parent != null)
                    {
                        if (Globals.ProjectData.Sections.Contains(parent))
                        {
                            // Blocks moving up only for the first task of the section at index 2.
                            // Every other task can move up, even the first one in a later section.
                            if (Globals.ProjectData.Sections.IndexOf(parent) == 2 && parent.Tasks.IndexOf(task) == 0)
                            {
                                this.disableButton(this.reviewTab.MoveUpButton);
                            }
                            // Moving down is blocked only when the parent has no subsections. For
                            // example, the last task of the last section with one subsection can
                            // still move down.
                            if (Globals.ProjectData.Sections.IndexOf(parent) == Globals.ProjectData.Sections.Count - 1 && parent.Tasks.IndexOf(task) == parent.Tasks.Count - 1 && parent.ChildSections.Count == 0)
                            {
                                this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                            }
                        }
                        else
                        {
                            // For a task inside a subsection, the block depends on the grandparent
                            // being the last top-level section, the subsection being its last
                            // child, and the task being the subsection's last task.
                            SectionModel grandParent = parent.getParent() as SectionModel;
                            if (grandParent != null)
                            {
                                if (Globals.ProjectData.Sections.IndexOf(grandParent) == Globals.ProjectData.Sections.Count - 1 && grandParent.ChildSections.IndexOf(parent) == grandParent.ChildSections.Count - 1 && parent.Tasks.IndexOf(task) == parent.Tasks.Count - 1)
                                {
                                    this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                                }
                            }
                        }
                    }
                }
                // Snippets get neither MoveLeft nor MoveRight. Only vertical moves, additions and
                // deletion are offered.
                if (this.selectedRow.ToString().Contains("SnippetModel"))
                {
                    SnippetModel snippet = this.selectedRow as SnippetModel;

                    this.enableButton(this.reviewTab.MoveUpButton);
                    this.enableButton(this.reviewTab.MoveDownButton);
                    this.enableButton(this.reviewTab.AddSectionButton);
                    this.enableButton(this.reviewTab.AddSubsectionButton);
                    this.enableButton(this.reviewTab.AddTaskButton);
                    this.enableButton(this.reviewTab.AddSnippetButton);
                    this.enableButton(this.reviewTab.DeleteRowButton);

                    // A snippet's parent may be a section or a task, so each branch below tests
                    // for one of those two types.
                    object parent = snippet.getParent();
                    if (parent != null)
                    {
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent as SectionModel;
                            if (Globals.ProjectData.Sections.Contains(parentSection))
                            {
                                if (Globals.ProjectData.Sections.IndexOf(parentSection) == 2 && parentSection.Snippets.IndexOf(snippet) == 0)
                                {
                                    this.disableButton(this.reviewTab.MoveUpButton);
                                }
                                // For a snippet directly under the last top-level section, moving
                                // down is blocked only when that section has no subsections and no
                                // tasks and the snippet is its last one.
                                if (Globals.ProjectData.Sections.IndexOf(parentSection) == Globals.ProjectData.Sections.Count - 1 && parentSection.ChildSections.Count == 0 && parentSection.Tasks.Count == 0 && parentSection.Snippets.IndexOf(snippet) == parentSection.Snippets.Count - 1)
                                {
                                    this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                                }
                            }
                            else
                            {
                                SectionModel grandParent = parentSection.getParent() as SectionModel;
                                if (grandParent != null)
                                {
                                    // For a snippet in a nested subsection, the subsection must be
                                    // the last child of the last top-level section. It must also
                                    // have no tasks, and the snippet must be its last snippet.
                                    if (Globals.ProjectData.Sections.IndexOf(grandParent) == Globals.ProjectData.Sections.Count - 1 && grandParent.ChildSections.IndexOf(parentSection) == grandParent.ChildSections.Count - 1 && parentSection.Tasks.Count == 0 && parentSection.Snippets.IndexOf(snippet) == parentSection.Snippets.Count - 1)
                                    {
                                        this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                                    }
                                }
                            }
                        }
                        // Snippets under a task are checked through the task's section. If
                        // getParentSection returns null, nothing beyond the defaults above is
                        // disabled.
                        if (parent.ToString().Contains("TaskModel"))
                        {
                            TaskModel parentTask = parent as TaskModel;
                            SectionModel grandParent = parentTask.getParentSection();

                            if (grandParent != null)
                            {
                                // Only the last snippet of a task can ever have moving down
                                // blocked. Earlier snippets keep it enabled.
                                if (parentTask.Snippets.IndexOf(snippet) == parentTask.Snippets.Count - 1)
                                {
                                    if (Globals.ProjectData.Sections.Contains(grandParent))
                                    {
                                        // The task must be the last task of the last top-level
                                        // section, and that section must have no subsections.
                                        if (Globals.ProjectData.Sections.IndexOf(grandParent) == Globals.ProjectData.Sections.Count - 1 && grandParent.Tasks.IndexOf(parentTask) == grandParent.Tasks.Count - 1 && grandParent.ChildSections.Count == 0)
                                        {
                                            this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                                        }
                                    }
                                    else
                                    {
                                        SectionModel greatGrandParent = grandParent.getParent() as SectionModel;
                                        if (greatGrandParent != null)
                                        {
                                            // Here the same test runs one level deeper. The task's
                                            // subsection must be the last child of the last
                                            // top-level section, and the task must be that
                                            // subsection's last task.
                                            if (Globals.ProjectData.Sections.IndexOf(greatGrandParent) == Globals.ProjectData.Sections.Count - 1 && greatGrandParent.ChildSections.IndexOf(grandParent) == greatGrandParent.ChildSections.Count - 1 && grandParent.Tasks.IndexOf(parentTask) == grandParent.Tasks.Count - 1 && parentTask.Snippets.IndexOf(snippet) == parentTask.Snippets.Count - 1)
                                            {
                                                this.disableButton(this.reviewTab.MoveDownButton); // Since this is not written to check the last item in ChildSections.
                                            }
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
        /// Resets all nine menu buttons. setAvaliableMenuButtons calls this first so that each
        /// branch only has to enable what it allows.
        /// </summary>
        private void disableAllMenuButtons()
        {
            this.disableButton(this.reviewTab.MoveUpButton);
            this.disableButton(this.reviewTab.MoveDownButton);
            this.disableButton(this.reviewTab.MoveLeftButton);
            this.disableButton(this.reviewTab.MoveRightButton);
            this.disableButton(this.reviewTab.AddSectionButton);
            this.disableButton(this.reviewTab.AddSubsectionButton);
            this.disableButton(this.reviewTab.AddTaskButton);
            this.disableButton(this.reviewTab.AddSnippetButton);
            this.disableButton(this.reviewTab.DeleteRowButton);
        }

        /// <summary>
        /// Enables all nine buttons. Only the nested-subsection branch uses it, before it narrows
        /// the state down again.
        /// </summary>
        private void enableAllMenuButtons()
        {
            this.enableButton(this.reviewTab.MoveUpButton);
            this.enableButton(this.reviewTab.MoveDownButton);
            this.enableButton(this.reviewTab.MoveLeftButton);
            this.enableButton(this.reviewTab.MoveRightButton);
            this.enableButton(this.reviewTab.AddSectionButton);
            this.enableButton(this.reviewTab.AddSubsectionButton);
            this.enableButton(this.reviewTab.AddTaskButton);
            this.enableButton(this.reviewTab.AddSnippetButton);
            this.enableButton(this.reviewTab.DeleteRowButton);
        }

        /// <summary>
        /// The menu buttons are Borders, so disabling one means setting IsEnabled and also swapping
        /// the visual style. The resource key must resolve to a SolidColorBrush, or the cast
        /// throws. Each call assigns a new DropShadowEffect.
        /// </summary>
        private void disableButton(Border border)
        {
            border.IsEnabled = false;
            border.Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
            border.Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            // The margin matches the one in enableButton, so switching a button between states
            // never shifts the layout.
            border.Margin = new Thickness(0, 5, 5, 5);
        }

        /// <summary>
        /// This mirrors disableButton. It differs only in the background resource and the shadow
        /// colour.
        /// </summary>
        private void enableButton(Border border)
        {
            border.IsEnabled = true;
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
        }

        /// <summary>
        /// Both host flags come from a substring match on the logical parent's Name. Either flag,
        /// both or neither may be set.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // Checks if used in snippets tab, for resource binding reasons.
            FrameworkElement parent = LogicalTreeHelper.GetParent(this) as FrameworkElement;
            if (parent.Name.Contains("Snippets_ReviewOutputControl"))
            {
                this.inSnippetsTab = true;
            }
            if (parent.Name.Contains("NavigationGrid"))
            {
                this.inReviewTab = true;
            }
            // reviewTab is assigned only here. The menu-button methods above dereference it, so
            // they rely on this handler having run first.
            this.reviewTab = this.getParentTab();
        }

        /// <summary>
        /// Returns true without asking in most cases. The dialog appears only when the section has
        /// at least one subsection, task or snippet and is the top-level section at index 2. Only a
        /// No answer returns false. For example, a section with 2 subsections, 0 tasks and 3
        /// snippets reports those three counts before asking.
        /// </summary>
        public bool confirmSectionRemoval(SectionModel sourceSection)
        {
            if (sourceSection.ChildSections.Count > 0 || sourceSection.Tasks.Count > 0 || sourceSection.Snippets.Count > 0)
            {
                if (Globals.ProjectData.Sections.Contains(sourceSection) && Globals.ProjectData.Sections.IndexOf(sourceSection) == 2)
                {
                    if (MessageBox.Show("Removing this section will cause:\n\n" +
                        "• " + sourceSection.ChildSections.Count + " Subsections to be orphaned.\n" +
                        "• " + sourceSection.Tasks.Count + " Tasks to be orphaned.\n" +
                        "• " + sourceSection.Snippets.Count + " Snippets will be moved into 'Unsorted'.\n\n" +
                        "Are you sure you want to remove this section?", "",
                        MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        return false; // Intercepts core logic of method.
                    }
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the source metadata dialog modally, owned by the main window, but only for a
        /// snippet that is not custom and has a source. e.Handled is set only when the dialog was
        /// shown, so other clicks keep bubbling.
        /// </summary>
        private void metaDataCompleteIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SnippetModel snippet = (sender as FrameworkElement).DataContext as SnippetModel;
            if (snippet != null)
            {
                if (snippet.IsCustom == false)
                {
                    SourceModel source = snippet.GetSource();
                    if (source != null)
                    {
                        Window sourceWindow = new MetaDataWindow(source) { Owner = Globals.MainWindow };
                        sourceWindow.ShowDialog();
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the snippet editor modally for the clicked snippet. If the DataContext is not a
        /// snippet, the event is left unhandled.
        /// </summary>
        private void rewordingIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SnippetModel snippet = (sender as FrameworkElement).DataContext as SnippetModel;
            if (snippet != null)
            {
                Window snippetEditorWindow = new SnippetEditorWindow(snippet) { Owner = Globals.MainWindow};
                snippetEditorWindow.ShowDialog();
                e.Handled = true;
            }
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass. Both flags are cleared right after use, so
        /// each queued action runs once rather than on every later pass.
        /// </summary>
        private void this_LayoutUpdated(object sender, EventArgs e)
        {
            // It requires the layout to be updated before it can highlight the selected row.
            // This bool is used to trigger the highlighting once the layout has updated. 
            if (this.droppedRow != null)
            {
                // droppedRow is only used here as a trigger. The highlight itself works from the
                // current selection.
                this.highlightOnlySelectedRow();
                this.droppedRow = null; // Reset.
            }

            /* This bool is needed to trigger text selection once the layout is updated. */
            if (this.selectRowText == true)
            {
                this.focusSelectedRowText();
                this.selectRowText = false; // Reset.
            }
        }

        /// <summary>
        /// Runs on every size change of a snippet border. A snippet that is neither a quote nor
        /// reworded is passed to the other SetSnippetBackground overload. All other snippets get a
        /// transparent background.
        /// </summary>
        private void SetSnippetBackground(object sender, SizeChangedEventArgs e)
        {
            Border border = sender as Border;
            SnippetModel snippet = border.DataContext as SnippetModel;
            if (snippet.IsQuote == false && snippet.HasBeenReworded == false)
            {
                SetSnippetBackground(border, new RoutedEventArgs());
            }
            else
            {
                border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
            }
        }

        /// <summary>
        /// An incomplete task takes its section's Colour string, parsed by BrushConverter, so
        /// Colour must be a valid brush string. If the task has no parent section, its background
        /// is left as it was. Completed tasks become transparent.
        /// </summary>
        private void SetTaskBackground(object sender, SizeChangedEventArgs e)
        {
            Border border = sender as Border;
            TaskModel task = border.DataContext as TaskModel;
            if (task.Completed == false)
            {
                SectionModel parent = task.getParentSection();
                if (parent != null)
                {
                    border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(parent.Colour);
                }
            }
            else
            {
                border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
            }
        }

        /// <summary>
        /// Used to change a source ID to the source textbox or expander for Datacontext for TextWrappers that have been reworded.
        /// </summary>
        private void setSourceAsDataContext(object sender, RoutedEventArgs e)
        {
            // After this runs, the element's DataContext is the SourceModel, and it is null if
            // there is no source. A second run finds no SnippetModel and changes nothing, so the
            // swap happens at most once per element.
            SnippetModel snippet = (sender as FrameworkElement).DataContext as SnippetModel;
            if (snippet != null)
            {
                SourceModel source = snippet.GetSource();
                (sender as FrameworkElement).DataContext = source;
            }
        }

        /* Event handlers for
         * LeftMargin's children that reference the parent SectionModel class.
         * Since this logic references LeftMargin and not the children themselves.
         */
        #region Parent Moving methods / logic that must be grouped into page.

        private void LeftMargin_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Clears the row menu adorner on every mouse move over the left margin. Leaving the
            // event unhandled lets an outer handler add the adorner again where needed.
            this.removeRowAdorners("rowMenuAdorner");
            e.Handled = false; // Must not be True. Bubbles up the logic for re-adding a RowMenuAdorner.
        }

        private void this_MouseLeave(object sender, MouseEventArgs e)
        {
            // This drops the adorner whenever the pointer leaves the control, so none is left
            // showing outside it.
            this.removeRowAdorners("rowMenuAdorner"); // Remove when no longer in main window.
        }

        #endregion

        /// <summary>
        /// Clearing the selection before re-highlighting means the highlight pass runs with no row
        /// selected after a task checkbox changes.
        /// </summary>
        private void CheckedTask(object sender, RoutedEventArgs e)
        {
            this.selectedRow = null;
            this.highlightOnlySelectedRow();
        }

        /// <summary>
        /// Flashes the title and author boxes when their trimmed text is empty. The boxes are found
        /// by a fixed path of child indices through the first item's template. The first container
        /// must already be generated, and the template must keep this exact shape, or the casts
        /// yield null.
        /// </summary>
        public void checkRequiredFields()
        {
            if (Globals.ProjectData.AuthorName.Trim() == "" || Globals.ProjectData.ProjectTitle.Trim() == "")
            {
                // The path runs from the ContentPresenter through a StackPanel, a Border and a
                // DockPanel, taking child 0 at each step, down to the StackPanel that holds both
                // fields.
                StackPanel focusable = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(ProjectItemControl.ItemContainerGenerator.ContainerFromIndex(0) as ContentPresenter, 0) as StackPanel, 0) as Border, 0) as DockPanel, 0) as StackPanel;

                if (Globals.ProjectData.AuthorName.Trim() == "")
                {
                    // The author box is child 1 of the StackPanel at index 1. The title box below
                    // is child 0 of the Grid at index 0.
                    StackPanel panel = VisualTreeHelper.GetChild(focusable, 1) as StackPanel;
                    TextBox authorTextBox = VisualTreeHelper.GetChild(panel, 1) as TextBox;

                    // The colour animates from red to white over one second. On completion, the
                    // Completed handler replaces the brush with a transparent one, so the field
                    // ends without a fill.
                    ColorAnimation animation = new ColorAnimation();
                    animation.From = Colors.Red;
                    animation.To = Colors.White;
                    animation.Duration = TimeSpan.FromSeconds(1);
                    animation.Completed += delegate { authorTextBox.Background = new SolidColorBrush(Colors.Transparent); };

                    // A new brush is assigned before the animation starts. That brush is not
                    // frozen, so it can be animated, whereas a shared or frozen brush could not.
                    authorTextBox.Background = new SolidColorBrush(Colors.White);
                    authorTextBox.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                }

                if (Globals.ProjectData.ProjectTitle.Trim() == "")
                {
                    Grid panel = VisualTreeHelper.GetChild(focusable, 0) as Grid;
                    TextBox titleTextBox = VisualTreeHelper.GetChild(panel, 0) as TextBox;

                    ColorAnimation animation = new ColorAnimation();
                    animation.From = Colors.Red;
                    animation.To = Colors.White;
                    animation.Duration = TimeSpan.FromSeconds(1);
                    animation.Completed += delegate { titleTextBox.Background = new SolidColorBrush(Colors.Transparent); };

                    // The same unfrozen-brush step as for the author box lets the title background
                    // be animated.
                    titleTextBox.Background = new SolidColorBrush(Colors.White);
                    titleTextBox.Background.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                }
            }
        }

        /// <summary>
        /// Finds the TextBox of the selected row through a fixed template path for each model type,
        /// then focuses it and selects all its text. It acts only while the box is not yet
        /// focusable, so a second call on the same row does nothing.
        /// </summary>
        public void focusSelectedRowText()
        {
            if (this.isSelectedRowValid() == true)
            {
                // Text Selection
                TextBox textBox = null;
                FrameworkElement selectedElement = this.getRow(this.selectedRow);
                if (selectedElement != null && VisualTreeHelper.GetChildrenCount(selectedElement) > 0)
                {
                    // Top-level valid. Proceed.
                    if (this.selectedRow.ToString().Contains("SectionModel"))
                    {
                        // For a section, the path is the Border's StackPanel, then child 1 as a
                        // Border, then its StackPanel, then the first child.
                        textBox = ((VisualTreeHelper.GetChild(((selectedElement as Border).Child as StackPanel), 1) as Border).Child as StackPanel).Children[0] as TextBox;
                    }
                    if (this.selectedRow.ToString().Contains("TaskModel"))
                    {
                        // For a task, the path is the same down to the inner Border, then through
                        // a DockPanel and a StackPanel to the first TextBox.
                        textBox = (((VisualTreeHelper.GetChild(((selectedElement as Border).Child as StackPanel), 1) as Border).Child as DockPanel).Children[0] as StackPanel).Children[0] as TextBox;
                    }
                    if (this.selectedRow.ToString().Contains("SnippetModel"))
                    {
                        // For a snippet, the path passes through one more level: a Grid whose
                        // child 1 is the Border holding the DockPanel and the TextBox.
                        textBox = (((VisualTreeHelper.GetChild(((VisualTreeHelper.GetChild(((selectedElement as Border).Child as StackPanel), 1) as Border).Child as Grid), 1) as Border).Child as DockPanel).Children[0] as StackPanel).Children[0] as TextBox;
                    }
                }
                // Text boxes are kept unfocusable until chosen here. Making the box focusable is
                // what lets Focus and SelectAll take effect.
                if (textBox != null && textBox.Focusable == false)
                {
                    textBox.Focusable = true;
                    textBox.Focus();
                    this.clickedTextBox = textBox; // Store clicked TextBox for second-time (now focused) SelectAll (when clicked anywhere within).
                    // The caret brush is set to black when the box gains focus through this path.
                    textBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                    textBox.SelectAll();
                }
            }
        }

    }
}
