/*
 * Moves, copies and deletes rows in a project tree of sections, tasks and snippets, relative to a
 * target row. moveRow works out which model kinds sit behind the source and target elements.
 * Depending on the class-level delete and copy flags, it then either removes the source row or
 * passes it, or a clone of it when copying, to moveSection, moveTask or moveSnippet with a "Top"
 * or "Bottom" position. moveSnippet and moveTask first detach the item from its current owner and
 * then insert it next to the target. A drop beside a section or task is often resolved into the
 * end of whatever list comes just before that row. Each handled case in moveRow ends by calling
 * setAvaliableMenuButtons, and delete mode also clears the delete flag.
 */
using HtmlAgilityPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WritingHelper.Models;
using WritingHelper.Views;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DragDrop = System.Windows.DragDrop;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace WritingHelper.Views
{
    public partial class OrganiseStructureControl : UserControl
    {
        /// <summary>
        /// Places the row behind source above ("Top") or below ("Bottom") the target row, or
        /// deletes it when the delete flag is set. The pair of model kinds and the delete and copy
        /// flags select one branch, and every branch returns, so at most one action runs per call.
        /// When copy is set, a clone of the source is passed on in place of the original.
        /// </summary>
        public void moveRow(FrameworkElement source, FrameworkElement target, string position)
        {
            // Any string other than the exact literals "Top" and "Bottom" throws instead of being
            // ignored; every helper below compares position against these two literals.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            // A missing element, or one with no bound model, is a silent no-op, and the menu
            // buttons are not refreshed in this case.
            if (source == null || source.DataContext == null || target == null || target.DataContext == null)
            {
                return;
            }
            // The row kind comes from whether the bound object's ToString text contains a model
            // type name, followed by an as-cast. Each of the three locals stays null unless the
            // text names that type, and a model that overrides ToString is judged by its
            // overridden text.
            SectionModel sourceRowSection = null;
            TaskModel sourceRowTask = null;
            SnippetModel sourceRowSnippet = null;
            if ((source.DataContext.ToString().Contains("SectionModel")))
            {
                sourceRowSection = source.DataContext as SectionModel;
            }
            if ((source.DataContext.ToString().Contains("TaskModel")))
            {
                sourceRowTask = source.DataContext as TaskModel;
            }
            if ((source.DataContext.ToString().Contains("SnippetModel")))
            {
                sourceRowSnippet = source.DataContext as SnippetModel;
            }
            // The same classification is applied to the target row; which of these locals is set
            // decides the branch taken below.
            SectionModel targetRowSection = null;
            TaskModel targetRowTask = null;
            SnippetModel targetRowSnippet = null;
            if ((target.DataContext.ToString().Contains("SectionModel")))
            {
                targetRowSection = target.DataContext as SectionModel;
            }
            if ((target.DataContext.ToString().Contains("TaskModel")))
            {
                targetRowTask = target.DataContext as TaskModel;
            }
            if ((target.DataContext.ToString().Contains("SnippetModel")))
            {
                targetRowSnippet = target.DataContext as SnippetModel;
            }

            // A section dropped on a snippet. It moves only when the snippet is at the end of its
            // owner's content in the ways checked below. In every other case nothing moves, but
            // the buttons are still refreshed and the method returns.
            if (sourceRowSection != null && targetRowSnippet != null && !delete)
            {
                var parent = targetRowSnippet.getParent();
                SectionModel parentSection = null;
                TaskModel parentTask = null;
                // Dropping a section above a snippet is never accepted; only the buttons are
                // refreshed.
                if (position == "Top")
                {
                    setAvaliableMenuButtons();
                    return;
                }
                // The snippet sits directly in a section. A move here always uses "Bottom",
                // because "Top" has already returned, and always passes that section as the target
                // with the indirect flag set.
                if (parent.ToString().Contains("SectionModel"))
                {
                    parentSection = parent as SectionModel;
                    // For a top-level section that has child sections, the drop counts only when
                    // the snippet is its last snippet and the section has no tasks. Its child
                    // sections do not block the move.
                    if (ProjectProperty.Sections.Contains(parentSection) && parentSection.ChildSections.Count > 0)
                    {
                        if (parentSection.Snippets.IndexOf(targetRowSnippet) == parentSection.Snippets.Count - 1
                            && parentSection.Tasks.Count == 0)
                        {
                            if (!copy)
                            {
                                moveSection(sourceRowSection, parentSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceRowSection.clone(), parentSection, position, true);
                            }
                        }
                    }
                    else if (parentSection.Snippets.IndexOf(targetRowSnippet) == parentSection.Snippets.Count - 1
                        && parentSection.Tasks.Count == 0 && parentSection.ChildSections.Count == 0)
                    {
                        if (!ProjectProperty.Sections.Contains(sourceRowSection))
                        {
                            if (!copy)
                            {
                                moveSection(sourceRowSection, parentSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceRowSection.clone(), parentSection, position, true);
                            }
                        }
                        else if (ProjectProperty.Sections.Contains(parentSection))
                        {
                            if (!copy)
                            {
                                moveSection(sourceRowSection, parentSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceRowSection.clone(), parentSection, position, true);
                            }
                        }
                        else
                        {
                            var grandparent = parentSection.getParent(ProjectProperty);
                            if (!copy)
                            {
                                moveSection(sourceRowSection, parentSection, position, true);
                            }
                            else
                            {
                                moveSection(sourceRowSection.clone(), parentSection, position, true);
                            }
                        }
                    }
                }
                // The snippet sits in a task. The section moves only when the snippet is the
                // task's last snippet and the task is the last task of its section. The move is
                // then made relative to that section, not the task. Example: a section with tasks
                // [T1, T2], where T2 holds [s1, s2]: a drop on s2 moves, while a drop on s1 or on
                // any of T1's snippets does nothing.
                if (parent.ToString().Contains("TaskModel"))
                {
                    parentTask = parent as TaskModel;
                    var grandparent = parentTask.getParentSection(ProjectProperty);
                    if (parentTask.Snippets.IndexOf(targetRowSnippet) == parentTask.Snippets.Count - 1
                        && grandparent.Tasks.IndexOf(parentTask) == grandparent.Tasks.Count - 1)
                    {
                        if (!copy)
                        {
                            moveSection(sourceRowSection, grandparent, position, true);
                        }
                        else
                        {
                            moveSection(sourceRowSection.clone(), grandparent, position, true);
                        }
                    }
                }

                setAvaliableMenuButtons();
                return;
            }
            // A task dropped on a snippet is accepted only when the snippet is the last in its
            // owner. moveTask, called with indirect set, retargets to the snippet's owner itself.
            // A task dropped after a section's last snippet therefore becomes that section's first
            // task, and one dropped after a task's last snippet goes right after that task.
            if (sourceRowTask != null && targetRowSnippet != null && !delete)
            {
                var parent = targetRowSnippet.getParent();
                SectionModel parentSection = null;
                TaskModel parentTask = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    parentSection = parent as SectionModel;
                    if (parentSection.Snippets.IndexOf(targetRowSnippet) == parentSection.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            moveTask(sourceRowTask, targetRowSnippet, targetRowTask, targetRowSection, position, true);
                        }
                        else
                        {
                            moveTask(sourceRowTask.clone(), targetRowSnippet, targetRowTask, targetRowSection, position, true);
                        }
                    }
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    parentTask = parent as TaskModel;
                    if (parentTask.Snippets.IndexOf(targetRowSnippet) == parentTask.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            // The task that owns the snippet is passed as the target task, so
                            // moveTask places the source task after it.
                            moveTask(sourceRowTask, targetRowSnippet, parentTask, targetRowSection, position, true);
                        }
                        else
                        {
                            moveTask(sourceRowTask.clone(), targetRowSnippet, parentTask, targetRowSection, position, true);
                        }
                    }
                }

                setAvaliableMenuButtons();
                return;
            }
            // A section dropped on a section; moveSection decides the placement, with indirect
            // false because the target row is itself a section.
            if (sourceRowSection != null && targetRowSection != null && !delete)
            {
                if (!copy)
                {
                    moveSection(sourceRowSection, targetRowSection, position, false);
                }
                else
                {
                    moveSection(sourceRowSection.clone(), targetRowSection, position, false);
                }

                setAvaliableMenuButtons();
                return;
            }

            // Every remaining task source lands here, which means task onto task or task onto
            // section, since a snippet target returned above. With indirect false, moveTask also
            // rejects "Bottom" drops on rows that already hold snippets.
            if (sourceRowTask != null && !delete)
            {
                if (!copy)
                {
                    moveTask(sourceRowTask, targetRowSnippet, targetRowTask, targetRowSection, position, false);
                }
                else
                {
                    moveTask(sourceRowTask.clone(), targetRowSnippet, targetRowTask, targetRowSection, position, false);
                }
                setAvaliableMenuButtons();
                return;
            }

            // A section dropped on a task is accepted only at the edges of the task list: below
            // the last task or above the first. In either case it is placed relative to the task's
            // section, with indirect set. Example: with tasks [T1, T2, T3], "Bottom" on T3 or
            // "Top" on T1 moves, and any drop on T2 changes nothing.
            if (targetRowTask != null && sourceRowTask == null && sourceRowSection != null && !delete)
            {
                var taskParentSection = targetRowTask.getParentSection(ProjectProperty);
                if (position == "Bottom" && taskParentSection.Tasks.IndexOf(targetRowTask) == taskParentSection.Tasks.Count - 1)
                {
                    if (!copy)
                    {
                        moveSection(sourceRowSection, taskParentSection, position, true);
                    }
                    else
                    {
                        moveSection(sourceRowSection.clone(), taskParentSection, position, true);
                    }
                }
                else if (position == "Top" && taskParentSection.Tasks.IndexOf(targetRowTask) == 0)
                {
                    if (!copy)
                    {
                        moveSection(sourceRowSection, taskParentSection, position, true);
                    }
                    else
                    {
                        moveSection(sourceRowSection.clone(), taskParentSection, position, true);
                    }
                }
                setAvaliableMenuButtons();
                return;
            }
            // A snippet source with any target kind; moveSnippet acts on whichever target argument
            // is non-null.
            if (sourceRowSnippet != null && !delete) //snippets
            {
                if (!copy)
                {
                    moveSnippet(sourceRowSnippet, targetRowSnippet, targetRowTask, targetRowSection, position);
                }
                else
                {
                    moveSnippet(sourceRowSnippet.clone(), targetRowSnippet, targetRowTask, targetRowSection, position);
                }
                setAvaliableMenuButtons();
                return;
            }

            // Delete mode removes the source row; the target is used only by the earlier null
            // check. Content held by a removed section or task is rehomed rather than dropped. Its
            // snippets go to the first top-level section, and its tasks and child sections go to a
            // neighbouring section.
            if (delete)
            {
                if (sourceRowSection != null)
                {
                    // Declining the confirmation clears delete mode, so the next call to moveRow
                    // is handled as an ordinary move.
                    if (!confirmSectionRemoval(sourceRowSection))
                    {
                        delete = false;
                        setAvaliableMenuButtons();
                        return;
                    }
                    // The selection is cleared so that selectedRow does not keep pointing at a row
                    // that has left the tree.
                    if (sourceRowSection == selectedRow)
                    {
                        selectedRow = null;
                    }
                    // The top-level section at index 2 is the one the move helpers mark as
                    // orphaned. If it holds tasks or child sections, they are handed to a new
                    // section named "Orphaned" inserted at that same index, so the position is
                    // refilled.
                    if (ProjectProperty.Sections.Contains(sourceRowSection) && ProjectProperty.Sections.IndexOf(sourceRowSection) == 2)
                    {
                        foreach (SnippetModel s in sourceRowSection.Snippets)
                        {
                            ProjectProperty.Sections[0].Snippets.Add(s);
                        }
                        if (sourceRowSection.ChildSections.Count > 0 || sourceRowSection.Tasks.Count > 0)
                        {
                            // The new section takes over the removed section's ChildSections and
                            // Tasks collection objects directly. Every section returned by
                            // getDescendants is given the new section's colour. After the insert,
                            // the removed section sits at index 3, and the removal at the end
                            // finds it through its parent, not by index.
                            var newSection = new SectionModel { Name = "Orphaned", Colour = "#FFFFFF9F", ChildSections = sourceRowSection.ChildSections, Tasks = sourceRowSection.Tasks };
                            foreach (SectionModel s in newSection.getDescendants(newSection))
                            {
                                s.Colour = newSection.Colour;
                            }
                            ProjectProperty.Sections.Insert(2, newSection);
                            // The new section becomes the selection and is highlighted; the
                            // snippet panel is rebuilt only while the snippets tab is showing.
                            selectedRow = newSection;
                            highlightOnlySelectedRow();
                            if (inSnippetsTab)
                            {
                                updateSnippetPanel();
                            }
                        }
                    }
                    else
                    {
                        // For any other section, the snippets go to Sections[0] first, then the
                        // tasks and child sections move to the row above it.
                        foreach (SnippetModel s in sourceRowSection.Snippets)
                        {
                            ProjectProperty.Sections[0].Snippets.Add(s);
                        }
                        // For a top-level section, the previous top-level section adopts its
                        // content. The tasks go to that section's last child section, only one
                        // level down, or to the section itself when it has no children. Its child
                        // sections are appended to that section's children and take its colour.
                        // Example: removing Sections[4] when Sections[3] has children [A, B] gives
                        // B the tasks and appends the child sections after B.
                        if (ProjectProperty.Sections.Contains(sourceRowSection))
                        {
                            var parentSection = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(sourceRowSection) - 1];
                            SectionModel section;
                            if (parentSection.ChildSections.Count > 0)
                            {
                                section = parentSection.ChildSections[parentSection.ChildSections.Count - 1];
                            }
                            else
                            {
                                section = parentSection;
                            }
                            foreach (TaskModel t in sourceRowSection.Tasks)
                            {
                                section.Tasks.Add(t);
                            }
                            foreach (SectionModel cs in sourceRowSection.ChildSections)
                            {
                                cs.Colour = parentSection.Colour;
                                parentSection.ChildSections.Add(cs);
                            }
                        }
                        else
                        {
                            // For a nested section, the tasks go to its previous sibling, or to
                            // its parent section when it is the first child.
                            SectionModel parentSection = sourceRowSection.getParent(ProjectProperty) as SectionModel;
                            SectionModel section;
                            if (parentSection.ChildSections.IndexOf(sourceRowSection) > 0)
                            {
                                section = parentSection.ChildSections[parentSection.ChildSections.IndexOf(sourceRowSection) - 1];
                            }
                            else
                            {
                                section = parentSection;
                            }
                            foreach (TaskModel t in sourceRowSection.Tasks)
                            {
                                section.Tasks.Add(t);
                            }
                            // Its child sections move up to its parent, in place of it.
                            int insertAt = parentSection.ChildSections.IndexOf(sourceRowSection) + 1;
                            // insertAt advances after each insert, so the child sections keep
                            // their order and land directly after the section being removed.
                            // Example: parent children [P, S, Q], where S has [c1, c2], become [P,
                            // S, c1, c2, Q] and then [P, c1, c2, Q] once S is removed below.
                            foreach (SectionModel cs in sourceRowSection.ChildSections)
                            {
                                parentSection.ChildSections.Insert(insertAt++, cs);
                            }
                        }
                    }
                    // The removal comes last, after everything the section held has been copied
                    // out. Its parent is either a section or, for a top-level row, the project
                    // itself.
                    var parent = sourceRowSection.getParent(ProjectProperty);
                    if(parent.ToString().Contains("SectionModel"))
                    {
                        (parent as SectionModel).ChildSections.Remove(sourceRowSection);
                    }
                    if(parent.ToString().Contains("ProjectDataModel"))
                    {
                        (parent as ProjectDataModel).Sections.Remove(sourceRowSection);
                    }
                }
                // Deleting a task clears it from the selection, moves its snippets to Sections[0]
                // and removes it from the section that owns it.
                if (sourceRowTask != null)
                {
                    if (sourceRowTask == selectedRow)
                    {
                        selectedRow = null;
                    }
                    foreach (SnippetModel s in sourceRowTask.Snippets)
                    {
                        ProjectProperty.Sections[0].Snippets.Add(s);
                    }

                    sourceRowTask.getParentSection(ProjectProperty).Tasks.Remove(sourceRowTask);
                }

                if (sourceRowSnippet != null)
                {
                    if (sourceRowSnippet == selectedRow)
                    {
                        selectedRow = null;
                    }
                    // While the snippets tab is showing, the logical tree is walked upward to the
                    // first element whose ToString text names SnippetsTabControl. If that control
                    // currently shows this snippet, its selection is cleared first. If the walk
                    // reaches the top without a match, this step is skipped.
                    if (inSnippetsTab)
                    {
                        DependencyObject stc = LogicalTreeHelper.GetParent(this);
                        while (stc != null && !stc.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                        {
                            stc = LogicalTreeHelper.GetParent(stc);
                        }
                        if (stc != null)
                        {
                            SnippetsTabControl control = stc as SnippetsTabControl;
                            if (sourceRowSnippet == control.selectedSnippet)
                            {
                                control.updateSelectedSnippet(null, false);
                            }
                        }
                    }
                    // Before the snippet leaves its owner, its ID is taken out of
                    // AssociatedSnippetGuids on every highlight in its source whose HightlightID
                    // equals the snippet's HighlightID. The same steps run whether the owner is a
                    // section or a task.
                    var Source = sourceRowSnippet.getParent();
                    if(Source.ToString().Contains("SectionModel"))
                    {
                        foreach (HighlightModel h in sourceRowSnippet.GetSource().Highlights)
                        {
                            if(h.HightlightID == sourceRowSnippet.HighlightID)
                            {
                                h.AssociatedSnippetGuids.Remove(sourceRowSnippet.SnippetID);
                            }
                        }
                        (Source as SectionModel).Snippets.Remove(sourceRowSnippet);
                    }
                    if (Source.ToString().Contains("TaskModel"))
                    {
                        foreach (HighlightModel h in sourceRowSnippet.GetSource().Highlights)
                        {
                            if (h.HightlightID == sourceRowSnippet.HighlightID)
                            {
                                h.AssociatedSnippetGuids.Remove(sourceRowSnippet.SnippetID);
                            }
                        }
                        (Source as TaskModel).Snippets.Remove(sourceRowSnippet);
                    }
                }
                // Delete mode covers a single removal: the flag is cleared here whatever kind of
                // row was deleted.
                delete = false;
                setAvaliableMenuButtons();
                return;
            }
        }
        /// <summary>
        /// Moves a snippet next to a target given as a task, a section or a snippet, and each
        /// non-null target runs its own block. For a task or section target, "Bottom" makes the
        /// snippet that row's first snippet. "Top" appends it to the end of the list just before
        /// the row: a previous task's snippets, a previous section's last task, or the parent's own
        /// snippets. A snippet target reorders the snippet within or across snippet lists.
        /// </summary>
        private void moveSnippet(SnippetModel sourceSnippet, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, string position)
        {
            if (sourceSnippet == null)
            {
                return;
            }
            // For a task target, the snippet is first detached from whichever section or task
            // currently holds it.
            if (targetTask != null)
            {
                var parent = sourceSnippet.getParent();
                SectionModel parentSection = null;
                TaskModel parentTask = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    parentSection = parent as SectionModel;
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    parentTask = parent as TaskModel;
                }
                var section = targetTask.getParentSection(ProjectProperty);
                if(parentSection != null)
                {
                    parentSection.Snippets.Remove(sourceSnippet);
                }
                if(parentTask != null)
                {
                    parentTask.Snippets.Remove(sourceSnippet);
                }
                // "Top" on the first task of a section appends the snippet to the section's own
                // snippets; on any later task it is appended to the previous task's snippets.
                // Example: with tasks [T1, T2], "Top" on T2 puts it at the end of T1's snippets.
                if (position == "Top")
                {
                    if (section.Tasks.IndexOf(targetTask) == 0)
                    {
                        section.Snippets.Add(sourceSnippet);
                    }
                    else
                    {
                        section.Tasks[section.Tasks.IndexOf(targetTask) - 1].Snippets.Add(sourceSnippet);
                    }
                }
                // "Bottom" makes the snippet the target task's first snippet.
                if(position == "Bottom")
                {
                    targetTask.Snippets.Insert(0, sourceSnippet);
                }
            }
            // For a section target, parentContainer is the parent section for a nested section, or
            // the project for a top-level one.
            if (targetSection != null)
            {
                var parent = sourceSnippet.getParent();
                SectionModel parentSection = null;
                TaskModel parentTask = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    parentSection = parent as SectionModel;
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    parentTask = parent as TaskModel;
                }
                var parentContainer = targetSection.getParent(ProjectProperty);
                SectionModel section = null;
                ProjectDataModel project = null;
                if (parentContainer.ToString().Contains("SectionModel"))
                {
                    section = parentContainer as SectionModel;
                }
                if (parentContainer.ToString().Contains("ProjectDataModel"))
                {
                    project = parentContainer as ProjectDataModel;
                }
                // "Top" on the top-level section at index 2, the one marked as orphaned, is not a
                // valid place, and nothing is inserted there.
                bool sectionValid = true;
                if (project != null && project.Sections[2] == targetSection && position == "Top")//orphaned section
                {
                    sectionValid = false;
                }
                // On such a drop the only possible change is removing the snippet from its owner,
                // and that happens only while copy is set.
                if(!sectionValid)
                {
                    if (copy)
                    {
                        if (parentSection != null)
                        {
                            parentSection.Snippets.Remove(sourceSnippet);
                        }
                        if (parentTask != null)
                        {
                            parentTask.Snippets.Remove(sourceSnippet);
                        }
                    }
                }
                else
                {
                    if (parentSection != null)
                    {
                        parentSection.Snippets.Remove(sourceSnippet);
                    }
                    if (parentTask != null)
                    {
                        parentTask.Snippets.Remove(sourceSnippet);
                    }
                    // "Top" on a nested section that is its parent's first child sends the snippet
                    // to the end of the parent's last task, or to the parent's own snippets when
                    // it has no tasks. For any later child, the previous sibling is used the same
                    // way.
                    if (position == "Top")
                    {
                        if(section != null)
                        {
                            if (section.ChildSections.IndexOf(targetSection) == 0)
                            {
                                if (section.Tasks.Count > 0)
                                {
                                    section.Tasks[section.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    section.Snippets.Add(sourceSnippet);
                                }
                            }
                            else
                            {
                                var innerSection = section.ChildSections[section.ChildSections.IndexOf(targetSection) - 1];
                                if (innerSection.Tasks.Count == 0)
                                {
                                    innerSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    innerSection.Tasks[innerSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                        }
                        // "Top" on a top-level section hands the snippet to the previous top-level
                        // section. It goes one level down into that section's last child section
                        // if there is one, then into that section's last task if it has tasks.
                        // Example: if Sections[3] has children [A, B] and B has tasks [T1], "Top"
                        // on Sections[4] appends it to T1's snippets.
                        if(project != null)
                        {
                            if (project.Sections.IndexOf(targetSection) == 2)
                            {
                                return;
                            }
                            var pSection = project.Sections[project.Sections.IndexOf(targetSection) - 1];
                            if (pSection.ChildSections.Count == 0)
                            {
                                if (pSection.Tasks.Count == 0)
                                {
                                    pSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    pSection.Tasks[pSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                            else
                            {
                                var innerSection = pSection.ChildSections[pSection.ChildSections.Count - 1];
                                if (innerSection.Tasks.Count == 0)
                                {
                                    innerSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    innerSection.Tasks[innerSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                        }
                    }
                    // "Bottom" makes the snippet the section's first snippet.
                    if (position == "Bottom")
                    {
                        targetSection.Snippets.Insert(0, sourceSnippet);
                    }
                }
            }
            // For a snippet target, the source is placed beside the target snippet in the target's
            // list, which may be the list it came from.
            if(targetSnippet != null)
            {
                var sourceParent = sourceSnippet.getParent();
                SectionModel sourceParentSection = null;
                TaskModel sourceParentTask = null;
                if (sourceParent.ToString().Contains("SectionModel"))
                {
                    sourceParentSection = sourceParent as SectionModel;
                }
                if (sourceParent.ToString().Contains("TaskModel"))
                {
                    sourceParentTask = sourceParent as TaskModel;
                }
                var targetParent = targetSnippet.getParent();
                SectionModel targetParentSection = null;
                TaskModel targetParentTask = null;
                if (targetParent.ToString().Contains("SectionModel"))
                {
                    targetParentSection = targetParent as SectionModel;
                }
                if (targetParent.ToString().Contains("TaskModel"))
                {
                    targetParentTask = targetParent as TaskModel;
                }
                // sameParent is true only when both snippets belong to the same section or to the
                // same task; it selects how the index is adjusted below.
                bool sameParent = false;
                if (sourceParentSection != null && targetParentSection != null && sourceParentSection == targetParentSection)
                {
                    sameParent = true;
                }
                if (sourceParentTask != null && targetParentTask != null && sourceParentTask == targetParentTask)
                {
                    sameParent = true;
                }
                // targetIndex is read before the source is removed, so it holds the target's
                // original position.
                int targetIndex = 0;
                if (targetParentSection != null)
                {
                    targetIndex = targetParentSection.Snippets.IndexOf(targetSnippet);
                }
                if (targetParentTask != null)
                {
                    targetIndex = targetParentTask.Snippets.IndexOf(targetSnippet);
                }
                // Dropping a snippet on itself does nothing.
                if(sourceSnippet != null && targetSnippet != null && sourceSnippet != targetSnippet)
                {
                    bool validMove = true;
                    // Within one list, "Top" on the next snippet or "Bottom" on the previous one
                    // would leave the order as it is, so the move is skipped. Example: in [A, B,
                    // C], A dropped with "Top" on B gives targetIndex 1, which equals 0 + 1.
                    if (sameParent == true)
                    {
                        if (targetParentSection != null)
                        {
                            if(position == "Top" && targetIndex == targetParentSection.Snippets.IndexOf(sourceSnippet) + 1)
                            {
                                validMove = false;
                            }
                            if(position == "Bottom" && targetIndex == targetParentSection.Snippets.IndexOf(sourceSnippet) - 1)
                            {
                                validMove = false;
                            }
                        }
                        if (targetParentTask != null)
                        {
                            if (position == "Top" && targetIndex == targetParentTask.Snippets.IndexOf(sourceSnippet) + 1)
                            {
                                validMove = false;
                            }
                            if (position == "Bottom" && targetIndex == targetParentTask.Snippets.IndexOf(sourceSnippet) - 1)
                            {
                                validMove = false;
                            }
                        }
                    }
                    if (validMove)
                    {
                        // shiftRightNeeded records that the source comes before the target in the
                        // target's list. Removing the source then shifts the target one place
                        // left, and only the same-parent branch below reads this flag to correct
                        // for it.
                        bool shiftRightNeeded = false;
                        if (targetParentSection != null && targetIndex > targetParentSection.Snippets.IndexOf(sourceSnippet))
                        {
                            shiftRightNeeded = true;
                        }
                        if (targetParentTask != null && targetIndex > targetParentTask.Snippets.IndexOf(sourceSnippet))
                        {
                            shiftRightNeeded = true;
                        }
                        if (sourceParentSection != null)
                        {
                            sourceParentSection.Snippets.Remove(sourceSnippet);
                        }
                        if (sourceParentTask != null)
                        {
                            sourceParentTask.Snippets.Remove(sourceSnippet);
                        }
                        // Across different lists, removing the source does not move the target.
                        // "Top" inserts at the target's current index, and "Bottom" inserts just
                        // after it, or appends when the target is last.
                        if (sameParent == false)
                        {
                            if (targetParentSection != null)
                            {
                                if (position == "Top")
                                {
                                    if (targetParentSection.Snippets.IndexOf(targetSnippet) == 0)
                                    {
                                        targetParentSection.Snippets.Insert(0, sourceSnippet);
                                    }
                                    else
                                    {
                                        targetParentSection.Snippets.Insert(targetParentSection.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                    }
                                }
                                else if (targetParentSection.Snippets.IndexOf(targetSnippet) == targetParentSection.Snippets.Count - 1)
                                {
                                    targetParentSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    targetParentSection.Snippets.Insert(targetParentSection.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                }
                            }
                            if (targetParentTask != null)
                            {
                                if (position == "Top")
                                {
                                    if (targetParentTask.Snippets.IndexOf(targetSnippet) == 0)
                                    {
                                        targetParentTask.Snippets.Insert(0, sourceSnippet);
                                    }
                                    else
                                    {
                                        targetParentTask.Snippets.Insert(targetParentTask.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                    }
                                }
                                else if (targetParentTask.Snippets.IndexOf(targetSnippet) == targetParentTask.Snippets.Count - 1)
                                {
                                    targetParentTask.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    targetParentTask.Snippets.Insert(targetParentTask.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                }
                            }
                        }
                        else
                        {
                            // When the source came before the target, the target now sits at
                            // targetIndex - 1. "Top" inserts there, just above it. "Bottom"
                            // inserts at targetIndex, just below it, using Add when that equals
                            // the shortened count. Example: in [A, B, C, D], moving B onto D
                            // leaves [A, C, D]; "Top" then gives [A, C, B, D] and "Bottom" gives
                            // [A, C, D, B].
                            if (shiftRightNeeded == true)
                            {
                                if (position == "Top")
                                {
                                    if (targetIndex - 1 == 0)
                                    {
                                        if (targetParentSection != null)
                                        {
                                            targetParentSection.Snippets.Insert(0, sourceSnippet);
                                        }
                                        if (targetParentTask != null)
                                        {
                                            targetParentTask.Snippets.Insert(0, sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        if (targetParentSection != null)
                                        {
                                            targetParentSection.Snippets.Insert(targetIndex - 1, sourceSnippet);
                                        }
                                        if (targetParentTask != null)
                                        {
                                            targetParentTask.Snippets.Insert(targetIndex - 1, sourceSnippet);
                                        }
                                    }
                                }
                                else if (position == "Bottom")
                                {
                                    if (targetParentSection != null)
                                    {
                                        if (targetIndex == targetParentSection.Snippets.Count)
                                        {
                                            targetParentSection.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetParentSection.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                    }
                                    if (targetParentTask != null)
                                    {
                                        if (targetIndex == targetParentTask.Snippets.Count)
                                        {
                                            targetParentTask.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetParentTask.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When the source came after the target, the target keeps its
                                // index, so "Top" inserts at targetIndex and "Bottom" at
                                // targetIndex + 1. Example: in [A, B, C, D], moving D onto B
                                // leaves [A, B, C]; "Top" then gives [A, D, B, C] and "Bottom"
                                // gives [A, B, D, C].
                                if (position == "Top")
                                {
                                    if (targetIndex == 0)
                                    {
                                        if (targetParentSection != null)
                                        {
                                            targetParentSection.Snippets.Insert(0, sourceSnippet);
                                        }
                                        if (targetParentTask != null)
                                        {
                                            targetParentTask.Snippets.Insert(0, sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        if (targetParentSection != null)
                                        {
                                            targetParentSection.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                        if (targetParentTask != null)
                                        {
                                            targetParentTask.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                    }
                                }
                                else if (position == "Bottom")
                                {
                                    if (targetParentSection != null)
                                    {
                                        if (targetIndex == targetParentSection.Snippets.Count)
                                        {
                                            targetParentSection.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetParentSection.Snippets.Insert(targetIndex + 1, sourceSnippet);
                                        }
                                    }
                                    if (targetParentTask != null)
                                    {
                                        if (targetIndex == targetParentTask.Snippets.Count)
                                        {
                                            targetParentTask.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetParentTask.Snippets.Insert(targetIndex + 1, sourceSnippet); ;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Checks whether a task drop is allowed, then removes the task from its section and
        /// inserts it. It may go beside a target task, at the start of a section's tasks, or at the
        /// end of the task list just before a section. moveRow sets indirect when the target row is
        /// a snippet, and this switches off the checks on rows that already hold snippets.
        /// </summary>
        private void moveTask(TaskModel sourceTask, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, string position, bool indirect)
        {
            if (sourceTask != null)
            {
                // A drop is rejected when it is "Top" on the top-level section at index 2, onto
                // the task itself, or onto a snippet that is not the last in its list.
                bool validPosition = true;
                if (targetSection != null && ProjectProperty.Sections.Contains(targetSection)
                    && ProjectProperty.Sections.IndexOf(targetSection) == 2 //orphaned
                    && position == "Top")
                {
                    validPosition = false;
                }
                if (sourceTask == targetTask)
                {
                    validPosition = false;
                }
                if (targetSnippet != null)
                {
                    var parent = targetSnippet.getParent();
                    if (parent.ToString().Contains("SectionModel") &&
                        (parent as SectionModel).Snippets.IndexOf(targetSnippet) != (parent as SectionModel).Snippets.Count - 1)
                    {
                        validPosition = false;
                    }
                    if (parent.ToString().Contains("TaskModel") &&
                    (parent as TaskModel).Snippets.IndexOf(targetSnippet) != (parent as TaskModel).Snippets.Count - 1)
                    {
                        validPosition = false;
                    }
                }
                // For a direct drop with AllowSnippets on, "Bottom" on a section or task that
                // already holds snippets is rejected. The task can then reach that spot only
                // through an indirect drop on the last of those snippets.
                if (indirect == false)
                {
                    if (position == "Bottom" && targetSection != null && AllowSnippets)
                    {
                        if (targetSection.Snippets.Count > 0)
                        {
                            validPosition = false;
                        }
                    }
                    if (targetTask != null && position == "Bottom" && targetTask.Snippets.Count > 0 && AllowSnippets)
                    {
                        validPosition = false;
                    }
                }

                if (validPosition)
                {
                    // The task leaves its current section before any target index is read, so the
                    // indexes below are taken on lists without it.
                    sourceTask.getParentSection(ProjectProperty).Tasks.Remove(sourceTask);
                    // A snippet target is replaced by the snippet's owner and the position forced
                    // to "Bottom". The task then goes right after the owning task, or first among
                    // the owning section's tasks.
                    if (targetSnippet != null)
                    {
                        var parent = targetSnippet.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            targetSection = parent as SectionModel;
                            position = "Bottom";
                        }
                        if (parent.ToString().Contains("TaskModel"))
                        {
                            targetTask = parent as TaskModel;
                            position = "Bottom";
                        }
                    }
                    // "Top" inserts at the target task's index, which puts the source just before
                    // it. "Bottom" inserts just after the target, or appends when the target is
                    // last.
                    if (targetTask != null)
                    {
                        SectionModel parent = targetTask.getParentSection(ProjectProperty);
                        if (position == "Top")
                        {
                            parent.Tasks.Insert(parent.Tasks.IndexOf(targetTask), sourceTask);
                        }
                        else if (position == "Bottom")
                        {
                            if (parent.Tasks.IndexOf(targetTask) != parent.Tasks.Count - 1)
                            {
                                parent.Tasks.Insert(parent.Tasks.IndexOf(targetTask) + 1, sourceTask);
                            }
                            else
                            {
                                parent.Tasks.Add(sourceTask);                            }
                        }
                    }
                    else if (targetSection != null)
                    {
                        // "Bottom" on a section makes the task that section's first task.
                        if (position == "Bottom")
                        {
                            targetSection.Tasks.Insert(0, sourceTask);
                        }
                        // "Top" on a section appends the task to the tasks of whatever comes just
                        // before that section. The entry before the last in the list from
                        // getPathToSection is taken as the section's parent.
                        if (position == "Top")
                        {
                            List<SectionModel> path = getPathToSection(targetSection.SectionID.ToString());
                            SectionModel previousSection = null;
                            ProjectDataModel ProjectPointer = null;
                            if (path.Count > 0)
                            {
                                if (path.Count > 1)
                                {
                                    previousSection = path[path.Count - 2];
                                    // A nested section with an earlier sibling gives the task to
                                    // that sibling, and a first child gives it to the parent
                                    // section. Example: with parent children [A, B], "Top" on B
                                    // appends the task to A's tasks.
                                    if (previousSection.ChildSections.Count > 1 && previousSection.ChildSections.IndexOf(targetSection) != 0)
                                    {
                                        previousSection.ChildSections[previousSection.ChildSections.IndexOf(targetSection) - 1].Tasks.Add(sourceTask);
                                        return;
                                    }
                                    else if (previousSection.ChildSections.IndexOf(targetSection) == 0)
                                    {
                                        previousSection.Tasks.Add(sourceTask);
                                        return;
                                    }
                                }
                                else
                                {
                                    // For a top-level section, the previous top-level section
                                    // receives the task. If that section has child sections,
                                    // NestedSubsections decides how deep it goes: off uses its
                                    // last child, and on follows last children down to the deepest
                                    // one. Example with it on: previous section → last child B →
                                    // B's last child C with no children, and the task is appended
                                    // to C's tasks.
                                    ProjectPointer = ProjectProperty;
                                    SectionModel parentSection = null;
                                    if (ProjectPointer.Sections.Count > 1 && ProjectPointer.Sections.IndexOf(targetSection) != 0)
                                    {
                                        parentSection = ProjectPointer.Sections[ProjectPointer.Sections.IndexOf(targetSection) - 1];
                                        if (parentSection.ChildSections.Count > 0)
                                        {
                                            if (NestedSubsections == false)
                                            {
                                                parentSection.ChildSections[parentSection.ChildSections.Count - 1].Tasks.Add(sourceTask);
                                                return;
                                            }
                                            else
                                            {
                                                var topParentSection = parentSection;
                                                while (topParentSection.ChildSections.Count > 0)
                                                {
                                                    topParentSection = topParentSection.ChildSections[topParentSection.ChildSections.Count - 1];
                                                }
                                                topParentSection.Tasks.Add(sourceTask);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            parentSection.Tasks.Add(sourceTask);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // For a rejected drop nothing is inserted; the task is removed from its
                    // section only while copy is set.
                    if (copy)
                    {
                        sourceTask.getParentSection(ProjectProperty).Tasks.Remove(sourceTask);
                    }
                }
            }
        }
    }
}
