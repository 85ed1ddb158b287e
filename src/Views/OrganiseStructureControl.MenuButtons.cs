/*
 * Handles the outline-editing toolbar: adding sections, subsections, tasks and snippets, and
 * moving the selected row left, right, up or down within a project's section tree. Every button
 * handler follows the same order: it calls handleKeys, queues MenuButton_MouseUp for the clicked
 * Border at idle priority, acts on selectedRow only when isSelectedRowValid passes, and then calls
 * setAvaliableMenuButtons. Left and right moves edit the model collections directly, turning tasks
 * into sections and sections into tasks or changing a section's level. Up and down moves pick a
 * target row and hand it to moveRow with "Top" or "Bottom". moveSection checks whether dropping
 * one section above or below another is allowed, then removes the source, reinserts it, and
 * recolours it to match its new parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public partial class OrganiseStructureControl : UserControl
    {
        /// <summary>
        /// Moves source next to target: "Top" places it above the target and "Bottom" places it
        /// below, or in some layouts inside the target. The method first works out both parents and
        /// the target's index. Each rule then runs in turn, and any one can clear sourceValid. If
        /// the move is still valid, the source is removed, reinserted and recoloured. When indirect
        /// is true, the task and snippet checks are skipped, and "Top" is refused.
        /// </summary>
        private void moveSection(SectionModel source, SectionModel target, string position, bool indirect)
        {
            // Any other position string throws here, before any collection is touched.
            if((position != "Top") && (position != "Bottom"))
            {
                throw new InvalidOperationException();
            }


            // Each list is used as a path that ends at the section itself. A count of 1 means the
            // section is top level and belongs directly to ProjectProperty.Sections.
            List<SectionModel> parentsSource = getPathToSection(source.SectionID.ToString());
            List<SectionModel> parentsTarget = getPathToSection(target.SectionID.ToString());

            // On each side, exactly one of the section parent and the project parent ends up set.
            // Later branches test the section parent for null to decide which collection to edit.
            SectionModel parentSourceSection = null;
            SectionModel parentTargetSection = null;
            ProjectDataModel parentSourceProject = null;
            ProjectDataModel parentTargetProject = null;
            
            if(parentsSource.Count > 1)
            {
                // The second-to-last entry is the immediate parent. For a path [A, B, C], Count -
                // 2 = 1 gives B as the parent of C.
                parentSourceSection = parentsSource[parentsSource.Count - 2];
            }
            else
            {
                parentSourceProject = ProjectProperty;
            }

            if(parentsTarget.Count > 1)
            {
                parentTargetSection = parentsTarget[parentsTarget.Count - 2];
            }
            else
            {
                parentTargetProject = ProjectProperty;
            }
            
            // The target's index is taken from its own parent's collection before anything is
            // removed. The pushAhead logic below corrects for the shift that removing the source
            // may cause.
            int indexTarget = 0;
            if(parentTargetSection != null)
            {
                indexTarget = parentTargetSection.ChildSections.IndexOf(target);
            }
            else
            {
                indexTarget = parentTargetProject.Sections.IndexOf(target);
            }

            // The rules below only ever set this to false. Once any of them rejects the move,
            // nothing sets it back.
            bool sourceValid = true;


            if(source != null && target != null)
            {
                // On a direct drop, "Bottom" is refused when the target owns tasks, or owns
                // snippets while AllowSnippets is on.
                if(!indirect)
                {
                    if(position == "Bottom" && target.Tasks.Count > 0)
                    {
                        sourceValid = false;
                    }

                    if (position == "Bottom" && target.Snippets.Count > 0 && AllowSnippets)
                    {
                        sourceValid = false;
                    }
                }
            }
            else
            {
                sourceValid = false;
            }

            // An indirect move may only go below its target.
            if(indirect && position == "Top")
            {
                sourceValid = false;
            }

            if(source == target)
            {
                sourceValid = false;
            }


            // Rejects moves that would leave the order unchanged. The source and target share a
            // parent section, and the source is already directly above or below the target. For
            // example, with the source at 3 and the target at 4, "Top" gives 4 == 3 + 1 and is
            // rejected. With the target at 2, "Bottom" gives 2 == 3 - 1 and is rejected.
            if(parentSourceSection != null && parentTargetSection != null)
            {
                if(parentSourceSection == parentTargetSection)
                {
                    if(position == "Top" && indexTarget == parentTargetSection.ChildSections.IndexOf(source)+1 )
                    {
                        sourceValid = false;
                    }

                    if(position == "Bottom" && indexTarget == parentTargetSection.ChildSections.IndexOf(source) - 1)
                    {
                        sourceValid = false;
                    }

                    
                }
            }
            else if(parentSourceSection == null && parentTargetSection == null)
            {
                // The same no-op check applied when both sections sit directly in the project's
                // top-level list.
                if (position == "Top" && indexTarget == parentTargetProject.Sections.IndexOf(source) + 1)
                {
                    sourceValid = false;
                }

                if (position == "Bottom" && indexTarget == parentTargetProject.Sections.IndexOf(source) - 1)
                {
                    sourceValid = false;
                }
            }

            // Dropping a section next to one of its own descendants would put it inside its own
            // subtree, so such moves are refused.
            if(source.getDescendants(source).Contains(target))
            {
                sourceValid = false;
            }

            // This is cleared only by the branches that place the source at project level after
            // the target's top-level ancestor. Clearing it skips the recolouring step at the end,
            // so the source keeps its current colours.
            bool recursiveIndirect = true;
            if(sourceValid)
            {
                // pushAhead is true when the source and target share a collection and the source
                // comes first. Removing the source then shifts the target down by one. For
                // example, with the source at 1 and the target at 4, the target sits at 3 after
                // the removal.
                bool pushAhead = false;

                if(parentSourceSection != null && parentTargetSection != null)
                {
                    if(parentSourceSection == parentTargetSection)
                    {
                        if(indexTarget > parentTargetSection.ChildSections.IndexOf(source))
                        {
                            pushAhead = true;
                        }
                    }
                }
                else if(parentSourceSection == null && parentTargetSection == null)
                {
                    if (indexTarget > parentTargetProject.Sections.IndexOf(source))
                    {
                        pushAhead = true;
                    }
                }
                
                // The source is removed before any insert. Without this, it would briefly appear
                // in two places, and the indexes computed above would no longer match.
                if(parentSourceSection != null)
                {
                    parentSourceSection.ChildSections.Remove(source);
                }
                else
                {
                    parentSourceProject.Sections.Remove(source);
                }


                
                if (pushAhead)
                {
                    if (position == "Top")
                    {
                        // Without nesting, a subsection dropped above a top-level target whose
                        // index is above 2 becomes the last child of the top-level section just
                        // before the target. parentTargetSection is updated so the recolouring
                        // step uses that section's colour.
                        if(!NestedSubsections && parentTargetSection == null && parentSourceSection != null && indexTarget > 2)
                        {
                            parentTargetProject.Sections[indexTarget - 1].ChildSections.Add(source);
                            parentTargetSection = parentTargetProject.Sections[indexTarget - 1];
                        }
                        else if(parentTargetSection != null)
                        {
                            // With pushAhead, the target has moved to indexTarget - 1, so both
                            // inserts place the source directly above it. For example, the source
                            // at 1 and the target at 4 end with the source at 3 and the target at
                            // 4.
                            if (indexTarget - 1 == 0)
                            {
                                parentTargetSection.ChildSections.Insert(0, source);
                            }
                            else
                            {
                                parentTargetSection.ChildSections.Insert(indexTarget - 1, source);
                            }
                        }
                        else
                        {
                            if (indexTarget - 1 == 0)
                            {
                                parentTargetProject.Sections.Insert(0, source);
                            }
                            else
                            {
                                parentTargetProject.Sections.Insert(indexTarget - 1, source);
                            }
                        }
                    }
                    else if (position == "Bottom")
                    {
                        // Without nesting, a top-level section dropped below a subsection becomes
                        // that subsection's next sibling. If the target is its parent's last
                        // child, the source is instead placed at top level right after the
                        // target's top-level ancestor, which is parentsTarget[0].
                        if(parentSourceSection == null && parentTargetSection != null && !NestedSubsections)
                        {
                            if(parentTargetSection.ChildSections.IndexOf(target) != parentTargetSection.ChildSections.Count-1)
                            {
                                parentTargetSection.ChildSections.Insert(parentTargetSection.ChildSections.IndexOf(target)+1, source);
                            }
                            else
                            {
                                ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(parentsTarget[0]) + 1, source);
                                recursiveIndirect = false;
                            }
                        }
                        else
                        {
                            // Without nesting, dropping below a top-level target that already has
                            // children, or dropping a section that came from inside another
                            // section, makes the source the target's first child. The source's
                            // descendants are then spread out as siblings after it, in the order
                            // getDescendants returns them, and take the target's colour.
                            if(!NestedSubsections && parentTargetSection == null && (parentSourceSection != null || target.ChildSections.Count > 0))
                            {
                                
                                    target.ChildSections.Insert(0, source);
                                    parentTargetSection = target;
                                    int index = 1;
                                    
                                    foreach(SectionModel section in source.getDescendants(source))
                                    {
                                        section.Colour = parentTargetSection.Colour;
                                        parentTargetSection.ChildSections.Insert(index, section);
                                        index++;
                                    }
                                    source.ChildSections.Clear();

                            }

                            else if (parentTargetSection != null)
                            {
                                // With pushAhead the target now sits at indexTarget - 1, so
                                // inserting at indexTarget places the source directly after it.
                                // For example, the source at 1 and the target at 4 leave the
                                // target at 3 and put the source at 4.
                                if(indexTarget == parentTargetSection.ChildSections.Count)
                                {
                                    parentTargetSection.ChildSections.Add(source);
                                }
                                else
                                {
                                    parentTargetSection.ChildSections.Insert(indexTarget, source);
                                }
                            }
                            else
                            {
                                if (indexTarget == parentTargetProject.Sections.Count)
                                {
                                    parentTargetProject.Sections.Add(source);
                                }
                                else
                                {
                                    parentTargetProject.Sections.Insert(indexTarget, source);
                                }
                            }
                        }
                    }
                }
                else 
                {
                    // Here the target's index did not change when the source was removed, because
                    // the source came later in the same collection or was in a different one.
                    // Inserting at indexTarget therefore puts the source directly above the
                    // target.
                    if (position == "Top")
                    {

                        // This is the same top-level rule as in the pushAhead branch. The source
                        // came from inside a section, so removing it left the project list's
                        // indexes unchanged, and indexTarget - 1 is still the section just before
                        // the target.
                        if (!NestedSubsections && parentTargetSection == null && parentSourceSection != null && indexTarget > 2)
                        {
                            parentTargetProject.Sections[indexTarget - 1].ChildSections.Add(source);
                            parentTargetSection= parentTargetProject.Sections[indexTarget - 1];
                        }
                        else if (parentTargetSection != null)
                        {
                            // Without nested subsections, a subsection moved into another parent is
                            // flattened. Its children follow it as siblings in order, with the parent's
                            // colour, and source keeps no children. For example, inserting at 2 puts two descendants
                            // at 3 and 4.
                            if(indexTarget == 0)
                            {
                                parentTargetSection.ChildSections.Insert(0, source);
                                int index = 1;
                                if (!NestedSubsections)
                                {
                                    foreach (SectionModel section in source.getDescendants(source))
                                    {
                                        section.Colour = parentTargetSection.Colour;
                                        parentTargetSection.ChildSections.Insert(index, section);
                                        index++;
                                    }
                                    source.ChildSections.Clear();
                                }
                            }
                            else
                            {
                                parentTargetSection.ChildSections.Insert(indexTarget, source);
                                int index = indexTarget + 1;
                                if (!NestedSubsections)
                                {
                                    foreach (SectionModel section in source.getDescendants(source))
                                    {
                                        section.Colour = parentTargetSection.Colour;
                                        parentTargetSection.ChildSections.Insert(index, section);
                                        index++;
                                    }
                                    source.ChildSections.Clear();
                                }
                            }


                        }
                        else
                        {
                            // The source goes into the target's old slot, which pushes the target
                            // down one place.
                            if (indexTarget == 0)
                            {
                                parentTargetProject.Sections.Insert(0, source);
                            }
                            else
                            {
                                parentTargetProject.Sections.Insert(indexTarget, source);
                            }
                        }
                    }
                    else if (position == "Bottom")
                    {
                        // This is the same sibling-or-top-level rule as in the pushAhead branch.
                        // Here the source's descendants are also flattened in after it, starting
                        // from IndexOf(target) + 2, the first slot after the source. With the
                        // target at 1, the source goes to 2 and two descendants go to 3 and 4.
                        if (parentSourceSection == null && parentTargetSection != null && !NestedSubsections)
                        {
                            if(parentTargetSection.ChildSections.IndexOf(target) != parentTargetSection.ChildSections.Count-1)
                            {
                                parentTargetSection.ChildSections.Insert(parentTargetSection.ChildSections.IndexOf(target) + 1, source);
                                int index = parentTargetSection.ChildSections.IndexOf(target) + 2;
                                foreach (SectionModel section in source.getDescendants(source))
                                {
                                    section.Colour = parentTargetSection.Colour;
                                    parentTargetSection.ChildSections.Insert(index, section);
                                    index++;
                                }
                                source.ChildSections.Clear();
                            }
                            else
                            {
                                ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(parentsTarget[0]) + 1, source);
                                // The source keeps its own colour, because recolouring is skipped
                                // for this placement.
                                recursiveIndirect = false;
                            }
                        }
                        else
                        {
                            // This is the same rule as in the pushAhead branch: the source becomes
                            // the target's first child, and its descendants are flattened in after
                            // it with the target's colour.
                            if (!NestedSubsections && parentTargetSection == null && (parentSourceSection != null || target.ChildSections.Count > 0))
                            {

                                
                                target.ChildSections.Insert(0, source);
                                parentTargetSection = target;
                                int index = 1;

                                foreach (SectionModel section in source.getDescendants(source))
                                {
                                    section.Colour = parentTargetSection.Colour;
                                    parentTargetSection.ChildSections.Insert(index, section);
                                    index++;
                                }
                                source.ChildSections.Clear();

                            }
                            else if (parentTargetSection != null)
                            {
                                // Without pushAhead, indexTarget + 1 is the slot directly after
                                // the target. For example, a target at 2 and a source that was at
                                // 5 leave the source at 3.
                                if (indexTarget == parentTargetSection.ChildSections.Count)
                                {
                                    parentTargetSection.ChildSections.Add(source);
                                }
                                else
                                {
                                    parentTargetSection.ChildSections.Insert(indexTarget+1, source);
                                }
                            }
                            else
                            {
                                if (indexTarget == parentTargetProject.Sections.Count)
                                {
                                    parentTargetProject.Sections.Add(source);
                                }
                                else
                                {
                                    parentTargetProject.Sections.Insert(indexTarget+1, source);
                                }
                            }
                        }
                    }
                }


                // Recolouring applies only when the source has changed parent. That means at least
                // one side is a section, and the two sides are not the same section. Moving
                // between two top-level positions, or within one section, keeps the existing
                // colours.
                if (recursiveIndirect)
                {
                    if ((parentSourceSection != null || parentTargetSection != null) && !(parentSourceSection != null && parentTargetSection != null && parentSourceSection == parentTargetSection))
                    {
                       
                        // A source that ends up at top level gets a fresh colour from
                        // getUnusedColour. This is called on the ImportStructureControl found
                        // three logical-tree parents above @this. Every descendant gets the same
                        // colour, so the whole subtree matches.
                        if (parentTargetSection == null)
                        {
                            
                            Color colour = (LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(@this) as FrameworkElement) as FrameworkElement) as ImportStructureControl).getUnusedColour(true);
                            source.Colour = colour.ToString();
                            foreach (SectionModel section in source.getDescendants(source))
                            {
                                section.Colour = colour.ToString();
                            }
                        }
                        else
                        {
                           
                            // A source that ends up inside a section takes that section's colour,
                            // and so do all its descendants.
                            source.Colour = parentTargetSection.Colour;
                            foreach (SectionModel section in source.getDescendants(source))
                            {
                                section.Colour = parentTargetSection.Colour;
                            }
                        }
                    }
                }
            }
            else if (!(parentSourceSection != null && parentTargetSection != null && parentSourceSection == parentTargetSection && position == "Bottom" && indexTarget == (parentTargetSection.ChildSections.IndexOf(source)-1)))
            {
                if (!(parentSourceSection == null && parentTargetSection == null && position == "Bottom" && indexTarget == (parentTargetProject.Sections.IndexOf(source)-1)))
                {
                    if (copy)
                    {
                        // The parent's type is found by matching its ToString text against the
                        // type name. This relies on each model's ToString output including its
                        // class name.
                        object parent = source.getParent(ProjectProperty);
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
        /// Adds a new section below the selected row. The MenuButton_MouseUp call is queued at
        /// ApplicationIdle priority, so it runs only after the dispatcher has finished the
        /// higher-priority layout and input work this click triggers.
        /// </summary>
        private void addSectionButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);



            if (isSelectedRowValid())
            {
                FrameworkElement row = getRow(selectedRow);


                // The new section is placed relative to the selected row's visual element, using
                // "Bottom".
                AddSection(row, "Bottom");
            }

            // This runs whether or not anything was added, so the enabled buttons always reflect
            // the current selection.
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Adds a new subsection below the selected row. Any exception is written to the console
        /// and swallowed. If the exception is thrown before the refresh line,
        /// setAvaliableMenuButtons does not run for that click.
        /// </summary>
        private void addSubsectionButton(object sender, MouseButtonEventArgs e)
        {
            try
            {

                handleKeys();
                Action endHover = () =>
                {
                    MenuButton_MouseUp(sender as Border);
                };
                Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

                if (isSelectedRowValid())
                {
                    FrameworkElement row = getRow(selectedRow);
                    AddSubsection(row, "Bottom");
                }

                setAvaliableMenuButtons();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// Adds a new task below the selected row, following the same queue, check and refresh
        /// order as the other add buttons.
        /// </summary>
        private void addTaskButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            if (isSelectedRowValid())
            {
                FrameworkElement row = getRow(selectedRow);
                AddTask(row, "Bottom");
            }

            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Adds a new snippet below the selected row.
        /// </summary>
        private void addSnippetButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            // Snippets can be added only while the snippets tab or the review tab is active. In
            // any other tab, only the button refresh happens.
            if (inSnippetsTab || inReviewTab)
            {
                if (isSelectedRowValid())
                {
                    FrameworkElement row = getRow(selectedRow);
                    AddSnippet(row, "Bottom");


                }
            }

            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Moves the selected row one level out. A subsection becomes a top-level section that
        /// takes its later siblings as children. A task becomes a section that takes the tasks
        /// after it. A top-level section has nowhere to go, so only the buttons are refreshed.
        /// </summary>
        private void moveLeftButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

           




            if (isSelectedRowValid())
            {
                
                // The row's kind is found by matching the selected object's ToString text against
                // type names.
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel section = selectedRow as SectionModel;
                    // A section already in the project's top-level list cannot move further left.
                    if (!ProjectProperty.Sections.Contains(section))
                    {
                        SectionModel parent = section.getParent(ProjectProperty) as SectionModel;
                        int index = parent.ChildSections.IndexOf(section);

                        // The loop reads the parent's collection and writes only to
                        // section.ChildSections, so the collection being enumerated is never
                        // modified. For example, if the parent has [a, b, c, d] and b is moved, c
                        // and d become b's children.
                        foreach (SectionModel item in parent.ChildSections)
                        {
                            if (parent.ChildSections.IndexOf(item) > index)
                            {
                                section.ChildSections.Add(item);
                            }
                        }

                        // Removing from the end backwards keeps the indexes not yet visited
                        // stable. Every item from the moved section onward is removed. In the
                        // example, this removes d, c and b, leaving the parent with [a].
                        for (int i = parent.ChildSections.Count - 1; i >= 0; i--)
                        {

                            if (i >= index)
                            {
                                parent.ChildSections.RemoveAt(i);
                            }
                        }



                       
                        // The section becomes top level, so it gets its own unused colour instead
                        // of its old parent's.
                        section.Colour = (LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(LogicalTreeHelper.GetParent(@this) as FrameworkElement) as FrameworkElement) as ImportStructureControl).getUnusedColour(true).ToString();
                       
                      
                   




                        // The outdented section is placed in the top-level list directly after its
                        // former parent.
                        ProjectProperty.Sections.Insert(ProjectProperty.Sections.IndexOf(parent)+1, section);

                        // Its new children, which were its former siblings, are recoloured to
                        // match it.
                        foreach (SectionModel item in section.ChildSections)
                        {
                            item.Colour = section.Colour;
                        }

                        // A default subsection name is changed to the default section name. Custom
                        // names are left as they are.
                        if (section.Name == "New Subsection")
                        {
                        
                            section.Name = "New Section";
                        }

                        // In the snippets tab, the snippet panel is rebuilt. The code then walks
                        // up the logical tree until it finds an element whose ToString names
                        // SnippetsTabControl, and asks that control to recheck its selected
                        // snippet. If no such ancestor exists, the walk stops at null and nothing
                        // is called.
                        if (inSnippetsTab)
                        {
                            updateSnippetPanel();
                            DependencyObject parentControl = LogicalTreeHelper.GetParent(this);
                            while (parentControl != null && (parentControl.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false))
                            {
                                parentControl = LogicalTreeHelper.GetParent(parentControl);
                            }
                            if (parentControl != null)
                            {
                                (parentControl as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }


                    }


                    setAvaliableMenuButtons();
                    return;
                }
                else if (selectedRow.ToString().Contains("TaskModel"))
                {
                    
               
                    // The task itself is dropped, and a new section is built from it. The task's
                    // content becomes the section's name, and the section takes the parent's
                    // colour and is given the task's Snippets.
                    TaskModel task = selectedRow as TaskModel;
                    SectionModel parent = task.getParentSection(ProjectProperty);

                    int index = parent.Tasks.IndexOf(task);
                    SectionModel sectionTask = new SectionModel() { Name = task.Content, Colour = parent.Colour, Snippets = task.Snippets };


                    // Tasks after the moved one become the new section's tasks. For example, if
                    // the parent has tasks [t0, t1, t2, t3] and t1 is moved, t2 and t3 go to the
                    // new section.
                    foreach (TaskModel item in parent.Tasks)
                    {
                        if (parent.Tasks.IndexOf(item) > index)
                        {
                            sectionTask.Tasks.Add(item);
                        }
                    }

                    // A backward removal of every task from the moved one onward. In the example,
                    // the parent is left with [t0].
                    for (int i = parent.Tasks.Count - 1; i >= 0; i--)
                    {

                        if (i >= index)
                        {
                            parent.Tasks.RemoveAt(i);
                        }
                    }



                    // If the parent is top level, the new section becomes its first child.
                    // Otherwise, the new section is placed right after the parent in the
                    // grandparent's child list, so it sits one level above the task's old
                    // position.
                    if (ProjectProperty.Sections.Contains(parent))
                    {
                        parent.ChildSections.Insert(0, sectionTask);
                     
                    
                    }
                    else
                    {
                        SectionModel grandparent = parent.getParent(ProjectProperty) as SectionModel;
                        grandparent.ChildSections.Insert(grandparent.ChildSections.IndexOf(parent) + 1, sectionTask);
                    }

                    if(sectionTask.Name == "New Task")
                    {

                        sectionTask.Name = "New Subsection";
                   

                    }
                    // The selection follows the new section, because the task object no longer
                    // exists in the tree.
                    selectedRow = sectionTask;
                    if (inSnippetsTab)
                    {
                        updateSnippetPanel();
                        DependencyObject parentControl = LogicalTreeHelper.GetParent(this);
                        while (parentControl != null && (parentControl.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false))
                        {
                            parentControl = LogicalTreeHelper.GetParent(parentControl);
                        }
                        if (parentControl != null)
                        {
                            (parentControl as SnippetsTabControl).checkSelectedSnippet();
                        }
                    }



                    setAvaliableMenuButtons();
                    return;
                }
            }






            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Moves the selected section one level in. A top-level section becomes a subsection of the
        /// section before it. A subsection becomes a task. Tasks and other rows are left unchanged,
        /// and only the buttons are refreshed.
        /// </summary>
        private void moveRightButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

 

            if (isSelectedRowValid())
            {
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    

                    SectionModel section = selectedRow as SectionModel;



                    if (ProjectProperty.Sections.Contains(section))
                    {
                        // Only top-level sections at index 3 or higher are indented. At lower
                        // indexes, nothing moves, but the snippet panel refresh below still runs.
                        if(ProjectProperty.Sections.IndexOf(section) > 2)
                        {
                            
                            // The top-level section just before this one becomes its new parent,
                            // and the section is added as that parent's last child.
                            SectionModel newParent = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(section)-1];


                            newParent.ChildSections.Add(section);
                            section.Colour = newParent.Colour;
                            ProjectProperty.Sections.Remove(section);

                            // The section's own children are not kept under it. They are appended
                            // after it as siblings in the new parent and take its colour. The
                            // section is then given a new empty child collection rather than
                            // having its old one cleared.
                            foreach (SectionModel item in section.ChildSections)
                            {
                                newParent.ChildSections.Add(item);
                                item.Colour = newParent.Colour;
                            }
                            section.ChildSections = new ObservableCollection<SectionModel>();
                            
                            // A default section name is changed to the default subsection name.
                            if(section.Name == "New Section")
                            {

                                section.Name = "New Subsection";
                           
                            }

                        }

                        if (inSnippetsTab)
                        {
                            updateSnippetPanel();
                            DependencyObject parentControl = LogicalTreeHelper.GetParent(this);
                            while (parentControl != null && (parentControl.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false))
                            {
                                parentControl = LogicalTreeHelper.GetParent(parentControl);
                            }
                            if (parentControl != null)
                            {
                                (parentControl as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }

                        setAvaliableMenuButtons();

                        return;
                    }
                    else if (!ProjectProperty.Sections.Contains(section))
                    {

                        SectionModel parent = section.getParent(ProjectProperty) as SectionModel;
                        // The subsection is replaced by a new task. The section's name becomes the
                        // task's content, and the task is given the section's Snippets.
                        TaskModel subsection = new TaskModel() { Content = section.Name, Snippets = section.Snippets };
                        // The new task, followed by the section's own tasks, is appended to the
                        // previous sibling's tasks. If the section is its parent's first child,
                        // they are appended to the parent's own tasks instead.
                        if(parent.ChildSections.IndexOf(section) != 0)
                        {
                            SectionModel previousSibling = parent.ChildSections[parent.ChildSections.IndexOf(section)-1];
                            previousSibling.Tasks.Add(subsection);
                            foreach(TaskModel item in section.Tasks)
                            {
                                previousSibling.Tasks.Add(item);
                            }
                           
                        }
                        else
                        {
                            parent.Tasks.Add(subsection);
                            foreach (TaskModel item in section.Tasks)
                            {
                                parent.Tasks.Add(item);
                            }

                        }
                   
                        // Any child sections it still had move up to take its place in the parent.
                        // Its tasks and snippets are carried over to the new task.
                        int childIndex = parent.ChildSections.IndexOf(section) + 1;
                        foreach (SectionModel item in section.ChildSections)
                        {
                            item.Colour = parent.Colour;
                            parent.ChildSections.Insert(childIndex, item);
                            childIndex++;
                        }
                        // The section is removed only after its children have been inserted after
                        // it, so its index does not change during those inserts. For a section at
                        // 2 with children X and Y, X goes to 3 and Y to 4. Removing the section
                        // then leaves X at 2 and Y at 3.
                        parent.ChildSections.Remove(section);
                        if (subsection.Content == "New Subsection")
                        {
                            
                            subsection.Content = "New Task";
                   
                        }
                        
                        // The selection moves to the new task, because the section has been
                        // removed from the tree.
                        selectedRow = subsection;

                        if (inSnippetsTab)
                        {
                            updateSnippetPanel();
                            DependencyObject parentControl = LogicalTreeHelper.GetParent(this);
                            while (parentControl != null && (parentControl.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false))
                            {
                                parentControl = LogicalTreeHelper.GetParent(parentControl);
                            }
                            if (parentControl != null)
                            {
                                (parentControl as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }

                        setAvaliableMenuButtons();
                        return;
                    }
                }
            }
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Moves the selected row up one place by choosing a target row and calling moveRow with
        /// "Top". The delete field is cleared before any move happens.
        /// </summary>
        private void moveUpButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            delete = false;
            if (isSelectedRowValid())
            {

                FrameworkElement row = getRow(selectedRow);
                
                // This is the data object of the row shown just above the selected one. If it is
                // null, nothing moves.
                object previousContextRow = previousRowContext(row);
                
                if (selectedRow.ToString().Contains("SectionModel") && previousContextRow != null)
                {
                    
                    // For a subsection, the target is the section that owns the previous row. That
                    // is the task's section, the snippet's section, or the task's section when the
                    // snippet belongs to a task, or the previous row itself when it is a section.
                    // The three type checks are separate if statements, not else-if.
                    if (!ProjectProperty.Sections.Contains(selectedRow as SectionModel))
                    {
                        if(previousContextRow.ToString().Contains("TaskModel"))
                        {
                            SectionModel parent = (previousContextRow as TaskModel).getParentSection(ProjectProperty);
                            if(parent != null)
                            {
                                FrameworkElement targetRow = getRow(parent);
                                if(targetRow != null)
                                {
                                    moveRow(row, targetRow, "Top");
                                }
                            }
                        }
                        if (previousContextRow.ToString().Contains("SnippetModel"))
                        {
                            var parent = (previousContextRow as SnippetModel).getParent();
                            if (parent != null)
                            {
                                if (parent.ToString().Contains("SectionModel"))
                                {
                                    FrameworkElement targetRow = getRow(parent);
                                    if (targetRow != null)
                                    {
                                        moveRow(row, targetRow, "Top");
                                    }
                                }
                                if(parent.ToString().Contains("TaskModel"))
                                {
                                    SectionModel possible = (parent as TaskModel).getParentSection(ProjectProperty);
                                    if(possible != null)
                                    {
                                        FrameworkElement targetRow = getRow(possible);
                                        if (targetRow != null)
                                        {
                                            moveRow(row, targetRow, "Top");
                                        }
                                    }
                                }
                               
                            }

                        }
                        if (previousContextRow.ToString().Contains("SectionModel"))
                        {
                            FrameworkElement targetRow = getRow(previousContextRow);
                            if(targetRow != null)
                            {
                                moveRow(row, targetRow, "Top");
                            }
                            
                        }
                    }
                    else
                    {
                        
                        // A top-level section at index 2 is not moved up. At any other index, it
                        // is placed above the top-level section just before it.
                        if(ProjectProperty.Sections.IndexOf(selectedRow as SectionModel) != 2)
                        {
                            FrameworkElement targetRow = getRow(ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(selectedRow as SectionModel) - 1]);
                            if (targetRow != null)
                            {
                                moveRow(row, targetRow, "Top");
                            }
                        }
                       

                    }
                    



                }
                else if (previousContextRow != null)
                {
                    FrameworkElement targetRow = getRow(previousContextRow);
                    if (targetRow != null)
                    {
                        moveRow(row, targetRow, "Top");
                    }
                }

                // The snippet panel is rebuilt after any up move while the snippets tab is active.
                // The button refresh runs only when the selection was valid.
                if (inSnippetsTab)
                {
                    updateSnippetPanel();
                }
                setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Moves the selected row down one place by choosing a target row and calling moveRow,
        /// usually with "Bottom". The delete field is cleared first.
        /// </summary>
        private void moveDownButton(object sender, MouseButtonEventArgs e)
        {
            handleKeys();
            Action endHover = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            Dispatcher.BeginInvoke(endHover, System.Windows.Threading.DispatcherPriority.ApplicationIdle);

            delete = false;
            if (isSelectedRowValid())
            {
                FrameworkElement row = getRow(selectedRow);
                object nextContextRow = nextRowContext(row,false);
                if (selectedRow.ToString().Contains("SectionModel"))
                {

                    


                    // A top-level section that is not last is dropped below the lowest row under
                    // the next top-level section, so it passes that whole section.
                    if (ProjectProperty.Sections.Contains(selectedRow as SectionModel))
                    {
                        if (ProjectProperty.Sections.IndexOf(selectedRow as SectionModel) != ProjectProperty.Sections.Count -1)
                        {
                            var targetContextRow = lowestChildRowContext(ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(selectedRow as SectionModel)+1]);
                            FrameworkElement targetRow = getRow(targetContextRow);
                            if (targetRow != null)
                            {
                                moveRow(row, targetRow, "Bottom");
                            }
                        }
                    }    
                    else
                    {
                        // A subsection that is not its parent's last child is dropped below the
                        // lowest row under its next sibling.
                        SectionModel parent = (selectedRow as SectionModel).getParent(ProjectProperty) as SectionModel;
                        if(parent.ChildSections.IndexOf(selectedRow as SectionModel) != parent.ChildSections.Count -1)
                        {
                            SectionModel childSection = parent.ChildSections[parent.ChildSections.IndexOf(selectedRow as SectionModel) + 1];
                            FrameworkElement targetRow = getRow(lowestChildRowContext(childSection));

                            foreach(SectionModel item in childSection.ChildSections)
                            {
                                Console.WriteLine(item.Name);
                            }
                            
                            if(targetRow != null)
                            {
                                moveRow(row, targetRow, "Bottom");
                            }
                        }
                        else if (ProjectProperty.Sections.IndexOf(parent) != ProjectProperty.Sections.Count - 1)
                        {
                            // A last child moves into the next top-level section. If that section
                            // has no children, the subsection goes below its lowest row.
                            // Otherwise, it goes above that section's first child with "Top",
                            // which makes it the first subsection there.
                            SectionModel parentSibling = ProjectProperty.Sections[ProjectProperty.Sections.IndexOf(parent) + 1];
                            
                            if(parentSibling.ChildSections.Count == 0)
                            {
                                FrameworkElement targetRow = getRow(lowestChildRowContext(parentSibling));
                                if (targetRow != null)
                                {
                                    moveRow(row, targetRow, "Bottom");
                                }
                            }
                            else
                            {
                                FrameworkElement targetRow = getRow(parentSibling.ChildSections[0]);
                                if (targetRow != null)
                                {
                                    moveRow(row, targetRow, "Top");
                                }
                            }
                        }

                    }

                }
                else
                {
                    
                    // In the snippets or review tab, a task is moved below the next section or
                    // task. If that item has snippets, the task goes below its last snippet, so
                    // the task does not land between an item and its snippets. nextRowContext is
                    // called again here with true for this case.
                    if(selectedRow.ToString().Contains("TaskModel") && (inSnippetsTab || inReviewTab))
                    {
                        nextContextRow = nextRowContext(row, true);

                        if (nextContextRow != null)
                        {

                            if (nextContextRow.ToString().Contains("SectionModel"))
                            {
                               
                                object targetRowContext;

                                if((nextContextRow as SectionModel).Snippets.Count == 0)
                                {
                                    targetRowContext = nextContextRow;
                                }
                                else
                                {
                                    targetRowContext = (nextContextRow as SectionModel).Snippets[(nextContextRow as SectionModel).Snippets.Count - 1];
                                }
                                FrameworkElement targetRow = getRow(targetRowContext);
                                if (targetRow != null)
                                {
                                    moveRow(row, targetRow, "Bottom");
                                }
                            }
                            if (nextContextRow.ToString().Contains("TaskModel"))
                            {
                                TaskModel task = nextContextRow as TaskModel;
                                object targetContextRow;
                                
                                if(task.Snippets.Count == 0)
                                {
                                    targetContextRow = task;
                                }
                                else
                                {
                                    targetContextRow = task.Snippets[task.Snippets.Count - 1];
                                }

                                FrameworkElement targetRow = getRow(targetContextRow);
                                if (targetRow != null)
                                {
                                    moveRow(row, targetRow, "Bottom");
                                }
                            }


                        }
                    }
                    else if (nextContextRow != null)
                    {
                        // Other rows, such as snippets or tasks outside those tabs, are dropped
                        // below whatever row comes next.
                        FrameworkElement targetRow = getRow(nextContextRow);
                        if (targetRow != null)
                        {
                            moveRow(row, targetRow, "Bottom");
                        }

                    }

                }
                
                
                if (inSnippetsTab)
                {
                    updateSnippetPanel();
                }
                

            }
            // Unlike the up move, this refresh runs even when the selection was not valid.
            setAvaliableMenuButtons();
        }
    }

}
