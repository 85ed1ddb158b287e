/*
 * Paints coloured borders on the rows of a nested project tree (top-level sections, nested
 * subsections, tasks and snippets) shown in ProjectItemControl, and clears them again. getRow
 * walks the visual tree by fixed child indices to find the Border shown for a model object, and
 * getChildRows gathers the Borders of a row's descendants the same way. highlightRow paints one
 * row, and optionally its descendants, and records each painted row in prevHighlightedRows;
 * removeHighlighting resets every recorded row and empties that list, so the two must be used as a
 * pair. The kind of a row is chosen by whether the string from its DataContext's ToString contains
 * a model type name, and a section counts as top-level only if it is in
 * Globals.ProjectData.Sections. Snippet rows are found and painted only while inSnippetsTab or
 * inReviewTab is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using System.Windows.Threading;
using WritingHelper.Models;

namespace WritingHelper.Views
{
  public partial class TableStructureControl : UserControl
  {
    // When a NestedSubsection is loaded, it is added to the list and hidden if nested subsections are disabled
    private void NestedSubsection_Loaded(object sender, RoutedEventArgs e)
    {
      // The element is kept in nestedSubsectionsList so it can be reached again later; if the
      // NestedSubsections flag is already off, it is collapsed as soon as it loads.
      nestedSubsectionsList.Add(sender as FrameworkElement);
      if (!NestedSubsections)
      {
        (sender as FrameworkElement).Visibility = Visibility.Collapsed;
      }
    }

    // Adds a new Section to the project
    private void AddNewSection(object sender, RoutedEventArgs e)
    {
      // Each new section gets this fixed name and the next colour from getNewColour, stored as the
      // colour's string form.
      SectionModel section = new SectionModel
      {
        Name = "My first Section",
        Colour = Globals.ProjectData.getNewColour().ToString(),
      };

      Globals.ProjectData.Sections.Add(section);
    }

    // Selects the third section and highlights it once everything has been loaded
    private void ProjectItemControl_Loaded(object sender, RoutedEventArgs e)
    {
      // The guard is needed because Sections[2] is read: with two sections or fewer, nothing is
      // selected and nothing is highlighted.
      if (Globals.ProjectData.Sections.Count > 2)
      {
        selectedRow = Globals.ProjectData.Sections[2];
        // Existing highlights are not cleared first, so they stay alongside the new one.
        highlightOnlySelectedRow();
      }
    }

    // Will highlight the selected row on initial load only
    private void Snippet_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // initialHighlight makes this one-shot: only the first size change highlights, and later
      // resizes leave the highlighting alone.
      if (!initialHighlight)
      {
        highlightSelectedRow();
        initialHighlight = true;
      }
    }

    // Will highlight only the seleected row
    public void highlightOnlySelectedRow()
    {
      // getRow returns null when the row has no generated container or cannot be found, so
      // highlighting is skipped in those cases.
      if (isSelectedRowValid())
      {
        FrameworkElement selectedFrameworkElement = getRow(selectedRow);

        if (selectedFrameworkElement != null)
        {
          // The colour is passed as a string, but highlightRow paints the selected row with the
          // Text_Selected brush directly, so this string only reaches the row's descendants.
          highlightRow(selectedFrameworkElement, false, (Application.Current.Resources["Text_Selected"] as SolidColorBrush).Color.ToString());
        }
      }
    }

    // Will highlight only the selected row in the project structure/moving table
    public void highlightSelectedRow()
    {
      // in Snippets Tab
      if (isSelectedRowValid() && inSnippetsTab)
      {

        FrameworkElement selectedFrameworkElement = getRow(selectedRow);

        if (selectedFrameworkElement != null)
        {
          // In the snippets tab, earlier highlighting is cleared first, so the selected row ends
          // up as the only highlighted row.
          removeHighlighting();
          highlightRow(selectedFrameworkElement, false, (Application.Current.Resources["Text_Selected"] as SolidColorBrush).Color.ToString());
        }
      }

      // In Project Structure/Moving Tab
      if (isSelectedRowValid() && !inSnippetsTab)
      {
        // Outside the snippets tab nothing is cleared, so a parent highlight drawn by
        // highlightParent stays visible around the selected row.
        FrameworkElement selectedFrameworkElement = getRow(selectedRow);

        if (selectedFrameworkElement != null)
        {
          highlightRow(selectedFrameworkElement, false, (Application.Current.Resources["Text_Selected"] as SolidColorBrush).Color.ToString());
        }
      }
    }

    // Will highlight the selected row's parent (to show its location in the project structure)
    public void highlightParent(FrameworkElement row)
    {
      // Every branch first clears all highlighting, then paints the row's owning section and
      // everything under it grey, with descendants included. The selected row keeps the
      // Text_Selected brush.
      if (row != null)
      {
        // Remove previous highlighting
        removeHighlighting();

        // The if and else branches below do the same thing, so a section row is painted itself
        // whether it is top-level or nested.
        if (row.DataContext.ToString().Contains("SectionModel"))
        {
          SectionModel section = row.DataContext as SectionModel;
          if (Globals.ProjectData.Sections.Contains(section))
          {
            highlightRow(row, true, "Gray");
            highlightedSection = row;
          }
          else
          {
            highlightRow(row, true, "Gray");
            highlightedSection = row;
          }
        }

        // For a task, the section returned by getParentSection is looked up with getRow and
        // painted. highlightedSection takes whatever getRow returned, null included.
        if (row.DataContext.ToString().Contains("TaskModel"))
        {
          SectionModel section = (row.DataContext as TaskModel).getParentSection() as SectionModel;

          if (Globals.ProjectData.Sections.Contains(section))
          {
            FrameworkElement element = getRow(section);
            if (element != null)
              highlightRow(element, true, "Gray");
            highlightedSection = element;
          }
          else
          {
            FrameworkElement element = getRow(section);
            if (element != null)
              highlightRow(element, true, "Gray");
            highlightedSection = element;
          }
        }

        // in Snippet Tab when Row is a Snippet
        if (inSnippetsTab && row.DataContext.ToString().Contains("SnippetModel"))
        {
          // Gets Snippet's parent
          object obj = (row.DataContext as SnippetModel).getParent();
          // A snippet's parent can be a section or a task. A task parent is followed up to its
          // section, so both cases paint a section row.
          if (obj.ToString().Contains("SectionModel"))
          {

            SectionModel section = obj as SectionModel;
            if (Globals.ProjectData.Sections.Contains(section))
            {
              FrameworkElement element = getRow(section);
              highlightRow(element, true, "Gray");
              highlightedSection = element;
            }
            else
            {
              FrameworkElement element = getRow(section);
              highlightRow(element, true, "Gray");
              highlightedSection = element;
            }
          }
          if (obj.ToString().Contains("TaskModel"))
          {
            // Example: for a snippet in task T under section S, obj is T, section becomes S,
            // getRow(S) finds S's Border, and highlightRow paints S, its tasks, their snippets and
            // its nested subsections grey.
            SectionModel section = (obj as TaskModel).getParentSection() as SectionModel;


            if (Globals.ProjectData.Sections.Contains(section))
            {
              FrameworkElement element = getRow(section);
              highlightRow(element, true, "Gray");
              highlightedSection = element;
            }
            else
            {
              FrameworkElement element = getRow(section);
              highlightRow(element, true, "Gray");
              highlightedSection = element;
            }
          }
        }
      }
    }

    // Will remove any selected rows and highlighted rows (without changing the selectedRow)
    public void removeHighlighting()
    {
      // Clears the border state of every row in prevHighlightedRows, then empties the list.
      highlightedSection = null;
      // Each recorded row is reset by the same rules highlightRow used to paint it. Every touched
      // border gets the RowShadowBackground brush and a 1.5 bottom-only edge.
      foreach (FrameworkElement row in prevHighlightedRows)
      {

        // Highlight StackPanel children
        if (row.DataContext.ToString().Contains("SectionModel") && Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
        {
          // For a top-level section, every child border of the row's StackPanel is reset, index 0
          // included, matching highlightRow, which paints index 0 for such rows.
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

            stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["RowShadowBackground"];
            stackBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
          }
        }

        // For nested sections, tasks and snippets, child 0 is skipped here, just as highlightRow
        // never paints child 0 of these rows.
        if (row.DataContext.ToString().Contains("SectionModel") && !Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
        {
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;
            if (i != 0)
            {
              stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["RowShadowBackground"];
              stackBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
            }
          }
        }

        if (row.DataContext.ToString().Contains("TaskModel"))
        {
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

            if (i != 0)
            {
              stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["RowShadowBackground"];
              stackBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
            }
          }
        }

        // Snippet rows are reset only while one of the two tabs is set. If neither flag is set,
        // recorded snippet rows keep their colours but are still dropped by the Clear below.
        if (inSnippetsTab || inReviewTab)
        {
          if (row.DataContext.ToString().Contains("SnippetModel"))
          {
            StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
            {
              Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

              if (i != 0)
              {
                stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["RowShadowBackground"];
                stackBorder.BorderThickness = new Thickness(0, 0, 0, 1.5);
              }
            }
          }
        }
      }
      // Emptying the list means a later call resets only rows highlighted after this point.
      prevHighlightedRows.Clear();
    }

    // Will highlight the border de-pending on the type of row 
    private void highlightRow(FrameworkElement row, bool highlightChildRows, string Colour)
    {
      // isSection
      if (row.DataContext.ToString().Contains("SectionModel") && Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
      {
        // Highlight StackPanel children
        if (highlightChildRows)
        {
          // getChildRows already returns all descendants, and each one is painted here with
          // highlightChildRows true, so deeper rows can be painted and recorded more than once.
          // removeHighlighting resets each entry, so a repeat is simply reset again.
          List<FrameworkElement> list = getChildRows(row);

          foreach (FrameworkElement childRow in list)
          {
            highlightRow(childRow, true, Colour);
          }
        }

        // The Border's first visual child is the StackPanel holding the row's cell borders. Each
        // cell gets a top and bottom edge, so together they outline the row as one box.
        StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
        {
          Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

          // The check compares references, so only the selectedRow object itself gets the
          // Text_Selected brush, and every other row gets the passed colour.
          if (row.DataContext != selectedRow)
          {
            // BrushConverter accepts named colours such as "Gray" as well as the "#AARRGGBB" text
            // produced by Color.ToString.
            stackBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString(Colour);

          }
          else
          {
            stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["Text_Selected"];
          }
          stackBorder.BorderThickness = new Thickness(0, 2, 0, 2);

          if (i == 0)
            stackBorder.BorderThickness = new Thickness(2, 2, 0, 2);

          // Example: with 5 cells, cell 0 gets the left edge and cell 3 gets the right edge, while
          // cell 4 keeps only top and bottom.
          if (i == VisualTreeHelper.GetChildrenCount(stk) - 2)
            stackBorder.BorderThickness = new Thickness(0, 2, 2, 2);
        }

        prevHighlightedRows.Add(row);
      }

      // isSection
      if (row.DataContext.ToString().Contains("SectionModel") && !Globals.ProjectData.Sections.Contains(row.DataContext as SectionModel))
      {
        // Highlight StackPanel children
        if (highlightChildRows)
        {
          // A nested section is painted like a top-level one, except that cell 0 is left untouched
          // and the left edge moves to cell 1.
          List<FrameworkElement> list = getChildRows(row);

          foreach (FrameworkElement childRow in list)
          {
            highlightRow(childRow, true, Colour);
          }
        }

        {
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

            if (i != 0)
            {
              if (row.DataContext != selectedRow)
              {
                stackBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString(Colour);

              }
              else
              {
                stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["Text_Selected"];

              }
              stackBorder.BorderThickness = new Thickness(0, 2, 0, 2);
            }

            // These thickness checks sit outside the i != 0 test, so with exactly 2 cells, count -
            // 2 is 0 and cell 0 still gets a right-edge thickness, though no new brush.
            if (i == 1)
              stackBorder.BorderThickness = new Thickness(2, 2, 0, 2);

            if (i == VisualTreeHelper.GetChildrenCount(stk) - 2)
              stackBorder.BorderThickness = new Thickness(0, 2, 2, 2);
          }

          prevHighlightedRows.Add(row);
        }
      }

      // isTask
      if (row.DataContext.ToString().Contains("TaskModel"))
      {
        // Highlight StackPanel children
        if (highlightChildRows)
        {
          List<FrameworkElement> list = getChildRows(row);

          foreach (FrameworkElement childRow in list)
          {
            highlightRow(childRow, true, Colour);
          }
        }

        {
          // Task rows skip cell 0 too, but the right edge goes on the last cell. For example, with
          // 4 cells: cell 0 is untouched, cell 1 is left, cell 2 is middle and cell 3 is right.
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

            if (i != 0)
            {
              if (row.DataContext != selectedRow)
              {
                stackBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString(Colour);

              }
              else
              {
                stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["Text_Selected"];

              }
              stackBorder.BorderThickness = new Thickness(0, 2, 0, 2);
            }

            if (i == 1)
              stackBorder.BorderThickness = new Thickness(2, 2, 0, 2);

            if (i == VisualTreeHelper.GetChildrenCount(stk) - 1)
              stackBorder.BorderThickness = new Thickness(0, 2, 2, 2);
          }

          prevHighlightedRows.Add(row);
        }
      }

      // Snippet rows are painted only in the snippets or review tab and have no descendants to
      // paint, so highlightChildRows has no effect for them.
      if (inSnippetsTab || inReviewTab)
      {
        // isSnippet
        if (row.DataContext.ToString().Contains("SnippetModel"))
        {
          StackPanel stk = VisualTreeHelper.GetChild((row as Border), 0) as StackPanel;
          for (int i = 0; i < VisualTreeHelper.GetChildrenCount(stk); i++)
          {
            Border stackBorder = VisualTreeHelper.GetChild(stk, i) as Border;

            if (i != 0)
            {
              if (row.DataContext != selectedRow)
              {
                stackBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString(Colour);

              }
              else
              {
                stackBorder.BorderBrush = (SolidColorBrush)Application.Current.Resources["Text_Selected"];

              }
              stackBorder.BorderThickness = new Thickness(0, 2, 0, 2);
            }

            if (i == 1)
              stackBorder.BorderThickness = new Thickness(2, 2, 0, 2);

            if (i == VisualTreeHelper.GetChildrenCount(stk) - 1)
              stackBorder.BorderThickness = new Thickness(0, 2, 2, 2);
          }

          // Recording the row is what lets removeHighlighting undo this paint later.
          prevHighlightedRows.Add(row);
        }
      }
    }

    // Gets the displayed content (Border) of a row from a supplied DataContext
    public FrameworkElement getRow(object DataContext)
    {
      // Exits function if the DataContext is NULL
      if (DataContext == null)
        return null;

      // UpdateLayout forces containers to be generated, so ContainerFromItem can return containers
      // for items added since the last layout pass instead of null.
      ProjectItemControl.UpdateLayout();

      // Only the first item of ProjectItemControl is searched. If its container does not exist
      // yet, the row cannot be found and null is returned.
      DependencyObject obj = ProjectItemControl.ItemContainerGenerator.ContainerFromItem(ProjectItemControl.Items[0]); // Gets ProjectItemControl's first container
      if (obj == null)
        return null;

      // Child 2 of this container's StackPanel is the list of top-level sections. Each section
      // container's StackPanel then holds the row Border at 0, a snippet list at 1, a task list at
      // 2, and at 3 an ItemsControl whose first child lists nested subsections.
      ItemsControl element = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(obj, 0) as StackPanel, 2) as ItemsControl; // Gets the ItemsControl at index 2 of the container's StackPanel

      if (DataContext.ToString().Contains("SectionModel"))
      {
        // Searches through project structure until it reaches the right element (section)
        foreach (var project in element.Items)
        {
          StackPanel projectControllerItemControl = VisualTreeHelper.GetChild(element.ItemContainerGenerator.ContainerFromItem(project), 0) as StackPanel;

          Border section = VisualTreeHelper.GetChild(projectControllerItemControl, 0) as Border;

          // Rows are matched by ID, not by reference, so a different model instance with the same
          // SectionID still finds its row.
          if ((section.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID)
            return section;

          // Only one nesting level is searched: nested subsections of each top-level section, not
          // subsections below them.
          var test = VisualTreeHelper.GetChild(projectControllerItemControl, 3) as ItemsControl;
          ItemsControl testItemsControl = VisualTreeHelper.GetChild(test, 0) as ItemsControl;
          foreach (var testitem in testItemsControl.Items)
          {
            Border testBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(testItemsControl.ItemContainerGenerator.ContainerFromItem(testitem), 0) as StackPanel, 0) as Border;

            if ((testBorder.DataContext as SectionModel).SectionID == (DataContext as SectionModel).SectionID)
              return testBorder;
          }
        }
      }

      if (DataContext.ToString().Contains("TaskModel"))
      {
        // Searches through project structure until it reaches the right element (task)
        foreach (var project in element.Items)
        {
          StackPanel projectControllerItemControl = VisualTreeHelper.GetChild(element.ItemContainerGenerator.ContainerFromItem(project), 0) as StackPanel;

          // Tasks are looked for first in each top-level section's own task list at index 2.
          ItemsControl taskItemControl = VisualTreeHelper.GetChild(projectControllerItemControl, 2) as ItemsControl;

          foreach (var taskController in taskItemControl.Items)
          {
            Border task = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(taskItemControl.ItemContainerGenerator.ContainerFromItem(taskController), 0) as StackPanel, 0) as Border;
            if ((task.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID)
              return task;
          }

          var test = VisualTreeHelper.GetChild(projectControllerItemControl, 3) as ItemsControl;
          ItemsControl testItemsControl = VisualTreeHelper.GetChild(test, 0) as ItemsControl;
          {
            foreach (var testitem in testItemsControl.Items)
            {
              // A nested subsection's StackPanel keeps its tasks at index 2, as a top-level
              // section does.
              ItemsControl testitemsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(testItemsControl.ItemContainerGenerator.ContainerFromItem(testitem), 0) as StackPanel, 2) as ItemsControl;
              foreach (var testititem in testitemsControl.Items)
              {
                Border testBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(testitemsControl.ItemContainerGenerator.ContainerFromItem(testititem), 0) as StackPanel, 0) as Border;

                if ((testBorder.DataContext as TaskModel).TaskID == (DataContext as TaskModel).TaskID)
                  return testBorder;
              }
            }
          }
        }
      }

      // Outside these two tabs, snippet rows are never searched, so a SnippetModel yields null.
      if (inSnippetsTab || inReviewTab)
      {
        if (DataContext.ToString().Contains("SnippetModel"))
        {
          // Searches through project structure until it reaches the right element (snippet) 
          foreach (var project in element.Items)
          {
            StackPanel projectControllerItemControl = VisualTreeHelper.GetChild(element.ItemContainerGenerator.ContainerFromItem(project), 0) as StackPanel;

            // For each top-level section, snippets are searched in four places in order: directly
            // in the section, in its tasks, directly in its nested subsections, then in the tasks
            // of those subsections. The first ID match wins.
            ItemsControl snippetsDirectlyInSectionItemControl = VisualTreeHelper.GetChild(projectControllerItemControl, 1) as ItemsControl;
            ItemsControl nestedStructureItemControl = VisualTreeHelper.GetChild(projectControllerItemControl, 2) as ItemsControl;

            foreach (var section in snippetsDirectlyInSectionItemControl.Items)
            {
              Border snippet = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(snippetsDirectlyInSectionItemControl.ItemContainerGenerator.ContainerFromItem(section), 0) as StackPanel, 0) as Border;
              if ((snippet.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                return snippet;
            }

            // Each task container's StackPanel holds the task's snippets at index 1.
            foreach (var section in nestedStructureItemControl.Items)
            {
              ItemsControl snippetsInTaskItemControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(nestedStructureItemControl.ItemContainerGenerator.ContainerFromItem(section), 0) as StackPanel, 1) as ItemsControl;

              foreach (var taskController in snippetsInTaskItemControl.Items)
              {
                Border snippet = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(snippetsInTaskItemControl.ItemContainerGenerator.ContainerFromItem(taskController), 0) as StackPanel, 0) as Border;
                if ((snippet.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                  return snippet;
              }
            }

            var test = VisualTreeHelper.GetChild(projectControllerItemControl, 3) as ItemsControl;
            ItemsControl testItemsControl = VisualTreeHelper.GetChild(test, 0) as ItemsControl;
            foreach (var testitem in testItemsControl.Items)
            {
              StackPanel nestedsubsection = VisualTreeHelper.GetChild(testItemsControl.ItemContainerGenerator.ContainerFromItem(testitem), 0) as StackPanel;

              // In a nested subsection, index 1 is searched for snippets and index 2 for tasks,
              // whose snippets sit again at index 1.
              ItemsControl testitemsControl = VisualTreeHelper.GetChild(nestedsubsection, 1) as ItemsControl;
              ItemsControl subsectioninnestedsubsectionItemControl = VisualTreeHelper.GetChild(nestedsubsection, 2) as ItemsControl;

              foreach (var snippet in testitemsControl.Items)
              {
                Border testBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(testitemsControl.ItemContainerGenerator.ContainerFromItem(snippet), 0) as StackPanel, 0) as Border;

                if ((testBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                  return testBorder;
              }

              foreach (var section in subsectioninnestedsubsectionItemControl.Items)
              {
                ItemsControl itemsControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(subsectioninnestedsubsectionItemControl.ItemContainerGenerator.ContainerFromItem(section), 0) as StackPanel, 1) as ItemsControl;

                foreach (var taskinsub in itemsControl.Items)
                {
                  Border testBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(itemsControl.ItemContainerGenerator.ContainerFromItem(taskinsub), 0) as StackPanel, 0) as Border;

                  if ((testBorder.DataContext as SnippetModel).SnippetID == (DataContext as SnippetModel).SnippetID)
                    return testBorder;
                }
              }
            }
          }
        }
      }

      // This point is reached for an unknown model type or when no ID matched.
      return null;
    }

    // Gets all the rows of a DataContext's children 
    public List<FrameworkElement> getChildRows(FrameworkElement row)
    {
      List<FrameworkElement> list = new List<FrameworkElement>();


      if (row.DataContext.ToString().Contains("SectionModel"))
      {
        // The row Border is child 0 of its container's StackPanel, so its logical parent gives the
        // panel whose other children hold the row's descendants.
        StackPanel stk = LogicalTreeHelper.GetParent(row) as StackPanel;

        // These indices follow the same section layout that getRow walks.
        ItemsControl snippetsDirectlyInSectionItemControl = VisualTreeHelper.GetChild(stk, 1) as ItemsControl;
        ItemsControl taskItemControl = VisualTreeHelper.GetChild(stk, 2) as ItemsControl;
        ItemsControl nestedSubsectionItemControl = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(stk, 3) as ItemsControl, 0) as ItemsControl;

        if (inSnippetsTab || inReviewTab)
        {
          foreach (var snippetController in snippetsDirectlyInSectionItemControl.Items)
          {
            Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(snippetsDirectlyInSectionItemControl.ItemContainerGenerator.ContainerFromItem(snippetController), 0) as StackPanel, 0) as Border;

            list.Add(snippetBorder);
          }
        }

        // The list is built depth first: snippets first (tabs only), then each task followed by
        // its snippets, then each nested subsection followed by its own descendants.
        foreach (var taskController in taskItemControl.Items)
        {
          Border taskBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(taskItemControl.ItemContainerGenerator.ContainerFromItem(taskController), 0) as StackPanel, 0) as Border;

          list.Add(taskBorder);

          // The recursive call returns snippet Borders only in the two tabs and an empty list
          // otherwise.
          list.AddRange(getChildRows(taskBorder));
        }

        foreach (var nestedSubsection in nestedSubsectionItemControl.Items)
        {
          Border nestedSubsectionBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(nestedSubsectionItemControl.ItemContainerGenerator.ContainerFromItem(nestedSubsection), 0) as StackPanel, 0) as Border;

          list.Add(nestedSubsectionBorder);

          // Recursion walks each nested subsection with the section rules, so its tasks and
          // snippets are included after it.
          list.AddRange(getChildRows(nestedSubsectionBorder));
        }

        return list;
      }

      if (row.DataContext.ToString().Contains("TaskModel"))
      {
        StackPanel stk = LogicalTreeHelper.GetParent(row) as StackPanel;
        // A task's snippets sit at index 1 of its StackPanel. Outside the two tabs a task has no
        // child rows, so an empty list is returned.
        ItemsControl itemsControl = VisualTreeHelper.GetChild(stk, 1) as ItemsControl;

        if (inSnippetsTab || inReviewTab)
        {
          foreach (var snippetController in itemsControl.Items)
          {
            Border snippetBorder = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(itemsControl.ItemContainerGenerator.ContainerFromItem(snippetController), 0) as StackPanel, 0) as Border;

            list.Add(snippetBorder);
          }
        }

        return list;
      }

      if (inSnippetsTab || inReviewTab)
      {
        if (row.DataContext.ToString().Contains("SnippetModel"))
        {
          return new List<FrameworkElement>();
        }
      }

      // Snippets and unrecognised rows have no children, so a new empty list is returned and
      // callers can always iterate the result.
      return new List<FrameworkElement>(); ;
    }
  }
}
