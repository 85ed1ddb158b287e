/*
 * Decides whether a dragged outline row may be dropped on the top or bottom half of another row,
 * and then carries out the move, copy or delete that the drop stands for. Each row is bound
 * through its DataContext to a SectionModel, TaskModel or SnippetModel, and together these form a
 * section, task and snippet hierarchy rooted in Globals.ProjectData.Sections. isValidDrop returns
 * a verdict without calling any move method, while moveRow changes the tree through moveSection,
 * moveTask and moveSnippet, or takes the source apart when deleting. Both read the control's
 * shared copy and delete flags, isValidDrop also reads AllowSnippets, and moveRow clears delete
 * when the user declines a section removal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System;
using System.Windows.Threading;
using WritingHelper.Models;
using GalaSoft.MvvmLight.Command;
using Patagames.Pdf.Net;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using GalaSoft.MvvmLight.Threading;
using System.Runtime.Remoting.Lifetime;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ReviewOutputControl.xaml
    /// </summary>
    public partial class ReviewOutputControl : System.Windows.Controls.UserControl
    {

        //validates whether this is a legal drag drop operation based upon where the current locaton of the mouse is and the object of origination

        private Boolean isValidDrop(FrameworkElement source, FrameworkElement target, string position)
        {
            // position names the half of the target row under the pointer. Only the exact strings
            // "Top" and "Bottom" are accepted; any other value, including null or a different
            // casing, throws before any model is read.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            // While the control is in delete mode, every drop target is reported as invalid, so
            // the rest of the checks run only for move and copy drags.
            if (delete)
            {
                return false;
            }
            /*
             * This section is is regarding the issues to drag and drop:
             * we are creating a list of forbidden objects that if the user
             * tries to move the object towards them, then it will go through.
             * We add the next and previous objects to our main.
             * The next object created and later checked is only for if we go down
             * and we have the object before it to be the first object in the collection.
             * We also add the next object to our parent and only in the single branch it is.
             * If we are trying to add to top, we use the same logic by making the list
             * contain the previous object. This gives the allowance of the logic to say that
             * we cannot put it in that direction.
             */
            object sourceNext = null;
            // Both neighbours are taken around the target row, not the source. Dropping the source
            // below the target changes nothing if the source is already the next row, and dropping
            // it above the target changes nothing if it is already the previous row.
            sourceNext = nextRowContext(target, false);
            object sourcePrev = null;
            sourcePrev = previousRowContext(target);
            // Each list collects the neighbouring model and, when that neighbour is a snippet, the
            // containers above it. This lets a drop be refused when the source is one of those
            // containers as well as when it is the neighbour itself.
            List<object> sourceNextList = new List<object>();
            List<object> sourcePrevList = new List<object>();
            // Copies skip the neighbour check, because a copy dropped next to its original still
            // adds a new row.
            if (!copy && position == "Bottom")
            {
                if (sourceNext != null)
                {
                    sourceNextList.Add(sourceNext);
                    // Model kinds are recognised by whether ToString() contains the class name.
                    // This check relies on these models returning their type name from ToString().
                    if (sourceNext.ToString().Contains("SnippetModel"))
                    {
                        // For a snippet neighbour the climb goes upward: first its parent, then
                        // the owning section when that parent is a task, and then that section's
                        // parent when the section is not top-level.
                        object par = (sourceNext as SnippetModel).getParent();
                        sourceNextList.Add(par);
                        if (par.ToString().Contains("TaskModel"))
                        {
                            SectionModel Psec = (par as TaskModel).getParentSection();
                            sourceNextList.Add(Psec);
                            // A section that is not in Globals.ProjectData.Sections is nested, so
                            // its parent section is added too. The climb stops at top-level
                            // sections.
                            if (!Globals.ProjectData.Sections.Contains(Psec))
                            {
                                sourceNextList.Add(Psec.getParent());
                            }
                        }
                        if (par.ToString().Contains("SnippetModel"))
                        {
                            SectionModel Psec = (par as SectionModel);
                            if (!Globals.ProjectData.Sections.Contains(Psec))
                            {
                                sourceNextList.Add(Psec.getParent());
                            }
                        }
                    }
                    // The comparison is by reference with the source row's bound model. A match
                    // means the drop would leave the source exactly where it already is.
                    if(sourceNextList.Contains(source.DataContext))
                    {
                        return false;
                    }
                }
            }
            if (!copy && position == "Top")
            {
                if (sourcePrev != null)
                {
                    // This is the same upward climb as in the Bottom case, applied to the row
                    // above the target.
                    sourcePrevList.Add(sourcePrev);
                    if (sourcePrev.ToString().Contains("SnippetModel"))
                    {
                        object par = (sourcePrev as SnippetModel).getParent();
                        sourcePrevList.Add(par);
                        if (par.ToString().Contains("TaskModel"))
                        {
                            SectionModel Psec = (par as TaskModel).getParentSection();
                            sourcePrevList.Add(Psec);
                            if (!Globals.ProjectData.Sections.Contains(Psec))
                            {
                                sourcePrevList.Add(Psec.getParent());
                            }
                        }
                        if (par.ToString().Contains("SnippetModel"))
                        {
                            SectionModel Psec = (par as SectionModel);
                            if (!Globals.ProjectData.Sections.Contains(Psec))
                            {
                                sourcePrevList.Add(Psec.getParent());
                            }
                        }
                    }
                    // Example: dragging task B onto the top half of the row directly below B finds
                    // B in this list, so the drop is refused.
                    if (sourcePrevList.Contains(source.DataContext))
                    {
                        return false;
                    }
                }
            }
            //hierarchy of section, task, snippet
            SectionModel sourceSection = null;
            TaskModel sourceTask = null;
            SnippetModel sourceSnippet = null;
            // The three kinds are probed separately. If the DataContext is none of these models,
            // all three source variables stay null and only the generic checks further down apply
            // to it.
            if (source.DataContext.ToString().Contains("SectionModel"))
            {
                sourceSection = source.DataContext as SectionModel;
            }
            if(source.DataContext.ToString().Contains("TaskModel"))
            {
                sourceTask = source.DataContext as TaskModel;
            }
            if(source.DataContext.ToString().Contains("SnippetModel"))
            {
                sourceSnippet = source.DataContext as SnippetModel;
            }
            SectionModel TargetSection = null;
            TaskModel TargetTask = null;
            SnippetModel TargetSnippet = null;
            // The target row is classified the same way, so each target variable is non-null only
            // when the target's DataContext names that model.
            if (target.DataContext.ToString().Contains("SectionModel"))
            {
                TargetSection = target.DataContext as SectionModel;
            }
            if (target.DataContext.ToString().Contains("TaskModel"))
            {
                TargetTask = target.DataContext as TaskModel;
            }
            if (target.DataContext.ToString().Contains("SnippetModel"))
            {
                TargetSnippet = target.DataContext as SnippetModel;
            }
            /*
             * Allowable movements for Snippet
             * if we are bound to the tasks of a section we cannot go top of it
             * if we are the same snippet
             * else we can go anywhere else
             */
            if (sourceSnippet != null)
            {
                // Every snippet source is decided here. It is refused above the top-level section
                // at index 2 of Globals.ProjectData.Sections, and onto itself unless copying; any
                // other drop is accepted. From here on the source is a section, a task or an
                // unrecognised model.
                if (TargetSection != null && Globals.ProjectData.Sections.Contains(TargetSection) && Globals.ProjectData.Sections.IndexOf(TargetSection) == 2 && position == "Top") { return false; }
                if (TargetSnippet != null && sourceSnippet == TargetSnippet && !copy) { return false; }
                return true;
            }
            /*
             * Allowable movements for sections
             * If we have snippets in the taget section we cannot bind to it boubly ass
             * We also cannot bind to a section's task if it has snippets or more than one task.
             */
            if(TargetSection != null && position == "Bottom")
            {
                // Below a section that directly holds snippets, a non-snippet source is refused
                // while AllowSnippets is set.
                if (sourceSnippet == null && TargetSection.Snippets.Count > 0 && AllowSnippets) { return false; }
                // Below a section that owns tasks, only a task source gets past this line; a
                // section source is refused.
                if (sourceTask == null && TargetSection.Tasks.Count > 0) { return false; }
            }
            /*
             * Allowable movements for tasks
             * If we have snippets we cannot bind to the task
             */
            if (TargetTask != null && position == "Bottom" && sourceSnippet == null && TargetTask.Snippets.Count > 0 && AllowSnippets)
            {
                // When AllowSnippets is set, the space below a task that holds snippets is refused
                // to the sources that reach this point, none of which are snippets.
                return false;
            }
            //If the Target Snippet has a parent of section
            if (TargetSnippet != null)
            {
                //If this is the first snippet
                object par = TargetSnippet.getParent();
                // The target is a snippet held directly by a section. A section source is refused
                // above that section's first snippet, and below any of its snippets while the
                // section also owns tasks.
                if (par.ToString().Contains("SectionModel"))
                {
                    //if the target is the first snippet we cannot bind a snippet full stop
                    if ((par as SectionModel).Snippets.IndexOf(TargetSnippet) == 0 && position == "Top" && sourceSnippet == null)
                    {
                        return false;
                    }
                    // By this point snippet sources have returned, so the two null tests single
                    // out a section source or an unrecognised one.
                    if ((par as SectionModel).Tasks.Count > 0 && position == "Bottom" && sourceSnippet == null && sourceTask == null) { return false; }
                }
                // For a snippet inside a task, a section source is refused above the task's first
                // snippet. It is also refused below any snippet other than the last snippet of the
                // last task in that section.
                if (par.ToString().Contains("TaskModel"))
                {
                    //if the target is the first snippet we cannot bind a snippet full stop
                    if ((par as TaskModel).Snippets.IndexOf(TargetSnippet) == 0 && position == "Top" && sourceSnippet == null && sourceTask == null)
                    {
                        return false;
                    }
                    //unless the target is the last snippet of the last task only a snippet or a task can go below it
                    if ((par as TaskModel).Snippets.IndexOf(TargetSnippet) != (par as TaskModel).Snippets.Count - 1 ||
                        (par as TaskModel).getParentSection().Tasks.IndexOf(par as TaskModel) != (par as TaskModel).getParentSection().Tasks.Count - 1)
                    {
                        // Example: a section has tasks T1 and T2, and T2 holds snippets S1 and S2.
                        // A section dropped below S1 is refused because S1 is not last, and one
                        // dropped below T1's last snippet is refused because T1 is not the last
                        // task. Only a drop below S2 goes on.
                        if (position == "Bottom" && sourceSnippet == null && sourceTask == null)
                        { return false; }
                    }
                }
            }
            //if this is the first task
            if (TargetTask != null && TargetTask.getParentSection().Tasks.IndexOf(TargetTask) == 0 && position == "Top" && sourceTask == null && sourceSnippet == null)
            {
                // Above the first task of a section, only a task source is allowed. A section or
                // unrecognised source is refused here.
                return false;
            }
            // A section dropped below a section is refused while the target owns tasks, or while
            // it holds snippets and AllowSnippets is set.
            if(TargetSection != null)
            {
                //if the task is last you cannot bind to a target section if it has tasks
                if (sourceSection != null && position == "Bottom" && TargetSection.Tasks.Count > 0)
                {
                    return false;
                }
                //cannot bind a section to any with snippets
                if (sourceSection != null && position == "Bottom" && TargetSection.Snippets.Count > 0 && AllowSnippets)
                {
                    return false;
                }
            }
            if (sourceSnippet != null)
            {
                if (TargetSection != null && Globals.ProjectData.Sections.Contains(TargetSection) && Globals.ProjectData.Sections.IndexOf(TargetSection) == 2) { return false; }
                if (TargetSnippet != null)
                {
                    if (TargetSnippet == sourceSnippet && !copy) { return false; }
                    object sourcePar = sourceSnippet.getParent();
                    object targetPar = TargetSnippet.getParent();
                    if(sourcePar == targetPar)
                    {
                        if (sourcePar.ToString().Contains("SectionModel"))
                        {
                            int s = (sourcePar as SectionModel).Snippets.IndexOf(sourceSnippet);
                            int t = (targetPar as SectionModel).Snippets.IndexOf(TargetSnippet);
                            if(position == "Top")
                            {
                                if (s == t-1 &&!copy) { return false; }
                            }
                            if(position == "Bottom")
                            {
                                if (s == t+1 && !copy) { return false; }
                            }
                        }
                        if (sourcePar.ToString().Contains("TaskModel"))
                        {
                            int s = (sourcePar as TaskModel).Snippets.IndexOf(sourceSnippet);
                            int t = (targetPar as TaskModel).Snippets.IndexOf(TargetSnippet);
                            if (position == "Top")
                            {
                                if (s == t - 1 && !copy) { return false; }
                            }
                            if (position == "Bottom")
                            {
                                if (s == t + 1 && !copy) { return false; }
                            }
                        }
                    }
                    return true;
                }
                if (TargetTask != null)
                {
                    //if we are the last snippet of a task we cannot go back down
                    if (position == "Bottom" && TargetTask.Snippets.Count > 0 && TargetTask.Snippets[TargetTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                    // if the top snippet is actually the first snippet of the section we cannot go up
                    if (position == "Top")
                    {
                        SectionModel section = TargetTask.getParentSection();
                        if (section.Tasks[0] == TargetTask)
                        {
                            if (section.Snippets.Count > 0 && section.Snippets[section.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                        }
                        else
                        {
                            TaskModel previousTask = section.Tasks[section.Tasks.Count - 1];
                            if (previousTask.Snippets.Count > 0 && previousTask.Snippets[previousTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                        }
                    }
                }
                if (TargetSection != null)
                {
                    // if the snippet is the last of the section we cannot go back down
                    if (position == "Bottom" && TargetSection.Snippets.Count > 0 && TargetSection.Snippets[TargetSection.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                    // if the top snippet is actually the first snippet of the parent item we cannot go up
                    if(position == "Top")
                    {
                        object par = TargetSection.getParent();
                        SectionModel parSection = null;
                        ProjectDataModel parProject = null;
                        if (par.ToString().Contains("SectionModel"))
                        {
                            parSection = par as SectionModel;
                        }
                        if (par.ToString().Contains("ProjectDataModel"))
                        {
                            parProject = par as ProjectDataModel;
                        }
                        if(parProject != null)
                        {
                            if (parProject.Sections[2] == TargetSection)
                            {
                                return false;
                            }
                            SectionModel previousSection = parProject.Sections[parProject.Sections.IndexOf(TargetSection) - 1];
                            if (previousSection.ChildSections.Count > 0)
                            {
                                SectionModel previousChildSection = previousSection.ChildSections[previousSection.ChildSections.Count - 1];
                                if (previousChildSection.Tasks.Count > 0)
                                {
                                    TaskModel previousTask = previousChildSection.Tasks[previousChildSection.Tasks.Count - 1];
                                    if (previousTask.Snippets.Count > 0 && previousTask.Snippets[previousTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                                else
                                {
                                    if (previousChildSection.Snippets.Count > 0 && previousChildSection.Snippets[previousChildSection.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                            }
                            else if (previousSection.Tasks.Count > 0)
                            {
                                TaskModel previousTask = previousSection.Tasks[previousSection.Tasks.Count - 1];
                                if (previousTask.Snippets.Count > 0 && previousTask.Snippets[previousTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                            }
                            else
                            {
                                if (previousSection.Snippets.Count > 0 && previousSection.Snippets[previousSection.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                            }
                        }
                        if(parSection != null)
                        {
                            if (parSection.ChildSections[0] == TargetSection)
                            {
                                if (parSection.Tasks.Count > 0)
                                {
                                    TaskModel previousTask = parSection.Tasks[parSection.Tasks.Count - 1];
                                    if (previousTask.Snippets.Count > 0 && previousTask.Snippets[previousTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                                else
                                {
                                    if (parSection.Snippets.Count > 0 && parSection.Snippets[parSection.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                            }
                            else
                            {
                                SectionModel previousSection = parSection.ChildSections[parSection.ChildSections.IndexOf(TargetSection)-1];
                                if (previousSection.Tasks.Count > 0)
                                {
                                    TaskModel previousTask = previousSection.Tasks[previousSection.Tasks.Count - 1];
                                    if (previousTask.Snippets.Count > 0 && previousTask.Snippets[previousTask.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                                else
                                {
                                    if (previousSection.Snippets.Count > 0 && previousSection.Snippets[previousSection.Snippets.Count - 1] == sourceSnippet && !copy) { return false; }
                                }
                            }
                        }
                    }
                }
            }
            //if we are at the front of the snippets after a maybe top or bottom in a section or task
            //return false as we cannot bind to the section or task sadly
            if (TargetSnippet != null)
            {
                // A non-snippet source dropped on a snippet must not land beside content it
                // contains. The snippet's holder is compared with the source, whether that holder
                // is the source's own snippet list, one of its tasks, or a child section one level
                // down.
                object par = TargetSnippet.getParent();
                SectionModel parentSection = null;
                TaskModel parentTask = null;
                if (par.ToString().Contains("SectionModel"))
                {
                    parentSection = par as SectionModel;
                    if(sourceSection == parentSection)
                    {
                        return false;
                    }
                    // When the snippet's section is nested, its parent section is checked as well.
                    // This covers exactly one extra level, not the whole ancestry.
                    if (Globals.ProjectData.Sections.Contains(parentSection) == false)
                    {
                        SectionModel parentparentSection = parentSection.getParent() as SectionModel;
                        if (sourceSection == parentparentSection)
                        {
                            return false;
                        }
                    }
                }
                if (par.ToString().Contains("TaskModel"))
                {
                    parentTask = par as TaskModel;
                    // A task cannot be dropped beside one of its own snippets.
                    if (sourceTask == parentTask)
                    {
                        return false;
                    }
                    SectionModel sec = parentTask.getParentSection();
                    if (sourceSection == sec)
                    {
                        return false;
                    }
                    // The task's owning section and, when that section is nested, the section
                    // above it are compared with a section source.
                    if (Globals.ProjectData.Sections.Contains(sec) == false)
                    {
                        SectionModel secParentSection = sec.getParent() as SectionModel;
                        if (sourceSection == secParentSection)
                        {
                            return false;
                        }
                    }
                }

                // Once those checks pass, a drop below a snippet is accepted only when it is the
                // last snippet of its section or task. Any other snippet target is accepted only
                // for copies.
                if (position == "Bottom")
                {
                    if (parentSection != null && parentSection.Snippets.IndexOf(TargetSnippet) == parentSection.Snippets.Count - 1)
                    {
                        return true;
                    }
                    if (parentTask != null && parentTask.Snippets.IndexOf(TargetSnippet) == parentTask.Snippets.Count - 1)
                    {
                        return true;
                    }
                }
                if(copy)
                {
                    return true;
                }
                // Example: a task dropped without copying onto the bottom of the second of three
                // snippets in a section reaches this line and is refused.
                return false;
            }

            if (sourceSection != null && TargetSection != null && !delete)
            {
                // Section onto section is judged through each section's path, looked up by the
                // text of its SectionID. The code treats the last path element as the section and
                // the one before it as its parent, so a one-element path means a top-level
                // section.
                List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                List<SectionModel> targetPath = getPathToSection(TargetSection.SectionID.ToString());

                SectionModel sourcePar = null;
                SectionModel targetPar = null;
                ProjectDataModel proj = null;

                if(sourcePath.Count > 1)
                {
                    sourcePar = sourcePath[sourcePath.Count - 2];
                }

                if (targetPath.Count > 1)
                {
                    targetPar = targetPath[targetPath.Count - 2];
                }
                else
                {
                    // A top-level target is indexed among Globals.ProjectData.Sections, not among
                    // a parent's ChildSections.
                    proj = Globals.ProjectData;
                }

                // s is the target's index among its own siblings. It is compared below with the
                // source's index in the same list.
                int s = 0;
                if(targetPar != null)
                {
                    s = targetPar.ChildSections.IndexOf(TargetSection);
                }
                else
                {
                    s = proj.Sections.IndexOf(TargetSection);
                }

                // Dropping a section onto itself only makes sense as a copy.
                if(sourceSection == TargetSection && !copy)
                {
                    return false;
                }

                // Adjacency is checked only when both sections share a parent or both are
                // top-level. A nested section and a top-level section are never direct neighbours.
                if(sourcePar != null && targetPar != null)
                {
                    if (sourcePar == targetPar)
                    {
                        // Example: with the source at sibling index 3, a Top drop on the section
                        // at index 4, or a Bottom drop on the section at index 2, would keep the
                        // source at index 3, so both are refused unless copying.
                        if (position == "Top" && s == targetPar.ChildSections.IndexOf(sourceSection) + 1 && !copy)
                        {
                            return false;
                        }
                        if (position == "Bottom" && s == targetPar.ChildSections.IndexOf(sourceSection) - 1 && !copy)
                        {
                            return false;
                        }
                    }
                }
                else if(sourcePar == null && targetPar == null)
                {
                    // The same adjacency rule applies among top-level sections, using the
                    // project's section list for both indexes.
                    if (position == "Top" && s == proj.Sections.IndexOf(sourceSection) + 1 && !copy)
                    {
                        return false;
                    }
                    if (position == "Bottom" && s == proj.Sections.IndexOf(sourceSection) - 1 && !copy)
                    {
                        return false;
                    }
                }

                // A section cannot be moved into its own subtree. getDescendants is called with
                // the source as the root, and the target is looked up in the result.
                if(sourceSection.getDescendants(sourceSection).Contains(TargetSection) && !copy)
                {
                    return false;
                }
            }
            // A task source is refused above the top-level section at index 2, and onto itself
            // unless copying.
            if (sourceTask != null && !delete)
            {
                if (TargetSection != null && Globals.ProjectData.Sections.Contains(TargetSection) && Globals.ProjectData.Sections.IndexOf(TargetSection) == 2 && position == "Top") { return false; }
                if (sourceTask == TargetTask && !copy)
                {
                    return false;
                }
            }
            // A section dropped on a task is allowed only at the edges of that task's section:
            // below its last task or above its first. A drop on any other task in the section is
            // refused.
            if (TargetTask != null && sourceTask == null && sourceSection != null && !delete)
            {
                // parentSection is the section that owns the target task. The section rules below
                // use it as the effective target, because the dropped section ends up beside it.
                SectionModel parentSection = TargetTask.getParentSection();
                //if the section is the first section we cannot allow the insert
                if (position == "Bottom")
                {
                    if(parentSection.Tasks.IndexOf(TargetTask) == parentSection.Tasks.Count - 1)
                    {
                        // This uses the same path and sibling-index logic as the
                        // section-onto-section case, with parentSection taking the target's place.
                        List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                        List<SectionModel> targetPath = getPathToSection(parentSection.SectionID.ToString());

                        SectionModel sourcePar = null;
                        SectionModel targetPar = null;
                        ProjectDataModel proj = null;

                        if (sourcePath.Count > 1)
                        {
                            sourcePar = sourcePath[sourcePath.Count - 2];
                        }

                        if (targetPath.Count > 1)
                        {
                            targetPar = targetPath[targetPath.Count - 2];
                        }
                        else
                        {
                            proj = Globals.ProjectData;
                        }

                        int s = 0;
                        if (targetPar != null)
                        {
                            s = targetPar.ChildSections.IndexOf(parentSection);
                        }
                        else
                        {
                            s = proj.Sections.IndexOf(parentSection);
                        }

                        if (sourceSection == parentSection && !copy)
                        {
                            return false;
                        }

                        // In this Bottom branch the adjacency test refuses a drop when the source
                        // already directly follows parentSection among shared siblings. For
                        // example, parentSection at index 1 and the source at 2 are refused unless
                        // copying.
                        if (sourcePar != null && targetPar != null)
                        {
                            if (sourcePar == targetPar)
                            {
                                if (position == "Top" && s == targetPar.ChildSections.IndexOf(sourceSection) + 1 && !copy)
                                {
                                    return false;
                                }
                                if (position == "Bottom" && s == targetPar.ChildSections.IndexOf(sourceSection) - 1 && !copy)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (sourcePar == null && targetPar == null)
                        {
                            if (position == "Top" && s == proj.Sections.IndexOf(sourceSection) + 1 && !copy)
                            {
                                return false;
                            }
                            if (position == "Bottom" && s == proj.Sections.IndexOf(sourceSection) - 1 && !copy)
                            {
                                return false;
                            }
                        }

                        // The drop is also refused when parentSection lies inside the source's own
                        // subtree, since the source would be placed within itself.
                        if (sourceSection.getDescendants(sourceSection).Contains(parentSection) && !copy)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Below any task except the last one of its section, a section is refused.
                        return false;
                    }
                }
                else if(position == "Top")
                {
                    // Above the first task is the only Top drop on a task that a section source
                    // can make.
                    if (parentSection.Tasks.IndexOf(TargetTask) == 0)
                    {
                        List<SectionModel> sourcePath = getPathToSection(sourceSection.SectionID.ToString());
                        List<SectionModel> targetPath = getPathToSection(parentSection.SectionID.ToString());

                        SectionModel sourcePar = null;
                        SectionModel targetPar = null;
                        ProjectDataModel proj = null;

                        if (sourcePath.Count > 1)
                        {
                            sourcePar = sourcePath[sourcePath.Count - 2];
                        }

                        if (targetPath.Count > 1)
                        {
                            targetPar = targetPath[targetPath.Count - 2];
                        }
                        else
                        {
                            proj = Globals.ProjectData;
                        }

                        int s = 0;
                        if (targetPar != null)
                        {
                            s = targetPar.ChildSections.IndexOf(parentSection);
                        }
                        else
                        {
                            s = proj.Sections.IndexOf(parentSection);
                        }

                        if (sourceSection == parentSection && !copy)
                        {
                            return false;
                        }

                        if (sourcePar != null && targetPar != null)
                        {
                            if (sourcePar == targetPar)
                            {
                                // The test here is one-sided: the drop is refused when
                                // parentSection sits directly before the source among shared
                                // siblings. For example, parentSection at index 4 and the source
                                // at 5 are refused unless copying.
                                if (s == targetPar.ChildSections.IndexOf(sourceSection) - 1 && !copy)
                                {
                                    return false;
                                }
                            }
                        }
                        else if (sourcePar == null && targetPar == null)
                        {
                            if (s == proj.Sections.IndexOf(sourceSection) - 1 && !copy)
                            {
                                return false;
                            }
                        }

                        if (sourceSection.getDescendants(sourceSection).Contains(parentSection) && !copy)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Above any task other than the first of its section, a section is
                        // refused.
                        return false;
                    }
                }
            }

            // Any drop not refused above is accepted, including one whose source model is of an
            // unrecognised kind.
            return true;
        }

        //moves a row after it has been successfully dragged around
        public void moveRow(FrameworkElement source, FrameworkElement target, string position)
        {
            // moveRow does not call isValidDrop. Its branches each act only on specific source and
            // target kinds, and if no branch matches and delete is off, nothing changes.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            //get sources
            SectionModel sourceSection = null;
            TaskModel sourceTask = null;
            SnippetModel sourceSnippet = null;
            // Classification matches isValidDrop: each variable is set only when ToString() of the
            // bound model contains that class name.
            if (source.DataContext.ToString().Contains("SectionModel"))
            {
                sourceSection = source.DataContext as SectionModel;
            }
            if (source.DataContext.ToString().Contains("TaskModel"))
            {
                sourceTask = source.DataContext as TaskModel;
            }
            if (source.DataContext.ToString().Contains("SnippetModel"))
            {
                sourceSnippet = source.DataContext as SnippetModel;
            }
            //get targets
            SectionModel TargetSection = null;
            TaskModel TargetTask = null;
            SnippetModel TargetSnippet = null;
            if (target.DataContext.ToString().Contains("SectionModel"))
            {
                TargetSection = target.DataContext as SectionModel;
            }
            if (target.DataContext.ToString().Contains("TaskModel"))
            {
                TargetTask = target.DataContext as TaskModel;
            }
            if (target.DataContext.ToString().Contains("SnippetModel"))
            {
                TargetSnippet = target.DataContext as SnippetModel;
            }
            //here we manage different cases explicitly for each data model type
            //with a target snippet
            if (sourceSection != null && TargetSnippet != null && !delete)
            {
                // A section dropped on a snippet is acted on only for the Bottom half. A Top drop
                // returns without changes.
                object par = TargetSnippet.getParent();
                SectionModel sec = null;
                TaskModel task = null;
                if(position == "Top")
                {
                    return;
                }
                // When the snippet's section is top-level and has child sections, the move happens
                // only if the snippet is its last one and the section owns no tasks.
                if (par.ToString().Contains("SectionModel"))
                {
                    sec = par as SectionModel;
                    if(Globals.ProjectData.Sections.Contains(sec) && sec.ChildSections.Count > 0)
                    {
                        if(sec.Snippets.IndexOf(TargetSnippet) == sec.Snippets.Count-1 && sec.Tasks.Count == 0)
                        {
                            if (!copy)
                            {
                                // Each move in this block is made relative to the snippet's
                                // section, not the snippet, with the final flag set to true. When
                                // copying, a clone is moved so the original stays in place.
                                moveSection(sourceSection, sec, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), sec, position, true);
                            }
                        }
                    }
                    else if(sec.Snippets.IndexOf(TargetSnippet) == sec.Snippets.Count - 1 && sec.Tasks.Count == 0 && sec.ChildSections.Count == 0)
                    {
                        // Otherwise the section must have no tasks and no child sections, and the
                        // snippet must be its last one. Each of the three branches below then
                        // makes the same moveSection call, so the move happens whenever this outer
                        // condition holds.
                        if (!Globals.ProjectData.Sections.Contains(sourceSection))
                        {
                            if (!copy)
                            {
                                moveSection(sourceSection, sec, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), sec, position, true);
                            }
                        }
                        else if (Globals.ProjectData.Sections.Contains(sec))
                        {
                            if (!copy)
                            {
                                moveSection(sourceSection, sec, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), sec, position, true);
                            }
                        }
                        else
                        {
                            sec.getParent();
                            if (!copy)
                            {
                                moveSection(sourceSection, sec, position, true);
                            }
                            else
                            {
                                moveSection(sourceSection.clone(), sec, position, true);
                            }
                        }
                    }
                }
                // For a snippet held by a task, the section is moved relative to that task's
                // owning section. This happens only when the snippet is the last of the last task
                // there.
                if (par.ToString().Contains("TaskModel"))
                {
                    task = par as TaskModel;
                    SectionModel sourceParentSection = task.getParentSection();
                    if(task.Snippets.IndexOf(TargetSnippet) == task.Snippets.Count-1 && sourceParentSection.Tasks.IndexOf(task) == sourceParentSection.Tasks.Count - 1)
                    {
                        if (!copy)
                        {
                            moveSection(sourceSection, sourceParentSection, position, true);
                        }
                        else
                        {
                            moveSection(sourceSection.clone(), sourceParentSection, position, true);
                        }
                    }

                }
            }
            else if (sourceTask != null && TargetSnippet != null && !delete)
            {
                // A task dropped on a snippet is placed with the position forced to Bottom. This
                // happens only when the snippet is the last in its section or task; drops on other
                // snippets are ignored.
                object par = TargetSnippet.getParent();
                SectionModel sec = null;
                TaskModel task = null;
                if (par.ToString().Contains("SectionModel"))
                {
                    sec = par as SectionModel;
                    if (sec.Snippets.IndexOf(TargetSnippet) == sec.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            // TargetSnippet is passed as null, so the task is placed by its
                            // container, here the snippet's section.
                            moveTask(sourceTask, null, TargetTask, sec, "Bottom", true);
                        }
                        else
                        {
                            moveTask(sourceTask.clone(), null, TargetTask, sec, "Bottom", true);
                        }
                    }
                }
                if (par.ToString().Contains("TaskModel"))
                {
                    task = par as TaskModel;
                    if (task.Snippets.IndexOf(TargetSnippet) == task.Snippets.Count - 1)
                    {
                        if (!copy)
                        {
                            moveTask(sourceTask, null, task, TargetSection, "Bottom", true);
                        }
                        else
                        {
                            moveTask(sourceTask.clone(), null, task, TargetSection, "Bottom", true);
                        }
                    }
                }
            }
            else if (sourceSection != null && TargetSection != null && !delete)
            {
                // Section onto section passes the position straight to moveSection, with the final
                // flag false.
                if (!copy)
                {
                    moveSection(sourceSection, TargetSection, position, false);
                }
                else
                {
                    moveSection(sourceSection.clone(), TargetSection, position, false);
                }
            }
            else if (sourceTask != null && !delete)
            {
                // Every other task drop goes to moveTask with the row's target variables
                // unchanged. A clone is sent when copying.
                if (!copy)
                {
                    moveTask(sourceTask, TargetSnippet, TargetTask, TargetSection, position, false);
                }
                else
                {
                    moveTask(sourceTask.clone(), TargetSnippet, TargetTask, TargetSection, position, false);
                }
            }
            else if (TargetTask != null && sourceTask == null && sourceSection != null && !delete)
            {
                // Section onto task mirrors isValidDrop. The section is moved relative to the
                // task's owning section only when the task is the last (Bottom) or the first (Top)
                // of that section.
                SectionModel parentSection = TargetTask.getParentSection();
                //if the section is the first section we cannot allow the insert
                if (position == "Bottom")
                {
                    if (parentSection.Tasks.IndexOf(TargetTask) == parentSection.Tasks.Count - 1)
                    {
                        if (!copy)
                        {
                            moveSection(sourceSection, parentSection, position, true);
                        }
                        else
                        {
                            moveSection(sourceSection.clone(), parentSection, position, true);
                        }
                    }
                }
                else if (position == "Top")
                {
                    if (parentSection.Tasks.IndexOf(TargetTask) == 0)
                    {
                        if (!copy)
                        {
                            moveSection(sourceSection, parentSection, position, true);
                        }
                        else
                        {
                            moveSection(sourceSection.clone(), parentSection, position, true);
                        }
                    }
                }
            }
            else if (sourceSnippet != null && !delete)
            {
                // Snippet drops are all handed to moveSnippet, which receives whichever target
                // variable was set. A clone is sent when copying.
                if (!copy)
                {
                    moveSnippet(sourceSnippet, TargetSnippet, TargetTask, TargetSection, position);
                }
                else
                {
                    moveSnippet(sourceSnippet.clone(), TargetSnippet, TargetTask, TargetSection, position);
                }
            }
            else if(delete)
            {
                //delete operations for each different object type
                if (sourceSection != null)
                {
                    // A section removal first asks for confirmation. If the user declines, delete
                    // mode is switched off and the tree is left as it was.
                    if (!confirmSectionRemoval(sourceSection))
                    {
                        delete = false;
                        return;
                    }
                    else
                    {
                        // A removed section must not stay as the selected row.
                        if (sourceSection == selectedRow)
                        {
                            selectedRow = null;
                        }
                        //we move all the seections to the pool
                        if (Globals.ProjectData.Sections.Contains(sourceSection) && Globals.ProjectData.Sections.IndexOf(sourceSection) == 2)
                        {
                            // The top-level section at index 2 is handled apart. Its own snippets
                            // go to the first top-level section. If it has tasks or child
                            // sections, they move into a new "Orphaned" section, which is inserted
                            // back at index 2 and selected.
                            foreach (SnippetModel snippet in sourceSection.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                            }
                            if (sourceSection.ChildSections.Count > 0 || sourceSection.Tasks.Count > 0)
                            {
                                SectionModel orphan = new SectionModel() { Name = "Orphaned", Colour = "#FFFFFF9F", ChildSections = sourceSection.ChildSections, Tasks = sourceSection.Tasks };
                                // Every descendant of the new section is recoloured to its colour,
                                // so the moved subtree matches its new container.
                                List<SectionModel> sections = orphan.getDescendants(orphan);
                                foreach (SectionModel model in sections)
                                {
                                    model.Colour = orphan.Colour;
                                }
                                // Inserting before the original pushes it to index 3. The Remove
                                // further down finds it by reference, which leaves the orphan
                                // section at index 2.
                                Globals.ProjectData.Sections.Insert(2, orphan);
                                selectedRow = orphan;
                            }
                        }
                        else
                        {
                            // For any other section, the snippets it holds directly also go to the
                            // first top-level section, so they survive the removal.
                            foreach (SnippetModel snippet in sourceSection.Snippets)
                            {
                                Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                            }
                            if (Globals.ProjectData.Sections.Contains(sourceSection))
                            {
                                // A top-level section hands its contents to the top-level section
                                // before it. Tasks go to that section's last child, or to the
                                // section itself when it has no children, and child sections
                                // become its children, recoloured to its colour.
                                SectionModel par = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(sourceSection) - 1];
                                SectionModel parSec = null;
                                //this is the last extra section
                                if (par.ChildSections.Count > 0)
                                {
                                    parSec = par.ChildSections[par.ChildSections.Count - 1];
                                }
                                else
                                {
                                    parSec = par;
                                }
                                foreach (TaskModel task in sourceSection.Tasks)
                                {
                                    if (parSec != null)
                                    {
                                        parSec.Tasks.Add(task);
                                    }
                                }
                                foreach (SectionModel childsection in sourceSection.ChildSections)
                                {
                                    childsection.Colour = par.Colour;
                                    par.ChildSections.Add(childsection);
                                }

                            }
                            else //local delete
                            {
                                // For a nested section, its tasks go to the previous sibling, or
                                // to the parent if it is the first child, and its child sections
                                // follow them there.
                                SectionModel parSec = sourceSection.getParent() as SectionModel;
                                SectionModel lastSection = null;
                                if (parSec.ChildSections.IndexOf(sourceSection) > 0)
                                {
                                    lastSection = parSec.ChildSections[parSec.ChildSections.IndexOf(sourceSection) - 1];
                                }
                                else
                                {
                                    lastSection = parSec;
                                }
                                foreach (TaskModel task in sourceSection.Tasks)
                                {
                                    lastSection.Tasks.Add(task);
                                }
                                foreach (SectionModel child in sourceSection.ChildSections)
                                {
                                    child.Colour = lastSection.Colour;
                                    lastSection.ChildSections.Add(child);
                                }
                            }
                        }

                        // Only after its contents have been rehomed is the section detached from
                        // its parent, which is either a section or the project itself.
                        object parent = sourceSection.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            (parent as SectionModel).ChildSections.Remove(sourceSection);
                        }
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            (parent as ProjectDataModel).Sections.Remove(sourceSection);
                        }
                    }
                }
                if (sourceTask != null)
                {
                    // Deleting a task keeps its snippets by adding them to the first top-level
                    // section. The task is then removed from its owning section.
                    foreach (SnippetModel snippet in sourceTask.Snippets)
                    {
                        Globals.ProjectData.Sections[0].Snippets.Add(snippet);
                    }
                    sourceTask.getParentSection().Tasks.Remove(sourceTask);
                }
                if (sourceSnippet != null)
                {
                    // Deleting a snippet first unlinks it from its highlight. Each highlight in
                    // the snippet's source whose ID matches the snippet's HighlightID removes the
                    // snippet's ID from AssociatedSnippetGuids, and then the snippet leaves its
                    // parent section.
                    object parent = sourceSnippet.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        foreach (HighlightModel hlight in sourceSnippet.GetSource().Highlights)
                        {
                            if (hlight.HightlightID == sourceSnippet.HighlightID)
                            {
                                hlight.AssociatedSnippetGuids.Remove(sourceSnippet.SnippetID);
                            }
                        }
                        (parent as SectionModel).Snippets.Remove(sourceSnippet);
                    }
                    // The same unlinking is done for a snippet held by a task, before it is
                    // removed from that task's snippets.
                    if (parent.ToString().Contains("TaskModel"))
                    {
                        foreach (HighlightModel hlight in sourceSnippet.GetSource().Highlights)
                        {
                            if (hlight.HightlightID == sourceSnippet.HighlightID)
                            {
                                hlight.AssociatedSnippetGuids.Remove(sourceSnippet.SnippetID);
                            }
                        }
                        (parent as TaskModel).Snippets.Remove(sourceSnippet);
                    }

                }
            }
        }
    }
}
