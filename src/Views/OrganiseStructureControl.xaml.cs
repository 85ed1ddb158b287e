/*
 * Shows one writing project as an editable tree of sections, subsections, tasks and snippets. The
 * constructor puts a blank project into a one-item collection that feeds ProjectItemControl, and
 * SetProject later replaces everything after the two fixed sections at indices 0 and 1. Row text
 * boxes stay unfocusable until a click that does not move, so the same press can start a drag
 * instead of an edit; focus and key handlers switch editing on and off and keep a snapshot of the
 * text for undo. previousRowContext and nextRowContext walk the tree in display order to find the
 * row above or below, and they include snippet rows only in the snippets or review tab. Drag
 * ghosts and hover menu adorners are drawn on the rows' adorner layers, and each layer and element
 * is recorded in two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
    {
        /// <summary>
        /// Wraps the nestedSubsections dependency property. When it is true, lowestChildRowContext
        /// follows the last child down to the deepest level instead of stopping at the last direct
        /// child.
        /// </summary>
        public bool NestedSubsections
        {
            get { return (bool)GetValue(nestedSubsections); }
            set { SetValue(nestedSubsections, value); }
        }

        /// <summary>
        /// Wraps the allowSnippets dependency property, so bindings and styles set its value
        /// through the WPF property system.
        /// </summary>
        public bool AllowSnippets
        {
            get => (bool)GetValue(allowSnippets);
            set => SetValue(allowSnippets, value);
        }

        /// <summary>
        /// Kept in step with the scroll viewer's computed vertical scroll bar visibility by
        /// VerticalScrollBarIsChanged, so XAML can bind to whether scrolling is possible.
        /// </summary>
        public bool ScrollBarVisible
        {
            get { return (bool)GetValue(scrollBarVisible); }
            set { SetValue(scrollBarVisible, value); }
        }

        /// <summary>
        /// When this and inReviewTab are both false, the neighbour-finding methods skip snippet
        /// rows completely, as if no section or task had snippets.
        /// </summary>
        private bool inSnippetsTab;
        private bool inReviewTab;
        /// <summary>
        /// Set by applyGhostAdorner only when the dragged element has an adorner layer. Together
        /// with its layer, it is the ghost that is currently shown during a drag.
        /// </summary>
        public rowOrganise_GhostAdorner dragRowAdorner;
        public AdornerLayer dragRowAdorner_Layer;
        /// <summary>
        /// Passed to every ghost adorner when it is built.
        /// </summary>
        private double initialHeight;
        private Key lastPressedCopy;
        private Key lastPressedDelete;
        public bool copy;
        public bool delete;
        /// <summary>
        /// Drag-and-drop state: the row being dragged, the row dropped on, and the target row.
        /// SetProject resets all three, together with droppedRowHeight and
        /// targetRowRelativePosition, before it loads a new project.
        /// </summary>
        public FrameworkElement draggedRow;
        public object droppedRow;
        public FrameworkElement targetRow;
        private double snippetClickCount;
        private object ClickCountSnippet;
        private int filterItemIndex;
        private bool initialHighlight;
        private object SelectedRow;

        /////////////////
        // Computed Vertical Scroll Bar property changed update 'ScrollBarVisible' property //
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // ComputedVerticalScrollBarVisibility is a read-only computed property and has no
            // change event of its own. Adding a value-changed handler through its
            // DependencyPropertyDescriptor is how the control learns that the scroll bar has
            // appeared or gone.
            DependencyPropertyDescriptor vScrollBarVisiblePropertyChangeDescr = DependencyPropertyDescriptor.FromProperty(
                ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));
            vScrollBarVisiblePropertyChangeDescr.AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            // Only Visible counts as shown. Both Hidden and Collapsed set ScrollBarVisible to
            // false.
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                // Scrollbar has a visible state
                this.ScrollBarVisible = true;
            }
            else
            {
                // ScrollBar Hidden - No need to scroll
                this.ScrollBarVisible = false;
            }
        }

        public OrganiseStructureControl()
        {
            // The flag is set before InitializeComponent, so bindings made while the XAML loads
            // start from a known value.
            this.ScrollBarVisible = false;
            InitializeComponent();
            ObservableCollection<ProjectDataModel> projectItems = new ObservableCollection<ProjectDataModel>();
            // Field initializers have already run at this point. The view model created by the
            // field initializer is replaced by the DataContext that the XAML assigns, and this
            // relies on that DataContext being an OrganiseStructureViewModel.
            project = this.DataContext as OrganiseStructureViewModel;
            // The view model and the control share the same ProjectDataModel object, so edits made
            // through either one change the same sections.
            project.ProjectData = ProjectProperty;
            projectItems.Add(project.ProjectData);
            // The ItemsControl gets a collection holding exactly one project, so its template
            // draws the whole project once. getPathToSection searches sections through these
            // Items.
            ProjectItemControl.ItemsSource = projectItems;
        }

        /// <summary>
        /// Starts as a blank project with only the Unsorted and Bin sections. SetProject keeps this
        /// object and only changes the contents of its Sections collection.
        /// </summary>
        public ProjectDataModel ProjectProperty = getInitialProject();
        public OrganiseStructureViewModel project = new OrganiseStructureViewModel();

        /// <summary>
        /// A generic method to construct a blank 'ProjectDataModel' object (see 'Models' folder for more detials on the data structures used within this application).
        /// </summary>
        /// <returns></returns>
        /// 
        public static ProjectDataModel getInitialProject()
        {
            // Every new project gets the two fixed sections Unsorted at index 0 and Bin at index
            // 1. The rest of the control treats indices 0 and 1 as fixed, for example when
            // SetProject trims sections and when previousRowContext stops at index 2. The due date
            // is today plus MainViewModel.DaysUntilDue days, and each call creates a new Guid.
            return new ProjectDataModel()
            {
                ProjectTitle = "",
                ProjectShortTitle = "",
                AuthorName = Globals.Settings.UsersName,
                DateStarted = DateTime.Now,
                DateDue = DateTime.Today.AddDays(MainViewModel.DaysUntilDue),
                WordCount = 0,
                ReferenceStyle = "",
                WrittenWordCount = 0,
                Sections = new ObservableCollection<SectionModel>() { new SectionModel() { Name = "Unsorted", Colour="#FFFFFF9F"}, new SectionModel() { Name = "Bin", Colour = "#FF888888" } },
                Sources = new ObservableCollection<SourceModel>(),
                UserSpecifiedGuid = Guid.NewGuid(),
                ArchivePath = ""
            };
        }

        /// <summary>
        /// Takes a 'ProjectDataModel' as an input and uses its data to overwrite the current UI element.
        /// </summary>
        /// <param name="NewProject"></param>
        public void SetProject(ProjectDataModel NewProject)
        {
            // Any drag, drop or selection left over from the previous project is cleared first, so
            // no handler works on rows that belong to sections about to be removed.
            removeRowAdorners("");
            draggedRow = null;
            droppedRowHeight = Double.NaN;
            droppedRow = null;
            targetRow = null;
            targetRowRelativePosition = "";
            selectedRow = null;
            setAvaliableMenuButtons();
            // Sections are removed from the end, one at a time, until only Unsorted and Bin are
            // left. For example, five sections lose indices 4, 3 and 2. The collection is emptied
            // in place instead of being replaced, so the object handed to ProjectItemControl keeps
            // raising change notifications.
            while (ProjectProperty.Sections.Count > 2)
            {
                ProjectProperty.Sections.RemoveAt(ProjectProperty.Sections.Count - 1);
            }
            // Snippets are cleared and tasks are marked not completed across the whole incoming
            // tree, top-level sections first and then every section returned by getDescendants.
            // The same section may therefore hold tasks and snippets, but none of them carry over.
            foreach (var section in NewProject.Sections)
            {
                section.Snippets.Clear();
                foreach (var task in section.Tasks)
                {
                    task.Completed = false;
                    task.Snippets.Clear();
                }
                foreach (SectionModel subsection in section.getDescendants(section))
                {
                    subsection.Snippets.Clear();
                    foreach (TaskModel task in subsection.Tasks)
                    {
                        task.Completed = false;
                        task.Snippets.Clear();
                    }
                }
            }
            // Only sections from index 2 onward are copied. The incoming project's own first two
            // sections are dropped, so the existing Unsorted and Bin objects stay in place and the
            // user's sections follow them in their original order.
            foreach (var section in NewProject.Sections)
            {
                if (NewProject.Sections.IndexOf(section) > 1)
                {
                    ProjectProperty.Sections.Add(section);
                }
            }
        }

        /// <summary>
        /// NaN means no drop height has been recorded. SetProject puts it back to NaN.
        /// </summary>
        public double droppedRowHeight = Double.NaN;

        /// <summary>
        /// Empty while there is no drop target. SetProject clears it together with targetRow.
        /// </summary>
        public string targetRowRelativePosition = "";

        // record of blocked textboxes
        private List<UIElement> hitDisabled = new List<UIElement>();

        /// <summary>
        /// Appended in pairs: each time an adorner is added, its layer goes into the first list and
        /// the adorned row into the second, at the same position.
        /// </summary>
        private List<AdornerLayer> AdornerLayers_Rows = new List<AdornerLayer>();
        private List<FrameworkElement> AdornedItems_Rows = new List<FrameworkElement>();

        private int headerColumnCount = 2;
        private int contentColumnCount = 4;

        List<FrameworkElement> updatedColumns = new List<FrameworkElement>();
        List<FrameworkElement> nestedSubsectionsList = new List<FrameworkElement>();
        private List<FrameworkElement> prevHighlightedRows = new List<FrameworkElement>();

        /// Summary: 
        ///         Add and remove a text editing ability from textboxes via recording mouse-up events and postions
        /// 1st Event: On Textbox Mouse-Up: If cursor is at same position as previous click - modify textbox to be editable.
        /// 2nd Event: If it is the next click since the flag 'clickedtextBox' is set, place a cursor in the text (allows highlighting and deleting)
        private UIElement clickedTextBox;
        /// <summary>
        /// The press position relative to parentGrid, stored by enableTextboxEdit. TextBox_MouseUp
        /// compares it with the release position to tell a plain click from a drag.
        /// </summary>
        private Point textBoxPos;
        private void TextBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Editing starts only if the release is at exactly the same point as the press and the
            // box is not already editable. Any movement at all, even a fraction of a pixel, counts
            // as a drag and leaves the box locked.
            if (textBoxPos == e.GetPosition(parentGrid) && ((sender as UIElement).Focusable == false))
            {
                (sender as UIElement).Focusable = true;
                (sender as UIElement).Focus();
                // Marks this box as the one being edited, so disableTextBoxHit leaves it clickable
                // during a drag.
                clickedTextBox = sender as UIElement;
                (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                // The caret goes after the character nearest the pointer, but it goes to the very
                // start when that character is the first one. For example, a click on the
                // character at index 3 puts the caret at 4, and a click on the character at index
                // 0 puts it at 0.
                var ind = (sender as TextBox).GetCharacterIndexFromPoint(Mouse.GetPosition(sender as TextBox), true);
                if (ind > 0)
                {
                    (sender as TextBox).CaretIndex = ind + 1;
                }
                else
                {
                    (sender as TextBox).CaretIndex = ind;
                }
                // If the box still holds one of the default labels that new rows are given, all of
                // its text is selected, so the first keystroke replaces the label instead of
                // adding to it.
                var currsenderText = (sender as TextBox).Text;
                List<string> strings = new List<string>()
                {
                    "New Section",
                    "New Subsection",
                    "New Task",
                    "Section - 1",
                    "Section - 2",
                    "Section - 3",
                    "Section - 4",
                    "Section - 5",
                    "Section - 6",
                };
                // The match must be exact and is case-sensitive, so a label the user has edited
                // even slightly is left unselected.
                if (strings.Contains(currsenderText))
                {
                    (sender as TextBox).SelectAll();
                }
            }
        }

        /// <summary>
        /// The box that got the most recent mouse-up and the number of mouse-ups counted on it.
        /// TextBox_PreviewMouseUp uses them to select all text on every third click.
        /// </summary>
        private TextBox lastClickedTextBox;
        private int clickCount;
        private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            
            // A click on a different box restarts the count at 1. After that, the count goes to 2
            // and then the third click selects all and resets the count to 0. Clicks 1, 2, 3
            // therefore select on 3, and clicks 4, 5, 6 select on 6.
            if (lastClickedTextBox != sender as TextBox)
            {
                lastClickedTextBox = sender as TextBox;
                clickCount = 1;
                return;
            }
            else
            {
                if (clickCount == 2)
                {
                    (sender as TextBox).SelectAll();
                    clickCount = 0;
                }
                else
                {
                    clickCount = clickCount + 1;
                }
            }
            // The event is left unhandled, so the bubbling MouseUp and TextBox_MouseUp still run
            // after this tunnelling handler.
            e.Handled = false;
            
            
        }

        private void enableTextboxEdit(object sender, MouseButtonEventArgs e)
        {
            // Only the position is recorded here. The event stays unhandled, so drag logic further
            // along the route still receives the press.
            textBoxPos = e.GetPosition(parentGrid);
            e.Handled = false;
        }

        /// <summary>
        /// Puts the box back into its locked state: it can no longer take focus, the caret is
        /// hidden and the selection is emptied. Marking the event handled stops it from bubbling to
        /// parent elements.
        /// </summary>
        private void lostFocus(object sender, RoutedEventArgs e)
        {
            (sender as UIElement).Focusable = false;
            // Clearing this means disableTextBoxHit no longer spares this box during a drag.
            clickedTextBox = null;
            (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
            (sender as TextBox).Select(0, 0);
            e.Handled = true;
        }

        /// <summary>
        /// The text as it was when the box gained focus, or when Return was last pressed. Escape
        /// restores the box to this value.
        /// </summary>
        string TextBoxContent;
        private void gotFocus(object sender, RoutedEventArgs e)
        {
            // Takes the snapshot at the start of each edit, which gives Escape a value to go back
            // to.
            TextBoxContent = (sender as TextBox).Text;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return keeps the edit: it updates the snapshot first, so a later Escape will not
            // undo it, and then locks the box the same way lostFocus does.
            if(e.Key == Key.Return)
            {
                TextBoxContent = (sender as TextBox).Text;
                (sender as UIElement).Focusable = false;
                clickedTextBox = null;
                (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                (sender as TextBox).Select(0, 0);
            }           
            else if (e.Key == Key.Escape)
            {
                // Escape puts back the snapshot text and selects all of it. The box stays
                // editable. Any exception raised while restoring is swallowed.
                try
                {
                    (sender as TextBox).Text = TextBoxContent;
                    (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                    (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
                    (sender as TextBox).SelectAll();
                }
                catch
                {

                }
            }
            else if(e.Key == Key.F2)
            {
                (sender as TextBox).SelectAll();
            }
            // The key is left unhandled, so other key handlers along the route still see Return,
            // Escape and F2.
            e.Handled = false;
        }

        /// <summary>
        /// During a drag, every text box the pointer passes over, except the one being edited,
        /// stops taking hit tests, so it cannot catch the drop in place of its row. Each one is
        /// recorded in hitDisabled. A box that has stopped taking hit tests normally receives no
        /// further drag events, so it is added only once.
        /// </summary>
        private void disableTextBoxHit(object sender, DragEventArgs e)
        {
            if ((sender as UIElement) != clickedTextBox)
            {
                (sender as UIElement).IsHitTestVisible = false;
                hitDisabled.Add(sender as UIElement);
            }
        }

        /// <summary>
        /// Utilises recursion to iterate over all child elements until there is a section with no children, either strayl tasks or snippets
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private object lowestChildRowContext(SectionModel section)
        {
            // Returns the data object shown in the last row of a section's block, which is the row
            // just before whatever follows the section. Within a section the display order is the
            // header, its snippets, each task followed by that task's snippets, and then its child
            // sections. A section with no children ends with its last task, that task's last
            // snippet, its own last snippet, or its header, and snippets count only in the
            // snippets or review tab.
            if (!(section.ChildSections.Count > 0))
            {
                if (!(section.Tasks.Count > 0))
                {
                    if (!(section.Snippets.Count > 0) || (!inSnippetsTab && !inReviewTab))
                    {
                        return section;
                    }
                    else
                    {
                        return section.Snippets[section.Snippets.Count - 1];
                    }
                }
                else
                {
                    if (section.Tasks[section.Tasks.Count - 1].Snippets.Count == 0 || (!inSnippetsTab && !inReviewTab))
                    {
                        return section.Tasks[section.Tasks.Count - 1];
                    }
                    else
                    {
                        return section.Tasks[section.Tasks.Count - 1].Snippets[section.Tasks[section.Tasks.Count - 1].Snippets.Count - 1];
                    }
                }
            }
            else
            {
                SectionModel lastChild;
                // Without nested subsections only the last direct child is examined, and that
                // child's own children are not followed. With nesting, the loop follows the last
                // child down to the bottom. For example, if A has children B and C and C has a
                // child D, the nested case ends at D's last row and the flat case ends at C's last
                // row.
                if (!NestedSubsections)
                {
                    lastChild = section.ChildSections[section.ChildSections.Count - 1];
                }
                else
                {
                    lastChild = section;
                    while (lastChild.ChildSections.Count > 0)
                    {
                        lastChild = lastChild.ChildSections[lastChild.ChildSections.Count - 1];
                    }

                }
                if (!(lastChild.Tasks.Count > 0))
                {
                    if (!(lastChild.Snippets.Count > 0) || (!inSnippetsTab && !inReviewTab))
                    {
                        return lastChild;
                    }
                    else
                    {
                        return lastChild.Snippets[lastChild.Snippets.Count - 1];
                    }
                }
                else
                {
                    if (lastChild.Tasks[lastChild.Tasks.Count - 1].Snippets.Count == 0 || (!inSnippetsTab && !inReviewTab))
                    {
                        return lastChild.Tasks[lastChild.Tasks.Count - 1];
                    }
                    else
                    {
                        return lastChild.Tasks[lastChild.Tasks.Count - 1].Snippets[lastChild.Tasks[lastChild.Tasks.Count - 1].Snippets.Count - 1];
                    }
                }
            }
        }

        /// <summary>
        /// Returns the data object of the row shown directly above the given row, or null when
        /// there is none. The row's kind is found by matching a type name in the text of
        /// DataContext.ToString(). Snippets come into the result only in the snippets or review
        /// tab, and outside those tabs a snippet row falls through to null.
        /// </summary>
        private object previousRowContext(UIElement row)
        {
            if (row == null)
            {
                return null;
            }
            else
            {
                // task
                if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    TaskModel targetTask = (row as FrameworkElement).DataContext as TaskModel;
                    SectionModel parentSection = targetTask.getParentSection(ProjectProperty);
                    // The first task sits just under its section's snippets, or under the section
                    // header if there are none. Any later task sits under the previous task, or
                    // under that task's last snippet.
                    if (parentSection.Tasks.IndexOf(targetTask) == 0)
                    {
                        if (!(parentSection.Snippets.Count > 0) || (!inSnippetsTab && !inReviewTab))
                        {
                            return parentSection;
                        }
                        else
                        {
                            return parentSection.Snippets[parentSection.Snippets.Count - 1];
                        }
                    }
                    else
                    {
                        if (parentSection.Tasks[parentSection.Tasks.IndexOf(targetTask) - 1].Snippets.Count == 0 || (!inSnippetsTab && !inReviewTab))
                        {
                            return parentSection.Tasks[parentSection.Tasks.IndexOf(targetTask) - 1];
                        }
                        else
                        {
                            return parentSection.Tasks[parentSection.Tasks.IndexOf(targetTask) - 1].Snippets[parentSection.Tasks[parentSection.Tasks.IndexOf(targetTask) - 1].Snippets.Count - 1];
                        }
                    }
                }
                // snippet
                else if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                {
                    if (inSnippetsTab || inReviewTab)
                    {
                        SnippetModel targetSnippet = (row as FrameworkElement).DataContext as SnippetModel;
                        object parent = targetSnippet.getParent();
                        // A snippet that is first in its list sits directly under its owner,
                        // whether that owner is a section or a task. Any other snippet sits under
                        // the snippet before it.
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            if ((parent as SectionModel).Snippets.IndexOf(targetSnippet) == 0)
                            {
                                return parent;
                            }
                            else
                            {
                                return (parent as SectionModel).Snippets[(parent as SectionModel).Snippets.IndexOf(targetSnippet) - 1];
                            }
                        }
                        else if (parent.ToString().Contains("TaskModel"))
                        {
                            if ((parent as TaskModel).Snippets.IndexOf(targetSnippet) == 0)
                            {
                                return parent;
                            }
                            else
                            {
                                return (parent as TaskModel).Snippets[(parent as TaskModel).Snippets.IndexOf(targetSnippet) - 1];
                            }
                        }
                    }
                }
                // section
                else if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel section = (row as FrameworkElement).DataContext as SectionModel;
                    // Top-level sections at index 3 or higher have the end of the previous
                    // section's whole block above them. Indices 0 to 2, which are Unsorted, Bin
                    // and the first user section, return null. For example, index 3 gives
                    // lowestChildRowContext of index 2.
                    if (ProjectProperty.Sections.Contains(section))
                    {
                        if (ProjectProperty.Sections.IndexOf(section) > 2)
                        {
                            SectionModel previousSection = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(section) - 1];
                            return lowestChildRowContext(previousSection);
                        }
                        return null;
                    }
                    else
                    {
                        // The path runs from the top-level ancestor down to this section, so the
                        // entry second from the end is its direct parent. A nested section that is
                        // found always gives a path of at least two entries.
                        List<SectionModel> targetSectionPath = getPathToSection(section.SectionID.ToString());
                        SectionModel parentSection = targetSectionPath[targetSectionPath.Count - 2];
                        if (parentSection.ChildSections.IndexOf(section) > 0)
                        {
                            return lowestChildRowContext(parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) - 1]);
                        }
                        else
                        {
                            // A first child section sits directly under its parent's tasks, which
                            // come before child sections. It therefore sits under the parent's
                            // last task, that task's last snippet, the parent's last snippet, or
                            // the parent header.
                            if (parentSection.Tasks.Count == 0)
                            {
                                if (!(parentSection.Snippets.Count > 0) || (!inSnippetsTab && !inReviewTab))
                                {
                                    return parentSection;
                                }
                                else
                                {
                                    return parentSection.Snippets[parentSection.Snippets.Count - 1];
                                }
                            }
                            else
                            {
                                if (parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets.Count == 0 || (!inSnippetsTab && !inReviewTab))
                                {
                                    return parentSection.Tasks[parentSection.Tasks.Count - 1];
                                }
                                else
                                {
                                    return parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets[parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets.Count - 1];
                                }
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the data object of the row shown directly below the given row, or null when the
        /// given row is the last one or has an unrecognised kind. When ignoreSnippets is true, the
        /// row's own snippets are stepped over and a snippet row always gives null. Outside the
        /// snippets and review tabs, snippets are always stepped over.
        /// </summary>
        private object nextRowContext(UIElement row, bool ignoreSnippets)
        {
            if (row == null)
            {
                return null;
            }
            else
            {
                // task
                if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    TaskModel targetTask = (row as FrameworkElement).DataContext as TaskModel;
                    SectionModel parentSection = targetTask.getParentSection(ProjectProperty);
                    // A task with visible snippets has its first snippet directly below it.
                    // Otherwise the method moves on to the next task or further out.
                    if (targetTask.Snippets.Count > 0)
                    {
                        if (inSnippetsTab || inReviewTab)
                        {
                            if (!ignoreSnippets)
                            {
                                return targetTask.Snippets[0];
                            }
                        }
                    }
                    // After the last task comes the section's first child subsection, then the
                    // next sibling subsection. Failing those, it climbs through the ancestors to
                    // the first one with a following sibling, or to the next top-level section.
                    if (parentSection.Tasks.IndexOf(targetTask) == parentSection.Tasks.Count - 1)
                    {
                        if (parentSection.ChildSections.Count > 0)
                        {
                            return parentSection.ChildSections[0];
                        }
                        else
                        {
                            object parent = parentSection.getParent(ProjectProperty);
                            if (parent.ToString().Contains("SectionModel"))
                            {
                                SectionModel parentSection2 = parent as SectionModel;
                                if (parentSection2.ChildSections.IndexOf(parentSection) != parentSection2.ChildSections.Count - 1)
                                {
                                    return parentSection2.ChildSections[parentSection2.ChildSections.IndexOf(parentSection) + 1];
                                }
                                else
                                {
                                    return parentSection2.getFollowingSection(ProjectProperty);
                                }
                            }
                            else if (parent.ToString().Contains("ProjectDataModel"))
                            {
                                if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1)
                                {
                                    return null;
                                }
                                else
                                {
                                    return ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(parentSection) + 1];
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any task that is not the last has the next task of the same section
                        // below it.
                        return parentSection.Tasks[parentSection.Tasks.IndexOf(targetTask) + 1];
                    }
                }
                // snippet
                else if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                {
                    // A snippet rejoins the tree after the end of its list. Under a section, it
                    // continues with the section's first task, then its first child, then the next
                    // sibling or the ancestors. Under a task, it continues with the next task,
                    // then the section's first child, and then climbs as the task case does.
                    if (inSnippetsTab || inReviewTab)
                    {
                        if (!ignoreSnippets)
                        {
                            SnippetModel targetSnippet = (row as FrameworkElement).DataContext as SnippetModel;
                            var parent = targetSnippet.getParent();
                            if (parent.ToString().Contains("SectionModel"))
                            {
                                SectionModel parentSection = parent as SectionModel;
                                if (parentSection.Snippets.IndexOf(targetSnippet) == parentSection.Snippets.Count - 1)
                                {
                                    if (parentSection.Tasks.Count > 0)
                                    {
                                        return parentSection.Tasks[0];
                                    }
                                    else if (parentSection.ChildSections.Count > 0)
                                    {
                                        return parentSection.ChildSections[0];
                                    }
                                    else
                                    {
                                        object grandParent = parentSection.getParent(ProjectProperty);
                                        if (grandParent.ToString().Contains("SectionModel"))
                                        {
                                            SectionModel parentSection2 = grandParent as SectionModel;
                                            if (parentSection2.ChildSections.IndexOf(parentSection) != parentSection2.ChildSections.Count - 1)
                                            {
                                                return parentSection2.ChildSections[parentSection2.ChildSections.IndexOf(parentSection) + 1];
                                            }
                                            else
                                            {
                                                return parentSection2.getFollowingSection(ProjectProperty);
                                            }
                                        }
                                        else if (grandParent.ToString().Contains("ProjectDataModel"))
                                        {
                                            if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1)
                                            {
                                                return null;
                                            }
                                            else
                                            {
                                                return ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(parentSection) + 1];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A snippet that is not last in its list has the following
                                    // snippet below it.
                                    return parentSection.Snippets[(parent as SectionModel).Snippets.IndexOf(targetSnippet) + 1];
                                }
                            }
                            else if (parent.ToString().Contains("TaskModel"))
                            {
                                TaskModel parentTask = parent as TaskModel;
                                if (parentTask.Snippets.IndexOf(targetSnippet) == parentTask.Snippets.Count - 1)
                                {
                                    var grandParent = parentTask.getParentSection(ProjectProperty);
                                    if (grandParent.Tasks.IndexOf(parentTask) != grandParent.Tasks.Count - 1)
                                    {
                                        return grandParent.Tasks[grandParent.Tasks.IndexOf(parentTask) + 1];
                                    }
                                    else if (grandParent.ChildSections.Count > 0)
                                    {
                                        return grandParent.ChildSections[0];
                                    }
                                    else
                                    {
                                        object grandGrandParent = grandParent.getParent(ProjectProperty);
                                        if (grandGrandParent.ToString().Contains("SectionModel"))
                                        {
                                            SectionModel parentSection2 = grandGrandParent as SectionModel;
                                            if (parentSection2.ChildSections.IndexOf(grandParent) != parentSection2.ChildSections.Count - 1)
                                            {
                                                return parentSection2.ChildSections[parentSection2.ChildSections.IndexOf(grandParent) + 1];
                                            }
                                            else
                                            {
                                                return parentSection2.getFollowingSection(ProjectProperty);
                                            }
                                        }
                                        else if (grandGrandParent.ToString().Contains("ProjectDataModel"))
                                        {
                                            if (ProjectProperty.Sections.IndexOf(grandParent) == ProjectProperty.Sections.Count - 1)
                                            {
                                                return null;
                                            }
                                            else
                                            {
                                                return ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(grandParent) + 1];
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    return parentTask.Snippets[parentTask.Snippets.IndexOf(targetSnippet) + 1];
                                }
                            }
                        }
                    }
                }
                // section
                else if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel section = (row as FrameworkElement).DataContext as SectionModel;

                    // A top-level section goes on to its first visible snippet, then its first
                    // task, then its first child. An empty one goes to the next top-level section,
                    // for example from an empty Unsorted at index 0 to Bin at index 1. An empty
                    // last section gives null.
                    if (ProjectProperty.Sections.Contains(section))
                    {
                        if (section.Snippets.Count > 0)
                        {
                            if (inSnippetsTab || inReviewTab)
                            {
                                if (!ignoreSnippets)
                                {
                                    return section.Snippets[0];
                                }
                            }
                        }
                        if (section.Tasks.Count > 0)
                        {
                            return section.Tasks[0];
                        }
                        else if (section.ChildSections.Count > 0)
                        {
                            return section.ChildSections[0];
                        }
                        else
                        {
                            if (ProjectProperty.Sections.IndexOf(section) == ProjectProperty.Sections.Count - 1)
                            {
                                return null;
                            }
                            else
                            {
                                return ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(section) + 1];
                            }
                        }

                    }
                    else
                    {
                        if (section.Snippets.Count > 0)
                        {
                            if (inSnippetsTab || inReviewTab)
                            {
                                if (!ignoreSnippets)
                                {
                                    return section.Snippets[0];
                                }
                            }
                        }
                        if (section.Tasks.Count > 0)
                        {
                            return section.Tasks[0];
                        }
                        else if (section.ChildSections.Count > 0)
                        {
                            return section.ChildSections[0];
                        }
                        else
                        {
                            // A subsection with no rows of its own moves on to its next sibling.
                            // If it is the last sibling, it moves to the row that follows its
                            // parent's whole subtree.
                            SectionModel parentSection = section.getParent(ProjectProperty) as SectionModel;
                            // A subsection that is not the last child has its next sibling below
                            // it. For the last child, the search continues after the parent's
                            // block.
                            if (parentSection.ChildSections.IndexOf(section) != parentSection.ChildSections.Count - 1)
                            {
                                return parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) + 1];
                            }
                            else
                            {
                                return parentSection.getFollowingSection(ProjectProperty);
                            }
                        }
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        #region Find UI element by Name & Sender

        /// <summary>
        /// function to find a visual element in a process by name.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public FrameworkElement findVisualByName(FrameworkElement parent, string targetName)
        {
            // Searches depth-first, checking each element before its children, and returns the
            // first element whose Name equals targetName and whose Tag is not null. An element
            // with the right name but a null Tag never matches. A visual child that is not a
            // FrameworkElement becomes null, so the search returns nothing for that branch and
            // skips its subtree.
            if (parent == null)
            {
                return null;
            }
            if (parent.Tag != null && parent.Name.ToString() == targetName)
            {
                return parent;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                FrameworkElement targetElement = findVisualByName(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetName);
                if (targetElement != null)
                {
                    return targetElement;
                }
            }
            return null;
        }

        /// <summary>
        /// function to find the path of sections leading to a section with a unique GUID.
        /// </summary>
        /// <param name="targetID"></param>
        /// <returns></returns>
        public List<SectionModel> getPathToSection(string targetID)
        {
            // Compares the string forms of the section IDs. Returns the chain from the top-level
            // section down to the target, both included, or an empty list if no section matches.
            // For example, a target D inside A and then C gives [A, C, D].
            foreach (ProjectDataModel project in ProjectItemControl.Items)
            {
                if (project != null)
                {
                    foreach (SectionModel section in project.Sections)
                    {
                        // Each top-level section starts a new list, so a search that fails under
                        // one section leaves nothing behind for the next.
                        List<SectionModel> path = new List<SectionModel>();
                        if (targetID == section.SectionID.ToString())
                        {
                            path.Add(section);
                            return path;
                        }
                        else
                        {
                            path.AddRange(searchChildSection(targetID, section));
                            if (path.Count > 0)
                            {
                                return path;
                            }
                        }
                    }
                }
            }
            return new List<SectionModel>();
        }

        private List<SectionModel> searchChildSection(string targetID, SectionModel currentSection)
        {

            // The path always starts with currentSection. A child that matches adds itself and
            // ends the loop. Otherwise, each child's recursive result is appended, and that result
            // is either empty or a complete path down to the target.
            List<SectionModel> path = new List<SectionModel>();
            path.Add(currentSection);

            foreach (SectionModel SubSection in currentSection.ChildSections)
            {
                if (SubSection.SectionID.ToString() == targetID)
                {
                    path.Add(SubSection);
                    break;
                }
                else
                {
                    path.AddRange(searchChildSection(targetID, SubSection));
                }
            }
            // A path holding only currentSection means nothing was found below it. Emptying the
            // path makes the caller add nothing. For example, a child B with no match returns []
            // while its sibling C matches, so the result is [A, C].
            if (path.Count <= 1)
            {
                path.Clear();
            }
            return path;
        }

        #endregion

        #region Ghost & Context Adorners
        /// <summary>
        /// Any earlier ghost is removed first, so only one ghost shows at a time. The new ghost is
        /// built from the element under the pointer, the element to draw, the pointer position,
        /// this control and initialHeight. The dragRowAdorner fields change only when a layer was
        /// found.
        /// </summary>
        private void applyGhostAdorner(FrameworkElement adornedElement, FrameworkElement ghostElement, Point mousePos)
        {
            if (adornedElement != null && ghostElement != null)
            {
                removeRowAdorners("rowGhostAdorner");
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adornedElement as Visual);
                rowOrganise_GhostAdorner adorner = new rowOrganise_GhostAdorner(adornedElement, ghostElement, mousePos, this, initialHeight);
                adorner.Name = "rowGhostAdorner";
                if (layer != null)
                {
                    layer.Add(adorner);
                    dragRowAdorner = adorner;
                    dragRowAdorner_Layer = layer;
                }
                AdornerLayers_Rows.Add(layer);
                AdornedItems_Rows.Add(adornedElement);
            }
        }
        /// <summary>
        /// Adds a menu adorner to the top or the bottom edge of the row, whichever half the pointer
        /// is in. Menu adorners already on the layer are removed first, so when the pointer is
        /// outside both hot zones nothing is shown.
        /// </summary>
        private void applyMenuAdorner(FrameworkElement row, Point mousePos)
        {
            // system to add 'rowMenuAdorner' to the currentSelectedRow based on user's mouse position from mouse down listener
            if (row != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(row as Visual);
                rowOrganise_MenuAdorner adorner_Top = new rowOrganise_MenuAdorner(row, "Top", 0.4, this, parentGrid);
                rowOrganise_MenuAdorner adorner_Bottom = new rowOrganise_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                adorner_Top.Name = "rowMenuAdorner";
                adorner_Bottom.Name = "rowMenuAdorner";
                removeRowAdorners("rowMenuAdorner");
                // For each row kind the left and right proportions add up to 0.215, so the hot
                // zone always ends at 0.215 of the row width, and only its left edge moves inward
                // with nesting depth. For example, in an 800-pixel-wide task row the zone is x
                // greater than 86 and up to 172. Any other kind of row keeps a width of 0 and can
                // only get the full-width adorner.
                double leftProportion = 0;
                double rightProportion = 0;
                double contextWidth = 0;
                if (row.DataContext.ToString().Contains("SectionModel"))
                {
                    if(ProjectProperty.Sections.Contains(row.DataContext as SectionModel)){
                        leftProportion = 0.0;
                        rightProportion = 0.215;
                        contextWidth = row.ActualWidth * (leftProportion + rightProportion);
                    }
                    else
                    {
                        leftProportion = 0.05375;
                        rightProportion = 0.16125;
                        contextWidth = row.ActualWidth * (leftProportion + rightProportion);
                    }
                }
                if (row.DataContext.ToString().Contains("TaskModel"))
                {
                    leftProportion = 0.1075;
                    rightProportion = 0.1075;
                    contextWidth = row.ActualWidth * (leftProportion + rightProportion);
                }
                if (row.DataContext.ToString().Contains("SnippetModel"))
                {
                    leftProportion = 0.134375;
                    rightProportion = 0.080625;
                    contextWidth = row.ActualWidth * (leftProportion + rightProportion);
                }
                if (mousePos.Y < row.ActualHeight / 2)
                {
                    // Top Adorner
                    if (mousePos.X <= contextWidth && mousePos.X > row.ActualWidth * leftProportion)
                    {
                        adorner_Top = new rowOrganise_MenuAdorner(row, "Top", 0.4, this, parentGrid);
                        adorner_Top.Name = "rowMenuAdorner";
                        layer.Add(adorner_Top);

                        AdornerLayers_Rows.Add(layer);
                        AdornedItems_Rows.Add(row);
                    }
                    // The full-width version is used when the pointer is in the top sixth of the
                    // row (height/2 minus height/3) and within 20 pixels of the divider at 0.215
                    // of the width. For example, in a row 60 pixels tall and 800 wide, that means
                    // y below 10 and x greater than 152 and up to 192. It replaces any partial
                    // adorner added just before.
                    if (mousePos.Y < (row.ActualHeight / 2) - (row.ActualHeight / 3) && (mousePos.X <= (row.ActualWidth * 0.215) + 20 && mousePos.X > (row.ActualWidth * 0.215) - 20))
                    {
                        // Full width Top Adorner (when mouse is beside divider)
                        removeRowAdorners("rowMenuAdorner");
                        adorner_Top = new rowOrganise_MenuAdorner(row, "Top", 1, this, parentGrid);
                        adorner_Top.Name = "rowMenuAdorner";
                        layer.Add(adorner_Top);
                        AdornerLayers_Rows.Add(layer);
                        AdornedItems_Rows.Add(row);
                        return;
                    }
                }
                else
                {
                    // Bottom Adorner
                    if (mousePos.X <= contextWidth && mousePos.X > row.ActualWidth * leftProportion)
                    {
                        adorner_Bottom = new rowOrganise_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                        adorner_Bottom.Name = "rowMenuAdorner";
                        layer.Add(adorner_Bottom);

                        AdornerLayers_Rows.Add(layer);
                        AdornedItems_Rows.Add(row);
                    }
                    // This mirrors the top case for the bottom sixth of the row, where y is above
                    // five-sixths of the height. For example, in a 60-pixel row that means y above
                    // 50, near the same divider.
                    if (mousePos.Y > (row.ActualHeight / 2) + (row.ActualHeight / 3) && (mousePos.X <= (row.ActualWidth * 0.215) + 20 && mousePos.X > (row.ActualWidth * 0.215) - 20))
                    {
                        // Full width Bottom Adorner (when mouse is beside divider)
                        removeRowAdorners("rowMenuAdorner");
                        adorner_Bottom = new rowOrganise_MenuAdorner(row, "Bottom", 1, this, parentGrid);
                        adorner_Bottom.Name = "rowMenuAdorner";
                        layer.Add(adorner_Bottom);
                        AdornerLayers_Rows.Add(layer);
                        AdornedItems_Rows.Add(row);
                    }
                }
            }
        }
        #endregion

        FrameworkElement highlightedSection;
    }
}
