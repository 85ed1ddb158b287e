/*
 * Backs a WPF control that shows a project as rows of sections, tasks and snippets drawn from one
 * TableStructureViewModel, and handles text editing, row navigation and drag feedback for those
 * rows. Text boxes stay unfocusable until a mouse-down and mouse-up land at the same point in
 * parentGrid. They leave edit mode on focus loss or Return, and the text captured when focus
 * arrived is kept so Escape can restore it. previousRowContext and nextRowContext walk the
 * section, task and snippet tree in display order, counting snippet rows only while inSnippetsTab
 * or inReviewTab is set, and cross section boundaries through getPathToSection and
 * lowestChildRowContext. The adorner helpers first remove existing adorners by name through
 * removeRowAdorners, then record each adorner they add in two parallel lists, one for the layer
 * and one for the adorned element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using static WritingHelper.ViewModels.TableStructureViewModel;

namespace WritingHelper.Views {
    /// <summary>
    /// A user control class for the table structure. 
    /// </summary>
    public partial class TableStructureControl : UserControl {

        #region properties
        /// <summary>
        /// CLR wrapper over the nestedSubsections dependency property, which defaults to false.
        /// lowestChildRowContext reads it: when false only the last direct child section is
        /// inspected, and when true the walk descends to the deepest last child.
        /// </summary>
        public bool NestedSubsections {
            get => (bool)GetValue(nestedSubsections);
            set => SetValue(nestedSubsections, value);
        }

        /// <summary>
        /// CLR wrapper over allowSnippets; its registration passes no metadata, so it reads as
        /// false, the default for bool, until it is set.
        /// </summary>
        public bool AllowSnippets {
            get => (bool)GetValue(allowSnippets);
            set => SetValue(allowSnippets, value);
        }

        /// <summary>
        /// Mirrors whether the scroll viewer currently shows its vertical scroll bar;
        /// VerticalScrollBarIsChanged keeps it in step and the constructor starts it at false.
        /// </summary>
        public bool ScrollBarVisible {
            get => (bool)GetValue(scrollBarVisible);
            set => SetValue(scrollBarVisible, value);
        }
        #endregion

        #region dependecy properties
        /// <summary>
        /// The string names passed to Register must match the CLR wrapper names above so that XAML
        /// bindings and GetValue/SetValue refer to the same property.
        /// </summary>
        public static readonly DependencyProperty nestedSubsections =
            DependencyProperty.Register("NestedSubsections", typeof(bool), typeof(TableStructureControl), new PropertyMetadata(false));
        public static readonly DependencyProperty allowSnippets =
            DependencyProperty.Register("AllowSnippets", typeof(bool), typeof(TableStructureControl));
        public static readonly DependencyProperty scrollBarVisible =
            DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(TableStructureControl));
        #endregion

        /// <summary>
        /// Replaced in the constructor by the DataContext of the XAML element named this; the as
        /// cast leaves it null if that context is not a TableStructureViewModel.
        /// </summary>
        public TableStructureViewModel project = new TableStructureViewModel();
        /// <summary>
        /// When both inSnippetsTab and inReviewTab are false, the row navigation methods skip every
        /// snippet and treat sections and tasks as the only rows.
        /// </summary>
        private bool inSnippetsTab;
        private bool inReviewTab;
        // do not allow textboxes to recieve input from the mouse if clicked while focused.
        private Point textBoxPos = new Point();
        /// <summary>
        /// holds the TextBox element that is clicked. To be used within the Textbox enableTextBoxEdit event and drag/drop events to remove focus from other elements.
        /// </summary>
        private UIElement clickedTextBox;
        /// <summary>
        /// the contents of the current textbox - to be used with key combos.
        /// </summary>
        private string TextBoxContent;
        /// <summary>
        /// Together with lastClickedTextBox, counts consecutive mouse-ups on the same text box so
        /// that TextBox_PreviewMouseUp can select all of its text on every third click.
        /// </summary>
        private int clickCount;
        private TextBox lastClickedTextBox;
        /// <summary>
        /// Elements whose IsHitTestVisible was switched off by disableTextBoxHit are appended here,
        /// so they can be found again and switched back on.
        /// </summary>
        private List<UIElement> hitDisabled = new List<UIElement>();
        /// <summary>
        /// a list of the adorners being displayed
        /// </summary>
        private List<AdornerLayer> AdornerLayers_Rows = new List<AdornerLayer>();
        /// <summary>
        /// Kept in step with AdornerLayers_Rows: every adorner helper appends to both lists
        /// together, so the same index in each refers to one added adorner.
        /// </summary>
        private List<FrameworkElement> AdornedItems_Rows = new List<FrameworkElement>();
        /// <summary>
        /// Set by applyGhostAdorner only when an adorner layer was found, so it holds the ghost
        /// from the latest successful drag start.
        /// </summary>
        public row_GhostAdorner dragRowAdorner;
        public AdornerLayer dragRowAdorner_Layer;
        /// <summary>
        /// Starts as NaN, not 0, so an unset height cannot be confused with a real row height of
        /// zero.
        /// </summary>
        public double droppedRowHeight = double.NaN;
        public string targetRowRelativePosition = "";

        // handle for when textbox is currently open tracking the column count of the row.

        private int headerColumnCount = 2;
        private int contentColumnCount = 4;
        /// <summary>
        /// Passed to each row_GhostAdorner as initHeight when a ghost is created.
        /// </summary>
        private double initialHeight = 0;

        private Key lastPressedCopy = new Key();
        private Key lastPressedDelete = new Key();
        public bool copy = false;
        public bool delete = false;

        private List<FrameworkElement> updatedColumns = new List<FrameworkElement>();

        // holding objects being dragged/dropped
        public FrameworkElement draggedRow = null;
        /// <summary>
        /// applyRowAdorner shows drop hit boxes only while draggedRow is non-null.
        /// </summary>
        public object droppedRow = null;
        public FrameworkElement targetRow = null;
        // variable to count consecutice clicks for snippet status change.
        private double snippetClickCount = 0;
        private object ClickCountSnippet = null;
        // variable to hold the selected fitler's index value
        int filterItemIndex = 0;
        private List<FrameworkElement> nestedSubsectionsList = new List<FrameworkElement>();
        private List<FrameworkElement> prevHighlightedRows = new List<FrameworkElement>();
        private FrameworkElement highlightedSection;
        private bool initialHighlight;
        private object SelectedRow;
        /// <summary>
        /// ScrollBarVisible is set before InitializeComponent, so bindings created during
        /// initialisation see false from the start. The view model is wrapped in a one-item
        /// ObservableCollection so ProjectItemControl can template it as an item; getPathToSection
        /// later reads the sections back through ProjectItemControl.Items.
        /// </summary>
        public TableStructureControl() {
            ScrollBarVisible = false;
            InitializeComponent();
            var ProjectSource = new ObservableCollection<TableStructureViewModel>();
            // @this refers to the element named this in XAML; the @ prefix is required because
            // this is a C# keyword.
            project = this.@this.DataContext as TableStructureViewModel;
            ProjectSource.Add(project);
            ProjectItemControl.ItemsSource = ProjectSource; 
        }

    
        /// <summary>
        /// ComputedVerticalScrollBarVisibility has no change event of its own, so a
        /// DependencyPropertyDescriptor is used to attach VerticalScrollBarIsChanged to value
        /// changes on scrollViewer.
        /// </summary>
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e) {
            var dp = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));
            dp.AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        private void VerticalScrollBarIsChanged(object sender, EventArgs e) {
            // Only Visible maps to true; Hidden and Collapsed both fall to the default branch and
            // give false.
            switch (scrollViewer.ComputedVerticalScrollBarVisibility) {
                case Visibility.Visible:
                    ScrollBarVisible = true;
                    break;
                default:
                    ScrollBarVisible = false;
                    break;
            }

        }

        /// <summary>
        /// Enters edit mode only when the release point equals the press point that
        /// enableTextboxEdit recorded, meaning the mouse did not move, and only when the box is not
        /// already editable. The box then becomes focusable, takes focus, becomes clickedTextBox
        /// and shows a black caret.
        /// </summary>
        private void TextBox_MouseUp(object sender, MouseButtonEventArgs e) {
            if (textBoxPos == e.GetPosition(parentGrid) && (sender as UIElement).Focusable == false) {
                (sender as UIElement).Focusable = true;
                (sender as UIElement).Focus();
                clickedTextBox = (sender as UIElement);
                (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                // With snapToText true the nearest character index is returned. An index above
                // zero is moved one place right so the caret lands after the clicked character: a
                // click on index 2 gives caret 3, while index 0 keeps the caret at the start.
                int index = (sender as TextBox).GetCharacterIndexFromPoint(Mouse.GetPosition((sender as TextBox)),true);
                if (index > 0) {
                    (sender as TextBox).CaretIndex = index + 1;
                } else {
                    (sender as TextBox).CaretIndex = index;
                }
                // When the box holds exactly one of these texts, all of it is selected, so the
                // first keystroke replaces it instead of being inserted into it.
                List<string> protectedTexts = new List<string>() { "New Section", "New Subsection", "New Task", "Section - 1","Section - 2","Section - 3", "Section - 4",
                                                                      "Section - 5",  "Section - 6"};
                if (protectedTexts.Contains((sender as TextBox).Text) ){
                    (sender as TextBox).SelectAll();
                }
            }
        }
        /// <summary>
        /// Counts releases on the same box without any timing. A click on a different box resets
        /// the count to 1; later clicks on that box go 1 to 2, and the third selects all and resets
        /// to 0, so clicks 3, 6, 9 and so on each select everything.
        /// </summary>
        private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e) {

            if (lastClickedTextBox != (sender as TextBox)) {
                lastClickedTextBox = (sender as TextBox);
                clickCount = 1;
                return;
            }
            if (clickCount == 2) {
                (sender as TextBox).SelectAll();
                clickCount = 0;
            }
            else
                clickCount++;
            // Leaves the event unhandled so TextBox_MouseUp still runs for the same release.
            e.Handled = false;
        }
        /// <summary>
        /// Stores the press position relative to parentGrid; TextBox_MouseUp compares it with the
        /// release position to tell a click from a drag.
        /// </summary>
        private void enableTextboxEdit(object sender, MouseButtonEventArgs e) {
            textBoxPos = e.GetPosition(parentGrid);
            // Left unhandled so the text box and any drag logic still receive the press.
            e.Handled = false;
        }

        /// <summary>
        /// Returns the box to display mode: it is made unfocusable again, clickedTextBox is
        /// cleared, the caret is hidden by a transparent brush and the selection is emptied.
        /// Marking the event handled stops it bubbling to ancestor elements.
        /// </summary>
        private void lostFocus(object sender, RoutedEventArgs e) {
            (sender as UIElement).Focusable = false;
            clickedTextBox = null;
            (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                  (sender as TextBox).Select(0, 0);
            e.Handled = true;
        }
        /// <summary>
        /// Takes a snapshot of the text when editing begins; Escape in TextBox_KeyUp restores this
        /// snapshot.
        /// </summary>
        private void gotFocus(object sender, RoutedEventArgs e) {
            TextBoxContent = (sender as TextBox).Text;
        }
        /// <summary>
        /// Return commits the edit by making the current text the new snapshot and leaving edit
        /// mode the same way lostFocus does. Escape and F2 act on the box as it is, and the event
        /// is always left unhandled.
        /// </summary>
        private void TextBox_KeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                TextBoxContent = (sender as TextBox).Text;
                (sender as UIElement).Focusable = false;
                clickedTextBox = null;
                (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                (sender as TextBox).Select(0, 0);
            }
            // Restores the text captured at focus or at the last Return, moves the caret to the
            // end and selects everything. Any exception thrown while doing this is swallowed.
            if (e.Key == Key.Escape) {
                // undo changes to the text.
                try {
                   (sender as TextBox).Text = TextBoxContent;
                    (sender as TextBox).CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                    (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
                    (sender as TextBox).SelectAll();

                } catch (Exception) {
                }
            } 
            if (e.Key == Key.F2) {
                // give the user the ability to highlight the entire text by pressing F2.
                (sender as TextBox).SelectAll();
            }
            e.Handled = false;
        }


        /// <summary>
        /// Called during drag events: every text box except the one being edited stops taking hit
        /// tests and is recorded in hitDisabled. The list is not checked first, so the same element
        /// can be appended more than once.
        /// </summary>
        private void disableTextBoxHit(object sender, DragEventArgs e) {
            if ((sender as UIElement) != clickedTextBox) {
                (sender as UIElement).IsHitTestVisible = false;
                hitDisabled.Add((sender as UIElement));
            }
        }

        /// <summary>
        /// Returns the data object of the last row shown inside a section's block. Display order is
        /// the section, then its snippets, then each task followed by its snippets, then child
        /// sections. Snippets count only while inSnippetsTab or inReviewTab is true.
        /// </summary>
        private object lowestChildRowContext(SectionModel section) {// get the lowest level object of a section.
            if (section.ChildSections.Count == 0) {
                if (section.Tasks.Count == 0) {
                    // With no tasks and no visible snippets, the section itself is the last row.
                    if ((section.Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false ))) {
                        return section;
                    } else {
                        return section.Snippets[(section.Snippets.Count - 1)];
                    }
                } else {
                    // With tasks, the last row is the last task, or that task's last snippet when
                    // snippets are visible and the task has any.
                    if (section.Tasks[section.Tasks.Count - 1].Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false ) ){
                        return section.Tasks[section.Tasks.Count - 1];
                    } else {
                        return section.Tasks[section.Tasks.Count - 1].Snippets[section.Tasks[section.Tasks.Count - 1].Snippets.Count - 1];
                    }
                }
            } else {
                // Example: section A has children B and C, and C has a child D with one task T.
                // With NestedSubsections false the walk stops at C; C has no tasks, so C or its
                // last snippet is returned. With it true the walk descends to D and returns T.
                SectionModel currentSection;
                if (NestedSubsections == false)
                    currentSection = section.ChildSections[section.ChildSections.Count - 1];
                else {
                    // if there are unwanted subsections they will be displayed at the far right until the level of nesting is reduced.
                    currentSection = section;
                    while (currentSection.ChildSections.Count > 0) {
                        // Descends through the last child at each level until reaching a section
                        // that has no children.
                        currentSection = currentSection.ChildSections[currentSection.ChildSections.Count-1];;
                    }
                }
              
                if (currentSection.Tasks.Count == 0) {
                    if ((currentSection.Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false))) {
                        return currentSection;
                    } else {
                        return currentSection.Snippets[(currentSection.Snippets.Count - 1)];
                    }
                } else {
                    if (currentSection.Tasks[currentSection.Tasks.Count - 1].Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false) ) {
                        return currentSection.Tasks[currentSection.Tasks.Count - 1];
                    } else {
                        return currentSection.Tasks[currentSection.Tasks.Count - 1].Snippets[currentSection.Tasks[currentSection.Tasks.Count - 1].Snippets.Count - 1];
                    }
                }
            }


        }
        /// <summary>
        /// Returns the data object of the row directly above the given row, or null at the top. The
        /// row kind is read from the DataContext's ToString text, which by default is the full type
        /// name, so the order of these checks matters.
        /// </summary>
        private object previousRowContext(UIElement row) {
            if (row == null) { return null; }
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel")) {
                TaskModel taskModel = ((row as FrameworkElement).DataContext as TaskModel);
                var parentSection = taskModel.getParentSection();
                // The first task sits directly under its section's snippets, or under the section
                // itself when there are no snippets or they are hidden.
                if (parentSection.Tasks.IndexOf(taskModel) == 0) {
                    if (parentSection.Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false ))
                        return parentSection;
                    return parentSection.Snippets[parentSection.Snippets.Count - 1];
                } else {
                    // A later task follows the previous task's block, which ends in that task's
                    // last snippet when snippets are visible.
                    if (parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) - 1].Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false ) ) {
                        return parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) - 1];
                    } else {
                        return parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) - 1].Snippets[parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) - 1].Snippets.Count - 1];
                    }
                }

            }
            // Snippet rows exist only in the snippets and review tabs. Otherwise this block is
            // skipped and, since the DataContext is not a section, the method returns null.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel")) {
                if ((inSnippetsTab == true) || (inReviewTab == true)) {
                    SnippetModel snippetModel = ((row as FrameworkElement).DataContext as SnippetModel);
                    var parent = snippetModel.getParent();
                    if (parent.ToString().Contains("SectionModel")) {
                        // The first snippet follows its owner, either a section or a task; a later
                        // snippet follows the snippet before it.
                        if ((parent as SectionModel).Snippets.IndexOf(snippetModel) == 0) {
                            return parent;
                        }
                        return (parent as SectionModel).Snippets[(parent as SectionModel).Snippets.IndexOf(snippetModel) - 1];
                    }
                    if (parent.ToString().Contains("TaskModel")) {
                        if ((parent as TaskModel).Snippets.IndexOf(snippetModel) == 0) {
                            return parent;
                        }
                        return (parent as TaskModel).Snippets[(parent as TaskModel).Snippets.IndexOf(snippetModel) - 1];
                    }
                }

            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel")) {
                SectionModel currentSection = ((row as FrameworkElement).DataContext as SectionModel);
                SectionModel parent;
                // Root sections are found in Globals.ProjectData.Sections. Only roots at index 3
                // or above get a previous row, namely the last row of the root before them; roots
                // at indices 0, 1 and 2 return null. For example, index 4 returns
                // lowestChildRowContext of index 3.
                if (Globals.ProjectData.Sections.Contains(currentSection)) {
                    // if the section is a root section

                    if (Globals.ProjectData.Sections.IndexOf(currentSection) > 2) {
                        parent = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(currentSection) - 1];
                        return lowestChildRowContext(parent);
                    } else {
                        return null;
                    }

                } else {
                    // The path runs from the root down to this section, so the element before last
                    // is the section's direct parent.
                    var parents = getPathToSection(currentSection.SectionID.ToString());
                    parent = parents[parents.Count - 2];
                    // check if in the section's parent if the section is the first child.
                    if (parent.ChildSections.IndexOf(currentSection) > 0) {
                        // A later child follows the whole block of its previous sibling, so the
                        // last row is found inside that sibling.
                        return lowestChildRowContext(parent.ChildSections[parent.ChildSections.IndexOf(currentSection) - 1]);
                    } else {
                        // if the section's parent doesn't have any tasks, return the section, if it doesn't have any tasks's snippet, return the task, if it has tasks and snippets return the last object in snippet
                        if (parent.Tasks.Count == 0) {
                            if ((parent.Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false))) {
                                return (parent as SectionModel);
                            } else {
                                return parent.Snippets[(parent.Snippets.Count - 1)];
                            }
                        } else {
                            if (parent.Tasks[(parent.Tasks.Count - 1)].Snippets.Count == 0 || (inSnippetsTab == false && inReviewTab == false)) {
                                return parent.Tasks[(parent.Tasks.Count - 1)];
                            } else {
                                return parent.Tasks[(parent.Tasks.Count - 1)].Snippets[(parent.Tasks[(parent.Tasks.Count - 1)].Snippets.Count - 1)];
                            }
                        }
                    }

                }
            }
            return null;
        }
        /// <summary>
        /// Returns the data object of the row directly below the given row, or null at the end.
        /// With ignoreSnippets true, the row's own snippets are not entered; a snippet row passed
        /// with ignoreSnippets true matches no branch and gives null.
        /// </summary>
        private object nextRowContext(UIElement row, bool ignoreSnippets) {
            if (row == null) { return null; }
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel")) {
                TaskModel taskModel = ((row as FrameworkElement).DataContext as TaskModel);
                var parentSection = taskModel.getParentSection();
                // A task's first snippet comes directly after the task, but only while snippets
                // are shown and not being ignored.
                if (taskModel.Snippets.Count > 0) {
                    if ((inSnippetsTab == true) || (inReviewTab == true)) {
                        if (ignoreSnippets == false) {
                            return taskModel.Snippets[0];
                        }
                    }

                }
                // After the last task the next row is the first child section. Failing that it is
                // the next sibling of the section, and failing that the row after the parent's
                // whole subtree.
                if (parentSection.Tasks.IndexOf(taskModel) == parentSection.Tasks.Count - 1) {
                    if (parentSection.ChildSections.Count > 0) {
                        return parentSection.ChildSections[0];
                    }
                    // With no child sections, the search climbs to the parent section's parent: a
                    // section parent offers the next sibling, or else whatever its
                    // getFollowingSection returns for Globals.ProjectData; a project parent offers
                    // the next root section, or null after the last one.
                    var parent = parentSection.getParent();
                    if (parent.ToString().Contains("SectionModel")) {
                        if ((parent as SectionModel).ChildSections.IndexOf(parentSection) != (parent as SectionModel).ChildSections.Count - 1) {
                            return (parent as SectionModel).ChildSections[(parent as SectionModel).ChildSections.IndexOf(parentSection) + 1];
                        } else {
                            return (parent as SectionModel).getFollowingSection(Globals.ProjectData);
                        }

                    }
                    if (parent.ToString().Contains("ProjectDataModel")) {
                        if (Globals.ProjectData.Sections.IndexOf(parentSection) == Globals.ProjectData.Sections.Count - 1) {
                            return null;
                        }
                        return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(parentSection) + 1];

                    }
                    
                } else {
                    // A task that is not last is followed by the next task.
                    return parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) + 1];
                }

            }
            // Snippets are walked only in the snippets or review tab and only when ignoreSnippets
            // is false; otherwise this block is skipped.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel")) {
                if ((inSnippetsTab == true) || (inReviewTab == true)) {
                    if (ignoreSnippets == false) {
                        SnippetModel snippetModel = ((row as FrameworkElement).DataContext as SnippetModel);
                        var parent = snippetModel.getParent();
                        if (parent.ToString().Contains("SectionModel")) {

                            SectionModel currentSection = parent as SectionModel;
                            // After a section's last snippet the order is its first task, then its
                            // first child section, then its next sibling, then the following
                            // section.
                            if ((parent as SectionModel).Snippets.IndexOf(snippetModel) == (parent as SectionModel).Snippets.Count - 1) {
                                if (currentSection.Tasks.Count > 0) {
                                    return (currentSection.Tasks[0]);
                                }
                                if (currentSection.ChildSections.Count > 0) {
                                    return (currentSection.ChildSections[0]);
                                }
                                var superParent = currentSection.getParent();
                                if (superParent.ToString().Contains("SectionModel")) {
                                    if ((superParent as SectionModel).ChildSections.IndexOf(currentSection) != (superParent as SectionModel).ChildSections.Count - 1) {
                                        return (superParent as SectionModel).ChildSections[(superParent as SectionModel).ChildSections.IndexOf(currentSection) + 1];
                                    }

                                    return (superParent as SectionModel).getFollowingSection(Globals.ProjectData);
                                }
                                if (superParent.ToString().Contains("ProjectDataModel")) {
                                    if (Globals.ProjectData.Sections.IndexOf(currentSection) == Globals.ProjectData.Sections.Count - 1) {
                                        return null;
                                    }
                                    return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(currentSection) + 1];
                                }
                            } else {
                                // A snippet that is not last is followed by the next snippet of
                                // the same section.
                                return (parent as SectionModel).Snippets[(parent as SectionModel).Snippets.IndexOf(snippetModel) + 1];
                            }
                        }
                        if (parent.ToString().Contains("TaskModel")) {
                            TaskModel taskModel = parent as TaskModel;
                            // After a task's last snippet the order is the next task, then the
                            // section's first child section, then the section's next sibling, then
                            // the following section.
                            if (taskModel.Snippets.IndexOf(snippetModel) == taskModel.Snippets.Count - 1) {
                                var parentSection = taskModel.getParentSection();
                                if (parentSection.Tasks.IndexOf(taskModel) != parentSection.Tasks.Count - 1) {
                                    return parentSection.Tasks[parentSection.Tasks.IndexOf(taskModel) + 1];
                                }
                                if (parentSection.ChildSections.Count > 0) {
                                    return (parentSection.ChildSections[0]);
                                }
                                
                                var superParent = parentSection.getParent();
                                if (superParent.ToString().Contains("SectionModel")) {
                                    if ((superParent as SectionModel).ChildSections.IndexOf(parentSection) != (superParent as SectionModel).ChildSections.Count - 1) {
                                        return (superParent as SectionModel).ChildSections[(superParent as SectionModel).ChildSections.IndexOf(parentSection) + 1];
                                    }

                                    return (superParent as SectionModel).getFollowingSection(Globals.ProjectData);
                                }
                                if (superParent.ToString().Contains("ProjectDataModel")) {
                                    if (Globals.ProjectData.Sections.IndexOf(parentSection) == Globals.ProjectData.Sections.Count - 1) {
                                        return null;
                                    }
                                    return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(parentSection) + 1];
                                }
                            } else {
                                // A task snippet that is not last is followed by the next snippet
                                // of the same task.
                                return taskModel.Snippets[taskModel.Snippets.IndexOf(snippetModel) + 1];
                            }
                        }
                    }
                }
            }
            // A section is followed by its first visible snippet, then its first task, then its
            // first child section. After that a root moves to the next root, or null after the
            // last one, without using getFollowingSection.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel")) {
                SectionModel currentSection = ((row as FrameworkElement).DataContext as SectionModel);

                if (Globals.ProjectData.Sections.Contains(currentSection)) {
                    if (currentSection.Snippets.Count > 0) {
                        if ((inSnippetsTab == true) || (inReviewTab == true)) {
                            if (ignoreSnippets == false) {
                                return currentSection.Snippets[0];
                            }
                        }
                    } 
                    if (currentSection.Tasks.Count > 0) {
                        return currentSection.Tasks[0];
                    }
                    if (currentSection.ChildSections.Count > 0) {
                        return currentSection.ChildSections[0];
                    }


                    if (Globals.ProjectData.Sections.IndexOf(currentSection) == Globals.ProjectData.Sections.Count - 1) {
                        return null;
                    }
                    return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(currentSection) + 1];



                } else {
                    if (currentSection.Snippets.Count > 0) {
                        if ((inSnippetsTab == true) || (inReviewTab == true)) {
                            if (ignoreSnippets == false) {
                                return currentSection.Snippets[0];
                            }
                        }
                    } 
                    if (currentSection.Tasks.Count > 0) {
                        return currentSection.Tasks[0];
                    }
                    if (currentSection.ChildSections.Count > 0) {
                        return currentSection.ChildSections[0];
                    }

                    // A non-root section with nothing under it moves to its next sibling; the last
                    // sibling defers to the parent's getFollowingSection.
                    var parentSection = currentSection.getParent() as SectionModel;
                    if (parentSection.ChildSections.IndexOf(currentSection) != parentSection.ChildSections.Count - 1) {
                        return parentSection.ChildSections[parentSection.ChildSections.IndexOf(currentSection) + 1];
                    }

                    return parentSection.getFollowingSection(Globals.ProjectData);
                }

            }
            return null;
        }


        /// <summary>
        /// Depth-first search that tests each element before its children and returns the first
        /// match. A match needs both a non-null Tag and a Name equal to targetName. A child that is
        /// not a FrameworkElement becomes null, so its own subtree is not searched.
        /// </summary>
        public FrameworkElement findVisualByName(FrameworkElement parent, string targetName) {
            if (parent == null) return null;
            if (parent.Tag != null && parent.Name.ToString() == targetName)
                return parent;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
                FrameworkElement visual = findVisualByName((VisualTreeHelper.GetChild(parent, i) as FrameworkElement), targetName); //recursive call
                if (visual != null)
                    return visual;
            }
            return null;
        }

        /// <summary>
        /// Builds the list of sections from a root down to the section with the given ID, both
        /// included, by comparing IDs in string form. A root match gives a one-item list; an ID
        /// that is not found gives an empty list.
        /// </summary>
        public List<SectionModel> getPathToSection(string targetID) {
            foreach (var tsm in ProjectItemControl.Items) {
                foreach (SectionModel root in (tsm as TableStructureViewModel).Sections) {
                    List<SectionModel> path = new List<SectionModel>();
                    if (targetID == root.SectionID.ToString()) {
                        path.Add(root);
                        return path;
                    }
                    // searchChildSection returns an empty list when the target is not under this
                    // root, so a non-empty path means it was found.
                    path.AddRange(searchChildSection(targetID, root));
                    if (path.Count > 0) {
                        return path;
                    }
                }
            }
            return new List<SectionModel>();
        }
        /// <summary>
        /// Returns currentSection followed by the path down to the target, or an empty list.
        /// Example: root R with child A and grandchild X, where X is the target. The search of A
        /// gives [A, X], so R gives [R, A, X].
        /// </summary>
        private List<SectionModel> searchChildSection(string targetID, SectionModel currentSection) {
            List<SectionModel> path = new List<SectionModel>();
            path.Add((currentSection));

            foreach (var s in currentSection.ChildSections) {
                if (s.SectionID.ToString() == targetID) {
                    path.Add(s);
                    // A direct child that matches stops the loop. A match found deeper does not
                    // stop it, so the remaining siblings are still searched and add nothing unless
                    // they contain the same ID.
                    break;
                }
                path.AddRange(searchChildSection(targetID, s));
            }
            // A path holding only currentSection means nothing was found below it, so it is
            // emptied and the caller can test for Count 0.
            if (path.Count <= 1)
                path.Clear();
            return path;
        }
        /// <summary>
        /// apply an adorner to cover the grid being moved - they will be removed once the drag-drop event finishes
        /// </summary>
        /// <param name="adornedElement"></param>
        /// <param name="ghostElement"></param>
        /// <param name="mousePos"></param>
        private void applyGhostAdorner(FrameworkElement adornedElement, FrameworkElement ghostElement, Point mousePos) {
            // Removes any existing ghost first, so at most one named ghost is on display at a
            // time.
            if (adornedElement != null && ghostElement != null) {
                removeRowAdorners("rowGhostAdorner");
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);

                var adorner = new row_GhostAdorner(

                                           adornedElement: adornedElement,
                                           ghostElement: ghostElement, mousePos,
                                           dataContext: this,
                                           initHeight: initialHeight);

                // The name is what removeRowAdorners matches when it clears ghosts.
                adorner.Name = "rowGhostAdorner";
                if (adornerLayer != null) {
                    adornerLayer.Add(adorner);
                    dragRowAdorner = adorner;
                    dragRowAdorner_Layer = adornerLayer;
                }
                AdornerLayers_Rows.Add(adornerLayer);
                AdornedItems_Rows.Add(adornedElement);
            }

        }
        /// <summary>
        /// apply the menu adorner to the top or bottom of the row, depending on the mouse position over the row.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="mousePos"></param>
        private void applyMenuAdorner(FrameworkElement row, Point mousePos) {
            // Shows a menu adorner above or below a row while the pointer is in a narrow
            // horizontal band. The band runs from width times the left ratio to width times the
            // sum of both ratios, and every row kind sums to 0.215. Example: a task row 800 wide
            // gives the band 86 to 172.
            if (row != null) {


                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(row);

                var rowMenuTop = new row_MenuAdorner(row, "Top", 0.4,this, parentGrid);
                var rowMenuBottom = new row_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                rowMenuTop.Name = "rowMenuAdorner";
                rowMenuBottom.Name = "rowMenuAdorner";
                // Clears menu adorners left over from an earlier call, so only the adorners added
                // below stay visible.
                removeRowAdorners("rowMenuAdorner");
                double AddDividerButtonLeftRatio = 0;
                double AddDividerButtonRightRatio = 0;
                double ButtonRange = 0;

                // Root sections start the band at 0, subsections at 0.05375, tasks at 0.1075 and
                // snippets at 0.134375 of the width, so the left edge moves right by row kind. Any
                // other DataContext keeps ButtonRange at 0, which makes the band empty.
                if (row.DataContext.ToString().Contains("SectionModel")) {
                    if (Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel)) {
                        AddDividerButtonLeftRatio = 0.0;
                        AddDividerButtonRightRatio =  0.21500;
                    }
                    else {
                        AddDividerButtonLeftRatio = 0.05375;
                        AddDividerButtonRightRatio = 0.16125;
                    }
                    ButtonRange = row.ActualWidth * (AddDividerButtonLeftRatio + AddDividerButtonRightRatio);
                }
                if (row.DataContext.ToString().Contains("TaskModel")) {
                    AddDividerButtonLeftRatio = 0.10750;
                    AddDividerButtonRightRatio = 0.10750;
                    ButtonRange = row.ActualWidth * (AddDividerButtonLeftRatio + AddDividerButtonRightRatio);
                }
                if (row.DataContext.ToString().Contains("SnippetModel")) {
                    AddDividerButtonLeftRatio = 0.134375;
                    AddDividerButtonRightRatio = 0.080625;
                    ButtonRange = row.ActualWidth * (AddDividerButtonLeftRatio + AddDividerButtonRightRatio);
                }
                
                // The upper half of the row gives the Top adorner and the lower half gives the
                // Bottom adorner.
                if (mousePos.Y < row.ActualHeight/2) {
                    if (mousePos.X <= ButtonRange 
                        && mousePos.X > (row.ActualWidth * (AddDividerButtonLeftRatio))) {// section crosswise position

                        rowMenuTop = new row_MenuAdorner(row, "Top", 0.4, this, parentGrid);
                        rowMenuTop.Name = "rowMenuAdorner";
                        adornerLayer.Add(rowMenuTop);

                        AdornerLayers_Rows.Add(adornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                    // Above h/2 minus h/3, that is in the top sixth, and within 20 of width times
                    // 0.215, the 0.4 adorner is swapped for the 1.0 one. Example: height 60 and
                    // width 800 need Y below 10 and X in the range 152 to 192.
                    if (mousePos.Y < (row.ActualHeight / 2 - row.ActualHeight / 3)
                        && mousePos.X <= (row.ActualWidth * 0.215 + 20)
                        && mousePos.X > (row.ActualWidth * 0.215 - 20)) {// above center by margin and within the button.
                        removeRowAdorners("rowMenuAdorner");
                        rowMenuTop = new row_MenuAdorner(row, "Top", 1.0, this, parentGrid);
                        rowMenuTop.Name = "rowMenuAdorner";
                        adornerLayer.Add(rowMenuTop);
                        AdornerLayers_Rows.Add(adornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                }
                else {
                    if (mousePos.X <= ButtonRange 
                        && mousePos.X > (row.ActualWidth * AddDividerButtonLeftRatio)) {

                        rowMenuBottom = new row_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                        rowMenuBottom.Name = "rowMenuAdorner";
                        adornerLayer.Add(rowMenuBottom);
                        AdornerLayers_Rows.Add(adornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                    // Mirrors the top case: below h/2 plus h/3, that is in the bottom sixth, and
                    // within 20 of width times 0.215, the Bottom adorner is replaced by the 1.0
                    // variant.
                    if (mousePos.Y > (row.ActualHeight / 2 + row.ActualHeight / 3)
                        && mousePos.X <= (row.ActualWidth * 0.215 + 20)
                        && mousePos.X > (row.ActualWidth * 0.215 - 20)) {
                        removeRowAdorners("rowMenuAdorner");
                        rowMenuBottom = new row_MenuAdorner(row, "Bottom", 1.0, this, parentGrid);
                        rowMenuBottom.Name = "rowMenuAdorner";
                        adornerLayer.Add(rowMenuBottom);
                        AdornerLayers_Rows.Add(adornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                }
            }
        }


        /// <summary>
        /// apply an adorner the the target row, so the user has a visual feedback about where to drop the row.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="e"></param>
        private void applyRowAdorner(FrameworkElement row, DragEventArgs e) {
            // Position is measured relative to the target row, so the half test below uses the
            // row's own height. Example: height 40 puts Y 19 in the top half and Y 20 in the
            // bottom.
            Point mousePos = e.GetPosition(row);

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(row);

            var rowHitBoxTop = new row_DragDropAdorner(row, "Top", this);
            var rowHitBoxBottom = new row_DragDropAdorner(row, "Bottom", this);
            rowHitBoxTop.Name = "rowHitBoxAdorner";
            rowHitBoxBottom.Name = "rowHitBoxAdorner";
            // Hit boxes appear only while a row is being dragged; the previous hit box is removed
            // first, so only one is shown.
            if (draggedRow != null) {
                removeRowAdorners("rowHitBoxAdorner");

                if (mousePos.Y < row.ActualHeight / 2) {

                    adornerLayer.Add(rowHitBoxTop);
                } else {

                    adornerLayer.Add(rowHitBoxBottom);
                }
                AdornerLayers_Rows.Add(adornerLayer);
                AdornedItems_Rows.Add(row);
            }
        }
    }

}
