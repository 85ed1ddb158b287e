/*
 * Keeps the structure panel's row menu and the snippet panel in step with the selected row. That
 * row can be a SectionModel, TaskModel or SnippetModel in the project tree held in
 * Globals.ProjectData.Sections. Every assignment to selectedRow rebuilds the Border menu buttons:
 * all are disabled first, then the ones allowed for the row's kind and position are enabled. In
 * the snippets tab, updateSnippetPanel climbs the logical tree to the enclosing SnippetsTabControl
 * and hands it the row plus the section whose snippets should show, but only after
 * isSelectedRowValid confirms the row is still in the tree. A pending droppedRow is consumed on
 * LayoutUpdated through updateRowHighlighting, and the Loaded handler sets the inSnippetsTab and
 * inReviewTab flags that most other methods branch on.
 */
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using WritingHelper.Models;
using WritingHelper.Views.SourceCreation;
using System.Speech.Synthesis;
using WritingHelper.Views;
using HtmlAgilityPack;
using Microsoft.Win32;
using Newtonsoft.Json;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using Paragraph = System.Windows.Documents.Paragraph;
using Window = System.Windows.Window;

namespace WritingHelper.Views
{
    public partial class TableStructureControl : UserControl
    {
        /// <summary>
        /// Acts only in the snippets tab and only while droppedRow is set. It works out the
        /// top-level section that owns the dropped row and makes the row the selection, which also
        /// refreshes the menu buttons through the selectedRow setter. It then rebuilds the snippet
        /// panel without switching tabs and clears droppedRow, so the LayoutUpdated handler stops
        /// calling it.
        /// </summary>
        public void updateRowHighlighting(Boolean SwitchToSnippetEditorTab)
        {
            if (inSnippetsTab)
            {
                if (droppedRow != null)
                {
                    // DroppedParent holds the row's immediate parent. DataContextSectionOfRow ends
                    // up as the top-level section that contains the row, or stays null when no
                    // branch matches.
                    Object DroppedParent = null;
                    Object DataContextSectionOfRow = null;

                    // Kind tests compare the text of ToString, which for a class that does not
                    // override it is the full type name. The as casts that follow depend on the
                    // matching test.
                    if (droppedRow.ToString().Contains("SectionModel"))
                    {
                        // A section whose parent is the ProjectDataModel is itself top-level. A
                        // section whose parent is another section maps to that parent, so a
                        // subsection S2 under S1 resolves to S1.
                        DroppedParent = (droppedRow as SectionModel).getParent();
                        if (DroppedParent != null)
                        {
                            if (DroppedParent.ToString().Contains("ProjectDataModel"))
                            {
                                DataContextSectionOfRow = (droppedRow as SectionModel);
                            }
                            if (DroppedParent.ToString().Contains("SectionModel"))
                            {
                                DataContextSectionOfRow = DroppedParent;
                            }
                        }
                    }
                    if (droppedRow.ToString().Contains("TaskModel"))
                    {
                        // A task is resolved through getParentSection. A section found in
                        // Globals.ProjectData.Sections is used as is; otherwise that section's own
                        // parent is taken.
                        SectionModel ParentSection = (droppedRow as TaskModel).getParentSection();
                        DroppedParent = ParentSection;
                        if (ParentSection != null)
                        {
                            if (Globals.ProjectData.Sections.Contains(ParentSection))
                            {
                                DataContextSectionOfRow = ParentSection;
                            }
                            else
                            {
                                // This branch runs only when the task's section is not top-level,
                                // so its parent is read as the enclosing section.
                                SectionModel DroppedParentSection = (DroppedParent as SectionModel).getParent() as SectionModel;
                                if (DroppedParentSection.ToString().Contains("ProjectDataModel"))
                                {
                                    DataContextSectionOfRow = (DroppedParent as SectionModel);
                                }
                                if (DroppedParentSection.ToString().Contains("SectionModel"))
                                {
                                    DataContextSectionOfRow = DroppedParentSection;
                                }
                            }
                        }
                    }
                    // Snippets may hang directly under a section or under a task. Each case then
                    // applies the same top-level lookup as for sections and tasks, one level
                    // further down.
                    if (droppedRow.ToString().Contains("SnippetModel"))
                    {
                        DroppedParent = (droppedRow as SnippetModel).getParent();
                        if (DroppedParent != null)
                        {
                            if (DroppedParent.ToString().Contains("SectionModel"))
                            {
                                if (Globals.ProjectData.Sections.Contains(DroppedParent as SectionModel))
                                {
                                    DataContextSectionOfRow = DroppedParent;
                                }
                                else
                                {
                                    Object ParentOfDroppedParent = (DroppedParent as SectionModel).getParent();
                                    if (ParentOfDroppedParent.ToString().Contains("ProjectDataModel"))
                                    {
                                        DataContextSectionOfRow = DroppedParent;
                                    }
                                    if (ParentOfDroppedParent.ToString().Contains("SectionModel"))
                                    {
                                        DataContextSectionOfRow = ParentOfDroppedParent;
                                    }
                                }
                            }
                            // For a snippet under a task, the task's section is found first, and
                            // then the same top-level or parent choice is made. For example, a
                            // snippet in a task of subsection S2 under S1 resolves to S1.
                            if (DroppedParent.ToString().Contains("TaskModel"))
                            {
                                SectionModel ParentSection = (DroppedParent as TaskModel).getParentSection();
                                if (Globals.ProjectData.Sections.Contains(ParentSection))
                                {
                                    DataContextSectionOfRow = ParentSection;
                                }
                                else
                                {
                                    SectionModel DroppedParentSection = ParentSection.getParent() as SectionModel;
                                    if (DroppedParentSection.ToString().Contains("ProjectDataModel"))
                                    {
                                        DataContextSectionOfRow = ParentSection;
                                    }
                                    if (DroppedParentSection.ToString().Contains("SectionModel"))
                                    {
                                        DataContextSectionOfRow = DroppedParentSection;
                                    }
                                }

                            }
                        }
                    }

                    Boolean sameSection = false;
                    // Compares the owning section with the data context of the row container
                    // currently held in highlightedSection.
                    if (highlightedSection != null && DataContextSectionOfRow == highlightedSection.DataContext)
                    {
                        sameSection = true;
                    }

                    // The assignment goes through the property rather than the SelectedRow member,
                    // so setAvaliableMenuButtons runs for the new row before the snippet panel is
                    // rebuilt.
                    this.selectedRow = droppedRow;
                    updateSnippetPanel(false);
                    // Clearing droppedRow ends the cycle; this_LayoutUpdated calls back only while
                    // it is non-null.
                    droppedRow = null;
                }
            }
        }

