/*
 * Rearranges a project outline of sections, tasks and snippets when an item is dropped at the
 * "Top" or "Bottom" edge of another row, and adds a new task beside a row. moveSnippet, moveTask
 * and moveSection each remove the item from its current parent collection before inserting it. Any
 * index read after that removal already accounts for the gap it left, while indices read before it
 * are corrected by one where source and target share a list. Parents are found through getParent,
 * getParentSection or the list from getPathToSection, and their kind is told apart by searching
 * their ToString text for a model name. Several refusal paths still take the item out of its
 * parent when copy is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public partial class ReviewOutputControl : UserControl
    {
        /// <summary>
        /// Moves sourceSnippet relative to whichever of targetTask, targetSection or targetSnippet
        /// is non-null. "Top" aims for the spot just before the target in outline order and
        /// "Bottom" for just after it. The three blocks below are checked in turn, not as
        /// alternatives, so each non-null target runs its own block.
        /// </summary>
        private void moveSnippet(SnippetModel sourceSnippet, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, string position)
        {

            // A null source leaves the outline unchanged.
            if (sourceSnippet == null)
            {
                return;
            }

            // A snippet dropped on a task row: Top puts it at the end of whatever lies just above
            // the task, and Bottom makes it the task's first snippet. This block has no refusal
            // check.
            if (targetTask != null)
            {
                //Dragging snippet onto a task
                object sourceParent = sourceSnippet.getParent();
                SectionModel sourceSection = null;
                TaskModel sourceTask = null;

                // The parent's kind comes from matching the type name in its ToString text, as
                // object.ToString reports by default, and the as cast then gives a typed
                // reference. At most one of sourceSection and sourceTask ends up set.
                if (sourceParent.ToString().Contains("SectionModel"))
                {
                    sourceSection = sourceParent as SectionModel;
                }
                if (sourceParent.ToString().Contains("TaskModel"))
                {
                    sourceTask = sourceParent as TaskModel;
                }

                SectionModel targetTaskParent = targetTask.getParentSection();
                // The snippet leaves its old parent before it is added anywhere, so a snippet that
                // already belongs to the target task is not held twice.
                if (sourceSection != null)
                {
                    sourceSection.Snippets.Remove(sourceSnippet);
                }
                if (sourceTask != null)
                {
                    sourceTask.Snippets.Remove(sourceSnippet);
                }

                if (position == "Top")
                {
                    // For Top on a section's first task, the content directly above is the
                    // section's own snippets, so the snippet is appended there. For example, with
                    // tasks [T0, T1], Top on T1 appends to T0.Snippets, while Top on T0 appends to
                    // the section's Snippets.
                    if (targetTaskParent.Tasks.IndexOf(targetTask) == 0)
                    {
                        targetTaskParent.Snippets.Add(sourceSnippet);
                    }
                    else
                    {
                        // This IndexOf is read after the removal, which only touched snippet
                        // lists, so the task order and this index are unchanged.
                        targetTaskParent.Tasks[targetTaskParent.Tasks.IndexOf(targetTask) - 1].Snippets.Add(sourceSnippet);
                    }
                }
                if (position == "Bottom")
                {
                    // Bottom on a task places the snippet directly under the task heading, at
                    // index 0 of its snippets.
                    targetTask.Snippets.Insert(0, sourceSnippet);
                }

            }

            // A snippet dropped on a section row. The target section's parent may be another
            // section or the project data, and the two cases look for the preceding content in
            // different ways.
            if (targetSection != null)
            {
                //Dragging snippet onto a section
                object sourceParent = sourceSnippet.getParent();
                SectionModel sourceSection = null;
                TaskModel sourceTask = null;

                if (sourceParent.ToString().Contains("SectionModel"))
                {
                    sourceSection = sourceParent as SectionModel;
                }
                if (sourceParent.ToString().Contains("TaskModel"))
                {
                    sourceTask = sourceParent as TaskModel;
                }

                object targetParent = targetSection.getParent();
                SectionModel targetSectionParent = null;
                ProjectDataModel targetProjectData = null;

                // At most one of targetSectionParent and targetProjectData is set, which tells a
                // nested target from a top-level one.
                if (targetParent.ToString().Contains("SectionModel"))
                {
                    targetSectionParent = targetParent as SectionModel;
                }
                if (targetParent.ToString().Contains("ProjectDataModel"))
                {
                    targetProjectData = targetParent as ProjectDataModel;
                }

                // ok is only cleared for a Top drop on the top-level section at index 2; every
                // other drop on a section goes ahead.
                bool ok = true;
                //Can't move a snippet to top of final research and writing output section
                if (targetProjectData != null)
                {
                    if (targetProjectData.Sections[2] == targetSection && position == "Top")
                    {
                        ok = false;
                    }
                }

                if (ok)
                {
                    // Removal happens only once the drop is allowed, so a refused drop leaves the
                    // snippet where it was unless copy is set.
                    if (sourceSection != null)
                    {
                        sourceSection.Snippets.Remove(sourceSnippet);
                    }
                    if (sourceTask != null)
                    {
                        sourceTask.Snippets.Remove(sourceSnippet);
                    }

                    if (position == "Top")
                    {
                        // For a nested target, the content above is either the parent section,
                        // when the target is its first child, or the previous sibling. The snippet
                        // joins the last task found there, or that section's own snippets when it
                        // has no tasks.
                        if (targetParent.ToString().Contains("SectionModel"))
                        {
                            // For example, take a parent P with children [C0, C1] and tasks [T0,
                            // T1]. Top on C0 appends to T1.Snippets, while Top on C1 goes to the
                            // end of C0's last task, or to C0.Snippets when C0 has no tasks.
                            if (targetSectionParent.ChildSections.IndexOf(targetSection) == 0)
                            {
                                if (targetSectionParent.Tasks.Count > 0)
                                {
                                    targetSectionParent.Tasks[targetSectionParent.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    targetSectionParent.Snippets.Add(sourceSnippet);
                                }
                            }
                            else
                            {
                                SectionModel previousSection = targetSectionParent.ChildSections[targetSectionParent.ChildSections.IndexOf(targetSection) - 1];
                                if (previousSection.Tasks.Count == 0)
                                {
                                    previousSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    previousSection.Tasks[previousSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                        }
                        // For a top-level target the previous top-level section is used. If that
                        // section has child sections, its last child is used instead, looking only
                        // one level down.
                        if (targetParent.ToString().Contains("ProjectDataModel"))
                        {
                            if (targetProjectData.Sections.IndexOf(targetSection) == 2)
                            {
                                return;
                            }
                            // For example, with Sections [S0, S1, S2, S3], Top on S3 uses S2. If
                            // S2 has children [K0, K1], the snippet goes to K1's last task, or to
                            // K1.Snippets when K1 has no tasks.
                            SectionModel previousSection = targetProjectData.Sections[targetProjectData.Sections.IndexOf(targetSection) - 1];
                            if (previousSection.ChildSections.Count == 0)
                            {
                                if (previousSection.Tasks.Count == 0)
                                {
                                    previousSection.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    previousSection.Tasks[previousSection.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                            else
                            {
                                SectionModel previousSectionChild = previousSection.ChildSections[previousSection.ChildSections.Count - 1];
                                if (previousSectionChild.Tasks.Count == 0)
                                {
                                    previousSectionChild.Snippets.Add(sourceSnippet);
                                }
                                else
                                {
                                    previousSectionChild.Tasks[previousSectionChild.Tasks.Count - 1].Snippets.Add(sourceSnippet);
                                }
                            }
                        }
                    }
                    if (position == "Bottom")
                    {
                        // Bottom on a section puts the snippet first among the section's own
                        // snippets, directly under its heading.
                        targetSection.Snippets.Insert(0, sourceSnippet);
                    }
                }
                else if (copy)
                {
                    //Copy so remove source snippet
                    if (sourceSection != null)
                    {
                        // On a refused drop with copy set, the snippet is taken out of its source
                        // parent and is not inserted anywhere in this block.
                        sourceSection.Snippets.Remove(sourceSnippet);
                    }
                    if (sourceTask != null)
                    {
                        sourceTask.Snippets.Remove(sourceSnippet);
                    }
                }
            }

            // A snippet dropped on another snippet is reordered within, or moved into, the target
            // snippet's parent list, whether that list belongs to a section or a task.
            if (targetSnippet != null)
            {
                //Dragging snippet onto a snippet

                object sourceParent = sourceSnippet.getParent();
                SectionModel sourceSection = null;
                TaskModel sourceTask = null;

                if (sourceParent.ToString().Contains("SectionModel"))
                {
                    sourceSection = sourceParent as SectionModel;
                }
                if (sourceParent.ToString().Contains("TaskModel"))
                {
                    sourceTask = sourceParent as TaskModel;
                }

                // The target's parent is resolved the same way as the source's, so exactly one of
                // targetSectionParent and targetTaskParent is normally set.
                object targetParent = targetSnippet.getParent();
                SectionModel targetSectionParent = null;
                TaskModel targetTaskParent = null;

                if (targetParent.ToString().Contains("SectionModel"))
                {
                    targetSectionParent = targetParent as SectionModel;
                }
                if (targetParent.ToString().Contains("TaskModel"))
                {
                    targetTaskParent = targetParent as TaskModel;
                }

                // sameParent is true only when source and target sit in the same Snippets list. It
                // decides between a plain insert and one that corrects for the removed source.
                bool sameParent = false;

                if (sourceSection != null)
                {
                    if (sourceSection == targetSectionParent)
                    {
                        sameParent = true;
                    }
                }
                if (sourceTask != null)
                {
                    if (sourceTask == targetTaskParent)
                    {
                        sameParent = true;
                    }
                }


                // targetIndex is read before the source is removed. When the source sits above the
                // target in the same list, the target's real index after removal is one less.
                int targetIndex = 0;
                if (targetSectionParent != null)
                {
                    targetIndex = targetSectionParent.Snippets.IndexOf(targetSnippet);
                }
                if (targetTaskParent != null)
                {
                    targetIndex = targetTaskParent.Snippets.IndexOf(targetSnippet);
                }



                //Dragging snippet onto another snippet
                if (sourceSnippet != null && targetSnippet != null)
                {
                    //Are they not the same snippet model
                    if (sourceSnippet != targetSnippet)
                    {
                        bool ok = true;

                        //Does not do anything by dragging snippet a inside the same section or task down/up to snippet b
                        if (sameParent)
                        {
                            if (targetSectionParent != null)
                            {
                                // Top on the snippet directly below the source, or Bottom on the
                                // one directly above it, would put the source back in its own
                                // slot, so these drops are refused. For example, in [a, b, c],
                                // dropping a on Top of b gives targetIndex 1, which equals 0 + 1.
                                if (position == "Top" && targetIndex == targetSectionParent.Snippets.IndexOf(sourceSnippet) + 1)
                                {
                                    ok = false;
                                }
                                if (position == "Bottom" && targetIndex == targetSectionParent.Snippets.IndexOf(sourceSnippet) - 1)
                                {
                                    ok = false;
                                }
                            }
                            if (targetTaskParent != null)
                            {
                                if (position == "Top" && targetIndex == targetTaskParent.Snippets.IndexOf(sourceSnippet) + 1)
                                {
                                    ok = false;
                                }
                                if (position == "Bottom" && targetIndex == targetTaskParent.Snippets.IndexOf(sourceSnippet) - 1)
                                {
                                    ok = false;
                                }
                            }
                        }

                        if (ok)
                        {
                            // lowerDown marks a source above the target in the same list. With
                            // different parents the source's IndexOf in the target list is -1, so
                            // the flag may be set, but it is read only in the sameParent branch.
                            bool lowerDown = false;

                            //Dragging snippet a in the same parent down to snippet b
                            if (targetSectionParent != null && targetIndex > targetSectionParent.Snippets.IndexOf(sourceSnippet))
                            {
                                lowerDown = true;
                            }

                            if (targetTaskParent != null && targetIndex > targetTaskParent.Snippets.IndexOf(sourceSnippet))
                            {
                                lowerDown = true;
                            }

                            // The source leaves whichever parent it had before any insert is made.
                            if (sourceSection != null)
                            {
                                sourceSection.Snippets.Remove(sourceSnippet);
                            }
                            if (sourceTask != null)
                            {
                                sourceTask.Snippets.Remove(sourceSnippet);
                            }

                            // With different parents, the removal did not touch the target's list.
                            // The target's index is looked up again and the source is placed
                            // before it for Top or after it for Bottom.
                            if (!sameParent)
                            {
                                if (targetSectionParent != null)
                                {
                                    if (position == "Top")
                                    {
                                        if (targetSectionParent.Snippets.IndexOf(targetSnippet) == 0)
                                        {
                                            targetSectionParent.Snippets.Insert(0, sourceSnippet);
                                        }
                                        else
                                        {
                                            targetSectionParent.Snippets.Insert(targetSectionParent.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        // Bottom appends when the target is last, otherwise it
                                        // inserts right after the target. For example, target t at
                                        // index 1 of [x, t, y] gives [x, t, s, y].
                                        if (targetSectionParent.Snippets.IndexOf(targetSnippet) == targetSectionParent.Snippets.Count - 1)
                                        {
                                            targetSectionParent.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetSectionParent.Snippets.Insert(targetSectionParent.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                        }
                                    }
                                }
                                if (targetTaskParent != null)
                                {
                                    if (position == "Top")
                                    {
                                        if (targetTaskParent.Snippets.IndexOf(targetSnippet) == 0)
                                        {
                                            targetTaskParent.Snippets.Insert(0, sourceSnippet);
                                        }
                                        else
                                        {
                                            targetTaskParent.Snippets.Insert(targetTaskParent.Snippets.IndexOf(targetSnippet), sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        // The same before or after placement, applied to a target
                                        // that lives in a task's snippets.
                                        if (targetTaskParent.Snippets.IndexOf(targetSnippet) == targetTaskParent.Snippets.Count - 1)
                                        {
                                            targetTaskParent.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetTaskParent.Snippets.Insert(targetTaskParent.Snippets.IndexOf(targetSnippet) + 1, sourceSnippet);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same list, source above target: after the removal the target has
                                // moved up one place, so Top inserts at targetIndex - 1 and Bottom
                                // at targetIndex. For example, in [a, s, b, t, c] with s dropped
                                // Top on t, targetIndex is 3; after removal the list is [a, b, t,
                                // c], and inserting at 2 gives [a, b, s, t, c].
                                if (lowerDown)
                                {
                                    if (position == "Top")
                                    {
                                        if (targetIndex - 1 == 0)
                                        {
                                            if (targetSectionParent != null)
                                            {
                                                targetSectionParent.Snippets.Insert(0, sourceSnippet);
                                            }
                                            if (targetTaskParent != null)
                                            {
                                                targetTaskParent.Snippets.Insert(0, sourceSnippet);
                                            }
                                        }
                                        else
                                        {
                                            if (targetSectionParent != null)
                                            {
                                                targetSectionParent.Snippets.Insert(targetIndex - 1, sourceSnippet);
                                            }
                                            if (targetTaskParent != null)
                                            {
                                                targetTaskParent.Snippets.Insert(targetIndex - 1, sourceSnippet);
                                            }
                                        }

                                    }
                                    else if (position == "Bottom")
                                    {
                                        // With lowerDown, targetIndex already points just past the
                                        // target. It equals Count when the target was last, and
                                        // then the source is appended. For example, [s, a, t] with
                                        // Bottom on t gives targetIndex 2 and Count 2 after
                                        // removal, so Add gives [a, t, s].
                                        if (targetSectionParent != null)
                                        {
                                            if (targetIndex == targetSectionParent.Snippets.Count)
                                            {
                                                targetSectionParent.Snippets.Add(sourceSnippet);
                                            }
                                            else
                                            {
                                                targetSectionParent.Snippets.Insert(targetIndex, sourceSnippet);
                                            }
                                        }
                                        if (targetTaskParent != null)
                                        {
                                            if (targetIndex == targetTaskParent.Snippets.Count)
                                            {
                                                targetTaskParent.Snippets.Add(sourceSnippet);
                                            }
                                            else
                                            {
                                                targetTaskParent.Snippets.Insert(targetIndex, sourceSnippet);
                                            }
                                        }
                                    }
                                }
                                else if (position == "Top")
                                {
                                    // Same list, source below target: the target keeps its index
                                    // after the removal, so inserting at targetIndex puts the
                                    // source directly before it.
                                    if (targetIndex == 0)
                                    {
                                        if (targetSectionParent != null)
                                        {
                                            targetSectionParent.Snippets.Insert(0, sourceSnippet);
                                        }
                                        if (targetTaskParent != null)
                                        {
                                            targetTaskParent.Snippets.Insert(0, sourceSnippet);
                                        }
                                    }
                                    else
                                    {
                                        if (targetSectionParent != null)
                                        {
                                            targetSectionParent.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                        if (targetTaskParent != null)
                                        {
                                            targetTaskParent.Snippets.Insert(targetIndex, sourceSnippet);
                                        }
                                    }

                                }
                                else if (position == "Bottom")
                                {
                                    // Bottom with the source below the target: inserting at
                                    // targetIndex + 1 places it right after the target. For
                                    // example, in [a, t, b, s], Bottom on t gives targetIndex 1;
                                    // after removal the list is [a, t, b], and inserting at 2
                                    // gives [a, t, s, b].
                                    if (targetSectionParent != null)
                                    {
                                        if (targetIndex == targetSectionParent.Snippets.Count)
                                        {
                                            targetSectionParent.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetSectionParent.Snippets.Insert(targetIndex + 1, sourceSnippet);
                                        }
                                    }
                                    if (targetTaskParent != null)
                                    {
                                        if (targetIndex == targetTaskParent.Snippets.Count)
                                        {
                                            targetTaskParent.Snippets.Add(sourceSnippet);
                                        }
                                        else
                                        {
                                            targetTaskParent.Snippets.Insert(targetIndex + 1, sourceSnippet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves sourceTask relative to a snippet, task or section target. A run of checks first
        /// sets ok, then the task is removed from its parent section. A snippet target is turned
        /// into a Bottom drop on that snippet's parent task or section. indirect skips only the
        /// checks that refuse Bottom onto a row with snippets.
        /// </summary>
        private void moveTask(TaskModel sourceTask, SnippetModel targetSnippet, TaskModel targetTask, SectionModel targetSection, string position, bool indirect)
        {
            if (sourceTask != null)
            {
                bool ok = true;

                // A Top drop on the section at index 2 of Globals.ProjectData.Sections is refused;
                // this check applies only to sections found in that top-level list.
                if (targetSection != null)
                {
                    if (Globals.ProjectData.Sections.Contains(targetSection))
                    {
                        if (Globals.ProjectData.Sections.IndexOf(targetSection) == 2 && position == "Top")
                        {
                            ok = false;
                        }
                    }
                }

                // A task dropped on itself is refused.
                if (sourceTask == targetTask)
                {
                    ok = false;
                }

                // A snippet target is accepted only when it is the last snippet of its section or
                // task; a drop on any other snippet is refused.
                if (targetSnippet != null)
                {
                    object targetParent = targetSnippet.getParent();

                    if (targetParent.ToString().Contains("SectionModel"))
                    {
                        if ((targetParent as SectionModel).Snippets.IndexOf(targetSnippet) != (targetParent as SectionModel).Snippets.Count - 1)
                        {
                            ok = false;
                        }
                    }
                    if (targetParent.ToString().Contains("TaskModel"))
                    {
                        if ((targetParent as TaskModel).Snippets.IndexOf(targetSnippet) != (targetParent as TaskModel).Snippets.Count - 1)
                        {
                            ok = false;
                        }
                    }
                }

                // Direct Bottom drops on a section or task that holds snippets are refused while
                // AllowSnippets is set.
                if (!indirect)
                {
                    if (position == "Bottom" && targetSection != null && AllowSnippets && targetSection.Snippets.Count > 0)
                    {
                        ok = false;
                    }
                    if (targetTask != null && position == "Bottom" && targetTask.Snippets.Count > 0 && AllowSnippets)
                    {
                        ok = false;
                    }
                }

                if (ok)
                {
                    // The task is removed before the target index is read, so when source and
                    // target share a section the index already reflects the gap. For example, with
                    // tasks [A, B, C] and A dropped Bottom on B, removal gives [B, C], B sits at
                    // 0, and A goes in at 1, giving [B, A, C].
                    SectionModel sourceParent = sourceTask.getParentSection();
                    sourceParent.Tasks.Remove(sourceTask);

                    if (targetSnippet != null)
                    {
                        // A snippet target is redirected to its parent with position forced to
                        // Bottom. A task parent gets the moved task right after it, and a section
                        // parent gets it as its first task.
                        object targetParent = targetSnippet.getParent();

                        if (targetParent.ToString().Contains("SectionModel"))
                        {
                            targetSection = targetParent as SectionModel;
                            position = "Bottom";
                        }
                        if (targetParent.ToString().Contains("TaskModel"))
                        {
                            targetTask = targetParent as TaskModel;
                            position = "Bottom";
                        }

                    }

                    if (targetTask != null)
                    {
                        SectionModel targetParentSection = targetTask.getParentSection();

                        // Top inserts at the target's current index, which puts the source just
                        // before it.
                        if (position == "Top")
                        {
                            int targetIndex = targetParentSection.Tasks.IndexOf(targetTask);

                            targetParentSection.Tasks.Insert(targetIndex, sourceTask);
                        }
                        else if (position == "Bottom")
                        {
                            int targetIndex = targetParentSection.Tasks.IndexOf(targetTask);

                            // Bottom appends when the target is the last task, otherwise it
                            // inserts right after the target.
                            if (targetIndex == targetParentSection.Tasks.Count - 1)
                            {
                                targetParentSection.Tasks.Add(sourceTask);
                            }
                            else
                            {
                                targetParentSection.Tasks.Insert(targetIndex + 1, sourceTask);
                            }
                        }

                        // Returning here means a targetSection passed together with a targetTask
                        // is not used.
                        return;
                    }
                    if (targetSection != null)
                    {
                        // Bottom on a section makes the moved task that section's first task.
                        if (position == "Bottom")
                        {
                            targetSection.Tasks.Insert(0, sourceTask);
                        }

                        // Top on a section appends the task to whatever lies just before that
                        // section in the outline. That place is found from the getPathToSection
                        // list, whose last-but-one entry is used as the parent section.
                        if (position == "Top")
                        {
                            List<SectionModel> targetPath = getPathToSection(targetSection.SectionID.ToString());

                            SectionModel targetSectionParent = null;
                            ProjectDataModel projectData = null;

                            if (targetPath.Count > 0)
                            {
                                //It has a section child parent
                                if (targetPath.Count > 1)
                                {
                                    targetSectionParent = targetPath[targetPath.Count - 2];
                                    // For a nested target that is not the first child, the task is
                                    // appended to the previous sibling's tasks. For example, with
                                    // children [C0, C1, C2], Top on C2 adds to C1.Tasks, and C1's
                                    // own children are not searched.
                                    if (targetSectionParent.ChildSections.Count > 1 && targetSectionParent.ChildSections.IndexOf(targetSection) != 0)
                                    {
                                        targetSectionParent.ChildSections[targetSectionParent.ChildSections.IndexOf(targetSection) - 1].Tasks.Add(sourceTask);
                                        return;
                                    }
                                    // When the target is the first child, the content above it is
                                    // the parent section, so the task is appended to the parent's
                                    // own tasks.
                                    if (targetSectionParent.ChildSections.IndexOf(targetSection) == 0)
                                    {
                                        targetSectionParent.Tasks.Add(sourceTask);
                                        return;
                                    }
                                }//It is a project data parent
                                else
                                {
                                    // For a top-level target, the task goes to the section just
                                    // above it. If that section has children, it goes to its last
                                    // child without NestedSubsections, or to its deepest last
                                    // descendant with NestedSubsections.
                                    projectData = Globals.ProjectData;
                                    SectionModel projectSectionParent = null;


                                    // A previous top-level section exists only when the target is
                                    // not at index 0, which these two checks require before
                                    // indexing one place back.
                                    if (projectData.Sections.Count > 1)
                                    {
                                        if (projectData.Sections.IndexOf(targetSection) != 0)
                                        {
                                            projectSectionParent = projectData.Sections[projectData.Sections.IndexOf(targetSection) - 1];
                                            if (projectSectionParent.ChildSections.Count > 0)
                                            {
                                                if (NestedSubsections == false)
                                                {
                                                    projectSectionParent.ChildSections[projectSectionParent.ChildSections.Count - 1].Tasks.Add(sourceTask);
                                                    return;
                                                }

                                                if (NestedSubsections)
                                                {
                                                    SectionModel newParent = projectSectionParent;
                                                    // The loop follows the last child at each level. For
                                                    // example, S1 > [K0, K1 > [M0, M1]] ends at M1.
                                                    while (newParent.ChildSections.Count > 0)
                                                    {
                                                        newParent = newParent.ChildSections[newParent.ChildSections.Count - 1];
                                                    }
                                                    newParent.Tasks.Add(sourceTask);
                                                    return;
                                                }

                                            }
                                            else
                                            {
                                                // With no child sections, the previous top-level
                                                // section itself takes the task at the end of its
                                                // tasks.
                                                projectSectionParent.Tasks.Add(sourceTask);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Copy so remove source task
                    if (copy)
                    {
                        // As in moveSnippet, a refused move still removes the task from its parent
                        // section when copy is set.
                        SectionModel sourceParent = sourceTask.getParentSection();
                        sourceParent.Tasks.Remove(sourceTask);
                    }
                }

            }
        }

        /// <summary>
        /// Moves section source before (Top) or after (Bottom) section target, inside the target's
        /// parent section or the top-level list of Globals.ProjectData. It validates the drop,
        /// removes source, and inserts it at an index corrected for the removal. Without
        /// NestedSubsections, several paths flatten source's descendants into the new parent's
        /// child list. Colours are then aligned with the new parent.
        /// </summary>
        private void moveSection(SectionModel source, SectionModel target, string position, bool indirect)
        {
            //Copy, cut and paste section

            if (position != "Top" && position != "Bottom")
            {
                // Any position other than "Top" or "Bottom" throws InvalidOperationException
                // before anything changes.
                throw new System.InvalidOperationException();
            }

            // The path lists are read as running from the top-level section down: a length above 1
            // means the last-but-one entry is the parent section, otherwise the section is treated
            // as top-level. Element 0 is later used as the target's top-level ancestor.
            List<SectionModel> sourceParents = getPathToSection(source.SectionID.ToString());
            List<SectionModel> targetParents = getPathToSection(target.SectionID.ToString());

            SectionModel sourceParent = null;
            SectionModel targetParent = null;
            ProjectDataModel projectData = null;
            ProjectDataModel targetProjectData = null;

            //For getting source parent projectdata or section parent
            if (sourceParents.Count > 1)
            {
                sourceParent = sourceParents[sourceParents.Count - 2];
            }
            else
            {
                projectData = Globals.ProjectData;
            }

            //For getting target parent projectdata or section parent
            if (targetParents.Count > 1)
            {
                targetParent = targetParents[targetParents.Count - 2];
            }
            else
            {
                targetProjectData = Globals.ProjectData;
            }

            // index is the target's position in its own parent list, read before source is
            // removed.
            int index = 0;

            if (targetParent != null)
            {
                index = targetParent.ChildSections.IndexOf(target);
            }
            else
            {
                index = targetProjectData.Sections.IndexOf(target);
            }

            bool ok = true;

            if (source != null && target != null)
            {
                // A direct Bottom drop onto a section that has tasks, or that has snippets while
                // AllowSnippets is set, is refused. An indirect drop bypasses these two checks.
                if (!indirect)
                {
                    if (position == "Bottom" && target.Tasks.Count > 0)
                    {
                        ok = false;
                    }
                    if (position == "Bottom" && target.Snippets.Count > 0 && AllowSnippets)
                    {
                        ok = false;
                    }
                }
            }
            else
            {
                ok = false;
            }

            // An indirect drop is allowed only at the Bottom edge.
            if (indirect && position == "Top")
            {
                ok = false;
            }

            // A section cannot be dropped on itself.
            if (source == target)
            {
                ok = false;
            }

            if (sourceParent != null && targetParent != null)
            {
                if (sourceParent == targetParent)
                {
                    // Within one parent list, Top on the next section or Bottom on the previous
                    // one would leave the order unchanged, so both are refused. For example, in
                    // [A, B, C], dropping A Top on B gives index 1, which equals 0 + 1.
                    if (position == "Top" && index == targetParent.ChildSections.IndexOf(source) + 1)
                    {
                        ok = false;
                    }
                    if (position == "Bottom" && index == targetParent.ChildSections.IndexOf(source) - 1)
                    {
                        ok = false;
                    }
                }
            }
            else if (sourceParent == null && targetParent == null)
            {
                // The same rule applies to two top-level sections. projectData is set here because
                // sourceParent is null.
                if (position == "Top" && index == projectData.Sections.IndexOf(source) + 1)
                {
                    ok = false;
                }
                if (position == "Bottom" && index == projectData.Sections.IndexOf(source) - 1)
                {
                    ok = false;
                }
            }

            //Can't drag one section into its own child section
            if (source.getDescendants(source).Contains(target))
            {
                // If target is among source's descendants, the drop would place source inside its
                // own subtree, so it is refused.
                ok = false;
            }

            // updateColour is cleared only where source is placed at top level right after its
            // target's top-level ancestor, so that source keeps its own colour.
            bool updateColour = true;

            if (ok)
            {
                // slideDown marks a source sitting before the target in the same list. After
                // source is removed the target's index drops by one, which the Top inserts correct
                // with index - 1.
                bool slideDown = false;
                if (sourceParent != null && targetParent != null)
                {
                    if (sourceParent == targetParent)
                    {
                        if (index > targetParent.ChildSections.IndexOf(source))
                        {
                            slideDown = true;
                        }
                    }
                }
                else if (sourceParent == null && targetParent == null)
                {
                    if (index > projectData.Sections.IndexOf(source))
                    {
                        slideDown = true;
                    }
                }

                // source leaves its old list before any insert, so the index arithmetic that
                // follows works on the shortened list.
                if (sourceParent != null)
                {
                    sourceParent.ChildSections.Remove(source);
                }
                else
                {
                    projectData.Sections.Remove(source);
                }

                if (slideDown == true)
                {
                    if (position == "Top")
                    {
                        if (NestedSubsections == false && targetParent == null && sourceParent != null && index > 2)
                        {
                            targetProjectData.Sections[index - 1].ChildSections.Add(source);
                            targetParent = targetProjectData.Sections[index - 1];
                        }
                        else
                        {
                            // Top with slideDown inserts at index - 1, the target's new slot, so
                            // source lands directly before it. For example, [S, A, T] with Top on
                            // T gives index 2; after removal the list is [A, T], and inserting at
                            // 1 gives [A, S, T].
                            if (targetParent != null)
                            {
                                if (index - 1 == 0)
                                {
                                    targetParent.ChildSections.Insert(0, source);
                                }
                                else
                                {
                                    targetParent.ChildSections.Insert(index - 1, source);
                                }

                            }
                            else
                            {
                                if (index - 1 == 0)
                                {
                                    targetProjectData.Sections.Insert(0, source);
                                }
                                else
                                {
                                    targetProjectData.Sections.Insert(index - 1, source);
                                }
                            }
                        }
                    }
                    else if (position == "Bottom")
                    {
                        if (sourceParent == null && targetParent != null && !NestedSubsections)
                        {
                            if (targetParent.ChildSections.IndexOf(target) != targetParent.ChildSections.Count - 1)
                            {
                                targetParent.ChildSections.Insert(targetParent.ChildSections.IndexOf(target) + 1, source);
                            }
                            else
                            {
                                Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(targetParents[0]) + 1, source);
                                updateColour = false;
                            }
                        }
                        else
                        {
                            {
                                // insertedWithDescendants records that the flattening path already
                                // placed source, so the plain insert below is skipped.
                                bool insertedWithDescendants = false;

                                //Insert in correct place below target in correct section
                                if (!NestedSubsections && targetParent == null)
                                {
                                    // Without NestedSubsections, a Bottom drop on a top-level
                                    // target makes source the target's first child when source was
                                    // nested or the target already has children. Its former
                                    // descendants follow it as siblings.
                                    if (sourceParent != null || target.ChildSections.Count > 0)
                                    {
                                        target.ChildSections.Insert(0, source);
                                        int insertSourceAt = 1;

                                        //Insert descendents into target now after source to avoid inserting whole thing into section one place below higher up section

                                        targetParent = target;

                                        //Add any existing descendants back to target after the source
                                        var sourceDescendants = source.getDescendants(source);

                                        // Each descendant takes the target's colour and is
                                        // inserted right after source in the order getDescendants
                                        // returns. Source's own child list is then cleared so no
                                        // descendant is held twice.
                                        foreach (var descendantSection in sourceDescendants)
                                        {
                                            descendantSection.Colour = targetParent.Colour;
                                            targetParent.ChildSections.Insert(insertSourceAt, descendantSection);
                                            insertSourceAt += 1;
                                        }
                                        source.ChildSections.Clear();
                                        insertedWithDescendants = true;
                                    }
                                }

                                if (!insertedWithDescendants)
                                {
                                    if (targetParent != null)
                                    {

                                        // With slideDown, index already points just past the
                                        // target and equals Count when the target was last, in
                                        // which case source is appended. For example, [S, A, T]
                                        // with Bottom on T gives index 2 and Count 2 after
                                        // removal, so Add gives [A, T, S].
                                        if (index == targetParent.ChildSections.Count)
                                        {
                                            targetParent.ChildSections.Add(source);
                                        }
                                        else
                                        {
                                            targetParent.ChildSections.Insert(index, source);
                                        }
                                    }
                                    else
                                    {
                                        // The same append-or-insert rule is applied to the
                                        // top-level list.
                                        if (index == targetProjectData.Sections.Count)
                                        {
                                            targetProjectData.Sections.Add(source);
                                        }
                                        else
                                        {
                                            targetProjectData.Sections.Insert(index, source);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (position == "Top")
                {
                    //sourceSection has been dropped onto a targetSection from above

                    //In order to set the descendents, ensures we have removed source and added to target first.
                    if (NestedSubsections == false && targetParent == null && sourceParent != null && index > 2)
                    {
                        // Without NestedSubsections, a nested source dropped Top on a top-level
                        // section beyond index 2 becomes the last child of the section just above
                        // the target. For example, Top on Sections[4] appends source to
                        // Sections[3].ChildSections. targetParent is switched to that section so
                        // the colour step below uses its colour.
                        targetProjectData.Sections[index - 1].ChildSections.Add(source);
                        targetParent = targetProjectData.Sections[index - 1];
                    }
                    else if (targetParent != null)
                    {
                        //Inserting target sections where none exist that we insert
                        if (index == 0)
                        {
                            // Inserting as a child without NestedSubsections, the source's
                            // descendants are flattened out right after it so only one level of
                            // children remains, and they take the parent's colour.
                            targetParent.ChildSections.Insert(0, source);
                            // Descendants are placed after source starting at index 1, each taking
                            // the parent's colour, in the order getDescendants returns them.
                            int insertDescendantAfterParent = 1;
                            if (!NestedSubsections)
                            {
                                foreach (var descendantSection in source.getDescendants(source))
                                {
                                    descendantSection.Colour = targetParent.Colour;
                                    targetParent.ChildSections.Insert(insertDescendantAfterParent, descendantSection);
                                    insertDescendantAfterParent += 1;
                                }
                                source.ChildSections.Clear();
                            }
                        }
                        else
                        {
                            // Source was after the target in the same list, or in another list, so
                            // the removal left the target's index unchanged. Inserting at index
                            // puts source directly before the target, and its flattened
                            // descendants follow from index + 1.
                            targetParent.ChildSections.Insert(index, source);
                            int insertDescendantAfterParent = index + 1;
                            if (!NestedSubsections)
                            {
                                foreach (var descendantSection in source.getDescendants(source))
                                {
                                    descendantSection.Colour = targetParent.Colour;
                                    targetParent.ChildSections.Insert(insertDescendantAfterParent, descendantSection);
                                    insertDescendantAfterParent += 1;
                                }
                                source.ChildSections.Clear();
                            }
                        }
                    }
                    else
                    {
                        // For a top-level Top drop the target's index is unaffected by the
                        // removal, so inserting at index places source right before the target.
                        if (index == 0)
                        {
                            targetProjectData.Sections.Insert(0, source);
                        }
                        else
                        {
                            targetProjectData.Sections.Insert(index, source);
                        }
                    }
                }
                else if (position == "Bottom")
                {
                    // A top-level source dropped Bottom on a nested target without
                    // NestedSubsections goes right after the target, with its descendants
                    // flattened after it, when the target has a following sibling. When the target
                    // is the last child, source instead goes to the top level right after
                    // targetParents[0] and keeps its colour.
                    if (sourceParent == null && targetParent != null && !NestedSubsections)
                    {
                        if (targetParent.ChildSections.IndexOf(target) != targetParent.ChildSections.Count - 1)
                        {
                            targetParent.ChildSections.Insert(targetParent.ChildSections.IndexOf(target) + 1, source);

                            // Source sits at IndexOf(target) + 1, so its descendants start one
                            // further on. For example, with the target at 0, source is at 1 and
                            // descendants fill from 2.
                            int insertDescendantAfterParent = targetParent.ChildSections.IndexOf(target) + 2;
                            foreach (var descendantSection in source.getDescendants(source))
                            {
                                descendantSection.Colour = targetParent.Colour;
                                targetParent.ChildSections.Insert(insertDescendantAfterParent, descendantSection);
                                insertDescendantAfterParent += 1;
                            }
                            source.ChildSections.Clear();
                        }
                        else
                        {
                            Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(targetParents[0]) + 1, source);
                            updateColour = false;
                        }
                    }
                    else
                    {
                        bool insertedWithDescendants = false;

                        //Only allows one level of topics
                        if (!NestedSubsections && targetParent == null)
                        {
                            // As in the slideDown case, source becomes the target's first child
                            // with its descendants flattened after it when source was nested or
                            // the target already has children.
                            if (sourceParent != null || target.ChildSections.Count > 0)
                            {
                                target.ChildSections.Insert(0, source);
                                int insertDescendantAfterParent = 1;

                                targetParent = target;

                                foreach (var descendantSection in source.getDescendants(source))
                                {
                                    descendantSection.Colour = targetParent.Colour;
                                    targetParent.ChildSections.Insert(insertDescendantAfterParent, descendantSection);
                                    insertDescendantAfterParent += 1;
                                }
                                source.ChildSections.Clear();
                                insertedWithDescendants = true;
                            }
                        }

                        if (!insertedWithDescendants)
                        {
                            //Insert in correct place below target in correct section
                            if (targetParent != null)
                            {
                                // Without slideDown the target keeps its index, so index + 1 is
                                // directly after it. For example, [A, T, B, S] with Bottom on T
                                // gives index 1; after removal the list is [A, T, B], and
                                // inserting at 2 gives [A, T, S, B].
                                if (index == targetParent.ChildSections.Count)
                                {
                                    targetParent.ChildSections.Add(source);
                                }
                                else
                                {
                                    targetParent.ChildSections.Insert(index + 1, source);
                                }
                            }
                            else
                            {
                                // The same after-the-target placement is applied within
                                // Globals.ProjectData.Sections.
                                if (index == targetProjectData.Sections.Count)
                                {
                                    targetProjectData.Sections.Add(source);
                                }
                                else
                                {
                                    targetProjectData.Sections.Insert(index + 1, source);
                                }
                            }
                        }
                    }
                }


                //Update the colours of the children in the drop target

                if (updateColour)
                {
                    // Colours are updated only when the parent changed and at least one side is a
                    // section; a reorder inside one list, or among top-level sections, keeps them.
                    // By this point targetParent may have been reassigned to the section source
                    // was actually added to.
                    if ((targetParent != null || sourceParent != null) && (sourceParent != targetParent))
                    {
                        if (targetParent == null)
                        {
                            // Source now sits at top level, so it and every descendant share one
                            // fresh colour from Globals.ProjectData.getNewColour.
                            var newColour = Globals.ProjectData.getNewColour();
                            source.Colour = newColour.ToString();
                            foreach (var descendantSection in source.getDescendants(source))
                            {
                                descendantSection.Colour = newColour.ToString();
                            }
                        }
                        else
                        {
                            // Under a section, source and all its descendants take that section's
                            // colour.
                            source.Colour = targetParent.Colour;
                            foreach (var descendantSection in source.getDescendants(source))
                            {
                                descendantSection.Colour = targetParent.Colour;
                            }
                        }
                    }
                }
            }
            else
            {
                //Copy so remove source section
                if (targetParent != null && sourceParent != null && sourceParent == targetParent && position == "Bottom" && index == targetParent.ChildSections.IndexOf(source) - 1)
                {
                    //Unable to move any further
                }
                else if (targetParent == null && sourceParent == null && position == "Bottom" && index == projectData.Sections.IndexOf(source) - 1)
                {
                    //Unable to move any further
                }
                else
                {
                    // Apart from the two Bottom no-op cases above, a refused drop removes source
                    // from its current parent when copy is set. That parent is found through
                    // getParent and matched by type name.
                    if (copy)
                    {
                        object parent = source.getParent();

                        if (parent.ToString().Contains("SectionModel"))
                        {
                            (parent as SectionModel).ChildSections.Remove(source);
                        }
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            (parent as ProjectDataModel).Sections.Remove(source);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a task with content "New Task" next to the row that received the drop, choosing the
        /// case by the type name of the row's DataContext, and hands it the snippets below the drop
        /// point. Throws InvalidOperationException for a position other than "Top" or "Bottom" and
        /// does nothing for a null row.
        /// </summary>
        public void AddTask(UIElement row, string position)
        {
            if (position != "Top" && position != "Bottom")
            {
                throw new System.InvalidOperationException();
            }

            if (row == null)
            {
                return;
            }

            TaskModel newModel = new TaskModel();

            // For a task row, Top puts the new task directly before the dropped task.
            if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                TaskModel dropTaskModel = (row as FrameworkElement).DataContext as TaskModel;
                SectionModel parentSection = dropTaskModel.getParentSection();

                newModel.Content = "New Task";

                if (position == "Top")
                {
                    parentSection.Tasks.Insert(parentSection.Tasks.IndexOf(dropTaskModel), newModel);
                }
                // The Snippets collection object is handed over as it is rather than copied item
                // by item, and the old task receives a new empty collection.
                if (position == "Bottom")
                {
                    //Give new task these dropped snippets
                    newModel.Snippets = dropTaskModel.Snippets;
                    //And clear them from the existing task
                    dropTaskModel.Snippets = new ObservableCollection<SnippetModel>();
                    //Add the new task
                    if (parentSection.Tasks.IndexOf(dropTaskModel) == parentSection.Tasks.Count - 1)
                    {
                        // Add is used when the old task is last, otherwise the new task is
                        // inserted at the old task's index + 1. For example, tasks [T0, T1, T2]
                        // with Bottom on T1 give [T0, T1, New, T2].
                        parentSection.Tasks.Add(newModel);
                    }
                    else
                    {
                        parentSection.Tasks.Insert(parentSection.Tasks.IndexOf(dropTaskModel) + 1, newModel);
                    }
                }
            }
            // For a section row, Bottom turns the section's own snippets into the new first task,
            // and Top adds the task to whatever lies above the section row.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                SectionModel dropSectionModel = (row as FrameworkElement).DataContext as SectionModel;

                newModel.Content = "New Task";

                if (position == "Bottom")
                {
                    //Give new task these dropped snippets
                    newModel.Snippets = dropSectionModel.Snippets;
                    //And clear them from the existing section
                    dropSectionModel.Snippets = new ObservableCollection<SnippetModel>();
                    //Add the new task
                    dropSectionModel.Tasks.Insert(0, newModel);
                }
                if (position == "Top")
                {
                    // previousRowContext supplies the data of the row above. A snippet there is
                    // replaced by its parent, so the new task is appended to that section's tasks,
                    // or to the tasks of the section that owns that task.
                    object parent = previousRowContext(row);

                    if (parent.ToString().Contains("SnippetModel"))
                    {
                        parent = (parent as SnippetModel).getParent();
                    }

                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel parentSection = parent as SectionModel;
                        newModel.Content = "New Task";
                        parentSection.Tasks.Add(newModel);
                    }

                    if (parent.ToString().Contains("TaskModel"))
                    {
                        SectionModel parentSection = (parent as TaskModel).getParentSection();
                        newModel.Content = "New Task";
                        parentSection.Tasks.Add(newModel);
                    }
                }
            }
            // For a snippet row, the snippets after the dropped one move into the new task. For
            // Top, the dropped snippet itself moves as well.
            if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                SnippetModel dropSnippetModel = (row as FrameworkElement).DataContext as SnippetModel;
                object parent = dropSnippetModel.getParent();

                if (parent.ToString().Contains("SectionModel"))
                {
                    SectionModel parentSection = parent as SectionModel;

                    //New model to section, give just this snippet and any snippets underneath it

                    newModel.Content = "New Task";

                    // Copies every snippet after the dropped one into the new task, keeping their
                    // order.
                    for (int i = parentSection.Snippets.IndexOf(dropSnippetModel) + 1; i < parentSection.Snippets.Count; i++)
                    {
                        newModel.Snippets.Add(parentSection.Snippets[i]);
                    }

                    // startCount is fixed before removing, and each pass with i past the dropped
                    // snippet's index removes the item right after it, so exactly the copied
                    // snippets go. For example, in [a, b, c, d] dropped on b (index 1), c and d
                    // are copied, and passes i = 2 and i = 3 each remove index 2, leaving [a, b].
                    int startCount = parentSection.Snippets.Count;

                    for (int i = 0; i < startCount; i++)
                    {
                        if (i > parentSection.Snippets.IndexOf(dropSnippetModel))
                        {
                            parentSection.Snippets.Remove(parentSection.Snippets[parentSection.Snippets.IndexOf(dropSnippetModel) + 1]);
                        }
                    }

                    // Top also moves the dropped snippet to the front of the new task. For
                    // example, the task gets [b, c, d] and the section keeps [a].
                    if (position == "Top")
                    {
                        newModel.Snippets.Insert(0, dropSnippetModel);
                        parentSection.Snippets.Remove(dropSnippetModel);
                    }

                    // The new task becomes the section's first task.
                    parentSection.Tasks.Insert(0, newModel);
                }

                if (parent.ToString().Contains("TaskModel"))
                {
                    TaskModel parentTask = parent as TaskModel;
                    SectionModel parentSection = parentTask.getParentSection();

                    //New model to task, give just this snippet and any snippets underneath it

                    newModel.Content = "New Task";

                    // The same split as for a section parent, taken here from the parent task's
                    // snippets.
                    for (int i = parentTask.Snippets.IndexOf(dropSnippetModel) + 1; i < parentTask.Snippets.Count; i++)
                    {
                        newModel.Snippets.Add(parentTask.Snippets[i]);
                    }

                    int startCount = parentTask.Snippets.Count;

                    for (int i = 0; i < startCount; i++)
                    {
                        if (i > parentTask.Snippets.IndexOf(dropSnippetModel))
                        {
                            parentTask.Snippets.Remove(parentTask.Snippets[parentTask.Snippets.IndexOf(dropSnippetModel) + 1]);
                        }
                    }

                    if (position == "Top")
                    {
                        newModel.Snippets.Insert(0, dropSnippetModel);
                        parentTask.Snippets.Remove(dropSnippetModel);
                    }

                    // The new task is placed right after the task whose snippets were split, or
                    // appended when that task is last.
                    if (parentSection.Tasks.IndexOf(parentTask) != parentSection.Tasks.Count - 1)
                    {
                        parentSection.Tasks.Insert(parentSection.Tasks.IndexOf(parentTask) + 1, newModel);
                    }
                    else
                    {
                        parentSection.Tasks.Add(newModel);
                    }
                }
            }

            // These assignments come before the helper calls, so the new task is already the
            // dropped and selected row when they run.
            droppedRow = newModel;
            selectedRow = newModel;
            highlightOnlySelectedRow();
            focusSelectedRowText();
            setAvaliableMenuButtons();

            return;
        }
    }
}
