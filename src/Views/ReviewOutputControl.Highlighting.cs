/*
 * Highlights the group of rows in the review output that belongs to one top-level section, and
 * later undoes it. highlightParent works out which top-level section in
 * Globals.ProjectData.Sections owns the clicked row's item, finds that section's row with getRow,
 * and passes it to highlightRow. highlightRow recurses through getChildRows and adds every row it
 * styles to prevHighlightedRows. removeHighlighting reads that shared list, puts back the default
 * borders and then empties it, so it has to run before each new highlight. Rows are found by fixed
 * child positions in the item templates, and an item's kind is judged by whether its ToString text
 * contains a model type name. isSelectedRowValid and the selectedRow property decide whether the
 * current selection still points into the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WritingHelper.Models;
using System.Windows.Controls;
using WritingHelper.Views;
using Newtonsoft.Json;
using Microsoft.Win32;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ReviewOutputControl.xaml
    /// </summary>
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// Gives a null row no effect. Otherwise it goes up from the row's item to a top-level
        /// section and highlights that section's row together with every descendant row, storing
        /// that row in highlightedSection. A section goes up at most one getParent step. A task
        /// first uses getParentSection and may then go up one more step. A snippet first takes its
        /// parent, which may be a section or a task. For example, a snippet under a task in a child
        /// section resolves snippet → task → child section → that section's parent.
        /// </summary>
        public void highlightParent(FrameworkElement row)
        {
            if (row == null)
            {
                return;
            }
            // Runs first so the borders from the previous selection are reset and
            // prevHighlightedRows is emptied before new rows are added to it.
            removeHighlighting();
            // The three kind checks are separate ifs, each matched by searching the item's
            // ToString text for a model name, not by a type test.
            if (row.DataContext.ToString().Contains("SectionModel"))
            {
                SectionModel section = row.DataContext as SectionModel;
                // Being in the top-level list means the clicked row is already the row to
                // highlight, so it is styled directly and no lookup is needed.
                if (Globals.ProjectData.Sections.Contains(section))
                {
                    highlightRow(row);
                    highlightedSection = row;
                }
                else
                {
                    // A section that is not top-level is treated as a child section, and its
                    // getParent result is taken to be the top-level section.
                    SectionModel parent = section.getParent() as SectionModel;
                    FrameworkElement ParentRow = getRow(parent);
                    highlightRow(ParentRow);
                    highlightedSection = ParentRow;
                }
            }
            if (row.DataContext.ToString().Contains("TaskModel"))
            {
                // A task's section may itself be nested. The top-level check below decides whether
                // one more getParent step is needed.
                SectionModel parent = (row.DataContext as TaskModel).getParentSection();
                if (Globals.ProjectData.Sections.Contains(parent))
                {
                    FrameworkElement ParentRow = getRow(parent);
                    highlightRow(ParentRow);
                    highlightedSection = ParentRow;
                }
                else
                {
                    // The task's section is nested, so its parent is used, and that parent is
                    // again assumed to be top-level.
                    parent = parent.getParent() as SectionModel;
                    FrameworkElement ParentRow = getRow(parent);
                    highlightRow(ParentRow);
                    highlightedSection = ParentRow;

                }
            }
            if (row.DataContext.ToString().Contains("SnippetModel"))
            {
                // getParent returns object here, so the parent's kind is decided by its ToString
                // text in the same way as the row's own item.
                object parent = (row.DataContext as SnippetModel).getParent();
                if (parent.ToString().Contains("SectionModel"))
                {
                    SectionModel section = parent as SectionModel;
                    if (Globals.ProjectData.Sections.Contains(section))
                    {
                        FrameworkElement ParentRow = getRow(section);
                        highlightRow(ParentRow);
                        highlightedSection = ParentRow;
                    }
                    else
                    {
                        SectionModel grandParent = section.getParent() as SectionModel;
                        FrameworkElement ParentRow = getRow(grandParent);
                        highlightRow(ParentRow);
                        highlightedSection = ParentRow;
                    }
                }
                // A snippet held by a task goes through the task's section, then up one more level
                // if that section is nested.
                if (parent.ToString().Contains("TaskModel"))
                {
                    SectionModel section = (parent as TaskModel).getParentSection();
                    if (Globals.ProjectData.Sections.Contains(section))
                    {
                        FrameworkElement ParentRow = getRow(section);
                        highlightRow(ParentRow);
                        highlightedSection = ParentRow;
                    }
                    else
                    {
                        section = section.getParent() as SectionModel;
                        FrameworkElement ParentRow = getRow(section);
                        highlightRow(ParentRow);
                        highlightedSection = ParentRow;

                    }
                }
            }
        }

        /// <summary>
        /// Resets every row recorded by highlightRow to the default look: a light gray bottom
        /// border of 1.5 with no top or side edges. Top-level section rows have all their cells
        /// reset. For nested sections, tasks and snippets, cell 0 is skipped, matching
        /// highlightRow, which never restyles cell 0 for those rows. Afterwards highlightedSection
        /// is null and the list is empty, so calling it twice in a row has no further effect.
        /// </summary>
        public void removeHighlighting()
        {
            highlightedSection = null;
            foreach (FrameworkElement item in prevHighlightedRows)
            {
                if (item.DataContext.ToString().Contains("SectionModel"))
                {
                    if (Globals.ProjectData.Sections.Contains(item.DataContext as SectionModel))
                    {
                        // A row is a Border whose first visual child is a StackPanel of cell
                        // Borders, and each cell's edges are set one by one.
                        StackPanel stack = VisualTreeHelper.GetChild(item as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                        {
                            Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                            child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
                            child.BorderThickness = new Thickness(0, 0, 0, 1.5);
                        }
                    }
                    if (!Globals.ProjectData.Sections.Contains(item.DataContext as SectionModel))
                    {
                        StackPanel stack = VisualTreeHelper.GetChild(item as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                        {
                            Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                            // Cell 0 of a nested section row keeps whatever styling it had,
                            // because highlighting never changed it.
                            if (i != 0)
                            {
                                child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
                                child.BorderThickness = new Thickness(0, 0, 0, 1.5);
                            }
                        }
                    }
                }
                if (item.DataContext.ToString().Contains("TaskModel"))
                {
                    StackPanel stack = VisualTreeHelper.GetChild(item as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                    {
                        Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                        if (i != 0)
                        {
                            child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
                            child.BorderThickness = new Thickness(0, 0, 0, 1.5);
                        }
                    }
                }
                if (item.DataContext.ToString().Contains("SnippetModel"))
                {
                    StackPanel stack = VisualTreeHelper.GetChild(item as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                    {
                        Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                        if (i != 0)
                        {
                            child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
                            child.BorderThickness = new Thickness(0, 0, 0, 1.5);
                        }
                    }
                }
            }
            // Clearing here keeps rows from being reset again on the next call, and stops rows
            // whose containers have since been discarded from being reached.
            prevHighlightedRows.Clear();
        }

        /// <summary>
        /// Styles a row and all its descendants with gray borders so that they look like one framed
        /// block. Descendants are styled first through getChildRows, then the row itself. Every
        /// styled row is added to prevHighlightedRows. The right edge goes on the cell at count-2
        /// for sections and count-1 for tasks and snippets. Example task row with 4 cells: cell 0
        /// unchanged, cell 1 (2,2,0,2), cell 2 (0,2,0,2), cell 3 (0,2,2,2).
        /// </summary>
        private void highlightRow(FrameworkElement row)
        {
            if (row.DataContext.ToString().Contains("SectionModel"))
            {
                // Top-level section row: every cell turns gray. Example with 5 cells: cell 0
                // (2,2,0,2), cells 1–2 (0,2,0,2), cell 3 (0,2,2,2), cell 4 (0,2,0,2), so the frame
                // closes one cell before the end.
                if (Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
                {
                    // Recursing before styling the row puts descendants into prevHighlightedRows
                    // ahead of their parent. removeHighlighting resets all of them whatever their
                    // order.
                    List<FrameworkElement> childRows = getChildRows(row);
                    foreach (FrameworkElement child in childRows)
                    {
                        highlightRow(child);
                    }
                    StackPanel stack = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                    {
                        Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                        child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Gray");
                        child.BorderThickness = new Thickness(0, 2, 0, 2);
                        if (i == 0)
                        {
                            child.BorderThickness = new Thickness(2, 2, 0, 2);
                        }
                        if (i == VisualTreeHelper.GetChildrenCount(stack) - 2)
                        {
                            child.BorderThickness = new Thickness(0, 2, 2, 2);
                        }
                    }
                    // Recorded so that removeHighlighting can find and reset this row later.
                    prevHighlightedRows.Add(row);
                }
                // Nested section row: cell 0 is left as it is, so the left edge of the frame goes
                // on cell 1 and the right edge on cell count-2.
                if (!Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
                {
                    List<FrameworkElement> childRows = getChildRows(row);
                    foreach (FrameworkElement child in childRows)
                    {
                        highlightRow(child);
                    }
                    {
                        StackPanel stack = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                        {
                            Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                            if (i != 0)
                            {
                                child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Gray");
                                child.BorderThickness = new Thickness(0, 2, 0, 2);
                            }
                            // Runs after the general case, so cell 1 ends up with a left edge. In
                            // a row where cell 1 is also the right-edge cell, the later check
                            // below wins.
                            if (i == 1)
                            {
                                child.BorderThickness = new Thickness(2, 2, 0, 2);
                            }
                            if (i == VisualTreeHelper.GetChildrenCount(stack) - 2)
                            {
                                child.BorderThickness = new Thickness(0, 2, 2, 2);
                            }
                        }
                        prevHighlightedRows.Add(row);
                    }
                }
                
                
            }
            // For a task, getChildRows returns only its snippet rows, so this recursion goes one
            // level deep.
            if (row.DataContext.ToString().Contains("TaskModel"))
            {
                List<FrameworkElement> childRows = getChildRows(row);
                foreach (FrameworkElement child in childRows)
                {
                    highlightRow(child);
                }
                {
                    StackPanel stack = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                    for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                    {
                        Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                        if (i != 0)
                        {
                            child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Gray");
                            child.BorderThickness = new Thickness(0, 2, 0, 2);
                        }
                        if (i == 1)
                        {
                            child.BorderThickness = new Thickness(2, 2, 0, 2);
                        }
                        // Unlike section rows, tasks and snippets close the frame on the last cell
                        // (count-1). With 2 cells, cell 1 ends as (0,2,2,2) because this check
                        // runs last.
                        if (i == VisualTreeHelper.GetChildrenCount(stack) - 1)
                        {
                            child.BorderThickness = new Thickness(0, 2, 2, 2);
                        }
                    }
                    prevHighlightedRows.Add(row);
                }
            }
            // Snippets have no child rows, so only the row's own cells are styled.
            if (row.DataContext.ToString().Contains("SnippetModel"))
            {
                StackPanel stack = VisualTreeHelper.GetChild(row as Border, 0) as StackPanel;
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stack); i++)
                {
                    Border child = VisualTreeHelper.GetChild(stack, i) as Border;
                    if (i != 0)
                    {
                        child.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Gray");
                        child.BorderThickness = new Thickness(0, 2, 0, 2);
                    }
                    if (i == 1)
                    {
                        child.BorderThickness = new Thickness(2, 2, 0, 2);
                    }
                    if (i == VisualTreeHelper.GetChildrenCount(stack) - 1)
                    {
                        child.BorderThickness = new Thickness(0, 2, 2, 2);
                    }
                }
                prevHighlightedRows.Add(row);
            }
        }

        /// <summary>
        /// Finds the visual row (title Border) shown for a model object by walking the templated
        /// tree at fixed child positions and comparing IDs, not references. Only top-level sections
        /// and one level of child sections are searched. Returns null for null input or when
        /// nothing matches.
        /// </summary>
        public FrameworkElement getRow(object DataContext)
        {
            if (DataContext == null)
            {
                return null;
            }
            // Forces a layout pass so that item containers exist before ContainerFromItem and
            // VisualTreeHelper are used on them.
            this.UpdateLayout();
            // The section list is the ItemsControl at position 1 inside the StackPanel of the
            // container for ProjectItemControl's first item, so only Items[0] is searched. An
            // empty ProjectItemControl makes this indexing throw.
            ItemsControl resultControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(ProjectItemControl.ItemContainerGenerator.ContainerFromItem(ProjectItemControl.Items[0]), 0) as StackPanel, 1) as ItemsControl;
            // In each section's StackPanel, position 0 is the title row, 1 the snippets, 2 the
            // tasks and 3 the child sections.
            if (DataContext.ToString().Contains("SectionModel"))
            {
                foreach (object resultChild in resultControl.Items)
                {
                    StackPanel stack = VisualTreeHelper.GetChild(resultControl.ItemContainerGenerator.ContainerFromItem(resultChild), 0) as StackPanel;
                    //Title
                    Border titleBorder = VisualTreeHelper.GetChild(stack, 0) as Border;
                    // Sections are matched by SectionID, so a different instance with the same ID
                    // still finds the row.
                    if ((titleBorder.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID)
                    {
                        return titleBorder;
                    }
                    //Child Sections
                    ItemsControl child1 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(stack, 3) as ItemsControl, 0) as ItemsControl;
                    // Child sections sit in an outer ItemsControl at position 3, and its first
                    // visual child is the inner ItemsControl enumerated here. Each child's row is
                    // position 0 of its container's StackPanel.
                    foreach (object child1Child in child1.Items)
                    {
                        Border child1Border = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(child1.ItemContainerGenerator.ContainerFromItem(child1Child), 0) as StackPanel, 0) as Border;
                        if ((child1Border.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID)
                        {
                            return child1Border;
                        }
                    }
                }
            }
            // Tasks are searched at position 2 of each top-level section and then of each of its
            // child sections, matched by TaskID.
            if (DataContext.ToString().Contains("TaskModel"))
            {
                foreach (object resultChild in resultControl.Items)
                {
                    StackPanel stack = VisualTreeHelper.GetChild(resultControl.ItemContainerGenerator.ContainerFromItem(resultChild), 0) as StackPanel;
                    //Tasks
                    ItemsControl tasks = VisualTreeHelper.GetChild(stack, 2) as ItemsControl;
                    foreach (object task in tasks.Items)
                    {
                        Border taskBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(tasks.ItemContainerGenerator.ContainerFromItem(task), 0) as StackPanel, 0) as Border;
                        if ((taskBorder.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID)
                        {
                            return taskBorder;
                        }
                    }
                    //Child Sections
                    ItemsControl childSections = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(stack, 3) as ItemsControl, 0) as ItemsControl;
                    foreach (object childSection in childSections.Items)
                    {
                        ItemsControl childSection_tasks = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(childSections.ItemContainerGenerator.ContainerFromItem(childSection), 0) as StackPanel, 2) as ItemsControl;
                        foreach (object childSection_task in childSection_tasks.Items)
                        {
                            Border taskBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(childSection_tasks.ItemContainerGenerator.ContainerFromItem(childSection_task), 0) as StackPanel, 0) as Border;
                            if ((taskBorder.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID)
                            {
                                return taskBorder;
                            }
                        }
                    }
                }
            }
            // Snippets may sit directly under a section (position 1) or inside a task. Both places
            // are searched for each top-level section and each child section, matched by
            // SnippetID.
            if (DataContext.ToString().Contains("SnippetModel"))
            {
                foreach (object resultChild in resultControl.Items)
                {
                    StackPanel stack = VisualTreeHelper.GetChild(resultControl.ItemContainerGenerator.ContainerFromItem(resultChild), 0) as StackPanel;
                    //Snippets and tasks
                    ItemsControl snippetSection = VisualTreeHelper.GetChild(stack, 1) as ItemsControl;
                    ItemsControl innerTasks = VisualTreeHelper.GetChild(stack, 2) as ItemsControl;
                    foreach (object snippet in snippetSection.Items)
                    {
                        Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(snippetSection.ItemContainerGenerator.ContainerFromItem(snippet), 0) as StackPanel, 0) as Border;
                        if ((snippetBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                        {
                            return snippetBorder;
                        }
                    }
                    foreach (object task in innerTasks.Items)
                    {
                        // In a task's container StackPanel, position 0 is the task row and
                        // position 1 is the ItemsControl of its snippets.
                        ItemsControl taskIitem = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(innerTasks.ItemContainerGenerator.ContainerFromItem(task), 0) as StackPanel, 1) as ItemsControl;
                        foreach (object taskSs in taskIitem.Items)
                        {
                            Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(taskIitem.ItemContainerGenerator.ContainerFromItem(taskSs), 0) as StackPanel, 0) as Border;
                            if ((snippetBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                            {
                                return snippetBorder;
                            }
                        }
                    }
                    //Child Sections
                    ItemsControl childSections = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(stack, 3) as ItemsControl, 0) as ItemsControl;
                    foreach (object childSection in childSections.Items)
                    {
                        StackPanel child = VisualTreeHelper.GetChild(childSections.ItemContainerGenerator.ContainerFromItem(childSection), 0) as StackPanel;
                        ItemsControl child_snips = VisualTreeHelper.GetChild(child, 1) as ItemsControl;
                        ItemsControl child_tasks = VisualTreeHelper.GetChild(child, 2) as ItemsControl;
                        foreach (object child_snip in child_snips.Items)
                        {
                            Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(child_snips.ItemContainerGenerator.ContainerFromItem(child_snip), 0) as StackPanel, 0) as Border;
                            if ((snippetBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                            {
                                return snippetBorder;
                            }
                        }
                        foreach (object child_task in child_tasks.Items)
                        {
                            ItemsControl childtaskIItem = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(child_tasks.ItemContainerGenerator.ContainerFromItem(child_task), 0) as StackPanel, 1) as ItemsControl;
                            foreach (object childtaskSs in childtaskIItem.Items)
                            {
                                Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(childtaskIItem.ItemContainerGenerator.ContainerFromItem(childtaskSs), 0) as StackPanel, 0) as Border;
                                if ((snippetBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                                {
                                    return snippetBorder;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no kind matched or the ID was not found at any searched level.
            return null;
        }
        /// <summary>
        /// Collects the row Borders below a row. For a section: its snippets, then each task
        /// followed by that task's snippets, then each child section followed by all of its
        /// descendants. For a task: its snippets. For a snippet or any other item: an empty list.
        /// </summary>
        public List<FrameworkElement> getChildRows(FrameworkElement row)
        {
            List<FrameworkElement> rows = new List<FrameworkElement>();
            if (row.DataContext.ToString().Contains("SectionModel"))
            {
                // The row's logical parent is the section's StackPanel, which also holds the
                // snippet, task and child-section lists at positions 1–3.
                StackPanel stack = LogicalTreeHelper.GetParent(row) as StackPanel;
                //Snippet
                ItemsControl Control = VisualTreeHelper.GetChild(stack, 1) as ItemsControl;
                foreach (object child in Control.Items)
                {
                    Border childBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Control.ItemContainerGenerator.ContainerFromItem(child), 0) as StackPanel, 0) as Border;
                    rows.Add(childBorder);
                }

                //Tasks
                ItemsControl Control2 = VisualTreeHelper.GetChild(stack, 2) as ItemsControl;
                foreach (object child in Control2.Items)
                {
                    Border childBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Control2.ItemContainerGenerator.ContainerFromItem(child), 0) as StackPanel, 0) as Border;
                    rows.Add(childBorder);
                    // Recursing on the task row adds its snippet rows straight after the task.
                    rows.AddRange(getChildRows(childBorder));
                }

                //Child Sections
                ItemsControl control3 = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(stack, 3) as ItemsControl, 0) as ItemsControl;
                foreach (object child in control3.Items)
                {
                    Border childBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(control3.ItemContainerGenerator.ContainerFromItem(child), 0) as StackPanel, 0) as Border;
                    rows.Add(childBorder);
                    // Recursing here lets the list reach child sections nested at any depth
                    // present in the tree.
                    rows.AddRange(getChildRows(childBorder));
                }


                return rows;
            }
            if (row.DataContext.ToString().Contains("TaskModel"))
            {
                // A task's StackPanel holds its snippets at position 1, the same layout getRow
                // relies on.
                StackPanel stack = LogicalTreeHelper.GetParent(row) as StackPanel;
                ItemsControl Control = VisualTreeHelper.GetChild(stack, 1) as ItemsControl;
                foreach (object child in Control.Items)
                {
                    Border childBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(Control.ItemContainerGenerator.ContainerFromItem(child), 0) as StackPanel, 0) as Border;
                    rows.Add(childBorder);
                }
                return rows;
            }
            if (row.DataContext.ToString().Contains("SnippetModel"))
            {
                return new List<FrameworkElement>();
            }
            return new List<FrameworkElement>();
        }

        /// <summary>
        /// Returns true when selectedRow still points into the project data, compared with ==.
        /// Sections count at the top level and one level down. Tasks count only if not Completed,
        /// at the same two levels. Snippets count when held by a section or task at those levels,
        /// except in the sections at positions 0 and 1. In every other case the selection is
        /// cleared and false is returned.
        /// </summary>
        public bool isSelectedRowValid()
        {
            if (selectedRow == null)
            {
                return false;
            }
            //Section
            if (selectedRow.ToString().Contains("SectionModel"))
            {
                foreach (SectionModel Section in Globals.ProjectData.Sections)
                {
                    if (Section == selectedRow as SectionModel)
                    {
                        return true;
                    }
                    foreach (SectionModel childSection in Section.ChildSections)
                    {
                        if (childSection == selectedRow as SectionModel)
                        {
                            return true;
                        }
                    }
                }
            }
            if (selectedRow.ToString().Contains("TaskModel"))
            {
                // A completed task is treated as invalid even though it is still in the project,
                // so it falls through and clears the selection.
                if (!(selectedRow as TaskModel).Completed)
                {
                    foreach (SectionModel Section in Globals.ProjectData.Sections)
                    {
                        foreach (TaskModel task in Section.Tasks)
                        {
                            if (task == selectedRow as TaskModel)
                            {
                                return true;
                            }
                        }
                        foreach (SectionModel childSection in Section.ChildSections)
                        {
                            foreach (TaskModel task in childSection.Tasks)
                            {
                                if (task == selectedRow as TaskModel)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            if (selectedRow.ToString().Contains("SnippetModel"))
            {
                foreach (SectionModel Section in Globals.ProjectData.Sections)
                {
                    // Snippets in the first two sections are never accepted. For example, a
                    // snippet in the section at index 1 gives false and clears selectedRow.
                    if (Globals.ProjectData.Sections.IndexOf(Section) != 0 && Globals.ProjectData.Sections.IndexOf(Section) != 1)//skip the first two sections
                    {
                        foreach (SnippetModel snippet in Section.Snippets)
                        {
                            if (snippet == selectedRow as SnippetModel)
                            {
                                return true;
                            }
                        }

                        foreach (TaskModel task in Section.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                if (snippet == selectedRow as SnippetModel)
                                {
                                    return true;
                                }
                            }
                        }

                        foreach (SectionModel childSection in Section.ChildSections)
                        {
                            foreach (SnippetModel snippet in childSection.Snippets)
                            {
                                if (snippet == selectedRow as SnippetModel)
                                {
                                    return true;
                                }
                            }
                            foreach (TaskModel task in childSection.Tasks)
                            {
                                foreach (SnippetModel snippet in task.Snippets)
                                {
                                    if (snippet == selectedRow as SnippetModel)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Clearing through the property rather than the field also runs
            // setAvaliableMenuButtons, so the menu reflects that nothing is selected.
            selectedRow = null;
            return false;
        }

        /// <summary>
        /// Wraps the SelectedRow field. Every assignment, including null, calls
        /// setAvaliableMenuButtons so that the available actions follow the selection.
        /// </summary>
        public object selectedRow { 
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
        /// Walks up the visual tree from this control until it reaches an element whose ToString
        /// text contains "ReviewTabControl". Returns null if the root is passed without a match, or
        /// if the matching element is not actually a ReviewTabControl.
        /// </summary>
        private ReviewTabControl getParentTab()
        {
            DependencyObject Parent = this;
            while (Parent != null && !Parent.ToString().Contains("ReviewTabControl"))
            {
                Parent = VisualTreeHelper.GetParent(Parent);
            }
            return Parent as ReviewTabControl;
        }
        
    }
}
