/*
 * Builds new sections, subsections and custom snippets next to a clicked row in the review tree,
 * and starts and tracks row drags. Each Add method checks that position is "Top" or "Bottom" and
 * branches on the model type of the row's DataContext. It then splits or moves tasks, snippets and
 * child sections between the collections of Globals.ProjectData, so the new item takes over the
 * content that follows its insertion point. Apart from one early return in AddSubsection, each Add
 * method ends by storing the new model in droppedRow and selectedRow and then calling the
 * highlight, focus and menu-button methods in that order. Row_MouseMove and Row_DragOver share
 * draggedRow, targetRow and targetRowRelativePosition: the first sets draggedRow when a drag
 * begins and clears it when the drag ends with no effect, and the second records which half of the
 * hovered row the pointer is in.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Input;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ReviewOutputControl.xaml
    /// </summary>
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// Inserts a new top-level section into Globals.ProjectData.Sections. It goes after the
        /// top-level section that holds the row, or before or after the row itself when that row is
        /// a top-level section. The new section gets a fresh colour and takes over what follows the
        /// insertion point: later tasks, later snippets, or later sibling sections, which are
        /// repainted in its colour. Except for a top-level section row, "Top" also moves the
        /// clicked item itself into the new section, while "Bottom" leaves it in place and moves
        /// only what comes after it.
        /// </summary>
        public void AddSection(UIElement row, string position) // position can be either "Top" or "Bottom"
        {
            // Any other value, including different casing such as "top", throws before anything is
            // created; a null row returns without doing anything.
            if (position != "Top" && position != "Bottom") { throw new System.InvalidOperationException(); }
            if (row == null) { return; }

            SectionModel new_section = new SectionModel() { Name = "New Section" };
            // Each new section draws its own colour from the project, and the sections moved under
            // it below are repainted to match.
            new_section.Colour = Globals.ProjectData.getNewColour().ToString();

            // The type test searches the DataContext's ToString text for the class name, which
            // works as long as that text contains it, as object's default ToString (the full type
            // name) does. The row must be a FrameworkElement with a non-null DataContext.
            if (((row as FrameworkElement).DataContext.ToString()).Contains("TaskModel"))                           // "Add Section" from task
            {
                
                TaskModel dataContext = (row as FrameworkElement).DataContext as TaskModel;

                SectionModel parentSection = dataContext.getParentSection();
                SectionModel parentTreeSection = parentSection;
                // parentTreeSection is the top-level section containing the task. A section that
                // is not directly in Sections is a subsection, so the first entry of its
                // getPathToSection path is used instead. The new section is later inserted right
                // after parentTreeSection.
                if (!Globals.ProjectData.Sections.Contains(parentSection)) { parentTreeSection = this.getPathToSection(parentSection.SectionID.ToString())[0]; }

                // Copies the tasks after the clicked one into the new section. Example: with tasks
                // [A, B, C, D] and B clicked, C and D are copied.
                for (int i = parentSection.Tasks.IndexOf(dataContext) + 1; i < parentSection.Tasks.Count; i++)
                {
                    new_section.Tasks.Add(parentSection.Tasks[i]);
                }

                int parentSectionTaskCount = parentSection.Tasks.Count;
                // Removes the same tasks from the old section. The count is fixed beforehand, and
                // each pass where i is past B's index removes the item right after B. With [A, B,
                // C, D], passes 2 and 3 remove C and then D, leaving [A, B]. B's index does not
                // change because only items after it are removed.
                for (int i = 0; i < parentSectionTaskCount; i++)
                {
                    if (i > parentSection.Tasks.IndexOf(dataContext)) { parentSection.Tasks.Remove(parentSection.Tasks[parentSection.Tasks.IndexOf(dataContext) + 1]); }
                }

                // What happens to sibling sections depends on where parentSection sits: under
                // another section, or directly under the project.
                object parentParent = parentSection.getParent();

                if (parentParent.ToString().Contains("SectionModel"))
                {
                    SectionModel pp = parentParent as SectionModel;
                    // parentSection is a subsection, so its later siblings under pp, with all
                    // their descendants, are repainted and moved under the new section. They are
                    // then trimmed from pp with the same fixed-count pattern used for the tasks
                    // above.
                    for (int i = pp.ChildSections.IndexOf(parentSection) + 1; i < pp.ChildSections.Count; i++)
                    {
                        SectionModel ppsa = pp.ChildSections[i];
                        ppsa.Colour = new_section.Colour;
                        foreach(SectionModel sa in ppsa.getDescendants(ppsa))
                        {
                            sa.Colour = new_section.Colour;
                        }
                        new_section.ChildSections.Add(ppsa);
                    }

                    int ppChildSectionsCount = pp.ChildSections.Count;
                    for (int i = 0; i < ppChildSectionsCount; i++)
                    {
                        if (i > pp.ChildSections.IndexOf(parentSection)) { pp.ChildSections.Remove(pp.ChildSections[pp.ChildSections.IndexOf(parentSection) + 1]); }
                    }
                }
                // parentSection is top level, so all of its child sections move into the new
                // section as one collection, and the old section gets an empty one. Only the
                // direct children are repainted here.
                if (parentParent.ToString().Contains("ProjectDataModel"))
                {
                    new_section.ChildSections = parentTreeSection.ChildSections;
                    parentTreeSection.ChildSections = new ObservableCollection<SectionModel>();
                    foreach (SectionModel s in new_section.ChildSections)
                    {
                        s.Colour = new_section.Colour;
                    }
                }

                // Bottom: the task stays in its section, but its snippets move into the new
                // section.
                if (position == "Bottom")
                {
                    new_section.Snippets = dataContext.Snippets;
                    dataContext.Snippets = new ObservableCollection<SnippetModel>();
                }
                // Top: the clicked task itself becomes the new section's first task, ahead of the
                // tasks copied above, and leaves its old section.
                if (position == "Top")
                {
                    new_section.Tasks.Insert(0, dataContext);
                    parentSection.Tasks.Remove(dataContext);
                }

                // Inserting at IndexOf + 1 places the new section right after parentTreeSection;
                // when that section is last, Add appends instead. Example: with 4 sections and
                // parentTreeSection at index 1, the new section goes to index 2.
                if (Globals.ProjectData.Sections.IndexOf(parentTreeSection) != Globals.ProjectData.Sections.Count - 1) { Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentTreeSection) + 1, new_section); }
                else { Globals.ProjectData.Sections.Add(new_section); }
            }

            if (((row as FrameworkElement).DataContext.ToString()).Contains("SectionModel"))                        // "Add Section" from section
            {
                
                SectionModel dataContext = (row as FrameworkElement).DataContext as SectionModel;

                // A section found directly in Sections is top level; any other section is handled
                // as a subsection in the else branch.
                if (Globals.ProjectData.Sections.Contains(dataContext))
                {
                    if (position == "Top")
                    {
                        // Both branches insert at the section's current index (the else case is
                        // index 2 itself). The new, empty section therefore lands just above the
                        // clicked one, and nothing moves into it.
                        if (Globals.ProjectData.Sections.IndexOf(dataContext) != 2) { Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(dataContext), new_section); }
                        else { Globals.ProjectData.Sections.Insert(2, new_section);  }
                    }

                    // Bottom: the new section takes the clicked section's snippets, tasks and
                    // child sections as whole collections. The clicked section gets fresh empty
                    // ones, so it ends up with no snippets, tasks or child sections.
                    if (position == "Bottom")
                    {
                        new_section.Snippets = dataContext.Snippets;
                        dataContext.Snippets = new ObservableCollection<SnippetModel>();
                        new_section.Tasks = dataContext.Tasks;
                        dataContext.Tasks = new ObservableCollection<TaskModel>();
                        new_section.ChildSections = dataContext.ChildSections;
                        dataContext.ChildSections = new ObservableCollection<SectionModel>();

                        // Each moved child section and all of its descendants are repainted in the
                        // new section's colour.
                        foreach (SectionModel s in new_section.ChildSections)
                        {
                            s.Colour = new_section.Colour;
                            foreach (SectionModel sa in s.getDescendants(s))
                            {
                                sa.Colour = new_section.Colour;
                            }
                        }

                        // Placed directly after the clicked section, or appended when that section
                        // is last.
                        if (Globals.ProjectData.Sections.IndexOf(dataContext) != Globals.ProjectData.Sections.Count - 1) { Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(dataContext) + 1, new_section); }
                        else { Globals.ProjectData.Sections.Add(new_section); }
                    }
                }

                else
                {
                    // A subsection. Its later siblings under its direct parent are moved,
                    // recoloured to match the new section. The new section is placed after the
                    // top-level ancestor.
                    SectionModel parentTreeSection = getPathToSection(dataContext.SectionID.ToString())[0];
                    // siblingParent is the direct parent. The result of getParent is cast, so for
                    // a subsection it has to be a SectionModel.
                    SectionModel siblingParent = dataContext.getParent() as SectionModel;

                    // Each later sibling of the clicked subsection, with its descendants, takes
                    // the new colour and is appended to the new section in order.
                    for (int i = siblingParent.ChildSections.IndexOf(dataContext) + 1; i < siblingParent.ChildSections.Count; i++)
                    {
                        SectionModel a = siblingParent.ChildSections[i];
                        a.Colour = new_section.Colour;
                        foreach (SectionModel sa in a.getDescendants(a))
                        {
                            sa.Colour = new_section.Colour;
                        }
                        new_section.ChildSections.Add(a);
                    }

                    int parentTreeSectionChildSectionsCount = siblingParent.ChildSections.Count;
                    // Trims those siblings from siblingParent. The clicked subsection is still in
                    // the list at this point, so IndexOf(dataContext) remains a valid anchor.
                    for (int i = 0; i < parentTreeSectionChildSectionsCount; i++)
                    {
                        if (i > siblingParent.ChildSections.IndexOf(dataContext)) { siblingParent.ChildSections.Remove(siblingParent.ChildSections[siblingParent.ChildSections.IndexOf(dataContext) + 1]); }
                    }

                    // Bottom: the subsection keeps its child sections but hands its snippets and
                    // tasks to the new section.
                    if (position == "Bottom")
                    {
                        new_section.Snippets = dataContext.Snippets;
                        dataContext.Snippets = new ObservableCollection<SnippetModel>();
                        new_section.Tasks = dataContext.Tasks;
                        dataContext.Tasks = new ObservableCollection<TaskModel>();
                    }

                    // Top: the subsection itself, repainted together with its descendants, moves
                    // to the front of the new section's children, ahead of the siblings moved
                    // above. Only after that is it removed from siblingParent.
                    if (position == "Top")
                    {
                        dataContext.Colour = new_section.Colour;
                        foreach (SectionModel sa in dataContext.getDescendants(dataContext))
                        {
                            sa.Colour = new_section.Colour;
                        }
                        new_section.ChildSections.Insert(0, dataContext);
                        siblingParent.ChildSections.Remove(dataContext);
                    }

                    // As in the task case, the new section goes after the top-level ancestor, not
                    // next to the subsection.
                    if (Globals.ProjectData.Sections.IndexOf(parentTreeSection) != Globals.ProjectData.Sections.Count - 1) { Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentTreeSection) + 1, new_section); }
                    else { Globals.ProjectData.Sections.Add(new_section); }
                }
            }

            // For a snippet row, the work splits on whether the snippet belongs to a section or to
            // a task. Both paths set parentTreeSection, which the shared insertion at the end of
            // this branch uses.
            if (((row as FrameworkElement).DataContext.ToString()).Contains("SnippetModel"))                        // "Add Section" from snippet
            {
                SnippetModel dataContext = (row as FrameworkElement).DataContext as SnippetModel;
                object parentObj = dataContext.getParent();
                SectionModel parentTreeSection = null;

                if (parentObj.ToString().Contains("SectionModel"))                                                  // "Add Section" from snippet from section
                {
                    SectionModel parent = parentObj as SectionModel;
                    // Unlike the task case, the path lookup runs even when the parent is a
                    // top-level section.
                    parentTreeSection = this.getPathToSection(parent.SectionID.ToString())[0];

                    // Snippets after the clicked one move to the new section and are then trimmed
                    // from the parent by the fixed-count loop. Example: with [S1, S2, S3] and S1
                    // clicked, S2 and S3 move.
                    for (int i = parent.Snippets.IndexOf(dataContext) + 1; i < parent.Snippets.Count; i++)
                    {
                        new_section.Snippets.Add(parent.Snippets[i]);
                    }

                    int parentSnippetsCount = parent.Snippets.Count;
                    for (int i = 0; i < parentSnippetsCount; i++)
                    {
                        if (i > parent.Snippets.IndexOf(dataContext)) { parent.Snippets.Remove(parent.Snippets[parent.Snippets.IndexOf(dataContext) + 1]); }
                    }

                    // All of the parent section's tasks follow the moved snippets into the new
                    // section, and the parent keeps an empty task list.
                    new_section.Tasks = parent.Tasks;
                    parent.Tasks = new ObservableCollection<TaskModel>();

                    object parentParent = parent.getParent();

                    // If the parent is a subsection, its later siblings are repainted with their
                    // descendants and moved, as for a task row.
                    if (parentParent.ToString().Contains("SectionModel"))
                    {
                        SectionModel pp = parentParent as SectionModel;
                        for (int i = pp.ChildSections.IndexOf(parent) + 1; i < pp.ChildSections.Count; i++)
                        {
                            SectionModel a = pp.ChildSections[i];
                            a.Colour = new_section.Colour;
                            foreach (SectionModel sa in a.getDescendants(a))
                            {
                                sa.Colour = new_section.Colour;
                            }
                            new_section.ChildSections.Add(a);
                        }

                        int ppChildSectionsCount = pp.ChildSections.Count;
                        for (int i = 0; i < ppChildSectionsCount; i++)
                        {
                            if (i > pp.ChildSections.IndexOf(parent)) { pp.ChildSections.Remove(pp.ChildSections[pp.ChildSections.IndexOf(parent) + 1]); }
                        }
                    }

                    // If the parent is top level, it hands over all of its child sections. Calling
                    // getDescendants on the new section then repaints every level below it.
                    if (parentParent.ToString().Contains("ProjectDataModel"))
                    {
                        new_section.ChildSections = parent.ChildSections;
                        parent.ChildSections = new ObservableCollection<SectionModel>();
                        foreach (SectionModel s in new_section.getDescendants(new_section))
                        {
                            s.Colour = new_section.Colour;
                        }
                    }

                    // Top moves the clicked snippet to the front of the new section's snippets.
                    // Bottom leaves it as the parent's last snippet, since everything after it has
                    // already been moved.
                    if (position == "Top")
                    {
                        new_section.Snippets.Insert(0, dataContext);
                        parent.Snippets.Remove(dataContext);
                    }

                }

                // For a snippet inside a task, the split happens at two levels. The task's later
                // snippets move first, then the section's later tasks. The new section receives
                // the snippets that followed the clicked one and the tasks that followed its task.
                if (parentObj.ToString().Contains("TaskModel"))                                                  // "Add Section" from snippet from task
                {
                    TaskModel parent = parentObj as TaskModel;
                    SectionModel parentOfParentSection = parent.getParentSection();

                    // The top-level section that holds the task's section is found through its
                    // path.
                    parentTreeSection = getPathToSection(parentOfParentSection.SectionID.ToString())[0];

                    for (int i = parent.Snippets.IndexOf(dataContext) + 1; i < parent.Snippets.Count; i++)
                    {
                        new_section.Snippets.Add(parent.Snippets[i]);
                    }

                    int parentSnippetsCount = parent.Snippets.Count;
                    for (int i = 0; i < parentSnippetsCount; i++)
                    {
                        if (i > parent.Snippets.IndexOf(dataContext)) { parent.Snippets.Remove(parent.Snippets[parent.Snippets.IndexOf(dataContext) + 1]); }
                    }
                    // Tasks after the parent task move to the new section and are trimmed with the
                    // same fixed-count pattern; the parent task itself stays.
                    for (int i = parentOfParentSection.Tasks.IndexOf(parent) + 1; i < parentOfParentSection.Tasks.Count; i++)
                    {
                        new_section.Tasks.Add(parentOfParentSection.Tasks[i]);
                    }

                    int parentOfParentSectionTasksCount = parentOfParentSection.Tasks.Count;
                    for (int i = 0; i < parentOfParentSectionTasksCount; i++)
                    {
                        if (i > parentOfParentSection.Tasks.IndexOf(parent)) { parentOfParentSection.Tasks.Remove(parentOfParentSection.Tasks[parentOfParentSection.Tasks.IndexOf(parent) + 1]); }
                    }

                    object parentParent = parentOfParentSection.getParent();

                    // Sibling sections are handled as in the section-parent case, keyed on the
                    // task's section.
                    if (parentParent.ToString().Contains("SectionModel"))
                    {
                        SectionModel pp = parentParent as SectionModel;

                        for (int i = pp.ChildSections.IndexOf(parentOfParentSection) + 1; i < pp.ChildSections.Count; i++)
                        {
                            SectionModel a = pp.ChildSections[i];
                            a.Colour = new_section.Colour;
                            foreach (SectionModel sa in a.getDescendants(a))
                            {
                                sa.Colour = new_section.Colour;
                            }
                            new_section.ChildSections.Add(a);
                        }

                        int ppChildSectionsCount = pp.ChildSections.Count;
                        for (int i = 0; i < ppChildSectionsCount; i++)
                        {
                            if (i > pp.ChildSections.IndexOf(parentOfParentSection)) { pp.ChildSections.Remove(pp.ChildSections[pp.ChildSections.IndexOf(parentOfParentSection) + 1]); }
                        }
                    }

                    if (parentParent.ToString().Contains("ProjectDataModel"))
                    {
                        new_section.ChildSections = parentOfParentSection.ChildSections;
                        parentOfParentSection.ChildSections = new ObservableCollection<SectionModel>();
                        foreach (SectionModel s in new_section.getDescendants(new_section))
                        {
                            s.Colour = new_section.Colour;
                        }
                    }

                    // Top takes the clicked snippet out of its task and puts it first in the new
                    // section.
                    if (position == "Top")
                    {
                        new_section.Snippets.Insert(0, dataContext);
                        parent.Snippets.Remove(dataContext);
                    }
                }
                // This insertion is shared by both snippet paths: right after parentTreeSection,
                // or appended when that section is last.
                if (Globals.ProjectData.Sections.IndexOf(parentTreeSection) != Globals.ProjectData.Sections.Count - 1) { Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentTreeSection) + 1, new_section); }
                else { Globals.ProjectData.Sections.Add(new_section); }
            }

            // The new section becomes both droppedRow and selectedRow before the highlight, focus
            // and menu-button calls that follow.
            this.droppedRow = new_section;
            this.selectedRow = new_section;
            this.highlightOnlySelectedRow();
            this.focusSelectedRowText();
            this.setAvaliableMenuButtons();
        }

        /// <summary>
        /// Every subsection created in this file gets the same fixed name, whichever section is
        /// passed.
        /// </summary>
        private string getNewSubsectionName(SectionModel parentSection)
        {
            return "New Subsection";
        }

        /// <summary>
        /// Creates a section one level down and inserts it into some section's ChildSections
        /// instead of the top-level list. It takes its colour from an existing section rather than
        /// drawing a new one. Like AddSection, it takes over the tasks or snippets that follow the
        /// clicked item, but no child sections are moved from anywhere.
        /// </summary>
        public void AddSubsection(UIElement row, string position) // position can be either "Top" or "Bottom"
        {
            if (position != "Top" && position != "Bottom") { throw new System.InvalidOperationException(); }
            if (row == null) { return; }

            // Starts with no name or colour; the branches below set them from the section it is
            // placed under.
            SectionModel new_section = new SectionModel();

            if (((row as FrameworkElement).DataContext.ToString()).Contains("TaskModel"))                        // "Add Subsection" from task
            {
                TaskModel dataContext = (row as FrameworkElement).DataContext as TaskModel;

                SectionModel parent = dataContext.getParentSection();

                // The colour comes from the task's section.
                new_section.Colour = parent.Colour;

                // Later tasks move to the new subsection and are trimmed from the section, as in
                // AddSection. Example: with [A, B, C] and A clicked, B and C move.
                for (int i = parent.Tasks.IndexOf(dataContext) + 1; i < parent.Tasks.Count; i++)
                {
                    new_section.Tasks.Add(parent.Tasks[i]);
                }

                int parentTasksCount = parent.Tasks.Count;
                for (int i = 0; i < parentTasksCount; i++)
                {
                    if (i > parent.Tasks.IndexOf(dataContext)) { parent.Tasks.Remove(parent.Tasks[parent.Tasks.IndexOf(dataContext) + 1]); }
                }

                // Bottom hands the task's snippets to the new subsection; Top moves the task
                // itself to its front.
                if (position == "Bottom")
                {
                    new_section.Snippets = dataContext.Snippets;
                    dataContext.Snippets = new ObservableCollection<SnippetModel>();
                }
                if (position == "Top")
                {
                    new_section.Tasks.Insert(0, dataContext);
                    parent.Tasks.Remove(dataContext);
                }

                // Placement: under a top-level section, the new subsection becomes that section's
                // first child.
                if (Globals.ProjectData.Sections.Contains(parent))
                {
                    new_section.Name = this.getNewSubsectionName(parent);

                    parent.ChildSections.Insert(0, new_section);
                }

                else
                {
                    // Under a subsection, the new one becomes that subsection's next sibling,
                    // placed right after it in pp.ChildSections, and is named via pp.
                    object parentParent = parent.getParent();

                    if (parentParent.ToString().Contains("SectionModel"))
                    {
                        SectionModel pp = parentParent as SectionModel;

                        new_section.Name = this.getNewSubsectionName(pp);

                        if (pp.ChildSections.IndexOf(parent) != pp.ChildSections.Count - 1) { pp.ChildSections.Insert(pp.ChildSections.IndexOf(parent) + 1, new_section); }
                        else { pp.ChildSections.Add(new_section); }
                    }

                    // A parent that sits directly under the project gets the new subsection as its
                    // first child.
                    if (parentParent.ToString().Contains("ProjectDataModel"))
                    {
                        new_section.Name = this.getNewSubsectionName(parent);

                        parent.ChildSections.Insert(0, new_section);
                    }
                }
            }

            if (((row as FrameworkElement).DataContext.ToString()).Contains("SectionModel"))                        // "Add Subsection" from section
            {
                SectionModel dataContext = (row as FrameworkElement).DataContext as SectionModel;

                // For a top-level section row, Top and Bottom attach the subsection to different
                // sections.
                if (Globals.ProjectData.Sections.Contains(dataContext))
                {
                    if (position == "Top")
                    {
                        // Top: the new subsection is appended as the last child of the top-level
                        // section just before this one (index - 1), in that section's colour. At
                        // index 2 the method returns at once, before the selection steps, leaving
                        // the tree and the selection unchanged.
                        if (Globals.ProjectData.Sections.IndexOf(dataContext) != 2)
                        {
                            SectionModel addedTo = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(dataContext) - 1];

                            new_section.Name = this.getNewSubsectionName(addedTo);
                            new_section.Colour = addedTo.Colour;
                            addedTo.ChildSections.Add(new_section);
                        }
                        else { return; }
                    }

                    // Bottom: the clicked section's snippets and tasks move into the new
                    // subsection, which becomes its first child; its existing child sections stay
                    // after it.
                    if (position == "Bottom")
                    {
                        new_section.Snippets = dataContext.Snippets;
                        dataContext.Snippets = new ObservableCollection<SnippetModel>();
                        new_section.Tasks = dataContext.Tasks;
                        dataContext.Tasks = new ObservableCollection<TaskModel>();
                        new_section.Name = this.getNewSubsectionName(dataContext);
                        new_section.Colour = dataContext.Colour;
                        dataContext.ChildSections.Insert(0, new_section);
                    }
                }

                else
                {
                    // For a subsection row, the new subsection becomes its sibling under the same
                    // direct parent, in the parent's colour.
                    SectionModel parent = dataContext.getParent() as SectionModel;

                    new_section.Name = this.getNewSubsectionName(parent);
                    new_section.Colour = parent.Colour;

                    if (position == "Top")
                    {
                        // Both branches insert at the clicked subsection's index, placing the new,
                        // empty subsection just before it.
                        if (parent.ChildSections.IndexOf(dataContext) > 0) { parent.ChildSections.Insert(parent.ChildSections.IndexOf(dataContext), new_section); }
                        else { parent.ChildSections.Insert(0, new_section); }
                    }

                    // Bottom: the clicked subsection keeps its own child sections but gives up its
                    // snippets and tasks, and the new sibling goes right after it.
                    if (position == "Bottom")
                    {
                        new_section.Snippets = dataContext.Snippets;
                        dataContext.Snippets = new ObservableCollection<SnippetModel>();
                        new_section.Tasks = dataContext.Tasks;
                        dataContext.Tasks = new ObservableCollection<TaskModel>();

                        if (parent.ChildSections.IndexOf(dataContext) != parent.ChildSections.Count - 1) { parent.ChildSections.Insert(parent.ChildSections.IndexOf(dataContext) + 1, new_section); }
                        else { parent.ChildSections.Add(new_section); }
                    }
                }
            }

            if (((row as FrameworkElement).DataContext.ToString()).Contains("SnippetModel"))                        // "Add Subsection" from snippet
            {
                SnippetModel dataContext = (row as FrameworkElement).DataContext as SnippetModel;
                object parentObj = dataContext.getParent();

                // Name and colour come from the parent section when it is top level, and otherwise
                // from that section's own parent.
                if (parentObj.ToString().Contains("SectionModel"))                                                  // "Add Subsection" from snippet from section
                {
                    SectionModel parent = parentObj as SectionModel;

                    if (Globals.ProjectData.Sections.Contains(parent))
                    {
                        new_section.Name = this.getNewSubsectionName(parent);
                        new_section.Colour = parent.Colour;
                    }

                    else
                    {
                        SectionModel parentOfParent = parent.getParent() as SectionModel;

                        new_section.Name = this.getNewSubsectionName(parentOfParent);
                        new_section.Colour = parentOfParent.Colour;
                    }

                    // Snippets after the clicked one move over, followed by all of the parent's
                    // tasks. The parent is left with the clicked snippet and the snippets before
                    // it.
                    for (int i = parent.Snippets.IndexOf(dataContext) + 1; i < parent.Snippets.Count; i++)
                    {
                        new_section.Snippets.Add(parent.Snippets[i]);
                    }

                    int parentSnippetsCount = parent.Snippets.Count;
                    for (int i = 0; i < parentSnippetsCount; i++)
                    {
                        if (i > parent.Snippets.IndexOf(dataContext)) { parent.Snippets.Remove(parent.Snippets[parent.Snippets.IndexOf(dataContext) + 1]); }
                    }

                    new_section.Tasks = parent.Tasks;
                    parent.Tasks = new ObservableCollection<TaskModel>();

                    // Top also moves the clicked snippet, placing it first in the new subsection.
                    if (position == "Top")
                    {
                        new_section.Snippets.Insert(0, dataContext);
                        parent.Snippets.Remove(dataContext);
                    }

                    // If the parent is a subsection, the new one becomes its next sibling; if the
                    // parent is top level, the new one becomes its first child.
                    object parentParent = parent.getParent();

                    if (parentParent.ToString().Contains("SectionModel"))
                    {
                        SectionModel pp = parentParent as SectionModel;

                        if (pp.ChildSections.IndexOf(parent) != pp.ChildSections.Count - 1) { pp.ChildSections.Insert(pp.ChildSections.IndexOf(parent) + 1, new_section); }
                        else { pp.ChildSections.Add(new_section); }
                    }

                    if (parentParent.ToString().Contains("ProjectDataModel"))
                    {
                        parent.ChildSections.Insert(0, new_section);
                    }
                }

                // For a snippet inside a task, name and colour come from the task's section, or
                // from that section's parent when it is nested. Then the task's later snippets and
                // the section's later tasks move to the new subsection.
                if (parentObj.ToString().Contains("TaskModel"))                                                  // "Add Subsection" from snippet from task
                {
                    TaskModel parent = parentObj as TaskModel;
                    SectionModel parentOfParentSection = parent.getParentSection();

                    if (Globals.ProjectData.Sections.Contains(parentOfParentSection))
                    {
                        new_section.Name = this.getNewSubsectionName(parentOfParentSection);
                        new_section.Colour = parentOfParentSection.Colour;
                    }

                    else
                    {
                        SectionModel parentOfParentSectionParent = parentOfParentSection.getParent() as SectionModel;

                        new_section.Name = this.getNewSubsectionName(parentOfParentSectionParent);
                        new_section.Colour = parentOfParentSectionParent.Colour;
                    }

                    for (int i = parent.Snippets.IndexOf(dataContext) + 1; i < parent.Snippets.Count; i++)
                    {
                        new_section.Snippets.Add(parent.Snippets[i]);
                    }

                    int parentSnippetsCount = parent.Snippets.Count;
                    for (int i = 0; i < parentSnippetsCount; i++)
                    {
                        if (i > parent.Snippets.IndexOf(dataContext)) { parent.Snippets.Remove(parent.Snippets[parent.Snippets.IndexOf(dataContext) + 1]); }
                    }

                    for (int i = parentOfParentSection.Tasks.IndexOf(parent) + 1; i < parentOfParentSection.Tasks.Count; i++)
                    {
                        new_section.Tasks.Add(parentOfParentSection.Tasks[i]);
                    }

                    int parentOfParentSectionTasksCount = parentOfParentSection.Tasks.Count;
                    for (int i = 0; i < parentOfParentSectionTasksCount; i++)
                    {
                        if (i > parentOfParentSection.Tasks.IndexOf(parent)) { parentOfParentSection.Tasks.Remove(parentOfParentSection.Tasks[parentOfParentSection.Tasks.IndexOf(parent) + 1]); }
                    }

                    if (position == "Top")
                    {
                        new_section.Snippets.Insert(0, dataContext);
                        parent.Snippets.Remove(dataContext);
                    }

                    // Placed as the next sibling of a nested section, or as the first child of a
                    // top-level one.
                    object parentParent = parentOfParentSection.getParent();

                    if (parentParent.ToString().Contains("SectionModel"))
                    {
                        SectionModel pp = parentParent as SectionModel;

                        if (pp.ChildSections.IndexOf(parentOfParentSection) != pp.ChildSections.Count - 1) { pp.ChildSections.Insert(pp.ChildSections.IndexOf(parentOfParentSection) + 1, new_section); }
                        else { pp.ChildSections.Add(new_section); }
                    }

                    if (parentParent.ToString().Contains("ProjectDataModel"))
                    {
                        parentOfParentSection.ChildSections.Insert(0, new_section);
                    }
                }
            }
            // As in AddSection, the new subsection becomes droppedRow and selectedRow before the
            // refresh calls.
            this.droppedRow = new_section;
            this.selectedRow = new_section;
            this.highlightOnlySelectedRow();
            this.focusSelectedRowText();
            this.setAvaliableMenuButtons();
        }

        /// <summary>
        /// Adds one custom snippet next to the clicked row. Each call that passes the argument
        /// checks also adds a new custom SourceModel to the project's Sources, and the snippet
        /// refers to that source by ID. No other model is moved.
        /// </summary>
        public void AddSnippet (UIElement row, string position)  // position can be either "Top" or "Bottom"
        {
            if (position != "Top" && position != "Bottom") { throw new System.InvalidOperationException(); }
            if (row == null) { return; }

            ProjectDataModel p = Globals.ProjectData;

            // The source starts with one empty author entry, one empty editor entry, and the
            // current time as its access date.
            SourceModel new_source = new SourceModel() { Type = SourceType.Custom, Title = "Custom Snippet",
                AccessDate = DateTime.Now };
            new_source.Authors.Add(""); new_source.Editors.Add("");
            p.Sources.Add(new_source);

            // The snippet is flagged as custom, not a quote and not reworded, with its metadata
            // already marked complete.
            SnippetModel newSnippet = new SnippetModel() { Name = "New Custom Snippet", SourceID = new_source.ID, 
                HasBeenReworded = false, IsCustom = true, IsQuote = false, MetaDataComplete = true};

            if (((row as FrameworkElement).DataContext.ToString()).Contains("TaskModel"))                        // "Add Snippet" from task
            {
                TaskModel dataContext = (row as FrameworkElement).DataContext as TaskModel;

                // Bottom from a task: the snippet becomes the task's first snippet.
                if (position == "Bottom")
                {
                    dataContext.Snippets.Insert(0, newSnippet);
                }

                // Top from a task: the snippet is appended to the previous task's snippets, or,
                // for the first task, to the section's own snippets. Example: with tasks [A, B]
                // and B clicked, it goes to A.
                if (position == "Top")
                {
                    SectionModel parent = dataContext.getParentSection();

                    if (parent.Tasks.IndexOf(dataContext) != 0) { parent.Tasks[parent.Tasks.IndexOf(dataContext) - 1].Snippets.Add(newSnippet); }
                    else { parent.Snippets.Add(newSnippet); }
                }
            }

            if (((row as FrameworkElement).DataContext.ToString()).Contains("SectionModel"))                        // "Add Snippet" from section
            {
                SectionModel dataContext = (row as FrameworkElement).DataContext as SectionModel;

                // Bottom from a section: the snippet becomes that section's first snippet.
                if (position == "Bottom")
                {
                    dataContext.Snippets.Insert(0, newSnippet);
                }

                // Top from a section: the row before this one decides where the snippet goes. A
                // snippet row is first replaced by its parent, and the new snippet is then
                // appended to that section or task.
                if (position == "Top")
                {
                    object prevRowContext = this.previousRowContext(row);

                    if (prevRowContext.ToString().Contains("SnippetModel")) { prevRowContext = (prevRowContext as SnippetModel).getParent(); }
                    if (prevRowContext.ToString().Contains("SectionModel")) { (prevRowContext as SectionModel).Snippets.Add(newSnippet); }
                    if (prevRowContext.ToString().Contains("TaskModel")) { (prevRowContext as TaskModel).Snippets.Add(newSnippet); }
                }
            }

            if (((row as FrameworkElement).DataContext.ToString()).Contains("SnippetModel"))                        // "Add Snippet" from snippet
            {
                SnippetModel dataContext = (row as FrameworkElement).DataContext as SnippetModel;
                object parent = dataContext.getParent();

                if (parent.ToString().Contains("SectionModel"))                                                     // "Add Snippet" from snippet from section
                {
                    SectionModel sectionParent = parent as SectionModel;

                    if (position == "Top")
                    {
                        // Both branches insert at the clicked snippet's index, so the new snippet
                        // lands just before it.
                        if (sectionParent.Snippets.IndexOf(dataContext) != 0) { sectionParent.Snippets.Insert(sectionParent.Snippets.IndexOf(dataContext), newSnippet); }
                        else { sectionParent.Snippets.Insert(0, newSnippet); }
                    }

                    if (position == "Bottom")
                    {
                        // Bottom: the new snippet goes right after the clicked one, or is appended
                        // when the clicked one is last. Example: [S1, S2] with S1 clicked gives
                        // [S1, new, S2].
                        if (sectionParent.Snippets.IndexOf(dataContext) != sectionParent.Snippets.Count - 1) { sectionParent.Snippets.Insert(sectionParent.Snippets.IndexOf(dataContext) + 1, newSnippet); }
                        else { sectionParent.Snippets.Add(newSnippet); }
                    }
                }

                if (parent.ToString().Contains("TaskModel"))                                                        // "Add Snippet" from snippet from task
                {
                    TaskModel taskParent = parent as TaskModel;

                    // Snippets in a task follow the same before and after rules as snippets in a
                    // section.
                    if (position == "Top")
                    {
                        if (taskParent.Snippets.IndexOf(dataContext) != 0) { taskParent.Snippets.Insert(taskParent.Snippets.IndexOf(dataContext), newSnippet); }
                        else { taskParent.Snippets.Insert(0, newSnippet); }
                    }

                    if (position == "Bottom")
                    {
                        if (taskParent.Snippets.IndexOf(dataContext) != taskParent.Snippets.Count - 1) { taskParent.Snippets.Insert(taskParent.Snippets.IndexOf(dataContext) + 1, newSnippet); }
                        else { taskParent.Snippets.Add(newSnippet); }
                    }
                }   
            }

            // The new snippet is selected the same way as new sections.
            this.droppedRow = newSnippet;
            this.selectedRow = newSnippet;
            this.highlightOnlySelectedRow();
            this.focusSelectedRowText();
            this.setAvaliableMenuButtons();
        }

        /// <summary>
        /// Starts a drag when the left button is held over a row and no text box is clicked. With
        /// the button up, it shows the menu adorner for the row under the pointer instead.
        /// </summary>
        private void Row_MouseMove(object sender, MouseEventArgs e)
        {
            
            // Rows listed in hitDisabled get hit testing turned back on at the next mouse move
            // over a row, and the list is emptied.
            if (this.hitDisabled.Count > 0)
            {
                foreach (UIElement row in this.hitDisabled)
                {
                    row.IsHitTestVisible = true;
                }

                this.hitDisabled.Clear();
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A clicked text box blocks dragging, and the draggedRow test stops repeated moves
                // during one drag from starting another.
                if (this.clickedTextBox == null)
                {
                    if (this.draggedRow == null)
                    {
                        // initialHeight keeps the row's height from before the drag. The mouse
                        // position relative to parentGrid is used to place the ghost adorner.
                        this.initialHeight = (sender as FrameworkElement).ActualHeight;

                        this.draggedRow = sender as FrameworkElement;

                        Point mousePosition = e.GetPosition(this.parentGrid as IInputElement);

                        this.removeRowAdorners("");
                        this.applyGhostAdorner(this.parentGrid, this.draggedRow, mousePosition);

                        try
                        {
                            // DragDrop.DoDragDrop does not return until the drag ends; the row is
                            // passed as both the drag source and the data.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                DragDropEffects inProgressDrag = DragDrop.DoDragDrop(sender as DependencyObject,
                                sender as DependencyObject, DragDropEffects.Copy | DragDropEffects.Move);

                                // None means the drag ended without any drop being accepted. In
                                // that case the hovered target row is reset, adorners are removed,
                                // the dragged row's height is saved in droppedRowHeight, and
                                // draggedRow is cleared for the next drag. When a drop is
                                // accepted, draggedRow is left as it is here.
                                if (inProgressDrag == DragDropEffects.None)
                                {
                                    if (this.draggedRow != null)
                                    {
                                        this.resetRow(this.targetRowRelativePosition);
                                        this.removeRowAdorners("");
                                        this.droppedRowHeight = this.draggedRow.ActualHeight;
                                        this.draggedRow = null;
                                    }
                                }
                            }), DispatcherPriority.ApplicationIdle);

                        }
                        catch (InvalidOperationException) // if user hovers too far away from window without releasing mouse
                        {
                            // The same clean-up as for a drag that ends with no effect.
                            if (this.draggedRow != null)
                            {
                                this.resetRow(this.targetRowRelativePosition);
                                this.removeRowAdorners("");
                                this.droppedRowHeight = this.draggedRow.ActualHeight;
                                this.draggedRow = null;
                            }
                        }
                    }
                }
            }

            else
            {
                // Button up: earlier adorners are removed first, then the menu adorner is placed
                // at the pointer's offset inside the row.
                this.removeRowAdorners("");
                Point offset = e.GetPosition(sender as IInputElement);
                this.applyMenuAdorner(sender as FrameworkElement, offset);
            }

            // Leaves the event unhandled so it continues to route.
            e.Handled = false;
        }

        /// <summary>
        /// Tracks which row the drag is over and which half of that row the pointer is in.
        /// </summary>
        private void Row_DragOver(object sender, DragEventArgs e)
        {
            if (this.clickedTextBox == null)
            {
                // The previous target is reset using its stored half before the new row replaces
                // it as targetRow.
                if (this.targetRow != null)
                {
                    this.resetRow(this.targetRowRelativePosition);
                }
                this.targetRow = sender as FrameworkElement;

                Point mousePositionInTarget = e.GetPosition(this.targetRow);

                // Only drags started by Row_MouseMove, which sets draggedRow, mark a position
                // here.
                if (this.draggedRow != null)
                {
                    // The upper half means Top. For a row 40 pixels high, Y = 15 is below 20 and
                    // gives Top, while Y = 25 gives Bottom. The margin animation runs only when
                    // isValidDrop accepts that drop, but the row adorner is applied either way.
                    if (mousePositionInTarget.Y < (this.targetRow.ActualHeight / 2))
                    {
                        this.targetRowRelativePosition = "Top";

                        if (isValidDrop(this.draggedRow, this.targetRow, "Top"))
                        {
                            animateMargin(this.targetRow, "Expand_Top");
                        }
                        this.applyRowAdorner(this.targetRow, e);
                    }
                    else
                    {
                        this.targetRowRelativePosition = "Bottom";

                        if (isValidDrop(this.draggedRow, this.targetRow, "Bottom"))
                        {
                            animateMargin(this.targetRow, "Expand_Bottom");
                        }
                        this.applyRowAdorner(this.targetRow, e);
                    }
                }
            }
        }
    }
}
