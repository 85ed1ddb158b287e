/*
 * Draws and clears gray box outlines around rows of a nested project outline of sections,
 * subsections, tasks and snippets, so that the section a row belongs to is shown as a group.
 * highlightParent maps any row to the row of its owning section through getRow. highlightRow then
 * outlines that row and, through getChildRows, the rows below it, recording each styled row in
 * prevHighlightedRows. removeHighlighting walks that list to restore the plain look and then
 * empties it, so it runs before a new group is drawn. Every lookup relies on fixed child indexes
 * of the templated visual tree, and model kinds are told apart by the text their ToString returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WritingHelper.Models;
using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
	{
        /// <summary>
        /// Highlights the section that owns the given row. A section row is highlighted itself,
        /// while a task or snippet row is mapped to the row of its parent section. The chosen
        /// section row and its descendants are outlined in gray, and that row is stored in
        /// highlightedSection. A null row returns at once and leaves the current highlighting
        /// untouched.
        /// </summary>
        public void highlightParent(FrameworkElement row) {
            if (row == null)
                return;
            // Clearing first keeps only one group highlighted at a time and empties
            // prevHighlightedRows before highlightRow refills it.
            removeHighlighting();
            // The model kind is decided by the text of DataContext.ToString(). Whether the section
            // is top-level or a subsection, the same row is outlined with its descendants.
            if (row.DataContext.ToString().Contains("SectionModel")) {
                SectionModel draggedSection = row.DataContext as SectionModel;
                if (ProjectProperty.Sections.Contains(draggedSection)) {
                    highlightRow(row, true, "Gray");
                    // highlightedSection holds the row that anchors the group;
                    // updateRowHighlighting compares its DataContext with the section it resolves
                    // for a drop.
                    highlightedSection = row;
                } else {
                    highlightRow(row, true, "Gray");
                    highlightedSection = row;
                }
            }
            if (row.DataContext.ToString().Contains("TaskModel")) {
                // A task's owning section comes from getParentSection on the project. getRow then
                // finds that section's row in the visual tree, which may be a subsection row.
                SectionModel parentSection = (row.DataContext as TaskModel).getParentSection(ProjectProperty);
                if (ProjectProperty.Sections.Contains(parentSection)) {
                    FrameworkElement sectionRow = getRow(parentSection);
                    highlightRow(sectionRow, true, "Gray");
                    highlightedSection = sectionRow;
                } else {
                    FrameworkElement sectionRow = getRow(parentSection);
                    highlightRow(sectionRow, true, "Gray");
                    highlightedSection = sectionRow;
                }
            }
            // Snippet rows are resolved only while the snippets tab is active. A snippet's parent
            // may be a section or a task, and a task parent is taken one step further to its
            // section.
            if (inSnippetsTab) {
                if (row.DataContext.ToString().Contains("SnippetModel")) {
                    // getParent returns an object, so the parent's kind is again told apart by its
                    // ToString text.
                    object snippetParent = (row.DataContext as SnippetModel).getParent();
                    if (snippetParent.ToString().Contains("SectionModel")) {
                        SectionModel parentSection = snippetParent as SectionModel;
                        if (ProjectProperty.Sections.Contains(parentSection)) {
                            FrameworkElement sectionRow = getRow(parentSection);
                            highlightRow(sectionRow, true, "Gray");
                            highlightedSection = sectionRow;
                        } else {
                            FrameworkElement sectionRow = getRow(parentSection);
                            highlightRow(sectionRow, true, "Gray");
                            highlightedSection = sectionRow;
                        }
                    }
                    // A snippet under a task is highlighted together with that task's section,
                    // found through getParentSection.
                    if (snippetParent.ToString().Contains("TaskModel")) {
                        SectionModel parentSection = (snippetParent as TaskModel).getParentSection(ProjectProperty);
                        if (ProjectProperty.Sections.Contains(parentSection)) {
                            FrameworkElement sectionRow = getRow(parentSection);
                            highlightRow(sectionRow, true, "Gray");
                            highlightedSection = sectionRow;
                        } else {
                            FrameworkElement sectionRow = getRow(parentSection);
                            highlightRow(sectionRow, true, "Gray");
                            highlightedSection = sectionRow;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restores every row recorded by highlightRow to its resting look: the shadow brush with
        /// only a 1.5 bottom border. highlightedSection is cleared too, so callers see no active
        /// group afterwards. Because the list is emptied at the end, a second call in a row only
        /// resets highlightedSection.
        /// </summary>
        public void removeHighlighting() {
            highlightedSection = null;
            foreach (FrameworkElement prevRow in prevHighlightedRows) {
                if (prevRow.DataContext.ToString().Contains("SectionModel")) {
                    // A top-level section row has all its cells reset, including cell 0, to match
                    // highlightRow, which styles cell 0 only for top-level sections.
                    if (ProjectProperty.Sections.Contains(prevRow.DataContext as SectionModel)) {
                        StackPanel rowFrame = VisualTreeHelper.GetChild(prevRow as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                            Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                            // RowShadowBackground comes from the application resources. The 1.5
                            // bottom border is the plain row separator that the highlight outline
                            // replaces.
                            highlightBorder.BorderBrush = Application.Current.Resources["RowShadowBackground"] as SolidColorBrush;
                            highlightBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
                        }
                    }
                    // Subsection rows skip cell 0, which highlightRow also leaves unstyled for
                    // rows below the top level.
                    if (!ProjectProperty.Sections.Contains(prevRow.DataContext as SectionModel)) {
                        StackPanel rowFrame = VisualTreeHelper.GetChild(prevRow as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                            Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                            if (i != 0) {
                                highlightBorder.BorderBrush = Application.Current.Resources["RowShadowBackground"] as SolidColorBrush;
                                highlightBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
                            }
                        }
                    }
                }
                // Task rows restore every cell except the first, which are the same cells
                // highlightRow outlined.
                if (prevRow.DataContext.ToString().Contains("TaskModel")) {
                    StackPanel rowFrame = VisualTreeHelper.GetChild(prevRow as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                        Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                        if (i != 0) {
                            highlightBorder.BorderBrush = Application.Current.Resources["RowShadowBackground"] as SolidColorBrush;
                            highlightBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
                        }
                    }
                }
                // Snippet rows are restored only while the snippets or review tab is active, the
                // same condition under which highlightRow styles them.
                if (inSnippetsTab || inReviewTab) {
                    if (prevRow.DataContext.ToString().Contains("SnippetModel")) {
                        StackPanel rowFrame = VisualTreeHelper.GetChild(prevRow as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                            Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                            if (i != 0) {
                                highlightBorder.BorderBrush = Application.Current.Resources["RowShadowBackground"] as SolidColorBrush;
                                highlightBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
                            }
                        }
                    }
                }
            }
            // Emptying the list after the loop keeps it in step with the rows that currently carry
            // an outline.
            prevHighlightedRows.Clear();
        }
        /// <summary>
        /// Outlines one row in the given colour. When highlightChildRows is true, it first recurses
        /// through the rows from getChildRows, so descendants are styled and recorded before their
        /// ancestor. Colour is any string BrushConverter accepts, such as "Gray". Each styled cell
        /// gets 2-unit top and bottom borders, and the first and last outlined cells add left and
        /// right edges, so the cells together read as one box. A row whose DataContext is the
        /// selected item gets the Text_Selected brush instead of Colour.
        /// </summary>
        private void highlightRow(FrameworkElement row, bool highlightChildRows,string Colour) {
            if (row.DataContext.ToString().Contains("SectionModel")) {
                // Top-level sections, the ones held directly in ProjectProperty.Sections, outline
                // every cell including cell 0.
                if (ProjectProperty.Sections.Contains(row.DataContext as SectionModel)) {
                    if (highlightChildRows) {
                        List<FrameworkElement> childRows = getChildRows(row);
                        foreach (FrameworkElement childRow in childRows) {
                            highlightRow(childRow, true,Colour);
                        }
                    }
                    StackPanel rowFrame = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                        Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                        // With DataContext typed as object, this is a reference comparison against
                        // selectedRow.
                        if (row.DataContext != selectedRow) {
                            highlightBorder.BorderBrush = new BrushConverter().ConvertFromString(Colour) as SolidColorBrush;
                        } else {
                            highlightBorder.BorderBrush = Application.Current.Resources["Text_Selected"] as SolidColorBrush;
                        }
                        highlightBorder.BorderThickness = new Thickness(0, 2, 0, 2);
                        // The first cell gets a left edge and the second-to-last cell a right
                        // edge. For a row of 5 cells, cell 0 is (2,2,0,2), cells 1 and 2 are
                        // (0,2,0,2), cell 3 is (0,2,2,2), and cell 4 keeps coloured top and bottom
                        // borders of (0,2,0,2).
                        if (i == 0)
                            highlightBorder.BorderThickness = new Thickness(2, 2, 0, 2);
                        if (i == VisualTreeHelper.GetChildrenCount(rowFrame) - 2)
                            highlightBorder.BorderThickness = new Thickness(0, 2, 2, 2);
                    }
                    // remember the highlighted rows
                    // this is so the frontend knows which rows to remove highlighting from
                    prevHighlightedRows.Add(row);
                }
                // Subsection rows leave cell 0 unstyled, so the box starts at cell 1 and, as with
                // top-level sections, closes at the second-to-last cell.
                if (!ProjectProperty.Sections.Contains(row.DataContext as SectionModel)) {
                    if (highlightChildRows) {
                        List<FrameworkElement> childRows = getChildRows(row);
                        foreach (FrameworkElement childRow in childRows) {
                            highlightRow(childRow, true,Colour);
                        }
                    }
                    {
                        StackPanel rowFrame = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                            Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                            if (i != 0) {
                                if (row.DataContext != selectedRow) {
                                    highlightBorder.BorderBrush = new BrushConverter().ConvertFromString(Colour) as SolidColorBrush;
                                } else {
                                    highlightBorder.BorderBrush = Application.Current.Resources["Text_Selected"] as SolidColorBrush;
                                }
                                highlightBorder.BorderThickness = new Thickness(0, 2, 0, 2);
                            }
                            // Cell 1 takes the left edge because cell 0 lies outside the outlined
                            // box.
                            if (i == 1)
                                highlightBorder.BorderThickness = new Thickness(2, 2, 0, 2);
                            if (i == VisualTreeHelper.GetChildrenCount(rowFrame) - 2)
                                highlightBorder.BorderThickness = new Thickness(0, 2, 2, 2);
                        }
                        // remember the highlighted rows
                        // this is so the frontend knows which rows to remove highlighting from
                        prevHighlightedRows.Add(row);
                    }
                }
            }
            // Task rows follow the subsection pattern but close the box on the last cell. With 4
            // cells, cell 0 is untouched, cell 1 is (2,2,0,2), cell 2 is (0,2,0,2) and cell 3 is
            // (0,2,2,2).
            if (row.DataContext.ToString().Contains("TaskModel")) {
                if (highlightChildRows) {
                    List<FrameworkElement> childRows = getChildRows(row);
                    foreach (FrameworkElement childRow in childRows) {
                        highlightRow(childRow, true,Colour);
                    }
                }
                {
                    StackPanel rowFrame = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                        Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                        if (i != 0) {
                            if (row.DataContext != selectedRow) {
                                highlightBorder.BorderBrush = new BrushConverter().ConvertFromString(Colour) as SolidColorBrush;
                            } else {
                                highlightBorder.BorderBrush = Application.Current.Resources["Text_Selected"] as SolidColorBrush;
                            }
                            highlightBorder.BorderThickness = new Thickness(0, 2, 0, 2);
                        }
                        if (i == 1)
                            highlightBorder.BorderThickness = new Thickness(2, 2, 0, 2);
                        if (i == VisualTreeHelper.GetChildrenCount(rowFrame) - 1)
                            highlightBorder.BorderThickness = new Thickness(0, 2, 2, 2);
                    }
                    // remember the highlighted rows
                    // this is so the frontend knows which rows to remove highlighting from
                    prevHighlightedRows.Add(row);
                }
            }
            // Snippet rows are styled only in the snippets or review tab. They are laid out like
            // task rows and have no child rows to recurse into.
            if (inSnippetsTab || inReviewTab) {
                if (row.DataContext.ToString().Contains("SnippetModel")) {
                    StackPanel rowFrame = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(rowFrame); i++) {
                        Border highlightBorder = VisualTreeHelper.GetChild(rowFrame, i) as Border;
                        if (i != 0) {
                            if (row.DataContext != selectedRow) {
                                highlightBorder.BorderBrush = new BrushConverter().ConvertFromString(Colour) as SolidColorBrush;
                            } else {
                                highlightBorder.BorderBrush = Application.Current.Resources["Text_Selected"] as SolidColorBrush;
                            }
                            highlightBorder.BorderThickness = new Thickness(0, 2, 0, 2);
                        }
                        if (i == 1)
                            highlightBorder.BorderThickness = new Thickness(2, 2, 0, 2);
                        if (i == VisualTreeHelper.GetChildrenCount(rowFrame) - 1)
                            highlightBorder.BorderThickness = new Thickness(0, 2, 2, 2);
                    }
                    // remember the highlighted rows
                    // this is so the frontend knows which rows to remove highlighting from
                    prevHighlightedRows.Add(row);
                }
            }
        }
        /// <summary>
        /// Finds the row Border whose model has the same ID as the given section, task or snippet.
        /// It searches the project's sections and one level of subsections below each section. It
        /// returns null for a null argument, when the project item has no container, or when
        /// nothing matches. Matching uses SectionID, TaskID or SnippetID rather than reference, so
        /// a different instance with the same ID still finds the row.
        /// </summary>
        public FrameworkElement getRow(object DataContext) {
            if (DataContext == null)
                return null;
            // UpdateLayout runs pending layout so that item containers can exist before
            // ContainerFromItem is asked for them.
            this.ProjectItemControl.UpdateLayout();
            // The first item of ProjectItemControl is treated as the project. Its container's
            // StackPanel holds the section list at child index 2.
            DependencyObject projectRow = this.ProjectItemControl.ItemContainerGenerator.ContainerFromItem(this.ProjectItemControl.Items[0]);
            if (projectRow == null)
                return null;
            ItemsControl proj_section_frame = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(projectRow, 0) as StackPanel, 2) as ItemsControl;
            // In a section's box StackPanel, child 0 is the row Border, child 1 the snippet list
            // and child 2 the task list. Child 3 is an ItemsControl whose first visual child is
            // the subsection list. Every lookup below depends on these indexes.
            if (DataContext.ToString().Contains("SectionModel")) {
                foreach (object o in proj_section_frame.Items) {
                    DependencyObject sectionRow = proj_section_frame.ItemContainerGenerator.ContainerFromItem(o);
                    StackPanel section_box_frame = VisualTreeHelper.GetChild(sectionRow, 0) as StackPanel;
                    Border section_row_frame = VisualTreeHelper.GetChild(section_box_frame, 0) as Border;
                    // A match on the top-level section returns at once. Otherwise its subsections
                    // are checked before the loop moves on to the next section.
                    if ((section_row_frame.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID) {
                        return section_row_frame;
                    } else {
                        ItemsControl section_subsection_frame = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(section_box_frame, 3) as ItemsControl, 0) as ItemsControl;
                        foreach (object o2 in section_subsection_frame.Items) {
                            DependencyObject subsection_row = section_subsection_frame.ItemContainerGenerator.ContainerFromItem(o2);
                            StackPanel subsection_box_frame = VisualTreeHelper.GetChild(subsection_row, 0) as StackPanel;
                            Border subsection_row_frame = VisualTreeHelper.GetChild(subsection_box_frame, 0) as Border;
                            if ((subsection_row_frame.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID) {
                                return subsection_row_frame;
                            }
                        }
                    }
                }
            }
            // Tasks are searched in each section's task list first, then in the task lists of that
            // section's subsections.
            if (DataContext.ToString().Contains("TaskModel")) {
                foreach (object o2 in proj_section_frame.Items) {
                    DependencyObject sectionRow = proj_section_frame.ItemContainerGenerator.ContainerFromItem(o2);
                    StackPanel section_box_frame = VisualTreeHelper.GetChild(sectionRow, 0) as StackPanel;
                    ItemsControl section_task_frame = VisualTreeHelper.GetChild(section_box_frame, 2) as ItemsControl;
                    foreach (object o3 in section_task_frame.Items) {
                        DependencyObject taskRow = section_task_frame.ItemContainerGenerator.ContainerFromItem(o3);
                        StackPanel task_box_frame = VisualTreeHelper.GetChild(taskRow, 0) as StackPanel;
                        Border task_row_frame = VisualTreeHelper.GetChild(task_box_frame, 0) as Border;
                        if ((task_row_frame.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID) {
                            return task_row_frame;
                        }
                    }
                    ItemsControl section_subsection_frame = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(section_box_frame, 3) as ItemsControl, 0) as ItemsControl;
                    foreach (object o4 in section_subsection_frame.Items) {
                        DependencyObject subsection_row = section_subsection_frame.ItemContainerGenerator.ContainerFromItem(o4);
                        StackPanel subsection_box_frame = VisualTreeHelper.GetChild(subsection_row, 0) as StackPanel;
                        ItemsControl subsection_task_frame = VisualTreeHelper.GetChild(subsection_box_frame, 2) as ItemsControl;
                        foreach (object o5 in subsection_task_frame.Items) {
                            DependencyObject subsection_task_row = subsection_task_frame.ItemContainerGenerator.ContainerFromItem(o5);
                            StackPanel subsection_task_box_frame = VisualTreeHelper.GetChild(subsection_task_row, 0) as StackPanel;
                            Border subsection_task_row_frame = VisualTreeHelper.GetChild(subsection_task_box_frame, 0) as Border;
                            if ((subsection_task_row_frame.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID) {
                                return subsection_task_row_frame;
                            }
                        }
                    }
                }
            }
            // Snippets are searched only in the snippets or review tab, in this order: the
            // section's own snippets, snippets under its tasks, then for each subsection its
            // snippets followed by snippets under its tasks. Inside a task's box, child 1 is the
            // snippet list.
            if (inSnippetsTab|| inReviewTab) {
                if (DataContext.ToString().Contains("SnippetModel")) {
                    foreach (object o2 in proj_section_frame.Items) {
                        DependencyObject sectionRow = proj_section_frame.ItemContainerGenerator.ContainerFromItem(o2);
                        StackPanel section_box_frame = VisualTreeHelper.GetChild(sectionRow, 0) as StackPanel;
                        ItemsControl section_snippet_frame = VisualTreeHelper.GetChild(section_box_frame, 1) as ItemsControl;
                        ItemsControl section_task_frame = VisualTreeHelper.GetChild(section_box_frame, 2) as ItemsControl;
                        foreach (object o3 in section_snippet_frame.Items) {
                            DependencyObject snippetRow = section_snippet_frame.ItemContainerGenerator.ContainerFromItem(o3);
                            StackPanel snippet_box_frame = VisualTreeHelper.GetChild(snippetRow, 0) as StackPanel;
                            Border snippet_row_frame = VisualTreeHelper.GetChild(snippet_box_frame, 0) as Border;
                            if ((snippet_row_frame.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID) {
                                return snippet_row_frame;
                            }
                        }
                        foreach (object o3 in section_task_frame.Items) {
                            DependencyObject taskRow = section_task_frame.ItemContainerGenerator.ContainerFromItem(o3);
                            StackPanel task_box_frame = VisualTreeHelper.GetChild(taskRow, 0) as StackPanel;
                            ItemsControl task_snippet_frame = VisualTreeHelper.GetChild(task_box_frame, 1) as ItemsControl;
                            foreach (object o4 in task_snippet_frame.Items) {
                                DependencyObject snippetRow = task_snippet_frame.ItemContainerGenerator.ContainerFromItem(o4);
                                StackPanel snippet_box_frame = VisualTreeHelper.GetChild(snippetRow, 0) as StackPanel;
                                Border snippet_row_frame = VisualTreeHelper.GetChild(snippet_box_frame, 0) as Border;
                                if ((snippet_row_frame.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID) {
                                    return snippet_row_frame;
                                }
                            }
                        }
                        ItemsControl section_subsection_frame = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(section_box_frame, 3) as ItemsControl, 0) as ItemsControl;
                        foreach (object o4 in section_subsection_frame.Items) {
                            DependencyObject subsection_row = section_subsection_frame.ItemContainerGenerator.ContainerFromItem(o4);
                            StackPanel subsection_box_frame = VisualTreeHelper.GetChild(subsection_row, 0) as StackPanel;
                            ItemsControl subsection_snippet_frame = VisualTreeHelper.GetChild(subsection_box_frame, 1) as ItemsControl;
                            ItemsControl subsection_task_frame = VisualTreeHelper.GetChild(subsection_box_frame, 2) as ItemsControl;
                            foreach (object o5 in subsection_snippet_frame.Items) {
                                DependencyObject snippetRow = subsection_snippet_frame.ItemContainerGenerator.ContainerFromItem(o5);
                                StackPanel snippet_box_frame = VisualTreeHelper.GetChild(snippetRow, 0) as StackPanel;
                                Border snippet_row_frame = VisualTreeHelper.GetChild(snippet_box_frame, 0) as Border;
                                if ((snippet_row_frame.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID) {
                                    return snippet_row_frame;
                                }
                            }
                            foreach (object o5 in subsection_task_frame.Items) {
                                DependencyObject subsection_task_row = subsection_task_frame.ItemContainerGenerator.ContainerFromItem(o5);
                                StackPanel subsection_task_box_frame = VisualTreeHelper.GetChild(subsection_task_row, 0) as StackPanel;
                                ItemsControl subsection_task_snippet_frame = VisualTreeHelper.GetChild(subsection_task_box_frame, 1) as ItemsControl;
                                foreach (object o6 in subsection_task_snippet_frame.Items) {
                                    DependencyObject snippetRow = subsection_task_snippet_frame.ItemContainerGenerator.ContainerFromItem(o6);
                                    StackPanel snippet_box_frame = VisualTreeHelper.GetChild(snippetRow, 0) as StackPanel;
                                    Border snippet_row_frame = VisualTreeHelper.GetChild(snippet_box_frame, 0) as Border;
                                    if ((snippet_row_frame.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID) {
                                        return snippet_row_frame;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no ID matched, or when the DataContext is none of the searched kinds.
            return null;
        }
        /// <summary>
        /// Collects the rows nested under a section or task, in display order, as row Borders ready
        /// for highlightRow. For a section this is its snippets (only in the snippets or review
        /// tab), then each task followed by that task's own children, then each subsection followed
        /// by its children. A task yields its snippets in those two tabs and nothing otherwise. Any
        /// other row yields an empty list.
        /// </summary>
        public List<FrameworkElement> getChildRows(FrameworkElement row) {
            List<FrameworkElement> childRows = new List<FrameworkElement>();
            if (row.DataContext.ToString().Contains("SectionModel")) {
                // The row Border's logical parent is the box StackPanel that also holds the child
                // lists at indexes 1, 2 and 3.
                StackPanel rowFrame = LogicalTreeHelper.GetParent(row) as StackPanel;
                ItemsControl rowQuestionsFrame = VisualTreeHelper.GetChild(rowFrame, 1) as ItemsControl;
                ItemsControl rowTasksFrame = VisualTreeHelper.GetChild(rowFrame, 2) as ItemsControl;
                ItemsControl rowSubSectionFrame = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(rowFrame, 3) as ItemsControl, 0) as ItemsControl;

                if(inSnippetsTab || inReviewTab) {
                    foreach (object o2 in rowQuestionsFrame.Items) {
                        // Each item container's first visual child is a StackPanel whose child 0
                        // is the row Border itself.
                        Border child = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(rowQuestionsFrame.ItemContainerGenerator.ContainerFromItem(o2), 0) as StackPanel, 0) as Border;
                        childRows.Add(child as FrameworkElement);
                    }
                }

                foreach (object o2 in rowTasksFrame.Items) {
                    Border child = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(rowTasksFrame.ItemContainerGenerator.ContainerFromItem(o2), 0) as StackPanel, 0) as Border;
                    childRows.Add(child as FrameworkElement);
                    // Recursing on each child adds that child's descendants right after it, which
                    // brings in the snippets of nested tasks.
                    childRows.AddRange(getChildRows(child));
                }

                foreach (object o2 in rowSubSectionFrame.Items) {
                    Border child = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(rowSubSectionFrame.ItemContainerGenerator.ContainerFromItem(o2), 0) as StackPanel, 0) as Border;
                    childRows.Add(child as FrameworkElement);
                    // Subsections recurse the same way, so their snippets, tasks and the tasks'
                    // snippets follow each subsection row.
                    childRows.AddRange(getChildRows(child));
                }
                return childRows;
            }
            if (row.DataContext.ToString().Contains("TaskModel")) {
                // For a task, child 1 of its box StackPanel is its snippet list.
                ItemsControl rowFrame = VisualTreeHelper.GetChild(LogicalTreeHelper.GetParent(row) as StackPanel, 1) as ItemsControl;
                if(inSnippetsTab || inReviewTab) {
                    foreach (object o2 in rowFrame.Items) {
                        Border child = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(rowFrame.ItemContainerGenerator.ContainerFromItem(o2), 0) as StackPanel, 0) as Border;
                        childRows.Add(child as FrameworkElement);
                    }
                }
                return childRows;
            }
            // Snippet rows have no child rows, so both this branch and the fallback return an
            // empty list.
            if (inSnippetsTab || inReviewTab) {
                if (row.DataContext.ToString().Contains("SnippetModel")) {
                    return new List<FrameworkElement> { };
                }
            }
            return new List<FrameworkElement> { };
        }
        /// <summary>
        /// After a drop in the snippets tab, works out which section the dropped item belongs to,
        /// makes the dropped item the selected row and refreshes the snippet panel. droppedRow is
        /// cleared at the end, so later calls do nothing until another drop sets it. Outside the
        /// snippets tab, droppedRow is left as it is.
        /// </summary>
        public void updateRowHighlighting() {
            if (inSnippetsTab) {
                if (droppedRow != null) {
                    object beforeChange = null;
                    object afterChange = null;
                    // For a dropped section, a project parent means the section is itself
                    // top-level, so afterChange is the section. A section parent makes afterChange
                    // that parent.
                    if (droppedRow.ToString().Contains("SectionModel")) {
                        beforeChange = (droppedRow as SectionModel).getParent(ProjectProperty);
                        if(beforeChange != null) {
                            if (beforeChange.ToString().Contains("ProjectDataModel")) {
                                afterChange = (droppedRow as SectionModel);
                            }
                            if (beforeChange.ToString().Contains("SectionModel")) {
                                afterChange = beforeChange;
                            }
                        }
                    }
                    // For a dropped task, afterChange is its parent section when that section is
                    // top-level. Otherwise the parent's own parent is checked in the same way as
                    // for a dropped section.
                    if (droppedRow.ToString().Contains("TaskModel")) {
                        SectionModel parentSection = (droppedRow as TaskModel).getParentSection(ProjectProperty);
                        beforeChange = parentSection;
                        if(parentSection != null) {
                            if (ProjectProperty.Sections.Contains(parentSection)) {
                                afterChange = parentSection;
                            } else {
                                SectionModel grandparentSection = (beforeChange as SectionModel).getParent(ProjectProperty) as SectionModel;
                                if (grandparentSection.ToString().Contains("ProjectDataModel")) {
                                    afterChange = (beforeChange as SectionModel);
                                }
                                if (grandparentSection.ToString().Contains("SectionModel")) {
                                    afterChange = grandparentSection;
                                }
                            }
                        }
                    }
                    // For a dropped snippet, the parent may be a section or a task. In either case
                    // the resolution climbs to the enclosing section in the same way as for
                    // sections and tasks above.
                    if (droppedRow.ToString().Contains("SnippetModel")) {
                        beforeChange = (droppedRow as SnippetModel).getParent();
                        if (beforeChange != null) {
                            if (beforeChange.ToString().Contains("SectionModel")) {
                                if (!ProjectProperty.Sections.Contains(beforeChange as SectionModel)) {
                                    object grandparentSection = (beforeChange as SectionModel).getParent(ProjectProperty);
                                    if (grandparentSection.ToString().Contains("ProjectDataModel")) {
                                        afterChange = (beforeChange as SectionModel);
                                    }
                                    if (grandparentSection.ToString().Contains("SectionModel")) {
                                        afterChange = grandparentSection;
                                    }
                                } else {
                                    afterChange = beforeChange;
                                }
                            }
                            if (beforeChange.ToString().Contains("TaskModel")) {
                                SectionModel parentSection = (beforeChange as TaskModel).getParentSection(ProjectProperty);
                                if (ProjectProperty.Sections.Contains(parentSection)) {
                                    afterChange = parentSection;
                                } else {
                                    SectionModel grandparentSection = parentSection.getParent(ProjectProperty) as SectionModel;
                                    if (grandparentSection.ToString().Contains("ProjectDataModel")) {
                                        afterChange = parentSection;
                                    }
                                    if (grandparentSection.ToString().Contains("SectionModel")) {
                                        afterChange = grandparentSection;
                                    }
                                }
                            }
                        }
                    }
                    // changeValue is set when the resolved section is the data behind the row
                    // currently stored in highlightedSection.
                    bool changeValue = false;
                    if (highlightedSection != null) {
                        if (afterChange == highlightedSection.DataContext) {
                            changeValue = true;
                        }
                    }
                    // selectedRow is set before updateSnippetPanel runs. highlightRow also reads
                    // selectedRow to give the selected row the Text_Selected brush.
                    selectedRow = droppedRow;
                    updateSnippetPanel();
                    droppedRow = null;
                }
            }
        }
    }
}
