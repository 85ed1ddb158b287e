/*
 * Code-behind for a WPF user control that shows a project's sections, tasks and snippets as rows,
 * lets the user edit snippet text boxes in place, finds the rows above and below a given row, and
 * draws adorners for row dragging. A text box that is not focusable becomes editable only when
 * enableTextboxEdit records the press position and TextBox_MouseUp sees a release at that same
 * point; lostFocus turns editing off again. previousRowContext and nextRowContext work out
 * neighbouring rows from the model tree, not from the visual tree, and use getPathToSection and
 * lowestChildRowContext to do so. The ghost, menu and drop-indicator adorners are recorded in two
 * parallel lists, and removeRowAdorners clears them by name. While a row is dragged, the DragOver
 * handlers call handleKeys to update the copy and delete flags and move the ghost adorner to the
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using Key = System.Windows.Input.Key;


namespace WritingHelper.Views
{
    public partial class ReviewOutputControl : UserControl
    {
        public bool inSnippetsTab = false; //if review output renders in the "Snippets" tab
        public bool inReviewTab = false;
        /// <summary>
        /// Pointer position within parentGrid at the last press on a text box. TextBox_MouseUp
        /// compares the release position with it, so a press that moved before release does not
        /// start editing.
        /// </summary>
        Point textBoxPos = new Point();
        UIElement clickedTextBox = null; //this textbox is editable
        /// <summary>
        /// Works with lastClickedTextBox to count releases on the same text box for
        /// TextBox_PreviewMouseUp.
        /// </summary>
        int clickCount = 0;
        TextBox lastClickedTextBox;

        /// <summary>
        /// The single live ghost adorner and the layer that holds it. They are kept so that
        /// removeRowAdorners can remove the ghost directly.
        /// </summary>
        public rowReview_GhostAdorner dragRowAdorner = null;
        public AdornerLayer dragRowAdorner_Layer = null;

        /// <summary>
        /// Replaced in the constructor by the DataContext cast, so this initial instance is
        /// discarded.
        /// </summary>
        public TableStructureViewModel project = new TableStructureViewModel();
        /// <summary>
        /// Collects each text box whose hit testing disableTextBoxHit turned off. No duplicate
        /// check is made, so a box can appear more than once.
        /// </summary>
        List<UIElement> hitDisabled = new List<UIElement>();

        public double droppedRowHeight = double.NaN;
        public string targetRowRelativePosition = "";
        int headerColumnCount = 2;
        int contentColumnCount = 4;
        /// <summary>
        /// Dependency-property wrapper over the nestedSubsections field. lowestChildRowContext
        /// reads it to choose between a section's last direct child and its deepest last
        /// descendant.
        /// </summary>
        public bool NestedSubsections
        {
            get { return (bool)GetValue(nestedSubsections); }
            set { SetValue(nestedSubsections, value); }
        }
        /// <summary>
        /// Dependency-property wrapper over the allowSnippets field.
        /// </summary>
        public bool AllowSnippets
        {
            get { return (bool)GetValue(allowSnippets); }
            set { SetValue(allowSnippets, value); }
        }
        List<FrameworkElement> updatedColumns = new List<FrameworkElement>();
        List<FrameworkElement> nestedSubsectionsList = new List<FrameworkElement>();
        /// <summary>
        /// Passed to each ghost adorner that applyGhostAdorner creates.
        /// </summary>
        double initialHeight;
        /// <summary>
        /// Remember which key last set copy or delete. In handleKeys, only releasing that same key
        /// clears the flag.
        /// </summary>
        Key lastPressedCopy;
        Key lastPressedDelete;
        public bool copy = false;
        public bool delete = false;


        List<AdornerLayer> AdornerLayers_Rows = new List<AdornerLayer>(); //used for internal tracking of all menu/button rows
        /// <summary>
        /// Parallel to AdornerLayers_Rows: index i in both lists describes one adorner layer and
        /// the element it adorns. The same row can be recorded several times.
        /// </summary>
        List<FrameworkElement> AdornedItems_Rows = new List<FrameworkElement>();

        /// <summary>
        /// Non-null while a row drag is in progress. applyRowAdorner, updateScrollbar and both
        /// DragOver handlers check it.
        /// </summary>
        public FrameworkElement draggedRow = null;
        public object droppedRow = null;
        public FrameworkElement targetRow = null;

        int filterItemIndex = 0;

        FrameworkElement highlightedSection;
        List<AdornerLayer> AdornerLayers_SelectedRows = new List<AdornerLayer>(); //used for internal tracking of all menu/button rows
        List<FrameworkElement> AdornedItems_SelectedRows = new List<FrameworkElement>();

        List<FrameworkElement> prevHighlightedRows = new List<FrameworkElement>();
        object SelectedRow = null;
        /// <summary>
        /// Set once in the constructor by getParentTab.
        /// </summary>
        ReviewTabControl reviewTab = null;

        public bool selectRowText = false;
        public bool movingOuter = false;

        /// <summary>
        /// Wraps the DataContext in a one-item collection, so ProjectItemControl renders the
        /// project as a single item. getPathToSection later walks that same collection. If the
        /// DataContext is not a TableStructureViewModel, project is null and the list holds a
        /// single null.
        /// </summary>
        public ReviewOutputControl()
        {
            InitializeComponent();
            ObservableCollection<TableStructureViewModel> list = new ObservableCollection<TableStructureViewModel>();
            project = this.DataContext as TableStructureViewModel;
            list.Add(project);
            ProjectItemControl.ItemsSource = list;
            reviewTab = getParentTab();
        }
        /// <summary>
        /// Walks up the visual tree until it reaches an element named outerScrollViewer. It returns
        /// null if no such ancestor exists, if a parent on the way is not a FrameworkElement, or if
        /// the named element is not a ScrollViewer.
        /// </summary>
        public ScrollViewer getOuterScrollViewer()
        {
            FrameworkElement parentControl = VisualTreeHelper.GetParent(this) as FrameworkElement;
            while (parentControl != null && parentControl.Name != "outerScrollViewer")
            {
                parentControl = VisualTreeHelper.GetParent(parentControl) as FrameworkElement;
            }
            if (parentControl != null)
            {
                return parentControl as ScrollViewer;
            }
            return null;
        }
        private void TextBox_MouseUp(object sender, MouseButtonEventArgs e)
        {

            // Editing starts only when the release lands at exactly the press point recorded by
            // enableTextboxEdit, and the box is not already editable.
            if (textBoxPos == e.GetPosition(parentGrid) && (sender as UIElement).Focusable == false)
            {
                (sender as UIElement).Focusable = true;
                (sender as UIElement).Focus();
                clickedTextBox = sender as UIElement;
                (sender as TextBox).CaretBrush = (new BrushConverter().ConvertFromString("Black") as SolidColorBrush);
                // The caret goes one place past the character hit, or stays at 0 when the first
                // character is hit. For example, a hit on index 4 puts the caret at 5.
                int clickIndex = (sender as TextBox).GetCharacterIndexFromPoint(Mouse.GetPosition(sender as TextBox), true);
                if (clickIndex > 0)
                {
                    (sender as TextBox).CaretIndex = clickIndex + 1;
                }
                else
                {
                    (sender as TextBox).CaretIndex = clickIndex;
                }
            }
        }
        private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e) //opens the snippet editor on a repeated click
        {
            // Right clicks are ignored and do not count toward opening the editor.
            if (e.ChangedButton == MouseButton.Right) { return; }
            // A release on a different text box restarts the count at 1 for that box.
            if (lastClickedTextBox != sender as TextBox)
            {
                lastClickedTextBox = sender as TextBox;
                clickCount = 1;
                return;
            }
            else
            {
                // Trace on one box: the first release sets the count to 1, and the second opens
                // the editor and resets the count to 0. The third raises the count to 1 again, so
                // every second release after that opens the editor. The count resets even when the
                // DataContext is not a SnippetModel and no dialog is shown.
                if (clickCount == 1)
                {
                    SnippetModel snippetAssociate = (sender as FrameworkElement).DataContext as SnippetModel;
                    if (snippetAssociate != null)
                    {
                        // Opened as a modal dialog owned by the main window, so this handler waits
                        // until the dialog is closed.
                        SnippetEditorWindow createSnippetWindow = new SnippetEditorWindow(snippetAssociate);
                        createSnippetWindow.Owner = Globals.MainWindow;
                        createSnippetWindow.ShowDialog();
                    }
                    clickCount = 0;
                }
                else
                {
                    clickCount++;
                }
            }
            // Leaves the event unhandled so that later handlers on the route still receive it.
            e.Handled = false;
        }
        /// <summary>
        /// Only records where the press happened. Editing is switched on later by TextBox_MouseUp.
        /// </summary>
        private void enableTextboxEdit(object sender, MouseButtonEventArgs e)
        {
            textBoxPos = e.GetPosition(parentGrid);
            e.Handled = false;
        }
        private void lostFocus(object sender, RoutedEventArgs e) //disable editing to prevent the snippet viewer from entering edit mode
        {
            (sender as UIElement).Focusable = false;
            // Clearing clickedTextBox lets disableTextBoxHit switch this box off again during
            // later drags.
            clickedTextBox = null;
            (sender as TextBox).CaretBrush = (new BrushConverter().ConvertFromString("Transparent") as SolidColorBrush);
            (sender as TextBox).Select(0, 0);
            // Marked handled so that LostFocus does not bubble to ancestor elements.
            e.Handled = true;
        }
        private void TextBox_KeyUp(object sender, KeyEventArgs e) //selects all text when pressing F2
        {
            if (e.Key == Key.F2)
            {
                (sender as TextBox).SelectAll();
            }
            e.Handled = false;
        }
        private void disableTextBoxHit(object sender, DragEventArgs e) //disables interaction with a textbox that is not being edited. this is to prevent dragging the textbox
        {
            // The box currently being edited keeps hit testing, so it can still be used during a
            // drag.
            if (sender as UIElement != clickedTextBox)
            {
                (sender as UIElement).IsHitTestVisible = false;
                hitDisabled.Add(sender as UIElement);
            }
        }

        /// <summary>
        /// Returns the data context of the last row displayed for a section's subtree. Within a
        /// section the order is: its snippets, then its tasks (each followed by its own snippets),
        /// then its child sections. Example: a section with no children and tasks T1 and T2, where
        /// T2 has snippets S1 and S2, returns S2. If T2 has no snippets it returns T2. If there are
        /// no tasks it returns the last section snippet, or the section itself when that is empty
        /// too.
        /// </summary>
        public object lowestChildRowContext(SectionModel section)
        {
            if (section.ChildSections.Count == 0)
            {
                if (section.Tasks.Count == 0)
                {
                    if (section.Snippets.Count == 0)
                    {
                        return section;
                    }
                    return section.Snippets[section.Snippets.Count - 1];
                }
                if (section.Tasks[section.Tasks.Count - 1].Snippets.Count == 0)
                {
                    return section.Tasks[section.Tasks.Count - 1];
                }
                return section.Tasks[section.Tasks.Count - 1].Snippets[section.Tasks[section.Tasks.Count - 1].Snippets.Count - 1];
            }
            SectionModel lowestChildSection;
            // Example with A containing B and B containing C: with NestedSubsections false the
            // lookup stops at B, even though B has a child; with it true the loop descends to C.
            if (NestedSubsections == false)
            {
                lowestChildSection = section.ChildSections[section.ChildSections.Count - 1];
            }
            else
            {
                lowestChildSection = section;
                while (lowestChildSection.ChildSections.Count > 0)
                {
                    lowestChildSection = lowestChildSection.ChildSections[lowestChildSection.ChildSections.Count - 1];
                }
            }
            if (lowestChildSection.Tasks.Count == 0)
            {
                if (lowestChildSection.Snippets.Count == 0)
                {
                    return lowestChildSection;
                }
                return lowestChildSection.Snippets[lowestChildSection.Snippets.Count - 1];
            }
            if (lowestChildSection.Tasks[lowestChildSection.Tasks.Count - 1].Snippets.Count == 0)
            {
                return lowestChildSection.Tasks[lowestChildSection.Tasks.Count - 1];
            }
            return lowestChildSection.Tasks[lowestChildSection.Tasks.Count - 1].Snippets[lowestChildSection.Tasks[lowestChildSection.Tasks.Count - 1].Snippets.Count - 1];
        }
        /// <summary>
        /// Returns the data context of the row shown just above the given row, or null. The row
        /// type is chosen by checking whether the DataContext's ToString contains a model type
        /// name, so this relies on the models' ToString text containing it.
        /// </summary>
        public object previousRowContext(UIElement row)
        {
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                TaskModel task = (row as FrameworkElement).DataContext as TaskModel;
                SectionModel section = task.getParentSection();
                // The first task follows the section's own snippets, so the previous row is the
                // last section snippet, or the section when it has none.
                if (section.Tasks.IndexOf(task) == 0)
                {
                    if (section.Snippets.Count == 0)
                    {
                        return section;
                    }
                    return section.Snippets[section.Snippets.Count - 1];
                }
                // Otherwise the previous row is the last snippet of the preceding task, or that
                // task itself when it has no snippets.
                if (section.Tasks[section.Tasks.IndexOf(task) - 1].Snippets.Count == 0)
                {
                    return section.Tasks[section.Tasks.IndexOf(task) - 1];
                }
                return section.Tasks[section.Tasks.IndexOf(task) - 1].Snippets[section.Tasks[section.Tasks.IndexOf(task) - 1].Snippets.Count - 1];
            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                SnippetModel snippet = (row as FrameworkElement).DataContext as SnippetModel;
                object parent = snippet.getParent();
                // A snippet directly under a section: the first one follows the section row, and
                // any other follows its preceding sibling snippet.
                if (parent.ToString().Contains("SectionModel"))
                {
                    if ((parent as SectionModel).Snippets.IndexOf(snippet) == 0)
                    {
                        return parent;
                    }
                    return (parent as SectionModel).Snippets[(parent as SectionModel).Snippets.IndexOf(snippet) - 1];
                }
                else if (parent.ToString().Contains("TaskModel"))
                {
                    if ((parent as TaskModel).Snippets.IndexOf(snippet) == 0)
                    {
                        return parent;
                    }
                    return (parent as TaskModel).Snippets[(parent as TaskModel).Snippets.IndexOf(snippet) - 1];
                }
            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                SectionModel section = (row as FrameworkElement).DataContext as SectionModel;
                if (Globals.ProjectData.Sections.Contains(section))
                {
                    // Top-level sections at indices 0 to 2 return null. From index 3 on, the
                    // previous row is the lowest row of the preceding top-level section; for
                    // example, index 3 uses Sections[2].
                    if (Globals.ProjectData.Sections.IndexOf(section) > 2)
                    {
                        SectionModel previousSection = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) - 1];
                        return lowestChildRowContext(previousSection);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // The path runs from a top-level section down to this section, so the item
                    // before last is its parent. The section must be reachable through
                    // ProjectItemControl at depth two or more for that index to exist.
                    List<SectionModel> path = getPathToSection(section.SectionID.ToString());
                    SectionModel parentSection = path[path.Count - 2];
                    // A later child follows the whole subtree of its previous sibling. The first
                    // child follows the parent's own last row, since a section's children are
                    // shown after its tasks and snippets.
                    if (parentSection.ChildSections.IndexOf(section) > 0)
                    {
                        return lowestChildRowContext(parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) - 1]);
                    }
                    if (parentSection.Tasks.Count == 0)
                    {
                        if (parentSection.Snippets.Count == 0)
                        {
                            return parentSection;
                        }
                        return parentSection.Snippets[parentSection.Snippets.Count - 1];
                    }
                    if (parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets.Count == 0)
                    {
                        return parentSection.Tasks[parentSection.Tasks.Count - 1];
                    }
                    return parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets[parentSection.Tasks[parentSection.Tasks.Count - 1].Snippets.Count - 1];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the data context of the row shown just below the given row, or null at the end.
        /// The order is the same one lowestChildRowContext assumes. With ignoreSnippets true,
        /// snippet rows are skipped; a row whose DataContext is itself a snippet then matches no
        /// branch and returns null.
        /// </summary>
        public object nextRowContext(UIElement row, bool ignoreSnippets)
        {
            if (row == null)
            {
                return null;
            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                TaskModel task = (row as FrameworkElement).DataContext as TaskModel;
                SectionModel section = task.getParentSection();
                // A task's own snippets come before the next task.
                if (task.Snippets.Count > 0 && ignoreSnippets == false)
                {
                    return task.Snippets[0];
                }
                // After the last task come the section's first child, then the section's next
                // sibling, then the row after the parent's subtree.
                if (section.Tasks.IndexOf(task) == section.Tasks.Count - 1)
                {
                    if (section.ChildSections.Count > 0)
                    {
                        return section.ChildSections[0];
                    }
                    // A section's parent is either another SectionModel or, for a top-level
                    // section, the ProjectDataModel. Any other parent falls through and ends in
                    // null.
                    object parent = section.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel parentSection = parent as SectionModel;
                        if (parentSection.ChildSections.IndexOf(section) != parentSection.ChildSections.Count - 1)
                        {
                            return parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) + 1];
                        }
                        else
                        {
                            // After the last child of the parent, the next row is the one after
                            // the parent's whole subtree.
                            return parentSection.getFollowingSection(Globals.ProjectData);
                        }
                    }
                    if (parent.ToString().Contains("ProjectDataModel"))
                    {
                        // The last top-level section has no following row, so the walk ends here.
                        if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                        {
                            return null;
                        }
                        return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) + 1];
                    }
                }
                else
                {
                    return section.Tasks[section.Tasks.IndexOf(task) + 1];
                }
            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel") && ignoreSnippets == false)
            {
                SnippetModel snippet = (row as FrameworkElement).DataContext as SnippetModel;
                object parent = snippet.getParent();
                if (parent.ToString().Contains("SectionModel"))
                {
                    SectionModel section = parent as SectionModel;
                    // After a section's last snippet, the next row is its first task, then its
                    // first child section, then its next sibling or the row following the parent.
                    if (section.Snippets.IndexOf(snippet) == section.Snippets.Count - 1)
                    {
                        if (section.Tasks.Count > 0)
                        {
                            return section.Tasks[0];
                        }
                        if (section.ChildSections.Count > 0)
                        {
                            return section.ChildSections[0];
                        }
                        object parent2 = section.getParent();
                        if (parent2.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent2 as SectionModel;
                            if (parentSection.ChildSections.IndexOf(section) != parentSection.ChildSections.Count - 1)
                            {
                                return parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) + 1];
                            }
                            else
                            {
                                return parentSection.getFollowingSection(Globals.ProjectData);
                            }
                        }
                        if (parent2.ToString().Contains("ProjectDataModel"))
                        {
                            if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                            {
                                return null;
                            }
                            return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) + 1];
                        }
                    }
                    else
                    {
                        // Not the last snippet, so the next row is the sibling snippet directly
                        // after it.
                        return section.Snippets[(parent as SectionModel).Snippets.IndexOf(snippet) + 1];
                    }
                }
                else if (parent.ToString().Contains("TaskModel"))
                {
                    TaskModel task = parent as TaskModel;
                    // After a task's last snippet comes the next task, then the section's first
                    // child, then the sibling or following section of the section.
                    if (task.Snippets.IndexOf(snippet) == task.Snippets.Count - 1)
                    {
                        SectionModel section = task.getParentSection();
                        if (section.Tasks.IndexOf(task) != section.Tasks.Count - 1)
                        {
                            return section.Tasks[section.Tasks.IndexOf(task) + 1];
                        }
                        if (section.ChildSections.Count > 0)
                        {
                            return section.ChildSections[0];
                        }
                        object parent2 = section.getParent();
                        if (parent2.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent2 as SectionModel;
                            if (parentSection.ChildSections.IndexOf(section) != parentSection.ChildSections.Count - 1)
                            {
                                return parentSection.ChildSections[parentSection.ChildSections.IndexOf(section) + 1];
                            }
                            else
                            {
                                return parentSection.getFollowingSection(Globals.ProjectData);
                            }
                        }
                        if (parent2.ToString().Contains("ProjectDataModel"))
                        {
                            if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                            {
                                return null;
                            }
                            return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) + 1];
                        }
                    }
                    else
                    {
                        return task.Snippets[task.Snippets.IndexOf(snippet) + 1];
                    }
                }
            }
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                SectionModel section = (row as FrameworkElement).DataContext as SectionModel;
                // A top-level section steps into its own first snippet, task or child. When it has
                // none, the next row is the next top-level section, or null for the last one.
                if (Globals.ProjectData.Sections.Contains(section))
                {
                    if (section.Snippets.Count > 0 && ignoreSnippets == false)
                    {
                        return section.Snippets[0];
                    }
                    if (section.Tasks.Count > 0)
                    {
                        return section.Tasks[0];
                    }
                    if (section.ChildSections.Count > 0)
                    {
                        return section.ChildSections[0];
                    }
                    if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                    {
                        return null;
                    }
                    return Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(section) + 1];
                }
                else
                {
                    if (section.Snippets.Count > 0 && ignoreSnippets == false)
                    {
                        return section.Snippets[0];
                    }
                    if (section.Tasks.Count > 0)
                    {
                        return section.Tasks[0];
                    }
                    if (section.ChildSections.Count > 0)
                    {
                        return section.ChildSections[0];
                    }
                    // A nested section's parent is taken to be a SectionModel. Its next sibling is
                    // used, or after the last child the row following the parent.
                    SectionModel parent = section.getParent() as SectionModel;
                    if (parent.ChildSections.IndexOf(section) != parent.ChildSections.Count - 1)
                    {
                        return parent.ChildSections[parent.ChildSections.IndexOf(section) + 1];
                    }
                    return parent.getFollowingSection(Globals.ProjectData);
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the chain of sections from a top-level section down to the one whose SectionID
        /// string equals targetID, with both ends included. For example, a target C under A, which
        /// contains B, gives [A, B, C]. An empty list means the section was not found.
        /// </summary>
        public List<SectionModel> getPathToSection(string targetID)
        {
            //traverses all sections contained in the review output
            foreach (TableStructureViewModel p in ProjectItemControl.Items)
            {
                foreach (SectionModel s in p.Sections)
                {
                    List<SectionModel> sSequence = new List<SectionModel>();
                    if (targetID == s.SectionID.ToString())
                    {
                        sSequence.Add(s);
                        return sSequence;
                    }
                    sSequence.AddRange(searchChildSection(targetID, s));
                    if (sSequence.Count() > 0)
                    {
                        return sSequence;
                    }
                }
            }
            return new List<SectionModel>();
        }
        /// <summary>
        /// A depth-first search that returns [currentSection, ..., target], or an empty list. A
        /// match inside one child's subtree does not stop the loop, so later siblings are still
        /// searched. With unique IDs they add nothing.
        /// </summary>
        List<SectionModel> searchChildSection(string targetID, SectionModel currentSection)
        {
            List<SectionModel> subSequence = new List<SectionModel>();
            subSequence.Add(currentSection);
            foreach (SectionModel s in currentSection.ChildSections)
            {
                if (s.SectionID.ToString() == targetID)
                {
                    subSequence.Add(s);
                    break;
                }
                else
                {
                    subSequence.AddRange(searchChildSection(targetID, s));
                }
            }
            // Only currentSection was added, which means the target is not in this subtree, so an
            // empty list is returned and the caller's AddRange adds nothing.
            if (subSequence.Count <= 1)
            {
                subSequence.Clear();
            }
            return subSequence;
        }
        /// <summary>
        /// Replaces any existing ghost adorner, so at most one ghost is tracked in dragRowAdorner
        /// at a time. The new ghost is recorded in the parallel lists for later removal.
        /// </summary>
        void applyGhostAdorner(FrameworkElement adornedElement, FrameworkElement ghostElement, Point mousePos)
        {
            if (adornedElement != null && ghostElement != null)
            {
                removeRowAdorners("rowGhostAdorner");
                AdornerLayer rowGhostAdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
                rowReview_GhostAdorner rowGhostAdorner = new rowReview_GhostAdorner(adornedElement, ghostElement, mousePos, this, initialHeight);
                rowGhostAdorner.Name = "rowGhostAdorner";
                if (rowGhostAdornerLayer != null)
                {
                    rowGhostAdornerLayer.Add(rowGhostAdorner);
                    dragRowAdorner = rowGhostAdorner;
                    dragRowAdorner_Layer = rowGhostAdornerLayer;
                }
                AdornerLayers_Rows.Add(rowGhostAdornerLayer);
                AdornedItems_Rows.Add(adornedElement);
            }
        }
        /// <summary>
        /// Shows one menu adorner on the half of the row under the pointer and removes any previous
        /// menu adorner first. Near the outer edge and close to a horizontal spot at 21.5% of the
        /// width, it is swapped for a variant built with 1.0 instead of 0.4.
        /// </summary>
        void applyMenuAdorner(FrameworkElement row, Point mousePos)
        {
            if (row != null)
            {
                AdornerLayer rowMenuAdornerLayer = AdornerLayer.GetAdornerLayer(row);
                rowReview_MenuAdorner rowMenuAdorner1 = new rowReview_MenuAdorner(row, "Top", 0.4, this, parentGrid);
                rowReview_MenuAdorner rowMenuAdorner2 = new rowReview_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                rowMenuAdorner1.Name = "rowMenuAdorner";
                rowMenuAdorner2.Name = "rowMenuAdorner";
                removeRowAdorners("rowMenuAdorner");
                if (mousePos.Y < (row.ActualHeight / 2))
                {
                    rowMenuAdorner1 = new rowReview_MenuAdorner(row, "Top", 0.4, this, parentGrid);
                    rowMenuAdorner1.Name = "rowMenuAdorner";
                    rowMenuAdornerLayer.Add(rowMenuAdorner1);
                    AdornerLayers_Rows.Add(rowMenuAdornerLayer);
                    AdornedItems_Rows.Add(row);
                    // Top band: Y below H/2 minus H/3, which is H/6. For example, with a 60-high,
                    // 400-wide row the pointer needs Y < 10 and X in (66, 106], since 0.215 × 400
                    // = 86 ± 20.
                    if (((mousePos.Y) < ((row.ActualHeight / 2) - (row.ActualHeight / 3))) && ((mousePos.X <= ((row.ActualWidth * 0.215) + 20)) && (mousePos.X > row.ActualWidth * 0.215 - 20)))
                    {
                        removeRowAdorners("rowMenuAdorner");
                        rowMenuAdorner1 = new rowReview_MenuAdorner(row, "Top", 1.0, this, parentGrid);
                        rowMenuAdorner1.Name = "rowMenuAdorner";
                        rowMenuAdornerLayer.Add(rowMenuAdorner1);
                        AdornerLayers_Rows.Add(rowMenuAdornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                }
                else
                {
                    rowMenuAdorner2 = new rowReview_MenuAdorner(row, "Bottom", 0.4, this, parentGrid);
                    rowMenuAdorner2.Name = "rowMenuAdorner";
                    rowMenuAdornerLayer.Add(rowMenuAdorner2);
                    AdornerLayers_Rows.Add(rowMenuAdornerLayer);
                    AdornedItems_Rows.Add(row);
                    // Bottom band: Y above H/2 plus H/3, which is 5H/6. For the same 60-high row
                    // that means Y > 50, with the same X window.
                    if (((mousePos.Y) > ((row.ActualHeight / 2) + (row.ActualHeight / 3))) && ((mousePos.X <= ((row.ActualWidth * 0.215) + 20)) && (mousePos.X > row.ActualWidth * 0.215 - 20)))
                    {
                        removeRowAdorners("rowMenuAdorner");
                        rowMenuAdorner2 = new rowReview_MenuAdorner(row, "Bottom", 1.0, this, parentGrid);
                        rowMenuAdorner2.Name = "rowMenuAdorner";
                        rowMenuAdornerLayer.Add(rowMenuAdorner2);
                        AdornerLayers_Rows.Add(rowMenuAdornerLayer);
                        AdornedItems_Rows.Add(row);
                    }
                }
            }
        }
        /// <summary>
        /// Shows a drop indicator on the top or bottom half of the hovered row, but only while a
        /// row is being dragged. For example, on a row 40 high, Y = 25 gives the Bottom indicator.
        /// Any earlier indicator is removed first.
        /// </summary>
        void applyRowAdorner(FrameworkElement row, DragEventArgs e)
        {
            Point mousePos = e.GetPosition(row);
            AdornerLayer rowHitBoxAdornerLayer = AdornerLayer.GetAdornerLayer(row);
            rowReview_DragDropAdorner rowTopHitBoxAdorner = new rowReview_DragDropAdorner(row, "Top", this);
            rowReview_DragDropAdorner rowBottomHitBoxAdorner = new rowReview_DragDropAdorner(row, "Bottom", this);
            rowTopHitBoxAdorner.Name = "rowHitBoxAdorner";
            rowBottomHitBoxAdorner.Name = "rowHitBoxAdorner";
            if (draggedRow != null)
            {
                removeRowAdorners("rowHitBoxAdorner");
                if (mousePos.Y < (row.ActualHeight / 2))
                {
                    rowHitBoxAdornerLayer.Add(rowTopHitBoxAdorner);
                }
                else
                {
                    rowHitBoxAdornerLayer.Add(rowBottomHitBoxAdorner);
                }
                AdornerLayers_Rows.Add(rowHitBoxAdornerLayer);
                AdornedItems_Rows.Add(row);
            }
        }
        public void removeRowAdorners(string adornerName)
        {
            // Iterates backwards so that RemoveAt does not shift entries that are still to be
            // visited. An empty name removes every adorner on each recorded element.
            for (int i = AdornerLayers_Rows.Count - 1; i >= 0; i--)
            {
                AdornerLayer adLayer = AdornerLayers_Rows[i];
                FrameworkElement adItem = AdornedItems_Rows[i];
                Adorner[] ad = adLayer.GetAdorners(adItem);
                if (ad != null)
                {
                    foreach (Adorner a in ad)
                    {
                        if (adornerName == "")
                        {
                            adLayer.Remove(a);
                        }
                        else if (a.Name == adornerName)
                        {
                            adLayer.Remove(a);
                        }
                        // For the ghost name or an empty name, the tracked ghost is also removed
                        // from its own layer. The null check makes this happen only once per call,
                        // and only when some recorded element still has adorners.
                        if (adornerName == "rowGhostAdorner" || adornerName == "")
                        {
                            if (dragRowAdorner != null)
                            {
                                dragRowAdorner_Layer.Remove(dragRowAdorner);
                                dragRowAdorner = null;
                                dragRowAdorner_Layer = null;
                            }
                        }
                    }
                    // GetAdorners returns null once the element has no adorners left; the entry is
                    // then dropped from both parallel lists.
                    ad = adLayer.GetAdorners(adItem);
                    if (ad == null)
                    {
                        AdornerLayers_Rows.RemoveAt(i);
                        AdornedItems_Rows.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Polls the current keyboard state each time it is called from the DragOver handlers. Each
        /// flag stays set until the key that last set it is released. Example: hold LeftCtrl, then
        /// RightCtrl, so lastPressedCopy becomes RightCtrl. Releasing LeftCtrl keeps copy true, and
        /// only releasing RightCtrl clears it. Delete and Backspace work the same way for the
        /// delete flag.
        /// </summary>
        public void handleKeys()
        {
            //key handling
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                copy = true;
                lastPressedCopy = Key.LeftCtrl;
            }
            if (Keyboard.IsKeyUp(Key.LeftCtrl))
            {
                if (lastPressedCopy == Key.LeftCtrl)
                {
                    copy = false;
                }
            }
            if (Keyboard.IsKeyDown(Key.RightCtrl))
            {
                copy = true;
                lastPressedCopy = Key.RightCtrl;
            }
            if (Keyboard.IsKeyUp(Key.RightCtrl))
            {
                if (lastPressedCopy == Key.RightCtrl)
                {
                    copy = false;
                }
            }
            if (Keyboard.IsKeyDown(Key.Delete))
            {
                delete = true;
                lastPressedDelete = Key.Delete;
            }
            if (Keyboard.IsKeyUp(Key.Delete))
            {
                if (lastPressedDelete == Key.Delete)
                {
                    delete = false;
                }
            }
            if (Keyboard.IsKeyDown(Key.Back))
            {
                delete = true;
                lastPressedDelete = Key.Back;
            }
            if (Keyboard.IsKeyUp(Key.Back))
            {
                if (lastPressedDelete == Key.Back)
                {
                    delete = false;
                }
            }
        }
        /// <summary>
        /// Scrolls the outer scroll viewer when the pointer is within 50 units of its top, or near
        /// its bottom after subtracting twice the bottom margin. It expects getOuterScrollViewer to
        /// find one.
        /// </summary>
        public void updateScrollbar(Point mousePos)
        {
            //scrolling handling
            ScrollViewer sv = getOuterScrollViewer();
            // Step size is speed × 981.04 / ActualHeight. For example, a height of 490.52 gives a
            // ratio of 2, so each call scrolls 6 normally and 2 while a row is being dragged.
            double ratio = 981.04 / sv.ActualHeight;
            double speed = 3;
            if (draggedRow != null)
            {
                speed = 1;
            }
            if (mousePos.Y > sv.ActualHeight - sv.Margin.Bottom * 2 - 50)
            {
                sv.ScrollToVerticalOffset(sv.VerticalOffset + (speed * ratio));
            }
            else if (mousePos.Y < 50)
            {
                sv.ScrollToVerticalOffset(sv.VerticalOffset - (speed * ratio));
            }
        }

        /// <summary>
        /// During a row drag, updates the copy and delete flags and moves the ghost to the pointer
        /// position relative to parentGrid. Without a drag, any leftover ghost is removed.
        /// </summary>
        private void ParentGrid_DragOver(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                if (dragRowAdorner != null)
                {
                    Point mousePos = e.GetPosition(parentGrid);
                    handleKeys();
                    dragRowAdorner.updateMousePosition(mousePos);
                }
            }
            else
            {
                removeRowAdorners("rowGhostAdorner");
            }
            e.Handled = false;
        }

        /// <summary>
        /// Once the left button is no longer pressed, any remaining ghost is cleared. The clearing
        /// is skipped when no adorners are recorded.
        /// </summary>
        private void ParentGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (AdornerLayers_Rows.Count > 0)
                {
                    removeRowAdorners("rowGhostAdorner");
                }
            }
        }

        /// <summary>
        /// Does the same ghost update as ParentGrid_DragOver and also auto-scrolls the inner
        /// scrollViewer. Each DragOver event within 50 units of the top scrolls up one line, and
        /// near the bottom edge (less twice contentContainer's bottom margin) scrolls down one
        /// line.
        /// </summary>
        private void This_DragOver(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                if (dragRowAdorner != null)
                {
                    Point mousePos = e.GetPosition(parentGrid);
                    handleKeys();
                    dragRowAdorner.updateMousePosition(mousePos);
                    if (e.GetPosition(parentGrid).Y > parentGrid.ActualHeight - contentContainer.Margin.Bottom * 2 - 50)
                    {
                        scrollViewer.LineDown();
                    }
                    else if (e.GetPosition(parentGrid).Y < 50)
                    {
                        scrollViewer.LineUp();
                    }
                }
            }
            e.Handled = false;
        }
    }
}
