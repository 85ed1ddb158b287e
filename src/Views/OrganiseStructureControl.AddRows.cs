/*
 * Builds new sections, subsections and custom snippets next to a chosen row of the structure view,
 * and starts row drags when the mouse moves. Each Add method takes the row element and the exact
 * string "Top" or "Bottom". It picks the branch by the type name found in the row's DataContext
 * (task, section or snippet) and rewires the collections under ProjectProperty, usually by moving
 * the items that follow the chosen point into the new item. It then makes the new item the
 * selected and dropped row and refreshes highlighting and menu buttons; the section methods also
 * focus the new name box. The methods share droppedRow, selectedRow, clickedTextBox, draggedRow
 * and hitDisabled, and a non-null clickedTextBox stops Row_MouseMove from starting a drag.
 */
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using static WritingHelper.MainWindow;
using System.Windows.Threading;
using WritingHelper.Models;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using static WritingHelper.Views.ImportStructureControl;
using WritingHelper.Views;
using System.Windows.Controls;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
    {
        /// <summary>
        /// Splits the structure at the given row and inserts a new top-level section into
        /// ProjectProperty.Sections. With "Top" the row itself moves into the new section; with
        /// "Bottom" the row stays and only what follows it moves. Rows inside a subsection still
        /// produce a top-level section, placed right after the top-level section that contains the
        /// row.
        /// </summary>
        public void AddSection(UIElement row, string position)
        {
            // Only the two exact, case-sensitive strings pass; anything else throws before the
            // model is touched.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            else
            {
                // A null row is ignored: nothing is created, selected or focused.
                if (row != null)
                {
                    //Updates ProjectProperty.Sections.

                    //This new section inherits information from the row.
                    SectionModel newSection = new() { Name = "New Section" };
                    // Asks the ImportStructureControl three logical parents above @this for an
                    // unused colour. Each step is an as-cast, so if the control is nested
                    // differently the chain yields null and this line throws.
                    newSection.Colour = (LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(@this) as FrameworkElement) as FrameworkElement) as ImportStructureControl).getUnusedColour(true).ToString();
                    // The row kind is matched on the text of DataContext.ToString(). The three
                    // kind checks below are separate ifs, and each assigns its own sourceRow.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                    {
                        // In this branch the row is a task, so the split happens inside the
                        // section that owns the task.
                        TaskModel sourceRow = (row as FrameworkElement).DataContext as TaskModel;
                        // parentSection may be a top-level section or a subsection at any depth.
                        SectionModel parentSection = sourceRow.getParentSection(ProjectProperty);
                        // nullSection is the top-level section after which the new section will be
                        // inserted.
                        SectionModel nullSection = parentSection;

                        // For a subsection, the first entry of the path from getPathToSection is
                        // taken as its top-level anchor.
                        if (!ProjectProperty.Sections.Contains(parentSection))
                        {
                            nullSection = getPathToSection(parentSection.SectionID.ToString())[0];
                        }


                        //Move lower rows into new section;
                        for (int i = parentSection.Tasks.IndexOf(sourceRow) + 1; i < parentSection.Tasks.Count; i++)
                        {
                            // Copies every task after sourceRow into the new section. For tasks
                            // [A,B,C,D] with sourceRow B, C and D are copied.
                            newSection.Tasks.Add(parentSection.Tasks[i]);
                        }
                        // The count is taken before any removal, so the loop runs over the
                        // original length while the list shrinks.
                        int count = parentSection.Tasks.Count;
                        for (int i = 0; i < count; i++)
                        {
                            // Only iterations past sourceRow's index remove anything, so exactly
                            // count minus index minus one items go.
                            if (i > parentSection.Tasks.IndexOf(sourceRow))
                            {
                                // Each pass removes the slot right after sourceRow, and later
                                // items shift into it. For [A,B,C,D] with B at index 1: i=2
                                // removes C, i=3 removes D, leaving [A,B].
                                parentSection.Tasks.Remove(parentSection.Tasks[parentSection.Tasks.IndexOf(sourceRow) + 1]);
                            }
                        }

                        // getParent yields a SectionModel when parentSection is a subsection, or a
                        // ProjectDataModel when it is top-level.
                        object sectionParent = parentSection.getParent(ProjectProperty);
                        // For a subsection, the sibling subsections after parentSection move under
                        // the new section.
                        if (sectionParent.ToString().Contains("SectionModel"))
                        {
                            SectionModel section = sectionParent as SectionModel;
                            //Move lower rows into new section
                            for (int i = section.ChildSections.IndexOf(parentSection) + 1; i < section.ChildSections.Count; i++)
                            {
                                // Each moved sibling and all its descendants take the new
                                // section's colour.
                                SectionModel childSection = section.ChildSections[i];
                                childSection.Colour = newSection.Colour;
                                foreach (SectionModel innerChildsection in childSection.getDescendants(childSection))
                                {
                                    innerChildsection.Colour = newSection.Colour;
                                }
                                // The sibling is appended to the new section's children in its
                                // original order.
                                newSection.ChildSections.Add(childSection);
                            }
                            // Same shrinking-list removal as for tasks: the siblings after
                            // parentSection are deleted from its parent's list.
                            count = section.ChildSections.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > section.ChildSections.IndexOf(parentSection))
                                {
                                    section.ChildSections.Remove(section.ChildSections[section.ChildSections.IndexOf(parentSection) + 1]);
                                }
                            }
                        }
                        // For a top-level section, all of its subsections go to the new section.
                        if (sectionParent.ToString().Contains("ProjectDataModel"))
                        {
                            // The collection object itself is handed over and the old section gets
                            // a fresh empty one. Only direct children are recoloured in this loop.
                            newSection.ChildSections = nullSection.ChildSections;
                            nullSection.ChildSections = new ObservableCollection<SectionModel>();
                            foreach (SectionModel childSection in newSection.ChildSections)
                            {
                                childSection.Colour = newSection.Colour;
                            }
                        }
                        // Bottom keeps the task in place but hands its snippets to the new
                        // section.
                        if (position == "Bottom")
                        {
                            // The snippet collection is moved by reference, and the task receives
                            // a new empty collection.
                            newSection.Snippets = sourceRow.Snippets;
                            sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                        }
                        if (position == "Top")
                        {
                            // Top moves the task, with its snippets, to the head of the new
                            // section's tasks and removes it from the old section.
                            newSection.Tasks.Insert(0, sourceRow);
                            parentSection.Tasks.Remove(sourceRow);
                        }

                        // Places the new section directly after nullSection. The else branch
                        // covers the case where nullSection is last, and Add appends there.
                        if (ProjectProperty.Sections.IndexOf(nullSection) != ProjectProperty.Sections.Count - 1)
                        {
                            ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(nullSection) + 1, newSection);
                        }
                        else
                        {
                            ProjectProperty.Sections.Add(newSection);
                        }
                    }

                    // In this branch the row is a section or subsection header.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                    {
                        // Membership in ProjectProperty.Sections tells a top-level section from a
                        // subsection.
                        SectionModel sourceRow = (row as FrameworkElement).DataContext as SectionModel;
                        if (ProjectProperty.Sections.Contains(sourceRow))
                        {
                            if (position == "Top")
                            {
                                // Both branches insert at sourceRow's current index, so the empty
                                // new section always lands directly above sourceRow, including
                                // when that index is 2.
                                if (ProjectProperty.Sections.IndexOf(sourceRow) != 2)
                                {
                                    ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(sourceRow), newSection);
                                }
                                else
                                {
                                    ProjectProperty.Sections.Insert(2, newSection);
                                }
                            }

                            if (position == "Bottom")
                            {
                                // Bottom moves everything under sourceRow into the new section:
                                // snippets, tasks and subsections. sourceRow is left as an empty
                                // header, with fresh empty collections.
                                newSection.Snippets = sourceRow.Snippets;
                                sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                                newSection.Tasks = sourceRow.Tasks;
                                sourceRow.Tasks = new ObservableCollection<TaskModel>();
                                newSection.ChildSections = sourceRow.ChildSections;
                                sourceRow.ChildSections = new ObservableCollection<SectionModel>();
                                // Moved subsections and all their descendants adopt the new
                                // section's colour.
                                foreach (SectionModel childSection in newSection.ChildSections)
                                {
                                    childSection.Colour = newSection.Colour;
                                    foreach (SectionModel innerChildsection in childSection.getDescendants(childSection))
                                    {
                                        innerChildsection.Colour = newSection.Colour;
                                    }
                                }


                                // Inserts right after sourceRow, or appends when sourceRow is
                                // last.
                                if (ProjectProperty.Sections.IndexOf(sourceRow) != ProjectProperty.Sections.Count - 1)
                                {
                                    ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(sourceRow) + 1, newSection);
                                }
                                else
                                {
                                    ProjectProperty.Sections.Add(newSection);
                                }
                            }
                        }
                        else
                        {
                            //Subsection has been called with section.

                            SectionModel nullSection = sourceRow.getParent(ProjectProperty) as SectionModel;
                            // topSection is the first entry of the path to the subsection. The new
                            // section is placed after it, not next to the subsection.
                            SectionModel topSection = getPathToSection(sourceRow.SectionID.ToString())[0];

                            //Move lower rows into new section

                            for (int i = nullSection.ChildSections.IndexOf(sourceRow) + 1; i < nullSection.ChildSections.Count; i++)
                            {
                                // Later sibling subsections under the same parent move into the
                                // new section, recoloured with their descendants.
                                SectionModel childSection = nullSection.ChildSections[i];
                                childSection.Colour = newSection.Colour;
                                foreach (SectionModel innerChildsection in childSection.getDescendants(childSection))
                                {
                                    innerChildsection.Colour = newSection.Colour;
                                }
                                newSection.ChildSections.Add(childSection);
                            }
                            // Removes those siblings from the parent using the same fixed-count
                            // loop. Each pass deletes the entry right after sourceRow.
                            int count = nullSection.ChildSections.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > nullSection.ChildSections.IndexOf(sourceRow))
                                {
                                    nullSection.ChildSections.Remove(nullSection.ChildSections[nullSection.ChildSections.IndexOf(sourceRow) + 1]);
                                }
                            }

                            // Bottom hands the subsection's snippets and tasks to the new section,
                            // while its own child subsections stay with it.
                            if (position == "Bottom")
                            {
                                newSection.Snippets = sourceRow.Snippets;
                                sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                                newSection.Tasks = sourceRow.Tasks;
                                sourceRow.Tasks = new ObservableCollection<TaskModel>();
                            }
                            if (position == "Top")
                            {
                                // Top moves the subsection itself to the front of the new
                                // section's children, recoloured with its descendants. It then
                                // leaves its old parent.
                                sourceRow.Colour = newSection.Colour;
                                foreach (SectionModel innerChildsection in sourceRow.getDescendants(sourceRow))
                                {
                                    innerChildsection.Colour = newSection.Colour;
                                }
                                newSection.ChildSections.Insert(0, sourceRow);
                                nullSection.ChildSections.Remove(sourceRow);
                            }

                            // The new section goes directly after the top-level ancestor, or at
                            // the end when that ancestor is last.
                            if (ProjectProperty.Sections.IndexOf(topSection) != ProjectProperty.Sections.Count - 1)
                            {
                                ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(topSection) + 1, newSection);
                            }
                            else
                            {
                                ProjectProperty.Sections.Add(newSection);
                            }
                        }
                    }

                    // In this branch the row is a snippet, whose owner can be a section or a task.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                    {
                        SnippetModel sourceRow = (row as FrameworkElement).DataContext as SnippetModel;
                        // getParent is called without ProjectProperty here and returns the
                        // snippet's owning section or task.
                        object sourceRowParent = sourceRow.getParent();
                        // nullSection stays null if the owner matches neither type. IndexOf(null)
                        // then returns -1 and the new section is inserted at index 0, or added if
                        // Sections is empty.
                        SectionModel nullSection = null;
                        if (sourceRowParent.ToString().Contains("SectionModel"))
                        {
                            //Snippets at ends of sections
                            SectionModel sourceRowParentSection = sourceRowParent as SectionModel;
                            // The anchor is the first entry of the path to the owning section.
                            nullSection = getPathToSection(sourceRowParentSection.SectionID.ToString())[0];

                            for (int i = sourceRowParentSection.Snippets.IndexOf(sourceRow) + 1; i < sourceRowParentSection.Snippets.Count; i++)
                            {
                                // Snippets after sourceRow move to the new section. For [S1,S2,S3]
                                // with sourceRow S1, S2 and S3 move.
                                newSection.Snippets.Add(sourceRowParentSection.Snippets[i]);
                            }
                            // Fixed-count removal; every pass deletes the entry just after
                            // sourceRow until only it and earlier snippets remain.
                            int count = sourceRowParentSection.Snippets.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > sourceRowParentSection.Snippets.IndexOf(sourceRow))
                                {
                                    sourceRowParentSection.Snippets.Remove(sourceRowParentSection.Snippets[sourceRowParentSection.Snippets.IndexOf(sourceRow) + 1]);
                                }
                            }
                            // All tasks of the owning section follow, because they come after its
                            // snippets.
                            newSection.Tasks = sourceRowParentSection.Tasks;
                            sourceRowParentSection.Tasks = new ObservableCollection<TaskModel>();

                            // The owning section's parent decides how its subsections are handled,
                            // as in the task branch.
                            object inOfSourceSection = sourceRowParentSection.getParent(ProjectProperty);
                            if (inOfSourceSection.ToString().Contains("SectionModel"))
                            {
                                SectionModel sectionParent = inOfSourceSection as SectionModel;
                                for (int i = sectionParent.ChildSections.IndexOf(sourceRowParentSection) + 1; i < sectionParent.ChildSections.Count; i++)
                                {
                                    // Later siblings of the owning subsection move under the new
                                    // section, recoloured with their descendants.
                                    SectionModel childSection = sectionParent.ChildSections[i];
                                    childSection.Colour = newSection.Colour;
                                    foreach (SectionModel innerChildsection in childSection.getDescendants(childSection))
                                    {
                                        innerChildsection.Colour = newSection.Colour;
                                    }
                                    newSection.ChildSections.Add(childSection);
                                }
                                // Removes the moved siblings from the parent's list with the same
                                // shrinking-list loop.
                                count = sectionParent.ChildSections.Count;
                                for (int i = 0; i < count; i++)
                                {
                                    if (i > sectionParent.ChildSections.IndexOf(sourceRowParentSection))
                                    {
                                        sectionParent.ChildSections.Remove(sectionParent.ChildSections[sectionParent.ChildSections.IndexOf(sourceRowParentSection) + 1]);
                                    }
                                }
                            }
                            if (inOfSourceSection.ToString().Contains("ProjectDataModel"))
                            {
                                // For a top-level owner, the whole ChildSections collection is
                                // handed over. Everything getDescendants returns for the new
                                // section is recoloured.
                                newSection.ChildSections = sourceRowParentSection.ChildSections;
                                sourceRowParentSection.ChildSections = new ObservableCollection<SectionModel>();
                                foreach (SectionModel childSection in newSection.getDescendants(newSection))
                                {
                                    childSection.Colour = newSection.Colour;
                                }
                            }
                            // Top also moves the snippet itself to the head of the new section's
                            // snippets.
                            if (position == "Top")
                            {
                                newSection.Snippets.Insert(0, sourceRow);
                                sourceRowParentSection.Snippets.Remove(sourceRow);
                            }
                        }

                        // The snippet sits under a task, so both the later snippets of that task
                        // and the later tasks of its section move.
                        if (sourceRowParent.ToString().Contains("TaskModel"))
                        {
                            //Snippets at the end of tasks
                            TaskModel parentTask = sourceRowParent as TaskModel;
                            // sourceSection is the section owning the task; its top-level anchor
                            // comes from the path.
                            SectionModel sourceSection = parentTask.getParentSection(ProjectProperty);
                            nullSection = getPathToSection(sourceSection.SectionID.ToString())[0];

                            for (int i = parentTask.Snippets.IndexOf(sourceRow) + 1; i < parentTask.Snippets.Count; i++)
                            {
                                // Snippets after sourceRow in the task's list go to the new
                                // section first.
                                newSection.Snippets.Add(parentTask.Snippets[i]);
                            }
                            // Removes them from the task with the fixed-count loop.
                            int count = parentTask.Snippets.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > parentTask.Snippets.IndexOf(sourceRow))
                                {
                                    parentTask.Snippets.Remove(parentTask.Snippets[parentTask.Snippets.IndexOf(sourceRow) + 1]);
                                }
                            }

                            for (int i = sourceSection.Tasks.IndexOf(parentTask) + 1; i < sourceSection.Tasks.Count; i++)
                            {
                                // Tasks after parentTask move too. For tasks [T1,T2,T3] with
                                // parentTask T1, T2 and T3 move.
                                newSection.Tasks.Add(sourceSection.Tasks[i]);
                            }
                            // The removal loop leaves parentTask as the last task of
                            // sourceSection.
                            count = sourceSection.Tasks.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > sourceSection.Tasks.IndexOf(parentTask))
                                {
                                    sourceSection.Tasks.Remove(sourceSection.Tasks[sourceSection.Tasks.IndexOf(parentTask) + 1]);
                                }
                            }

                            // Subsection handling matches the section-owner case above.
                            object inOfSourceSection = sourceSection.getParent(ProjectProperty);
                            if (inOfSourceSection.ToString().Contains("SectionModel"))
                            {
                                SectionModel sectionParent = inOfSourceSection as SectionModel;
                                for (int i = sectionParent.ChildSections.IndexOf(sourceSection) + 1; i < sectionParent.ChildSections.Count; i++)
                                {
                                    // Later sibling subsections move under the new section with
                                    // the new colour.
                                    SectionModel childSection = sectionParent.ChildSections[i];
                                    childSection.Colour = newSection.Colour;
                                    foreach (SectionModel innerChildsection in childSection.getDescendants(childSection))
                                    {
                                        innerChildsection.Colour = newSection.Colour;
                                    }
                                    newSection.ChildSections.Add(childSection);
                                }
                                count = sectionParent.ChildSections.Count;
                                for (int i = 0; i < count; i++)
                                {
                                    if (i > sectionParent.ChildSections.IndexOf(sourceSection))
                                    {
                                        sectionParent.ChildSections.Remove(sectionParent.ChildSections[sectionParent.ChildSections.IndexOf(sourceSection) + 1]);
                                    }
                                }
                            }
                            if (inOfSourceSection.ToString().Contains("ProjectDataModel"))
                            {
                                // For a top-level section, all its subsections move by handing
                                // over the collection.
                                newSection.ChildSections = sourceSection.ChildSections;
                                sourceSection.ChildSections = new ObservableCollection<SectionModel>();
                                foreach (SectionModel childSection in newSection.getDescendants(newSection))
                                {
                                    childSection.Colour = newSection.Colour;
                                }
                            }
                            // Top moves the snippet out of the task into the head of the new
                            // section's snippets.
                            if (position == "Top")
                            {
                                newSection.Snippets.Insert(0, sourceRow);
                                parentTask.Snippets.Remove(sourceRow);
                            }
                        }

                        // Inserts the new section after the anchor, or appends when the anchor is
                        // last.
                        if (ProjectProperty.Sections.IndexOf(nullSection) != ProjectProperty.Sections.Count - 1)
                        {
                            ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(nullSection) + 1, newSection);
                        }
                        else
                        {
                            ProjectProperty.Sections.Add(newSection);
                        }

                        // Snippet becomes new section.
                        droppedRow = newSection;
                        // The snippet branch updates selection, highlighting and menu buttons
                        // before the focus lookup. The same calls run again below.
                        selectedRow = newSection;
                        highlightSelectedRow();
                        setAvaliableMenuButtons();
                    }
                    //Sets focus to newly created section.
                    FrameworkElement newRow = getRow(newSection);
                    // getRow gives null for the new section when its row isn't on screen, and
                    // focusing is then skipped.
                    if (newRow != null)
                    {
                        //Row will be null when not in Structured Essay Mode .
                        FrameworkElement textBlockToCheck = findVisualByName(newRow, "SectionNameCell");

                        // The name cell may be missing from the row's visual tree, in which case
                        // nothing is focused.
                        if (textBlockToCheck != null)
                        {
                            // The editable TextBox is the first child of the cell's first child.
                            // If the template differs, the as-cast yields null and the next check
                            // skips focusing.
                            TextBox sectionTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(textBlockToCheck, 0) as FrameworkElement, 0) as TextBox;

                            if (sectionTextBox != null)
                            {
                                // The name box is made focusable before the deferred Focus call
                                // needs it.
                                sectionTextBox.Focusable = true;

                                Action focusAction = () => { sectionTextBox.Focus(); };
                                // Focus is deferred to ApplicationIdle so it runs after work
                                // already queued at higher priority on the dispatcher.
                                this.Dispatcher.BeginInvoke(focusAction, DispatcherPriority.ApplicationIdle);
                                // Selecting the placeholder name lets the user's first keystroke
                                // replace "New Section".
                                sectionTextBox.SelectAll();
                                // The caret is set to black while the name is being edited.
                                sectionTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                                // Recording the box as clickedTextBox makes Row_MouseMove skip
                                // drag starts while the name is edited.
                                clickedTextBox = sectionTextBox;
                            }
                        }
                    }
                    // New Section becomes dropped row.
                    droppedRow = newSection;
                    // The new section becomes the selected and dropped row for highlighting and
                    // menu state.
                    selectedRow = newSection;
                    // Existing highlighting is cleared first, except in the snippets tab.
                    if (!inSnippetsTab)
                    {
                        removeHighlighting();
                    }
                    highlightSelectedRow();
                    setAvaliableMenuButtons();
                }
            }
        }

        /// <summary>
        /// Returns the fixed label "New Subsection"; the result doesn't depend on the section
        /// passed in.
        /// </summary>
        private string getNewSubsectionName(SectionModel parentSection)
        {
            return "New Subsection";
        }

        /// <summary>
        /// Adds a new subsection at the given row, or a sibling subsection when the row belongs to
        /// one, moving the following content into it. It uses the same "Top"/"Bottom" rules and
        /// null handling as AddSection, but it never changes ProjectProperty.Sections.
        /// </summary>
        public void AddSubsection(UIElement row, string position)
        {
            // Positions are validated exactly as in AddSection.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            else
            {
                // A null row returns with no change.
                if (row != null)
                {
                    //Updates ProjectProperty.Sections.

                    //This new section inherits information from the row.
                    SectionModel newSection = new();
                    // For a task row, the new subsection is carved out of the task's section.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                    {
                        //Add section to a task's section.
                        TaskModel sourceRow = (row as FrameworkElement).DataContext as TaskModel;
                        SectionModel sourceSection = sourceRow.getParentSection(ProjectProperty);

                        // The subsection inherits the colour of the section it is cut from, where
                        // AddSection picks an unused colour.
                        newSection.Colour = sourceSection.Colour;
                        //Move lower rows into new section
                        for (int i = sourceSection.Tasks.IndexOf(sourceRow) + 1; i < sourceSection.Tasks.Count; i++)
                        {
                            // Tasks after sourceRow go to the new subsection. For [A,B,C] with
                            // sourceRow A, B and C move.
                            newSection.Tasks.Add(sourceSection.Tasks[i]);
                        }
                        // Fixed-count removal leaves sourceRow as the last task of its section.
                        int count = sourceSection.Tasks.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (i > sourceSection.Tasks.IndexOf(sourceRow))
                            {
                                sourceSection.Tasks.Remove(sourceSection.Tasks[sourceSection.Tasks.IndexOf(sourceRow) + 1]);
                            }
                        }

                        // Bottom keeps the task and hands its snippets to the subsection.
                        if (position == "Bottom")
                        {
                            newSection.Snippets = sourceRow.Snippets;
                            sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                        }
                        // Top moves the task to the head of the new subsection's tasks.
                        if (position == "Top")
                        {
                            newSection.Tasks.Insert(0, sourceRow);
                            sourceSection.Tasks.Remove(sourceRow);
                        }

                        // Under a top-level section, the new subsection becomes that section's
                        // first child.
                        if (ProjectProperty.Sections.Contains(sourceSection))
                        {
                            newSection.Name = getNewSubsectionName(sourceSection);
                            sourceSection.ChildSections.Insert(0, newSection);
                        }
                        else
                        {
                            object parent = sourceSection.getParent(ProjectProperty);
                            if (parent.ToString().Contains("SectionModel"))
                            {
                                SectionModel parentSection = parent as SectionModel;
                                newSection.Name = getNewSubsectionName(parentSection);
                                // Under a subsection, the new one becomes its next sibling, or is
                                // appended when sourceSection is last.
                                if (parentSection.ChildSections.IndexOf(sourceSection) != parentSection.ChildSections.Count - 1)
                                {
                                    parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(sourceSection) + 1, newSection);
                                }
                                else
                                {
                                    parentSection.ChildSections.Add(newSection);
                                }
                            }
                            // With a ProjectDataModel parent, the new subsection becomes the first
                            // child of sourceSection.
                            if (parent.ToString().Contains("ProjectDataModel"))
                            {
                                newSection.Name = getNewSubsectionName(sourceSection);
                                sourceSection.ChildSections.Insert(0, newSection);
                            }
                        }

                    }

                    // For a section row, the placement depends on whether the section is
                    // top-level.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                    {
                        SectionModel sourceRow = (row as FrameworkElement).DataContext as SectionModel;
                        if (ProjectProperty.Sections.Contains(sourceRow))
                        {
                            if (position == "Top")
                            {
                                // Top on a top-level section appends the new subsection to the
                                // previous top-level section's children, using that section's name
                                // source and colour.
                                if (ProjectProperty.Sections.IndexOf(sourceRow) != 2)
                                {
                                    // The previous section is read at index minus one.
                                    SectionModel previousSection = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(sourceRow) - 1];
                                    newSection.Name = getNewSubsectionName(previousSection);
                                    newSection.Colour = previousSection.Colour;
                                    previousSection.ChildSections.Add(newSection);
                                }
                                else
                                {
                                    // At index 2 the method returns at once: nothing is added,
                                    // selected or focused.
                                    return;
                                }
                            }

                            if (position == "Bottom")
                            {
                                // Bottom moves the section's snippets and tasks into a new first
                                // child. The existing subsections stay after it.
                                newSection.Snippets = sourceRow.Snippets;
                                sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                                newSection.Tasks = sourceRow.Tasks;
                                sourceRow.Tasks = new ObservableCollection<TaskModel>();
                                newSection.Name = getNewSubsectionName(sourceRow);
                                newSection.Colour = sourceRow.Colour;
                                sourceRow.ChildSections.Insert(0, newSection);
                            }
                        }
                        else
                        {
                            //Subsection has been called with section.

                            SectionModel parent = sourceRow.getParent(ProjectProperty) as SectionModel;
                            // A subsection row takes its name source and colour from its parent
                            // section.
                            newSection.Name = getNewSubsectionName(parent);
                            newSection.Colour = parent.Colour;
                            if (position == "Top")
                            {
                                // Both branches insert at sourceRow's index, so the new subsection
                                // always lands just above sourceRow.
                                if (parent.ChildSections.IndexOf(sourceRow) > 0)
                                {
                                    parent.ChildSections.Insert(parent.ChildSections.IndexOf(sourceRow), newSection);
                                }
                                else
                                {
                                    parent.ChildSections.Insert(0, newSection);
                                }
                            }
                            if (position == "Bottom")
                            {
                                // Bottom moves the subsection's snippets and tasks into the new
                                // sibling, which is placed right after it.
                                newSection.Snippets = sourceRow.Snippets;
                                sourceRow.Snippets = new ObservableCollection<SnippetModel>();
                                newSection.Tasks = sourceRow.Tasks;
                                sourceRow.Tasks = new ObservableCollection<TaskModel>();
                                // When sourceRow is the last child, the new subsection is
                                // appended.
                                if (parent.ChildSections.IndexOf(sourceRow) != parent.ChildSections.Count - 1)
                                {
                                    parent.ChildSections.Insert(parent.ChildSections.IndexOf(sourceRow) + 1, newSection);
                                }
                                else
                                {
                                    parent.ChildSections.Add(newSection);
                                }
                            }
                        }
                    }

                    if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                    {
                        // For a snippet row, the new subsection takes the snippet's following
                        // content.
                        SnippetModel sourceRow = (row as FrameworkElement).DataContext as SnippetModel;
                        object sourceRowParent = sourceRow.getParent();
                        SectionModel sourceRowParentSection;
                        if (sourceRowParent.ToString().Contains("SectionModel"))
                        {
                            //Subsections off snippets in section.
                            sourceRowParentSection = sourceRowParent as SectionModel;
                            // Name source and colour come from the owning section if it is
                            // top-level, otherwise from its parent section.
                            if (ProjectProperty.Sections.Contains(sourceRowParentSection))
                            {
                                newSection.Name = getNewSubsectionName(sourceRowParentSection);
                                newSection.Colour = sourceRowParentSection.Colour;
                            }
                            else
                            {
                                SectionModel parent = sourceRowParentSection.getParent(ProjectProperty) as SectionModel;
                                newSection.Name = getNewSubsectionName(parent);
                                newSection.Colour = parent.Colour;
                            }

                            //Move lower rows into new section
                            for (int i = sourceRowParentSection.Snippets.IndexOf(sourceRow) + 1; i < sourceRowParentSection.Snippets.Count; i++)
                            {
                                // Later snippets move. For [S1,S2] with sourceRow S1, only S2
                                // moves.
                                newSection.Snippets.Add(sourceRowParentSection.Snippets[i]);
                            }
                            // The fixed-count removal leaves sourceRow as the last snippet of its
                            // section.
                            int count = sourceRowParentSection.Snippets.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > sourceRowParentSection.Snippets.IndexOf(sourceRow))
                                {
                                    sourceRowParentSection.Snippets.Remove(sourceRowParentSection.Snippets[sourceRowParentSection.Snippets.IndexOf(sourceRow) + 1]);
                                }
                            }
                            // All tasks of the owning section follow into the subsection.
                            newSection.Tasks = sourceRowParentSection.Tasks;
                            sourceRowParentSection.Tasks = new ObservableCollection<TaskModel>();

                            // Top moves the snippet itself to the head of the new subsection.
                            if (position == "Top")
                            {
                                newSection.Snippets.Insert(0, sourceRow);
                                sourceRowParentSection.Snippets.Remove(sourceRow);
                            }
                            // An owning subsection gets the new subsection as its next sibling.
                            object grandParent = sourceRowParentSection.getParent(ProjectProperty);
                            if (grandParent.ToString().Contains("SectionModel"))
                            {
                                SectionModel parent = grandParent as SectionModel;
                                if (parent.ChildSections.IndexOf(sourceRowParentSection) != parent.ChildSections.Count - 1)
                                {
                                    parent.ChildSections.Insert(parent.ChildSections.IndexOf(sourceRowParentSection) + 1, newSection);

                                }
                                else
                                {
                                    parent.ChildSections.Add(newSection);
                                }

                            }
                            // A top-level owner gets the new subsection as its first child.
                            if (grandParent.ToString().Contains("ProjectDataModel"))
                            {
                                sourceRowParentSection.ChildSections.Insert(0, newSection);
                            }
                        }

                        // For a snippet under a task, both the task's later snippets and the
                        // section's later tasks move.
                        if (sourceRowParent.ToString().Contains("TaskModel"))
                        {
                            //Subsections off snippets in task.

                            TaskModel parentTask = sourceRowParent as TaskModel;
                            // Name source and colour follow the same rule as for a snippet owned
                            // by a section.
                            SectionModel sourceRowParentTaskSection = parentTask.getParentSection(ProjectProperty);
                            if (ProjectProperty.Sections.Contains(sourceRowParentTaskSection))
                            {
                                newSection.Name = getNewSubsectionName(sourceRowParentTaskSection);
                                newSection.Colour = sourceRowParentTaskSection.Colour;
                            }
                            else
                            {
                                SectionModel parent = sourceRowParentTaskSection.getParent(ProjectProperty) as SectionModel;
                                newSection.Name = getNewSubsectionName(parent);
                                newSection.Colour = parent.Colour;
                            }
                            //Move lower rows into new section
                            for (int i = parentTask.Snippets.IndexOf(sourceRow) + 1; i < parentTask.Snippets.Count; i++)
                            {
                                // The task's later snippets come first in the new subsection.
                                newSection.Snippets.Add(parentTask.Snippets[i]);
                            }
                            int count = parentTask.Snippets.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > parentTask.Snippets.IndexOf(sourceRow))
                                {
                                    parentTask.Snippets.Remove(parentTask.Snippets[parentTask.Snippets.IndexOf(sourceRow) + 1]);
                                }
                            }
                            // Then come the tasks after parentTask, in order.
                            for (int i = sourceRowParentTaskSection.Tasks.IndexOf(parentTask) + 1; i < sourceRowParentTaskSection.Tasks.Count; i++)
                            {
                                newSection.Tasks.Add(sourceRowParentTaskSection.Tasks[i]);
                            }
                            // Fixed-count removal leaves parentTask as the last task of its
                            // section.
                            count = sourceRowParentTaskSection.Tasks.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (i > sourceRowParentTaskSection.Tasks.IndexOf(parentTask))
                                {
                                    sourceRowParentTaskSection.Tasks.Remove(sourceRowParentTaskSection.Tasks[sourceRowParentTaskSection.Tasks.IndexOf(parentTask) + 1]);
                                }
                            }

                            // Top moves the snippet itself out of the task.
                            if (position == "Top")
                            {
                                newSection.Snippets.Insert(0, sourceRow);
                                parentTask.Snippets.Remove(sourceRow);
                            }
                            // Placement follows the task's section: next sibling of a subsection,
                            // or first child of a top-level section.
                            object grandParent = sourceRowParentTaskSection.getParent(ProjectProperty);
                            if (grandParent.ToString().Contains("SectionModel"))
                            {
                                SectionModel parent = grandParent as SectionModel;
                                if (parent.ChildSections.IndexOf(sourceRowParentTaskSection) != parent.ChildSections.Count - 1)
                                {
                                    parent.ChildSections.Insert(parent.ChildSections.IndexOf(sourceRowParentTaskSection) + 1, newSection);
                                }
                                else
                                {
                                    parent.ChildSections.Add(newSection);
                                }
                            }
                            if (grandParent.ToString().Contains("ProjectDataModel"))
                            {
                                sourceRowParentTaskSection.ChildSections.Insert(0, newSection);
                            }
                        }
                    }
                    //Sets focus to newly created subsection.
                    FrameworkElement newRow = getRow(newSection);
                    // The row can be null when the new subsection isn't shown, and focusing is
                    // then skipped.
                    if (newRow != null)
                    {
                        //Row will be null when not in Structured Essay Mode .
                        FrameworkElement textBlockToCheck = findVisualByName(newRow, "SubsectionNameCell");

                        if (textBlockToCheck != null)
                        {
                            // The same two-level child lookup as in AddSection, here inside the
                            // subsection name cell.
                            TextBox sectionTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(textBlockToCheck, 0) as FrameworkElement, 0) as TextBox;

                            if (sectionTextBox != null)
                            {
                                sectionTextBox.Focusable = true;

                                Action focusAction = () => { sectionTextBox.Focus(); };
                                // Focus waits for ApplicationIdle; selection and caret colour are
                                // applied right away.
                                this.Dispatcher.BeginInvoke(focusAction, DispatcherPriority.ApplicationIdle);
                                sectionTextBox.SelectAll();
                                sectionTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                                // Setting clickedTextBox blocks drag starts while the name is
                                // edited.
                                clickedTextBox = sectionTextBox;
                            }
                        }
                    }
                    // New Subsection becomes dropped row.
                    droppedRow = newSection;
                    // The new subsection becomes the selected and dropped row.
                    selectedRow = newSection;
                    if (!inSnippetsTab)
                    {
                        // Highlighting is cleared outside the snippets tab before the new row is
                        // highlighted.
                        removeHighlighting();
                    }
                    highlightSelectedRow();
                    setAvaliableMenuButtons();
                }
            }
        }

        /// <summary>
        /// Inserts a new custom snippet, backed by its own new source, above or below the given
        /// row. Unlike the section methods it moves no existing content.
        /// </summary>
        public void AddSnippet(UIElement row, string position)
        {
            // Positions are validated as in the other Add methods.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            else
            {
                if (row != null)
                {
                    // The snippet's source is a new custom source stamped with the current time.
                    SourceModel newSource = new() { Type = SourceType.Custom, Title = "Custom Snippet", AccessDate = DateTime.Now };
                    // Starts the author and editor lists with one empty entry each.
                    newSource.Authors.Add("");
                    newSource.Editors.Add("");
                    // The source is added to Sources before the snippet is placed, and the snippet
                    // refers to it by SourceID.
                    ProjectProperty.Sources.Add(newSource);
                    // Marked custom, not a quote, not reworded, and with metadata complete.
                    SnippetModel newSnippet = new()
                    {
                        Name = "New Custom Snippet",
                        SourceID = newSource.ID,
                        Content = "Custom Snippet",
                        HasBeenReworded = false,
                        IsCustom = true,
                        IsQuote = false,
                        MetaDataComplete = true
                    };


                    //Updates ProjectProperty.Sections with the removal and addition of snippets.
                    if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                    {
                        // For a task row, the snippet goes to the task or to the row above it.
                        TaskModel sourceRow = (row as FrameworkElement).DataContext as TaskModel;
                        if (position == "Bottom")
                        {
                            // Bottom makes the snippet the task's first snippet.
                            sourceRow.Snippets.Insert(0, newSnippet);
                        }
                        if (position == "Top")
                        {
                            // Top places the snippet at the end of whatever precedes the task.
                            SectionModel sourceSection = sourceRow.getParentSection(ProjectProperty);
                            if (sourceSection.Tasks.IndexOf(sourceRow) != 0)
                            {
                                // For a task that isn't first, the snippet goes to the end of the
                                // previous task's snippets.
                                sourceSection.Tasks[sourceSection.Tasks.IndexOf(sourceRow) - 1].Snippets.Add(newSnippet);
                            }
                            else
                            {
                                // For the first task, the snippet goes to the end of the section's
                                // own snippets.
                                sourceSection.Snippets.Add(newSnippet);
                            }
                        }
                    }

                    if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                    {
                        // For a section row, Bottom uses the section's snippets and Top uses the
                        // row above.
                        SectionModel sourceRow = (row as FrameworkElement).DataContext as SectionModel;
                        if (position == "Bottom")
                        {
                            // Bottom makes the snippet the section's first snippet.
                            sourceRow.Snippets.Insert(0, newSnippet);
                        }
                        if (position == "Top")
                        {
                            // previousRowContext gives the data of the row above this one.
                            object previousRow = previousRowContext(row);
                            if (previousRow.ToString().Contains("SnippetModel"))
                            {
                                // If that row is a snippet, its owner receives the new snippet.
                                previousRow = (previousRow as SnippetModel).getParent();
                            }
                            if (previousRow.ToString().Contains("SectionModel"))
                            {
                                (previousRow as SectionModel).Snippets.Add(newSnippet);
                            }
                            if (previousRow.ToString().Contains("TaskModel"))
                            {
                                (previousRow as TaskModel).Snippets.Add(newSnippet);
                            }
                        }
                    }

                    if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                    {
                        SnippetModel sourceRow = (row as FrameworkElement).DataContext as SnippetModel;
                        // For a snippet row, the new snippet is placed beside it in the same
                        // owner's list.
                        object parent = sourceRow.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel sourceParentSection = parent as SectionModel;
                            if (position == "Top")
                            {
                                // Top inserts at sourceRow's index, so the new snippet sits just
                                // above it; both branches do the same at index 0.
                                if (sourceParentSection.Snippets.IndexOf(sourceRow) != 0)
                                {
                                    sourceParentSection.Snippets.Insert(sourceParentSection.Snippets.IndexOf(sourceRow), newSnippet);

                                }
                                else
                                {
                                    sourceParentSection.Snippets.Insert(0, newSnippet);
                                }
                            }
                            if (position == "Bottom")
                            {
                                // Bottom inserts right after sourceRow, or appends when it is
                                // last.
                                if (sourceParentSection.Snippets.IndexOf(sourceRow) != sourceParentSection.Snippets.Count - 1)
                                {
                                    sourceParentSection.Snippets.Insert(sourceParentSection.Snippets.IndexOf(sourceRow) + 1, newSnippet);
                                }
                                else
                                {
                                    sourceParentSection.Snippets.Add(newSnippet);
                                }
                            }
                        }
                        if (parent.ToString().Contains("TaskModel"))
                        {
                            // Same placement rules when the owner is a task.
                            TaskModel sourceParentTask = parent as TaskModel;


                            if (position == "Top")
                            {
                                // Top inserts at sourceRow's index in the task's list.
                                if (sourceParentTask.Snippets.IndexOf(sourceRow) != 0)
                                {
                                    sourceParentTask.Snippets.Insert(sourceParentTask.Snippets.IndexOf(sourceRow), newSnippet);
                                }
                                else
                                {
                                    sourceParentTask.Snippets.Insert(0, newSnippet);
                                }
                            }
                            if (position == "Bottom")
                            {
                                // Bottom inserts after sourceRow or appends at the end.
                                if (sourceParentTask.Snippets.IndexOf(sourceRow) != sourceParentTask.Snippets.Count - 1)
                                {
                                    sourceParentTask.Snippets.Insert(sourceParentTask.Snippets.IndexOf(sourceRow) + 1, newSnippet);
                                }
                                else
                                {
                                    sourceParentTask.Snippets.Add(newSnippet);
                                }
                            }
                        }
                    }

                    //New Snippet becomes dropped row.
                    droppedRow = newSnippet;
                    // The new snippet becomes the selected and dropped row.
                    selectedRow = newSnippet;

                    // Highlighting is cleared first, except in the snippets tab.
                    if (!inSnippetsTab)
                    {
                        removeHighlighting();
                    }
                    highlightSelectedRow();
                    setAvaliableMenuButtons();

                    // Ends with moveFocusToSnippetContents instead of the name-box focusing used
                    // for sections.
                    moveFocusToSnippetContents();
                }
            }
        }

        /// <summary>
        /// Handles mouse moves over a row. A move with the left button held starts a drag of that
        /// row. A move without it draws the row's hover menu adorner.
        /// </summary>
        private void Row_MouseMove(object sender, MouseEventArgs e)
        {
            // Elements listed in hitDisabled get hit testing back on each move, and the list is
            // emptied.
            if (hitDisabled.Count > 0)
            {
                foreach (UIElement element in hitDisabled)
                {
                    element.IsHitTestVisible = true;
                }
                hitDisabled.Clear();
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A drag starts only when no text box is being edited and no drag is already in
                // progress.
                if (clickedTextBox == null && draggedRow == null)
                {
                    // The row's height is saved before the drag alters it.
                    initialHeight = (sender as FrameworkElement).ActualHeight;
                    draggedRow = sender as FrameworkElement;
                    // The pointer position is taken relative to parentGrid, where the ghost
                    // adorner is drawn.
                    Point currentPosition = e.GetPosition(parentGrid);
                    removeRowAdorners("");
                    // Old adorners are removed before the ghost copy of the row is applied.
                    applyGhostAdorner(parentGrid, draggedRow, currentPosition);

                    try
                    {
                        // Dispatcher.Invoke waits for the queued delegate, at ApplicationIdle
                        // priority, to finish.
                        Application.Current.Dispatcher.Invoke(() => {
                            // The row element is both the drag source and the drag data.
                            // DoDragDrop returns the effect once the drag ends.
                            var actionExecuted = DragDrop.DoDragDrop(sender as DependencyObject, sender as DependencyObject, DragDropEffects.Copy | DragDropEffects.Move);
                            // An effect of None with draggedRow still set means no target accepted
                            // the drop.
                            if (actionExecuted == DragDropEffects.None && draggedRow != null)
                            {
                                // Dropped outside window
                                resetRow(targetRowRelativePosition);
                                removeRowAdorners("");
                                // The row's height is recorded and draggedRow is cleared, so the
                                // next move can start a new drag.
                                droppedRowHeight = draggedRow.ActualHeight;
                                draggedRow = null;
                            }
                        }, DispatcherPriority.ApplicationIdle);

                    }
                    catch (InvalidOperationException)
                    {
                        // On InvalidOperationException during the drag, the same cleanup runs when
                        // a drag was in progress.
                        if (draggedRow != null)
                        {
                            resetRow(targetRowRelativePosition);
                            removeRowAdorners("");
                            droppedRowHeight = draggedRow.ActualHeight;
                            draggedRow = null;
                        }
                    }
                }
            }
            else
            {
                // With the button up, stray adorners are removed and the hover menu adorner is
                // drawn for the row under the pointer.
                removeRowAdorners("");
                // The hover menu adorner is placed at the pointer position within the row.
                applyMenuAdorner(sender as FrameworkElement, e.GetPosition(sender as FrameworkElement));
            }
            // The event is left unhandled so other handlers along its route still get it.
            e.Handled = false;
        }
    }
}