        /// <summary>
        /// Checks that selectedRow is still present in the project tree. It searches top-level
        /// sections and their direct child sections, the tasks of both and the snippets of sections
        /// and tasks at both levels. When nothing is found, selectedRow is set to null, which
        /// through the setter disables all menu buttons, and false is returned.
        /// </summary>
        private Boolean isSelectedRowValid()
        {
            if (selectedRow == null) { return false; }

            // A section counts as present if it is top-level or a direct child of a top-level
            // section.
            if (selectedRow.ToString().Contains("SectionModel"))
            {
                foreach (SectionModel section in Globals.ProjectData.Sections)
                {
                    if (section == (selectedRow as SectionModel))
                    {
                        return true;
                    }
                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        if (subsection == (selectedRow as SectionModel))
                        {
                            return true;
                        }
                    }
                }
            }

            // Tasks are looked for in top-level sections and in their direct child sections.
            if (selectedRow.ToString().Contains("TaskModel"))
            {
                foreach (SectionModel section in Globals.ProjectData.Sections)
                {
                    foreach (TaskModel task in section.Tasks)
                    {
                        if (task == (selectedRow as TaskModel))
                        {
                            return true;
                        }
                    }
                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        foreach (TaskModel task in subsection.Tasks)
                        {
                            if (task == (selectedRow as TaskModel))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // A snippet can sit in a section or in a task at either section level, so four places
            // are searched for each top-level section.
            if (selectedRow.ToString().Contains("SnippetModel"))
            {
                foreach (SectionModel section in Globals.ProjectData.Sections)
                {
                    foreach (SnippetModel snippet in section.Snippets)
                    {
                        if (snippet == (selectedRow as SnippetModel))
                        {
                            return true;
                        }
                    }
                    foreach (TaskModel task in section.Tasks)
                    {
                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            if (snippet == (selectedRow as SnippetModel))
                            {
                                return true;
                            }
                        }
                    }
                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        foreach (SnippetModel snippet in subsection.Snippets)
                        {
                            if (snippet == (selectedRow as SnippetModel))
                            {
                                return true;
                            }
                        }
                        foreach (TaskModel task in subsection.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                if (snippet == (selectedRow as SnippetModel))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no search returned, including for a row of an unrecognised kind; the
            // selection is dropped so later calls see null.
            selectedRow = null;
            return false;
        }

        /// <summary>
        /// Every assignment to this property, including null, rebuilds the menu button states.
        /// Reads simply return SelectedRow.
        /// </summary>
        public Object selectedRow
        {
            get
            {
                return SelectedRow;
            }
            set
            {
                SelectedRow = value;
                setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Starts with all buttons disabled and then enables them by row kind. Top-level sections
        /// can move up, down or right. Subsections get every button. Tasks can move up, down or
        /// left, and snippets only up or down; all kinds can add rows and delete. Position checks
        /// then turn off moves at the ends of the tree. With null selected, every button stays
        /// disabled.
        /// </summary>
        public void setAvaliableMenuButtons()
        {
            disableAllMenuButtons();

            if (selectedRow != null)
            {
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel section = selectedRow as SectionModel;
                    if (Globals.ProjectData.Sections.Contains(section))
                    {
                        enableButton(MoveUpButton);
                        enableButton(MoveDownButton);
                        enableButton(MoveRightButton);
                        enableButton(AddSectionButton);
                        enableButton(AddSubsectionButton);
                        enableButton(AddTaskButton);
                        enableButton(AddSnippetButton);
                        enableButton(DeleteRowButton);

                        // The section at index 2 loses Move Up and Move Right. With exactly three
                        // sections, that same section is also last and loses Move Down as well.
                        if (Globals.ProjectData.Sections.IndexOf(section) == 2)
                        {
                            disableButton(MoveUpButton);
                            disableButton(MoveRightButton);
                        }

                        if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1)
                        {
                            disableButton(MoveDownButton);
                        }
                    }
                    else
                    {
                        // A subsection starts with every button enabled, including Move Left.
                        enableAllMenuButtons();
                        var dataContextSection = section.getParent() as SectionModel;
                        // Move Down is disabled only when the subsection is the last child of the
                        // last top-level section.
                        if (dataContextSection != null && Globals.ProjectData.Sections.IndexOf(dataContextSection) == Globals.ProjectData.Sections.Count - 1 && dataContextSection.ChildSections.IndexOf(section) == dataContextSection.ChildSections.Count - 1)
                        {
                            disableButton(MoveDownButton);
                        }
                    }
                }

                if (selectedRow.ToString().Contains("TaskModel"))
                {
                    TaskModel task = selectedRow as TaskModel;
                    enableButton(MoveUpButton);
                    enableButton(MoveDownButton);
                    enableButton(MoveLeftButton);
                    enableButton(AddSectionButton);
                    enableButton(AddSubsectionButton);
                    enableButton(AddTaskButton);
                    enableButton(AddSnippetButton);
                    enableButton(DeleteRowButton);

                    // Move Up is disabled only for the first task of the top-level section at
                    // index 2. Move Down is disabled only for the last task in the tree.
                    SectionModel taskSection = task.getParentSection();
                    if (taskSection != null)
                    {
                        if (Globals.ProjectData.Sections.Contains(taskSection) && Globals.ProjectData.Sections.IndexOf(taskSection) == 2 && taskSection.Tasks.IndexOf(task) == 0)
                        {
                            disableButton(MoveUpButton);
                        }
                        if (Globals.ProjectData.Sections.Contains(taskSection))
                        {
                            // In a top-level section, a task is last only if it is the section's
                            // last task, the section is last, and the section has no child
                            // sections that would follow it.
                            if (Globals.ProjectData.Sections.IndexOf(taskSection) == Globals.ProjectData.Sections.Count - 1 && taskSection.Tasks.IndexOf(task) == taskSection.Tasks.Count - 1 && taskSection.ChildSections.Count == 0)
                            {
                                disableButton(MoveDownButton);
                            }
                        }
                        else
                        {
                            // For a task in a subsection, the enclosing top-level section must be
                            // last, and the subsection must be its last child. A null parent cast
                            // leaves Move Down enabled.
                            SectionModel section = taskSection.getParent() as SectionModel;
                            if (section != null && Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1 && section.ChildSections.IndexOf(taskSection) == section.ChildSections.Count - 1 && taskSection.Tasks.IndexOf(task) == taskSection.Tasks.Count - 1)
                            {
                                disableButton(MoveDownButton);
                            }
                        }
                    }
                }

                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    SnippetModel snippet = selectedRow as SnippetModel;
                    enableButton(MoveUpButton);
                    enableButton(MoveDownButton);
                    enableButton(AddSectionButton);
                    enableButton(AddSubsectionButton);
                    enableButton(AddTaskButton);
                    enableButton(AddSnippetButton);
                    enableButton(DeleteRowButton);

                    // The snippet's parent decides which edge checks apply: a top-level section, a
                    // subsection or a task.
                    Object parent = snippet.getParent();
                    if (parent != null)
                    {
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = parent as SectionModel;
                            if (Globals.ProjectData.Sections.Contains(section))
                            {
                                // In the top-level section at index 2, the first snippet cannot
                                // move up.
                                if (Globals.ProjectData.Sections.IndexOf(section) == 2 && section.Snippets.IndexOf(snippet) == 0 && Globals.ProjectData.Sections.IndexOf(section) == 2 && section.Snippets.IndexOf(snippet) == 0)
                                {
                                    disableButton(MoveUpButton);
                                }

                                // The last snippet of the last top-level section loses Move Down
                                // only if that section has no tasks or child sections listed after
                                // its snippets.
                                if (Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1 && section.ChildSections.Count == 0 && section.Tasks.Count == 0 && section.Snippets.IndexOf(snippet) == section.Snippets.Count - 1)
                                {
                                    disableButton(MoveDownButton);
                                }
                            }
                            else
                            {
                                // A snippet in a subsection loses Move Down only when it is the
                                // last snippet of a task-free subsection that is the last child of
                                // the last top-level section.
                                SectionModel snippetSection = section.getParent() as SectionModel;
                                if (snippetSection != null && Globals.ProjectData.Sections.IndexOf(snippetSection) == Globals.ProjectData.Sections.Count - 1 && snippetSection.ChildSections.IndexOf(section) == snippetSection.ChildSections.Count - 1 && section.Tasks.Count == 0 && section.Snippets.IndexOf(snippet) == section.Snippets.Count - 1)
                                {
                                    disableButton(MoveDownButton);
                                }
                            }
                        }

                        if (parent.ToString().Contains("TaskModel"))
                        {
                            TaskModel task = parent as TaskModel;
                            SectionModel taskSection = task.getParentSection();
                            // A snippet under a task is checked only when it is the task's last
                            // snippet. The task must then end the tree, using the same rules as
                            // for tasks.
                            if (taskSection != null && task.Snippets.IndexOf(snippet) == task.Snippets.Count - 1)
                            {
                                if (Globals.ProjectData.Sections.Contains(taskSection))
                                {
                                    if (Globals.ProjectData.Sections.IndexOf(taskSection) == Globals.ProjectData.Sections.Count - 1 && taskSection.Tasks.IndexOf(task) == taskSection.Tasks.Count - 1 && taskSection.ChildSections.Count == 0)
                                    {
                                        disableButton(MoveDownButton);
                                        return;
                                    }
                                }
                                else
                                {
                                    SectionModel section = taskSection.getParent() as SectionModel;
                                    if (section != null && Globals.ProjectData.Sections.IndexOf(section) == Globals.ProjectData.Sections.Count - 1 && section.ChildSections.IndexOf(taskSection) == section.ChildSections.Count - 1 && taskSection.Tasks.IndexOf(task) == taskSection.Tasks.Count - 1 && task.Snippets.IndexOf(snippet) == task.Snippets.Count - 1)
                                    {
                                        disableButton(MoveDownButton);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets all nine menu Borders to their disabled look and state.
        /// </summary>
        private void disableAllMenuButtons()
        {
            disableButton(MoveUpButton);
            disableButton(MoveDownButton);
            disableButton(MoveLeftButton);
            disableButton(MoveRightButton);
            disableButton(AddSectionButton);
            disableButton(AddSubsectionButton);
            disableButton(AddTaskButton);
            disableButton(AddSnippetButton);
            disableButton(DeleteRowButton);
        }

        /// <summary>
        /// Sets all nine menu Borders to their enabled look and state. It is used for subsections,
        /// which allow every action.
        /// </summary>
        private void enableAllMenuButtons()
        {
            enableButton(MoveUpButton);
            enableButton(MoveDownButton);
            enableButton(MoveLeftButton);
            enableButton(MoveRightButton);
            enableButton(AddSectionButton);
            enableButton(AddSubsectionButton);
            enableButton(AddTaskButton);
            enableButton(AddSnippetButton);
            enableButton(DeleteRowButton);
        }

        /// <summary>
        /// Menu buttons are Borders. Disabling clears IsEnabled, takes the background from the
        /// application resource ButtonDisabled_Background and applies a grey drop shadow. The
        /// margin is the same in both states, so toggling does not shift the layout.
        /// </summary>
        private void disableButton(Border border)
        {
            border.IsEnabled = false;
            border.Background = (SolidColorBrush)System.Windows.Application.Current.Resources[("ButtonDisabled_Background")];
            border.Effect = new DropShadowEffect() { Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"), Direction = 270, ShadowDepth = 3, BlurRadius = 1, Opacity = 0.44 };
            border.Margin = new Thickness(0, 5, 5, 5);
        }

        /// <summary>
        /// Counterpart of disableButton. It uses the ButtonSecondaryBase_Background resource and a
        /// darker shadow, and creates a fresh DropShadowEffect on each call.
        /// </summary>
        private void enableButton(Border border)
        {
            border.IsEnabled = true;
            border.Background = (SolidColorBrush)System.Windows.Application.Current.Resources[("ButtonSecondaryBase_Background")];
            border.Effect = new DropShadowEffect() { Color = (Color)ColorConverter.ConvertFromString("#172B4D"), Direction = 270, ShadowDepth = 3, BlurRadius = 1, Opacity = 0.44 };
            border.Margin = new Thickness(0, 5, 5, 5);
        }

        /// <summary>
        /// Does nothing outside the snippets tab or when the selected row is no longer in the tree.
        /// It finds the enclosing SnippetsTabControl by walking logical parents and matching the
        /// type name text. It then passes that tab the row and a one-item collection naming the
        /// section whose snippets to list. If no such ancestor exists, nothing changes.
        /// </summary>
        public void updateSnippetPanel(Boolean switchToSnippetEditorTab)
        {
            if (inSnippetsTab == true)
            {
                if (isSelectedRowValid())
                {
                    DependencyObject parent = LogicalTreeHelper.GetParent(this);
                    while (parent != null)
                    {
                        if (parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                        {
                            break;
                        }
                        parent = LogicalTreeHelper.GetParent(parent);
                    }
                    if (parent != null)
                    {
                        SnippetsTabControl tab = parent as SnippetsTabControl;

                        // A section row supplies itself as the snippet source.
                        if (selectedRow.ToString().Contains("SectionModel"))
                        {
                            ObservableCollection<SectionModel> s = new ObservableCollection<SectionModel>();
                            if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel))
                            {
                                s.Add(selectedRow as SectionModel);
                            }
                            else
                            {
                                s.Add(selectedRow as SectionModel);
                            }

                            // When the tab was showing a different section, its selected snippet
                            // is reset to null before the source changes. The check compares
                            // references against the first entry of SourceSection.
                            if (tab.tableSnippetControl.SourceSection != null)
                            {
                                if (tab.tableSnippetControl.SourceSection.Count > 0)
                                {
                                    if (tab.tableSnippetControl.SourceSection[0] != s[0])
                                    {
                                        tab.updateSelectedSnippet(null, switchToSnippetEditorTab);
                                    }
                                }
                            }

                            tab.updateSnippetsSource(selectedRow, s);
                        }

                        if (selectedRow.ToString().Contains("TaskModel"))
                        {
                            // A task row supplies the section returned by getParentSection, and
                            // gets the same reset when the section differs.
                            ObservableCollection<SectionModel> s = new ObservableCollection<SectionModel>();
                            SectionModel taskSection = (selectedRow as TaskModel).getParentSection();
                            if (Globals.ProjectData.Sections.Contains(taskSection))
                            {
                                s.Add(taskSection);
                            }
                            else
                            {
                                s.Add(taskSection);
                            }
                            if (tab.tableSnippetControl.SourceSection != null && tab.tableSnippetControl.SourceSection.Count > 0 && tab.tableSnippetControl.SourceSection[0] != s[0])
                            {
                                tab.updateSelectedSnippet(null, switchToSnippetEditorTab);
                            }
                            tab.updateSnippetsSource(selectedRow, s);
                        }

                        // A snippet row supplies its parent section, or its task's section. It
                        // then becomes the tab's selected snippet itself, and
                        // switchToSnippetEditorTab is passed on so the tab can switch to the
                        // editor.
                        if (selectedRow.ToString().Contains("SnippetModel"))
                        {
                            ObservableCollection<SectionModel> s = new ObservableCollection<SectionModel>();
                            Object parent2 = (selectedRow as SnippetModel).getParent();
                            if (parent2.ToString().Contains("SectionModel"))
                            {
                                if (Globals.ProjectData.Sections.Contains(parent2 as SectionModel))
                                {
                                    s.Add(parent2 as SectionModel);
                                }
                                else
                                {
                                    s.Add(parent2 as SectionModel);
                                }
                            }

                            if (parent2.ToString().Contains("TaskModel"))
                            {
                                SectionModel taskSection = (parent2 as TaskModel).getParentSection();
                                if (Globals.ProjectData.Sections.Contains(taskSection))
                                {
                                    s.Add(taskSection);
                                }
                                else
                                {
                                    s.Add(taskSection);
                                }
                            }
                            tab.updateSnippetsSource(selectedRow, s);
                            tab.updateSelectedSnippet(selectedRow as SnippetModel, switchToSnippetEditorTab);
                        }
                    }
                }
            }
        }

        #region ************** Event Handlers ************** //
        #region Page Events
        /// <summary>
        /// Sets the mode flags from the Name of the logical parent. A parent whose name contains
        /// Snippets_StructurePanel marks the snippets tab, and one containing NavigationGrid marks
        /// the review tab. Any other parent leaves both flags as they were, and the other handlers
        /// then treat the control as the plain outline view.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            if ((LogicalTreeHelper.GetParent(this) as FrameworkElement).Name.Contains("Snippets_StructurePanel"))
            {
                inSnippetsTab = true;
            }

            if ((LogicalTreeHelper.GetParent(this) as FrameworkElement).Name.Contains("NavigationGrid"))
            {
                inReviewTab = true;
            }
        }

        /// <summary>
        /// The header depends on the mode flags: it is hidden in the snippets tab, and otherwise
        /// the text of the first Run in the first Paragraph is replaced. The RichTextBox document
        /// must start with a Paragraph holding a Run for the cast chain to reach the text.
        /// </summary>
        private void setHeaderContents(object sender, RoutedEventArgs e)
        {
            if (inSnippetsTab)
            {
                (sender as RichTextBox).Visibility = Visibility.Collapsed;
            } else if (inReviewTab)
            {
                ((((sender as RichTextBox).Document.Blocks.FirstBlock as Paragraph).Inlines.FirstInline) as Run).Text = "Structure with Snippets";
            }
            else
            {
                ((((sender as RichTextBox).Document.Blocks.FirstBlock as Paragraph).Inlines.FirstInline) as Run).Text = "Outline your structure";
            }
        }

        /// <summary>
        /// Forwards focus to the enclosing SnippetsTabControl, found with the same logical-tree
        /// walk as updateSnippetPanel. Outside the snippets tab, or without such an ancestor, it
        /// does nothing.
        /// </summary>
        public void moveFocusToRewordingAndCiting()
        {
            if (inSnippetsTab)
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                while (parent != null)
                {
                    if (parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                    {
                        break;
                    }
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                if (parent != null) {
                    SnippetsTabControl tab = parent as SnippetsTabControl;
                    tab.moveFocusToRewordingAndCiting();
                }
            }
        }

        /// <summary>
        /// Same lookup as moveFocusToRewordingAndCiting, but it moves focus to the tab's snippet
        /// contents.
        /// </summary>
        public void moveFocusToSnippetContents()
        {
            if (inSnippetsTab)
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(this);
                while (parent != null)
                {
                    if (parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                    {
                        break;
                    }
                    parent = LogicalTreeHelper.GetParent(parent);
                }
                if (parent != null)
                {
                    SnippetsTabControl tab = parent as SnippetsTabControl;
                    tab.moveFocusToSnippetContents();
                }
            }
        }
        

        /// <summary>
        /// ShowDuration is in milliseconds, so 120000 keeps the tooltip open for two minutes.
        /// </summary>
        private void ToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000); //Long time
        }

        /// <summary>
        /// Returns false only when the user answers No. The question is asked only for the section
        /// at index 2 of Globals.ProjectData.Sections, and only when that section has at least one
        /// child section, task or snippet. Any other section, and any empty section, is confirmed
        /// without a prompt.
        /// </summary>
        private Boolean confirmSectionRemoval(SectionModel sourceSection)
        {
            if (sourceSection.ChildSections.Count > 0 || sourceSection.Tasks.Count > 0 || sourceSection.Snippets.Count > 0)
            {
                if (Globals.ProjectData.Sections.Contains(sourceSection) && Globals.ProjectData.Sections.IndexOf(sourceSection) == 2)
                {
                    // The counts come from the section before removal. For example, 2 subsections,
                    // 0 tasks and 5 snippets produce three bullet lines showing those numbers.
                    var result1 = MessageBox.Show("Removing this section will cause:\n\n" + "• " + sourceSection.ChildSections.Count.ToString() + " Subsections to be orphaned.\n" + "• " + sourceSection.Tasks.Count.ToString() + " Tasks to be orphaned.\n" + "• " + sourceSection.Snippets.Count.ToString() + " Snippets will be moved into 'Unsorted'.\n\n" + "Are you sure you want to remove this section?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    if (result1 == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Opens the metadata dialog for the source of a non-custom snippet. The dialog is modal
        /// and owned by Globals.MainWindow. Custom snippets, snippets without a source and elements
        /// whose DataContext is not a snippet are ignored.
        /// </summary>
        private void metaDataCompleteIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SnippetModel snippet = (sender as FrameworkElement).DataContext as SnippetModel;
            if (snippet != null && !(snippet.IsCustom))
            {
                SourceModel source = snippet.GetSource();
                if (source != null)
                {
                    MetaDataWindow window = new MetaDataWindow(source) { Owner = Globals.MainWindow };
                    window.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Drop handling waits for layout. Once droppedRow is set, the next LayoutUpdated in the
        /// snippets tab applies it, and updateRowHighlighting clears droppedRow so later layout
        /// passes do nothing.
        /// </summary>
        private void this_LayoutUpdated(object sender, EventArgs e)
        {
            if (inSnippetsTab == true && droppedRow != null)
            {
                updateRowHighlighting(false);
            }
        }
        #endregion
            
        #region Menu Manipulation Handlers
        /// <summary>
        /// Snippet action elements are collapsed unless the control is in the snippets or review
        /// tab. Their tooltips also stay up for two minutes.
        /// </summary>
        private void snippetAction_Loaded(object sender, RoutedEventArgs e)
        {
            if (!inSnippetsTab && !inReviewTab)
            {
                (sender as FrameworkElement).Visibility = Visibility.Collapsed;
            }
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000); //Long time
        }

        /// <summary>
        /// Runs once per row as it loads, so the selected row's highlighting is reapplied to rows
        /// created after the selection was made.
        /// </summary>
        private void Row_Loaded(object sender, RoutedEventArgs e)
        {
            highlightSelectedRow();
        }

        /// <summary>
        /// Leaving the whole control removes the row menu adorners, identified by the name passed
        /// in.
        /// </summary>
        private void this_MouseLeave(object sender, MouseEventArgs e)
        {
            removeRowAdorners("rowMenuAdorner");
        }
        #endregion

        /// <summary>
        /// Puts keyboard focus in the title TextBox of the selected section or task row by walking
        /// a fixed visual layout. The path goes from the row Border's StackPanel to its child
        /// Border at index 1 for a top-level section, or at index 2 for a subsection or task, and
        /// then to the first child of that Border's StackPanel. Snippet rows leave textbox null.
        /// </summary>
        public void focusSelectedRowText()
        {
            if (isSelectedRowValid())
            {
                TextBox textbox = null;
                FrameworkElement rowBorder = getRow(selectedRow);
                if (rowBorder != null)
                {
                    if (VisualTreeHelper.GetChildrenCount(rowBorder) > 0)
                    {
                        if (selectedRow.ToString().Contains("SectionModel"))
                        {
                            int r = 1;
                            // Top-level sections keep their title at child index 1, while
                            // subsections keep it one step further, at index 2.
                            if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel))
                            {
                                r = 1;
                            }
                            else
                            {
                                r = 2;
                            }
                            textbox = ((((VisualTreeHelper.GetChild(((rowBorder as Border).Child as StackPanel), r) as Border).Child) as StackPanel).Children[0] as TextBox);
                        }

                        if (selectedRow.ToString().Contains("TaskModel"))
                        {
                            textbox = ((((VisualTreeHelper.GetChild(((rowBorder as Border).Child as StackPanel), 2) as Border).Child) as StackPanel).Children[0] as TextBox);
                        }
                    }
                }
                // Only a TextBox that is not yet focusable is changed. It becomes focusable,
                // receives focus with its text selected and a black caret, and is recorded in
                // clickedTextBox. A TextBox that is already focusable is left as it is.
                if (textbox != null)
                {
                    if (textbox.Focusable == false)
                    {
                        textbox.Focusable = true;
                        textbox.Focus();
                        clickedTextBox = textbox as TextBox;
                        textbox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                        textbox.SelectAll();
                    }
                }
            }

        }
        #endregion
    }
}
