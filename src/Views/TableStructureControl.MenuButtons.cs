/*
 * Edits the project's section tree from the structure control. moveSection relocates one section
 * relative to another inside the hierarchy rooted at Globals.ProjectData. The menu-button handlers
 * add rows or move the selected row left, right, up or down. Every handler first calls handleKeys,
 * queues MenuButton_MouseUp at idle priority, acts only when isSelectedRowValid accepts
 * selectedRow, and refreshes the buttons with setAvaliableMenuButtons. Up and down moves hand the
 * rows found by getRow to moveRow, while left and right moves edit the ChildSections, Tasks and
 * Snippets collections directly and recolour sections to match their new level.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WritingHelper.Models;


namespace WritingHelper.Views
{
    /// <summary>
    /// The structure control that appears in the task view editors and the review window.
    /// </summary>
    public partial class TableStructureControl : UserControl
    {
        /// <summary>
        /// Handles moving sections in the structure control.
        /// </summary>
        /// <param name="source">The section that's being moved.</param>
        /// <param name="target">The section being reference for the move.</param>
        /// <param name="position">Whether the dragged section should be placed above (Top) or below (Bottom) the target.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        private void moveSection(SectionModel source, SectionModel target, string position, bool indirect)
        {
            // position must be exactly "Top" or "Bottom"; any other string throws before anything
            // is read or changed.
            if (position != "Top" && position != "Bottom")
            {
                throw new System.InvalidOperationException();
            }
            // get the paths from the most parent data model.
            System.Collections.Generic.List<SectionModel> sourcePath = getPathToSection(source.SectionID.ToString());
            System.Collections.Generic.List<SectionModel> targetPath = getPathToSection(target.SectionID.ToString());
            // A path of length one means the section sits directly in
            // Globals.ProjectData.Sections; otherwise the second-last path entry is its parent
            // section. For source and for target, exactly one of the section parent and the data
            // parent ends up non-null.
            SectionModel sourceParent = null;
            SectionModel targetParent = null;
            ProjectDataModel sourceDataParent = null;
            ProjectDataModel targetDataParent = null;
            if (sourcePath.Count > 1)
            {
                sourceParent = sourcePath[sourcePath.Count - 2];
            }
            else
            {
                sourceDataParent = Globals.ProjectData;
            }
            if (targetPath.Count > 1)
            {
                targetParent = targetPath[targetPath.Count - 2];
            }
            else
            {
                targetDataParent = Globals.ProjectData;
            }
            // targetIndex is target's position in whichever collection holds it, taken before
            // source is removed; the insertion branches below adjust for the shift that removal
            // can cause.
            int targetIndex = 0;
            if (targetParent != null)
            {
                targetIndex = targetParent.ChildSections.IndexOf(target);
            }
            else
            {
                targetIndex = targetDataParent.Sections.IndexOf(target);
            }
            // changeColour is the go-ahead for the whole move, not only for recolouring: once it
            // is false nothing is inserted or removed, and only the copy cleanup at the end may
            // run.
            bool changeColour = true;
            // preventative checks so you can't drag a section above itself, or nothing can be dropped above the form parent.
            if (source != null && target != null)
            {
                // A direct (not indirect) drop below a target that has tasks is refused, and the
                // next check refuses the same drop onto a target with snippets, but only while
                // AllowSnippets is on.
                if (!indirect && (position == "Bottom" && target.Tasks.Count > 0))
                {
                    changeColour = false;
                }
                if (!indirect && (position == "Bottom" && target.Snippets.Count > 0 && AllowSnippets))
                {
                    changeColour = false;
                }
            }
            else
            {
                changeColour = false;
            }
            // An indirect drop is accepted only as Bottom.
            if (indirect && position == "Top")
            {
                changeColour = false;
            }
            if (source == target)
            {
                changeColour = false;
            }
            // Same-parent drops that would leave the order unchanged are refused. Example:
            // siblings [A, B, C]; source A dropped on top of B gives targetIndex 1 = 0 + 1, and
            // source C dropped below B gives targetIndex 1 = 2 - 1, so both are refused.
            if (sourceParent != null && targetParent != null)
            {
                if (sourceParent == targetParent)
                {
                    if (position == "Top" && targetIndex == (targetParent.ChildSections.IndexOf(source) + 1))
                    {
                        changeColour = false;
                    }
                    if (position == "Bottom" && targetIndex == (targetParent.ChildSections.IndexOf(source) - 1))
                    {
                        changeColour = false;
                    }
                }
            }
            else
            {
                // Same no-op check for two top-level sections, using the root list.
                if (sourceParent == null && targetParent == null)
                {
                    if (position == "Top" && targetIndex == (targetDataParent.Sections.IndexOf(source) + 1))
                    {
                        changeColour = false;
                    }
                    if (position == "Bottom" && targetIndex == (targetDataParent.Sections.IndexOf(source) - 1))
                    {
                        changeColour = false;
                    }
                }
            }
            // check to prevent the drop target being moved from inside the target section
            if (source.getDescendants(source).Contains(target))
            {
                changeColour = false;
            }
            // changeIsAllowed starts true and is cleared only where source is sent back to the
            // root beside the target's top-level ancestor; that skips the recolouring at EXIT.
            bool changeIsAllowed = true;
            if (changeColour)
            {
                // wasInBefore is set only when source and target share a parent and source comes
                // first. Removing source then shifts target one slot left, so the branches below
                // use targetIndex - 1 and targetIndex where the other case uses targetIndex and
                // targetIndex + 1.
                bool wasInBefore = false;
                if (sourceParent != null && targetParent != null)
                {
                    if (sourceParent == targetParent)
                    {
                        if (targetIndex > targetParent.ChildSections.IndexOf(source))
                        {
                            wasInBefore = true;
                        }
                    }
                }
                else
                {
                    if (sourceParent == null && targetParent == null)
                    {
                        if (targetIndex > targetDataParent.Sections.IndexOf(source))
                        {
                            wasInBefore = true;
                        }
                    }
                }
                // removes source from it's current parent
                if (sourceParent != null)
                {
                    sourceParent.ChildSections.Remove(source);
                }
                else
                {
                    sourceDataParent.Sections.Remove(source);
                }
                // performs the move relative to the target
                if (wasInBefore)
                {
                    // Source was before target, so target now sits at targetIndex - 1 and
                    // inserting there puts source directly above it. Example: [A, B, C], source A,
                    // target C: targetIndex 2; after removal [B, C], inserting at 1 gives [B, A,
                    // C].
                    if (position == "Top")
                    {
                        if (!NestedSubsections && targetParent == null && sourceParent != null && targetIndex > 2)
                        {
                            targetDataParent.Sections[targetIndex - 1].ChildSections.Add(source);
                            targetParent = targetDataParent.Sections[targetIndex - 1];
                        }
                        else if (targetParent != null)
                        {
                            // The zero test and the general insert both land at targetIndex - 1,
                            // so either path gives the same result.
                            if (targetIndex - 1 == 0)
                            {
                                targetParent.ChildSections.Insert(0, source);
                            }
                            else
                            {
                                targetParent.ChildSections.Insert(targetIndex - 1, source);
                            }
                        }
                        else
                        {
                            if (targetIndex - 1 == 0)
                            {
                                targetDataParent.Sections.Insert(0, source);
                            }
                            else
                            {
                                targetDataParent.Sections.Insert(targetIndex - 1, source);
                            }
                        }
                    }
                    else if (position == "Bottom")
                    {
                        if (sourceParent == null && targetParent != null && !NestedSubsections)
                        {
                            if (targetParent.ChildSections.IndexOf(target) != (targetParent.ChildSections.Count - 1))
                            {
                                targetParent.ChildSections.Insert(targetParent.ChildSections.IndexOf(target) + 1, source);
                            }
                            else
                            {
                                Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(targetPath[0]) + 1, source);
                                changeIsAllowed = false;
                            }
                        }
                        else
                        {
                            // Without nested subsections, dropping below a top-level target that
                            // already has child sections makes source the target's first child.
                            // Source's descendants are spliced in right after it in the target's
                            // colour, and source is left with no child sections.
                            if (!NestedSubsections && targetParent == null)
                            {
                                if (sourceParent != null || target.ChildSections.Count > 0)
                                {
                                    target.ChildSections.Insert(0, source);
                                    targetParent = target;
                                    int insertPosition = 1;
                                    foreach (SectionModel descendant in source.getDescendants(source))
                                    {
                                        descendant.Colour = targetParent.Colour;
                                        targetParent.ChildSections.Insert(insertPosition, descendant);
                                        insertPosition += 1;
                                    }
                                    source.ChildSections.Clear();
                                    // goto EXIT skips the plain insertion below, so source is not
                                    // inserted twice. targetParent now points at target, so EXIT
                                    // recolours source from it.
                                    goto EXIT;
                                }
                            }
                            // Target now sits at targetIndex - 1, so targetIndex is the slot just
                            // after it. Example: [A, B, C], source A, target B: targetIndex 1;
                            // after removal [B, C], inserting at 1 gives [B, A, C]. If B were
                            // last, targetIndex equals the new Count and Add appends.
                            if (targetParent != null)
                            {
                                if (targetIndex == targetParent.ChildSections.Count)
                                {
                                    targetParent.ChildSections.Add(source);
                                }
                                else
                                {
                                    targetParent.ChildSections.Insert(targetIndex, source);
                                }
                            }
                            else
                            {
                                if (targetIndex == targetDataParent.Sections.Count)
                                {
                                    targetDataParent.Sections.Add(source);
                                }
                                else
                                {
                                    targetDataParent.Sections.Insert(targetIndex, source);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Source came after target or from another list, so removing it left target's
                    // index unchanged.
                    if (position == "Top")
                    {
                        // Without nested subsections, a nested section dropped above a top-level
                        // target whose root index is over 2 does not become top level. It is
                        // appended to the child list of the top-level section just before target,
                        // and targetParent is repointed so EXIT gives it that section's colour.
                        if (!NestedSubsections && targetParent == null && sourceParent != null && targetIndex > 2)
                        {
                            targetDataParent.Sections[targetIndex - 1].ChildSections.Add(source);
                            targetParent = targetDataParent.Sections[targetIndex - 1];
                        }
                        else if (targetParent != null)
                        {
                            // Without nested subsections, a section dropped into another parent's child
                            // list is flattened: its descendants are inserted right after it with the new
                            // parent's colour, and its own child list is emptied.
                            if (targetIndex == 0)
                            {
                                targetParent.ChildSections.Insert(0, source);
                                int insertPosition = 1;
                                if (!NestedSubsections)
                                {
                                    foreach (SectionModel descendant in source.getDescendants(source))
                                    {
                                        descendant.Colour = targetParent.Colour;
                                        targetParent.ChildSections.Insert(insertPosition, descendant);
                                        insertPosition += 1;
                                    }
                                    source.ChildSections.Clear();
                                }

                            }
                            else
                            {
                                targetParent.ChildSections.Insert(targetIndex, source);
                                // Descendants take the slots targetIndex + 1, + 2 and so on,
                                // keeping their order directly after source.
                                int insertPosition = targetIndex + 1;
                                if (!NestedSubsections)
                                {
                                    foreach (SectionModel descendant in source.getDescendants(source))
                                    {
                                        descendant.Colour = targetParent.Colour;
                                        targetParent.ChildSections.Insert(insertPosition, descendant);
                                        insertPosition += 1;
                                    }
                                    source.ChildSections.Clear();
                                }
                            }
                        }
                        else
                        {
                            // Inserting at targetIndex pushes the top-level target down one slot.
                            // The zero case lands at the same index.
                            if (targetIndex == 0)
                            {
                                targetDataParent.Sections.Insert(0, source);
                            }
                            else
                            {
                                targetDataParent.Sections.Insert(targetIndex, source);
                            }
                        }
                    }
                    else if (position == "Bottom")
                    {
                        // A top-level section dropped below a nested target, without nested
                        // subsections. If target has a later sibling, source and its flattened
                        // descendants go right after target in the same child list.
                        if (sourceParent == null && targetParent != null && !NestedSubsections)
                        {
                            if (targetParent.ChildSections.IndexOf(target) != (targetParent.ChildSections.Count - 1))
                            {
                                targetParent.ChildSections.Insert(targetParent.ChildSections.IndexOf(target) + 1, source);
                                // IndexOf(target) + 2 skips target and the just-inserted source.
                                // Example: children [X, T, Y] with T at 1: source goes to 2 and
                                // the first descendant to 3, all ahead of Y.
                                int insertPosition = targetParent.ChildSections.IndexOf(target) + 2;
                                foreach (SectionModel descendant in source.getDescendants(source))
                                {
                                    descendant.Colour = targetParent.Colour;
                                    targetParent.ChildSections.Insert(insertPosition, descendant);
                                    insertPosition += 1;
                                }
                                source.ChildSections.Clear();
                            }
                            else
                            {
                                // When target is the last child, source goes back into the root
                                // list directly after target's top-level ancestor, targetPath[0].
                                // changeIsAllowed is cleared so EXIT keeps source's current
                                // colour.
                                Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(targetPath[0]) + 1, source);
                                changeIsAllowed = false;
                            }
                        }
                        else
                        {
                            // Same nesting rule as in the earlier branch for a top-level target,
                            // applied here to a nested source or a target with child sections;
                            // goto EXIT again skips the plain insert.
                            if (!NestedSubsections && targetParent == null)
                            {
                                if (sourceParent != null || target.ChildSections.Count > 0)
                                {
                                    target.ChildSections.Insert(0, source);
                                    targetParent = target;
                                    int insertPosition = 1;
                                    foreach (SectionModel descendant in source.getDescendants(source))
                                    {
                                        descendant.Colour = targetParent.Colour;
                                        targetParent.ChildSections.Insert(insertPosition, descendant);
                                        insertPosition += 1;
                                    }
                                    source.ChildSections.Clear();
                                    goto EXIT;
                                }
                            }
                            // Inserting at targetIndex + 1 puts source just after target. When
                            // target is last, that index equals Count, which Insert accepts as an
                            // append.
                            if (targetParent != null)
                            {
                                if (targetIndex == targetParent.ChildSections.Count)
                                {
                                    targetParent.ChildSections.Add(source);
                                }
                                else
                                {
                                    targetParent.ChildSections.Insert(targetIndex + 1, source);
                                }
                            }
                            else
                            {
                                if (targetIndex == targetDataParent.Sections.Count)
                                {
                                    targetDataParent.Sections.Add(source);
                                }
                                else
                                {
                                    targetDataParent.Sections.Insert(targetIndex + 1, source);
                                }
                            }
                        }
                    }
                }
        // Every branch of a permitted move reaches this label, including the two goto jumps.
        EXIT:
                // avoids the double change in the case that a source is moved to the top or bottom of the same section
                if (changeIsAllowed)
                {
                    // Recolouring happens only when the parent changed: one side is the root and
                    // the other a section, or two different parent sections. Reordering within one
                    // list keeps the existing colours.
                    if (sourceParent == null && targetParent != null || sourceParent != null && targetParent == null || sourceParent != null && targetParent != null && sourceParent != targetParent)
                    {
                        // update colours of incoming sections and modules, if a source section has no parent, it means it came from the root of the data architecture which always has the same colour.
                        if (targetParent == null)
                        {
                            // Reaching the root gives source and all its descendants one fresh
                            // colour from getNewColour, stored as its string form.
                            Color newColour = Globals.ProjectData.getNewColour();
                            source.Colour = newColour.ToString();
                            foreach (SectionModel descendant in source.getDescendants(source))
                            {
                                descendant.Colour = newColour.ToString();
                            }
                        }
                        else
                        {
                            // Otherwise source and its descendants take the new parent's colour.
                            // targetParent may have been repointed by the nesting branches above,
                            // so this uses the section source actually landed in.
                            source.Colour = targetParent.Colour;
                            foreach (SectionModel descendant in source.getDescendants(source))
                            {
                                descendant.Colour = targetParent.Colour;
                            }
                        }
                    }
                }
            }
            else
            {
                // Refused moves: this test and the next one single out the "below the sibling just
                // before source" case, for a shared parent section and for the root list, and
                // leave source untouched.
                if (sourceParent != null && targetParent != null && sourceParent == targetParent && position == "Bottom" && targetIndex == (targetParent.ChildSections.IndexOf(source) - 1))
                {
                    // do nothing.
                }
                else
                {
                    if ((sourceParent == null && targetParent == null && position == "Bottom" && targetIndex == targetDataParent.Sections.IndexOf(source) - 1) == false)
                    {
                        // In every other refused case, when copy is set, source is removed from
                        // the parent that getParent reports. That parent's kind is recognised by
                        // the type name in its ToString text.
                        if (this.copy)
                        {
                            var parent = source.getParent();
                            if (parent.ToString().Contains("SectionModel")){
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
        }

        /// <summary>
        /// Handles clicking on the add section menu button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void addSectionButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Common start for the menu buttons. handleKeys runs first, then MenuButton_MouseUp is
            // queued at ApplicationIdle, so it runs only after this handler returns and
            // higher-priority dispatcher work such as layout and rendering is done.
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // With a valid selection the new section is added below the selected row's element;
            // without one, only the button states are refreshed.
            if (isSelectedRowValid())
            {
                FrameworkElement target = getRow(selectedRow);
                AddSection(target, "Bottom");
            } 
            // Recomputes which menu buttons are usable now that the structure or selection may
            // have changed.
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Handles clicking on the add subsection menu button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void addSubsectionButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unlike the other add buttons, the body is wrapped so any exception is written to the
            // console and swallowed. If it is thrown before setAvaliableMenuButtons, the button
            // states are left as they were.
            try
            {
                handleKeys();
                Action action = () =>
                {
                    MenuButton_MouseUp(sender as Border);
                };
                this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
                if (isSelectedRowValid())
                {
                    FrameworkElement target = getRow(selectedRow);
                    AddSubsection(target, "Bottom");
                }
                setAvaliableMenuButtons();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Handles clicking on the add task menu button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void addTaskButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (isSelectedRowValid())
            {
                FrameworkElement target = getRow(selectedRow);
                AddTask(target, "Bottom");
            }
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Handles clicking on the add snippet menu button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void addSnippetButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // Snippets can be added only in the snippets or review tab; elsewhere the click just
            // refreshes the buttons.
            if (inSnippetsTab || inReviewTab)
            {
                if (isSelectedRowValid())
                {
                    FrameworkElement target = getRow(selectedRow);
                    AddSnippet(target, "Bottom");
                }
            }
            setAvaliableMenuButtons();
        }

        /// <summary>
        /// Handles clicking on the move left button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void moveLeftButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (isSelectedRowValid())
            {
                // The row's kind is detected by the type name in the object's ToString text.
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionRow = selectedRow as SectionModel;
                    // A top-level section cannot move further left, so only nested sections are
                    // handled; a top-level selection just refreshes the buttons.
                    if (Globals.ProjectData.Sections.Contains(sectionRow) == false)
                    {
                        // Outdenting: the siblings after the section become its children, appended
                        // after any it already has, and the section moves into the root list right
                        // after its old parent. Example: parent children [A, B, C, D] with B
                        // selected: C and D join B's children, the parent keeps [A], and B becomes
                        // top level.
                        SectionModel currentParent = sectionRow.getParent() as SectionModel;
                        int position = currentParent.ChildSections.IndexOf(sectionRow);
                        // move section's siblings
                        foreach (SectionModel sibling in currentParent.ChildSections)
                        {
                            if (currentParent.ChildSections.IndexOf(sibling) > position)
                            {
                                sectionRow.ChildSections.Add(sibling);
                            }
                        }
                        // Removal runs backwards in a separate loop, so deleting by index never
                        // shifts entries still to be visited and the foreach above never
                        // enumerates a changing list. It also removes the section itself, at i ==
                        // position.
                        for (int i = currentParent.ChildSections.Count - 1; i >= 0; i--)
                        {
                            if (i >= position)
                            {
                                currentParent.ChildSections.RemoveAt(i);
                            }
                        }
                        // Becoming top level gives the section a fresh colour, and every child,
                        // including the adopted siblings, takes that colour.
                        sectionRow.Colour = Globals.ProjectData.getNewColour().ToString();
                        Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(currentParent) + 1, sectionRow);
                        foreach (SectionModel child in sectionRow.ChildSections)
                        {
                            child.Colour = sectionRow.Colour;
                        }

                        // Default names follow the level: an unrenamed "New Subsection" becomes
                        // "New Section".
                        if (sectionRow.Name == "New Subsection")
                        {
                            sectionRow.Name = "New Section";
                        }
                        // In the snippets tab the snippet panel is rebuilt, and the logical tree
                        // is walked upward to the enclosing SnippetsTabControl, matched by type
                        // name, so it can recheck its selected snippet. The walk ends at null if
                        // no such ancestor exists.
                        if (inSnippetsTab)
                        {
                            updateSnippetPanel(true);
                            DependencyObject parent = LogicalTreeHelper.GetParent(this);
                            while (parent != null && parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false)
                            {
                                parent = LogicalTreeHelper.GetParent(parent);
                            }
                            if (parent != null)
                            {
                                (parent as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }
                    }
                    setAvaliableMenuButtons();
                }
                else if (selectedRow.ToString().Contains("TaskModel"))
                {
                    // Outdenting a task turns it into a section. The task's text becomes the name,
                    // the task's Snippets are assigned to it, and it takes the parent's colour.
                    // Tasks after it move into the new section, and the parent keeps only the
                    // tasks before it.
                    TaskModel taskRow = selectedRow as TaskModel;
                    SectionModel currentParent = taskRow.getParentSection();
                    int position = currentParent.Tasks.IndexOf(taskRow);
                    SectionModel newSection = new SectionModel
                    {
                        Name = taskRow.Content, Colour = currentParent.Colour, Snippets = taskRow.Snippets,
                    };

                    foreach (TaskModel sibling in currentParent.Tasks)
                    {
                        if (currentParent.Tasks.IndexOf(sibling) > position)
                        {
                            newSection.Tasks.Add(sibling);
                        }
                    }
                    // Backward removal from position drops the task itself and the tasks already
                    // added to the new section. Example: tasks [T0, T1, T2, T3] with T1 selected:
                    // T2 and T3 move, and the parent keeps [T0].
                    for (int i = currentParent.Tasks.Count - 1; i >= 0; i--)
                    {
                        if (i >= position)
                        {
                            currentParent.Tasks.RemoveAt(i);
                        }
                    }

                    // Under a top-level parent the new section becomes that parent's first child
                    // section; under a nested parent it is placed right after that parent among
                    // the grandparent's children.
                    if (Globals.ProjectData.Sections.Contains(currentParent))
                    {
                        currentParent.ChildSections.Insert(0, newSection);
                    }
                    else
                    {
                        SectionModel grandparentSection = currentParent.getParent() as SectionModel;
                        grandparentSection.ChildSections.Insert(grandparentSection.ChildSections.IndexOf(currentParent) + 1, newSection);
                    }
                    // An unrenamed "New Task" becomes "New Subsection" to match its new level.
                    if (newSection.Name == "New Task")
                    {
                        newSection.Name = "New Subsection";
                    }
                    // The selection moves to the new section, so the button states and later moves
                    // apply to it.
                    selectedRow = newSection;
                    if (inSnippetsTab)
                    {
                        updateSnippetPanel(true);
                        DependencyObject parent = LogicalTreeHelper.GetParent(this);
                        while (parent != null && parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false)
                        {
                            parent = LogicalTreeHelper.GetParent(parent);
                        }
                        if (parent != null)
                        {
                            (parent as SnippetsTabControl).checkSelectedSnippet();
                        }
                    }
                    setAvaliableMenuButtons();
                }
                else
                {
                    setAvaliableMenuButtons();
                }
            }
            else
            {
                setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Handles clicking the move right button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void moveRightButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            if (isSelectedRowValid())
            {
                // if the selected row is a section
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel sectionRow = selectedRow as SectionModel;
                    // if the selected row is a section child of project data
                    if (Globals.ProjectData.Sections.Contains(sectionRow))
                    {
                        // A top-level section indents only when its root index is over 2. It then
                        // becomes the last child of the preceding top-level section and takes that
                        // section's colour.
                        if (Globals.ProjectData.Sections.IndexOf(sectionRow) > 2)
                        {
                            SectionModel newParent = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(sectionRow) - 1)];
                            newParent.ChildSections.Add(sectionRow);
                            sectionRow.Colour = newParent.Colour;
                            Globals.ProjectData.Sections.Remove(sectionRow);
                            // The section does not keep its child sections. They are appended to
                            // the new parent after it and recoloured, and the section gets an
                            // empty child list.
                            foreach(SectionModel child in sectionRow.ChildSections)
                            {
                                newParent.ChildSections.Add(child);
                                child.Colour = newParent.Colour;   
                            }
                            sectionRow.ChildSections = new ObservableCollection<SectionModel>();
                            if (sectionRow.Name == "New Section")
                            {
                                sectionRow.Name = "New Subsection";
                            }
                        }
                        // This refresh runs whether or not the section actually moved.
                        if (inSnippetsTab)
                        {
                            updateSnippetPanel(true);
                            DependencyObject parent = LogicalTreeHelper.GetParent(this);
                            while (parent != null && parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false)
                            {
                                parent = LogicalTreeHelper.GetParent(parent);
                            }
                            if (parent != null)
                            {
                                (parent as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }
                        setAvaliableMenuButtons();
                    }
                    // if the selected row is a section but not a child of project data
                    else if (Globals.ProjectData.Sections.Contains(sectionRow) == false)
                    {
                        // Indenting a nested section turns it into a task named after it that
                        // carries its Snippets. The task, followed by the section's own tasks,
                        // goes to the end of the previous sibling section's task list, or to the
                        // parent's task list when the section is the first child.
                        SectionModel currentParent = sectionRow.getParent() as SectionModel;
                        TaskModel newTask = new TaskModel
                        {
                            Content = sectionRow.Name, Snippets = sectionRow.Snippets,
                        };
                        if (currentParent.ChildSections.IndexOf(sectionRow) != 0)
                        {
                            SectionModel newTaskParent = currentParent.ChildSections[currentParent.ChildSections.IndexOf(sectionRow) - 1];
                            newTaskParent.Tasks.Add(newTask);
                            foreach (TaskModel child in sectionRow.Tasks)
                            {
                                newTaskParent.Tasks.Add(child);
                            }
                        }
                        else
                        {
                            currentParent.Tasks.Add(newTask);
                            foreach (TaskModel child in sectionRow.Tasks)
                            {
                                currentParent.Tasks.Add(child);
                            }
                        }
                        // Any child sections it still had move up to take its place in the parent.
                        int childIndex = currentParent.ChildSections.IndexOf(sectionRow) + 1;
                        // Example: parent children [A, S, B], with S holding [X, Y]: the insert
                        // starts at S's index + 1, giving [A, S, X, Y, B], and X and Y take the
                        // parent's colour.
                        foreach (SectionModel item in sectionRow.ChildSections)
                        {
                            item.Colour = currentParent.Colour;
                            currentParent.ChildSections.Insert(childIndex, item);
                            childIndex++;
                        }
                        // The section is removed only after its children are inserted, because
                        // childIndex was computed from its position.
                        currentParent.ChildSections.Remove(sectionRow);
                        if (newTask.Content == "New Subsection")
                        {
                            newTask.Content = "New Task";
                        }
                        // The selection follows the new task.
                        selectedRow = newTask;
                        if (inSnippetsTab)
                        {
                            updateSnippetPanel(true);
                            DependencyObject parent = LogicalTreeHelper.GetParent(this);
                            while (parent != null && parent.ToString().Contains("WritingHelper.Views.SnippetsTabControl") == false)
                            {
                                parent = LogicalTreeHelper.GetParent(parent);
                            }
                            if (parent != null)
                            {
                                (parent as SnippetsTabControl).checkSelectedSnippet();
                            }
                        }
                        setAvaliableMenuButtons();
                    }
                    else
                    {
                        setAvaliableMenuButtons();
                    }
                }
                else
                {
                    setAvaliableMenuButtons();
                }
            }
            else
            {
                setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Handles clicking the move up button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void moveUpButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            // The delete flag is cleared before any move is attempted.
            delete = false;
            if (isSelectedRowValid())
            {
                FrameworkElement selectedElement = getRow(selectedRow);
                // previousRowContext supplies the model of the row before the selected one. The
                // checks below handle it as a section, a task or a snippet by type name.
                var previousElement = previousRowContext(selectedElement);

                // MOVE UP TO ANOTHER CATEGORY
                if (selectedRow.ToString().Contains("SectionModel") && previousElement != null)
                {
                    // A nested section moving up goes above the section that owns the previous
                    // row: a task's section, a snippet's section (directly or through its task),
                    // or the previous section itself. moveRow receives that section's row with
                    // Top.
                    if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel) != true)
                    {
                        if (previousElement.ToString().Contains("TaskModel"))
                        {
                            SectionModel parent = (previousElement as TaskModel).getParentSection();
                            if (parent != null)
                            {
                                FrameworkElement grandParentElement = getRow(parent);
                                if (grandParentElement != null)
                                {
                                    this.moveRow(selectedElement, grandParentElement, "Top");
                                }
                            }
                        }
                        if (previousElement.ToString().Contains("SnippetModel"))
                        {
                            var parent = (previousElement as SnippetModel).getParent();
                            if (parent != null)
                            {
                                if (parent.ToString().Contains("SectionModel"))
                                {
                                    FrameworkElement parentElement = getRow(parent);
                                    if (parentElement != null)
                                    {
                                        this.moveRow(selectedElement, parentElement, "Top");
                                    }
                                }
                                if (parent.ToString().Contains("TaskModel"))
                                {
                                    SectionModel grandParent = (parent as TaskModel).getParentSection();
                                    if (grandParent != null)
                                    {
                                        FrameworkElement parentElement = getRow(grandParent);
                                        if (parentElement != null)
                                        {
                                            this.moveRow(selectedElement, parentElement, "Top");
                                        }
                                    }
                                }

                            }
                        }
                        if (previousElement.ToString().Contains("SectionModel"))
                        {
                            FrameworkElement previousParentElement = getRow(previousElement);
                            if (previousParentElement != null)
                            {
                                this.moveRow(selectedElement, previousParentElement, "Top");
                            }
                        }
                    }
                    // TOP LEVEL MOVE UP STUFF
                    else
                    {
                        // A top-level section at root index 2 does not move up; any other is moved
                        // above the preceding top-level section.
                        if (Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) != 2)
                        {
                            FrameworkElement newParentElement = getRow(Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) - 1)]);
                            if (newParentElement != null)
                            {
                                this.moveRow(selectedElement, newParentElement, "Top");

                            }
                        }
                    }

                }
                else if (previousElement != null)
                {
                    FrameworkElement rowBeforeElement = getRow(previousElement);
                    if (rowBeforeElement != null)
                    {
                        this.moveRow(selectedElement, rowBeforeElement, "Top");
                    }
                }
                if (inSnippetsTab)
                {
                    updateSnippetPanel(true);
                }
                setAvaliableMenuButtons();
            }
        }

        /// <summary>
        /// Handles clicking the move down button.
        /// </summary>
        /// <param name="sender">The button that was pressed.</param>
        /// <param name="e">Mouse click event arguments.</param>
        private void moveDownButton(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            handleKeys();
            Action action = () =>
            {
                MenuButton_MouseUp(sender as Border);
            };
            this.Dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
            delete = false;
            if (isSelectedRowValid())
            {
                FrameworkElement selectedElement = getRow(this.selectedRow);
                // The next row is first looked up with false; the task branch below asks again
                // with true.
                var nextElement = nextRowContext(selectedElement, false);

                // MOVE DOWN TO ANOTHER CATEGORY
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    // selected row is a top level section
                    if (Globals.ProjectData.Sections.Contains(selectedRow as SectionModel))
                    {
                        // move to the top of the next section
                        if (Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) != (Globals.ProjectData.Sections.Count - 1))
                        {
                            // A top-level section that is not last moves below the row that
                            // lowestChildRowContext picks for the next top-level section.
                            var nextSection = lowestChildRowContext(Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(selectedRow as SectionModel) + 1)]);
                            FrameworkElement nextSectionElement = getRow(nextSection);
                            if (nextSectionElement != null)
                            {
                                this.moveRow(selectedElement, nextSectionElement, "Bottom");
                            }
                        }
                    }
                    else // move down to the section below
                    {
                        // A nested section that is not last among its siblings moves below the row
                        // that lowestChildRowContext picks for the next sibling. The loop over
                        // that sibling's children only writes their names to the console.
                        SectionModel parent = (selectedRow as SectionModel).getParent() as SectionModel;
                        if (parent.ChildSections.IndexOf(selectedRow as SectionModel) != (parent.ChildSections.Count - 1))
                        {
                            SectionModel nextSection = parent.ChildSections[(parent.ChildSections.IndexOf(selectedRow as SectionModel) + 1)];
                            var nextSectionLowestChildElement = lowestChildRowContext(nextSection);
                            FrameworkElement nextSectionElement = getRow(nextSectionLowestChildElement);
                            foreach(SectionModel child in nextSection.ChildSections)
                            {
                                Console.WriteLine(child.Name);
                            }
                            if (nextSectionElement != null)
                            {
                                this.moveRow(selectedElement, nextSectionElement, "Bottom");
                            }
                        }
                        else if (Globals.ProjectData.Sections.IndexOf(parent) != (Globals.ProjectData.Sections.Count - 1))
                        {
                            // As the last child, the section crosses into the next top-level
                            // section. If that section has no child sections, the section goes
                            // below its lowest row; otherwise it goes above that section's first
                            // child section with Top.
                            SectionModel nextBiggestSection = Globals.ProjectData.Sections[(Globals.ProjectData.Sections.IndexOf(parent) + 1)];
                            if (nextBiggestSection.ChildSections.Count == 0)
                            {
                                var lowestChild = lowestChildRowContext(nextBiggestSection);
                                FrameworkElement nextSectionElement = getRow(lowestChild);
                                if (nextSectionElement != null)
                                {
                                    this.moveRow(selectedElement, nextSectionElement, "Bottom");
                                }
                            }
                            else
                            {
                                 FrameworkElement nextSectionElement = getRow(nextBiggestSection.ChildSections[0]);
                                if (nextSectionElement != null)
                                {
                                    this.moveRow(selectedElement, nextSectionElement, "Top");
                                }
                            }
                        }
                    }
                }
                else
                {
                    bool handledWithSnippets = false;
                    if (selectedRow.ToString().Contains("TaskModel"))
                    {
                        // In the snippets or review tab a task steps past the next section or task
                        // together with its snippets. The drop target is that row's last snippet
                        // when it has any, otherwise the row itself, and the position is always
                        // Bottom.
                        if (inSnippetsTab || inReviewTab)
                        {
                            handledWithSnippets = true;
                            nextElement = nextRowContext(selectedElement, true);
                            if (nextElement != null)
                            {
                                if (nextElement.ToString().Contains("SectionModel"))
                                {
                                    object lowerElement = null;
                                    if ((nextElement as SectionModel).Snippets.Count == 0)
                                    {
                                        lowerElement = nextElement;
                                    }
                                    else
                                    {
                                        lowerElement = (nextElement as SectionModel).Snippets[(nextElement as SectionModel).Snippets.Count - 1];
                                    }
                                    FrameworkElement nextSectionElement = getRow(lowerElement);
                                    if (nextSectionElement != null)
                                    {
                                        this.moveRow(selectedElement, nextSectionElement, "Bottom");
                                    }
                                }
                                if (nextElement.ToString().Contains("TaskModel"))
                                {
                                    TaskModel task = nextElement as TaskModel;
                                    object lowerElement = null;
                                    if (task.Snippets.Count == 0)
                                    {
                                        lowerElement = task;
                                    }
                                    else
                                    {
                                        lowerElement = task.Snippets[(task.Snippets.Count - 1)];
                                    }
                                    FrameworkElement nextSectionElement = getRow(lowerElement);
                                    if (nextSectionElement != null)
                                    {
                                        this.moveRow(selectedElement, nextSectionElement, "Bottom");
                                    }
                                }
                            }
                        }
                    }
                    // Everything else, including tasks outside those tabs, moves below the next
                    // row, if there is one.
                    if (!handledWithSnippets && nextElement != null)
                    {
                        FrameworkElement nextSectionElement = getRow(nextElement);
                        if (nextSectionElement != null)
                        {
                            this.moveRow(selectedElement, nextSectionElement, "Bottom");
                        }
                    }
                }
                if (inSnippetsTab)
                {
                    updateSnippetPanel(true);
                }
            }
            // Unlike moveUpButton, this refresh runs even when the selection is invalid.
            setAvaliableMenuButtons();
        }
    }
}
