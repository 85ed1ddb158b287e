/*
 * Inserts new sections, subsections and custom snippets into the project outline next to the row
 * the user acted on, either above it for "Top" or below it for "Bottom". Each public method reads
 * the row's DataContext and tells task, section and snippet rows apart by the text its ToString
 * returns. It then splits the surrounding collections so that items after the insertion point move
 * under the new node. New sections go into Globals.ProjectData.Sections, subsections into a
 * section's ChildSections, and snippets into a section's or task's Snippets. On their normal path,
 * all three methods end by making the new node both droppedRow and selectedRow and refreshing
 * highlighting and menu buttons. The two section methods also put the new name cell's TextBox into
 * edit mode, and AddSnippet finishes by moving focus to the snippet contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

using WritingHelper.Models;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using System.Windows.Threading;


namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for TableStructureControl.xaml
    /// </summary>
    public partial class TableStructureControl : UserControl
    {
        /// <summary>
        /// Creates a top-level section with a fresh colour and splits the outline at the given row.
        /// What follows the row inside its container, plus the later sibling sections, moves into
        /// the new section. That section is then placed in ProjectData.Sections right after the
        /// top-level section the row belongs to. For most rows, "Top" moves the row itself into the
        /// new section and "Bottom" leaves it in place; a top-level section row is handled
        /// differently, as described in its region. A null row does nothing.
        /// </summary>
        public void AddSection(UIElement row, String position)
        {
            
            // Only the exact, case-sensitive strings "Top" and "Bottom" pass. The check runs
            // before the null test, so a bad position throws even when row is null.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            if (row != null)
            {
                // The colour comes from getNewColour, and the branches below give it to the
                // sections they move under the new section.
                SectionModel sm = new SectionModel { Name = "New Section" };
                sm.Colour = Globals.ProjectData.getNewColour().ToString();
                
                
                # region AddSectionTask
                // The row's kind is read from the text of its DataContext's ToString. The three
                // regions are separate ifs, and each one tests for its own model name.
                if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    TaskModel tm = (row as FrameworkElement).DataContext as TaskModel;
                    SectionModel s = tm.getParentSection();
                    // parentProjectSection starts as s and is replaced by the first entry of s's
                    // path when s is not itself in ProjectData.Sections. The new section is
                    // inserted right after this anchor at the end of the region.
                    SectionModel parentProjectSection = s;
                    if(!Globals.ProjectData.Sections.Contains(s))
                    {
                        parentProjectSection = getPathToSection(s.SectionID.ToString())[0];
                    }

                    
                    // Copies the tasks after tm into the new section while s.Tasks is still
                    // unchanged; the loop below then removes those same tasks from s. For tasks
                    // [A, tm, B, C], this copies B and C.
                    for (int i = s.Tasks.IndexOf(tm) + 1; i < s.Tasks.Count; i++)
                    {
                        sm.Tasks.Add(s.Tasks[i]);
                    }

                    // count is read before any removal, so the loop covers the original length.
                    // Each pass past tm's index removes the item directly after tm, and that slot
                    // keeps the same index because tm does not move. With [A, tm, B, C] (tm at 1,
                    // count 4), passes 2 and 3 remove B and then C, leaving [A, tm].
                    int count = s.Tasks.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (i > s.Tasks.IndexOf(tm))
                        {
                            s.Tasks.Remove(s.Tasks[s.Tasks.IndexOf(tm) + 1]);
                        }
                    }

                    
                    // What else moves depends on where s sits. Under another section, its later
                    // siblings move into the new section; directly under the project, its children
                    // move.
                    object parent = s.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel parentSectionModel = parent as SectionModel;
                        

                        // Later siblings of s are copied into sm.ChildSections. Each sibling and
                        // all of its descendants take sm's colour, so the moved subtree matches
                        // its new top-level section.
                        for (int i = parentSectionModel.ChildSections.IndexOf(s) + 1; i < parentSectionModel.ChildSections.Count; i++)
                        {
                            SectionModel child = parentSectionModel.ChildSections[i];
                            child.Colour = sm.Colour;
                            foreach(SectionModel d in child.getDescendants(child))
                            {
                                d.Colour = sm.Colour;
                            }
                            sm.ChildSections.Add(child);
                        }

                        
                        // Same removal pattern as the task loop. count2 is the original length,
                        // and every pass beyond s's index drops the sibling right after s, so only
                        // s and the siblings before it remain.
                        int count2 = parentSectionModel.ChildSections.Count;
                        for (int i = 0; i < count2; i++)
                        {
                            if (i > parentSectionModel.ChildSections.IndexOf(s))
                            {
                                parentSectionModel.ChildSections.Remove(parentSectionModel.ChildSections[parentSectionModel.ChildSections.IndexOf(s) + 1]);
                            }
                        }
                    }


                    // When s hangs directly off the project, the whole ChildSections collection of
                    // parentProjectSection is handed to sm and replaced with an empty one. Each
                    // direct child then takes sm's colour.
                    if (parent.ToString().Contains("ProjectDataModel"))
                    {
                        sm.ChildSections = parentProjectSection.ChildSections;
                        parentProjectSection.ChildSections = new ObservableCollection<SectionModel>();
                        foreach(SectionModel section in sm.ChildSections)
                        {
                            section.Colour = sm.Colour;
                        }
                    }

                    // With "Bottom", tm stays in s, but its snippets move into the new section and
                    // tm is left with an empty collection.
                    if (position == "Bottom")
                    {
                        sm.Snippets = tm.Snippets;
                        tm.Snippets = new ObservableCollection<SnippetModel>();
                    }
                    // With "Top", tm becomes the first task of the new section, ahead of the tasks
                    // copied earlier, and leaves s, so the split falls just above tm.
                    if (position == "Top")
                    {
                        sm.Tasks.Insert(0, tm);
                        s.Tasks.Remove(tm);
                    }
                    // Places sm right after the anchor: Insert at the next index when the anchor
                    // is not last, Add when it is. For Sections [P, Q, R] with anchor Q, sm goes
                    // to index 2, giving [P, Q, sm, R].
                    if (Globals.ProjectData.Sections.IndexOf(parentProjectSection) != Globals.ProjectData.Sections.Count - 1)
                    {
                        Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentProjectSection) + 1, sm);
                    }
                    else
                    {
                        Globals.ProjectData.Sections.Add(sm);
                    }
                }
                #endregion AddSectionTask


                # region AddSectionSection
                // A section row is either a top-level section, handled here in
                // ProjectData.Sections, or a nested one, handled in the else branch by splitting
                // its parent's child list.
                if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel s = (row as FrameworkElement).DataContext as SectionModel;
                    if(Globals.ProjectData.Sections.Contains(s))
                    {
                        // Either branch inserts sm at the index s currently holds. sm therefore
                        // lands directly in front of s, s moves down one place, and nothing is
                        // taken from s.
                        if (position == "Top")
                        {
                            if (Globals.ProjectData.Sections.IndexOf(s) != 2)
                            {
                                Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(s), sm);
                            }
                            else
                            {
                                Globals.ProjectData.Sections.Insert(2, sm);
                            }
                        }

                        // With "Bottom", all of s's snippets, tasks and child sections are handed
                        // to sm by swapping collections. s keeps only three empty collections, and
                        // sm, holding its former contents, is placed directly after it.
                        if (position == "Bottom")
                        {
                            sm.Snippets = s.Snippets;
                            s.Snippets = new ObservableCollection<SnippetModel>();
                            sm.Tasks = s.Tasks;
                            s.Tasks = new ObservableCollection<TaskModel>();
                            sm.ChildSections = s.ChildSections;
                            s.ChildSections = new ObservableCollection<SectionModel>();

                            // Every moved child and all of its descendants take sm's colour.
                            foreach(SectionModel section in sm.ChildSections)
                            {
                                section.Colour = sm.Colour;
                                foreach (SectionModel child in section.getDescendants(section))
                                {
                                    child.Colour = sm.Colour;
                                }
                            }

                            // Same placement rule as in the task region, with s itself as the
                            // anchor.
                            if (Globals.ProjectData.Sections.IndexOf(s) != Globals.ProjectData.Sections.Count - 1)
                            {
                                Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(s) + 1, sm);
                            }
                            else
                            {
                                Globals.ProjectData.Sections.Add(sm);
                            }

                        }
                    }
                    else
                    {

                        SectionModel parentProjectSection = getPathToSection(s.SectionID.ToString())[0];
                        // The later siblings are those under s's own parent; the new section still goes after
                        // the top-level ancestor.
                        SectionModel siblingParent = s.getParent() as SectionModel;
                        

                        // Siblings after s under siblingParent move into the new section, and each
                        // is repainted together with its descendants; s and the siblings before it
                        // stay where they are.
                        for (int i = siblingParent.ChildSections.IndexOf(s) + 1; i < siblingParent.ChildSections.Count; i++)
                        {
                            SectionModel child = siblingParent.ChildSections[i];
                            child.Colour = sm.Colour;
                            foreach (SectionModel d in child.getDescendants(child))
                            {
                                d.Colour = sm.Colour;
                            }
                            sm.ChildSections.Add(child);
                        }

                        
                        // Removes from siblingParent the siblings just copied, one at a time from
                        // the slot right after s, using the same count-then-remove pattern as the
                        // task loop.
                        int count2 = siblingParent.ChildSections.Count;
                        for (int i = 0; i < count2; i++)
                        {
                            if (i > siblingParent.ChildSections.IndexOf(s))
                            {
                                siblingParent.ChildSections.Remove(siblingParent.ChildSections[siblingParent.ChildSections.IndexOf(s) + 1]);
                            }
                        }

                        // With "Bottom", s keeps its child sections but hands its snippets and
                        // tasks to sm.
                        if (position == "Bottom")
                        {
                            sm.Snippets = s.Snippets;
                            s.Snippets = new ObservableCollection<SnippetModel>();
                            sm.Tasks = s.Tasks;
                            s.Tasks = new ObservableCollection<TaskModel>();
                        }
                        // With "Top", s and its whole subtree are repainted and moved to the front
                        // of sm's children, ahead of the later siblings already copied there. s is
                        // then removed from siblingParent.
                        if (position == "Top")
                        {
                            s.Colour = sm.Colour;
                            foreach (SectionModel d in s.getDescendants(s))
                            {
                                d.Colour = sm.Colour;
                            }
                            sm.ChildSections.Insert(0, s);
                            siblingParent.ChildSections.Remove(s);
                        }

                        // sm goes right after the top-level anchor, even though the content it
                        // took came from deeper in the tree.
                        if (Globals.ProjectData.Sections.IndexOf(parentProjectSection) != Globals.ProjectData.Sections.Count - 1)
                        {
                            Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentProjectSection) + 1, sm);
                        }
                        else
                        {
                            Globals.ProjectData.Sections.Add(sm);
                        }

                    }

                }
                #endregion AddSectionSection


                # region AddSectionSnippet
                // A snippet row splits its container at the snippet. It then lifts the later tasks
                // and sections at the surrounding levels into the new section.
                if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                {
                    SnippetModel sn = (row as FrameworkElement).DataContext as SnippetModel;
                    Object parent = sn.getParent();
                    // Set in whichever branch below matches sn's parent; the final placement step
                    // uses it as the anchor.
                    SectionModel parentProjectSection = null;
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel s = parent as SectionModel;
                        parentProjectSection = getPathToSection(s.SectionID.ToString())[0];

                        // Later snippets of s are copied into sm first, then removed from s by the
                        // loop below.
                        for (int i = s.Snippets.IndexOf(sn) + 1; i < s.Snippets.Count; i++)
                        {
                            sm.Snippets.Add(s.Snippets[i]);
                        }

                        // Same count-then-remove pattern. For Snippets [x, sn, y] (sn at 1, count
                        // 3), only pass 2 removes, dropping y.
                        int count = s.Snippets.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (i > s.Snippets.IndexOf(sn))
                            {
                                s.Snippets.Remove(s.Snippets[s.Snippets.IndexOf(sn) + 1]);
                            }
                        }
                        // All of s's tasks move to sm as a whole collection, and s is left with an
                        // empty one.
                        sm.Tasks = s.Tasks;
                        s.Tasks = new ObservableCollection<TaskModel>();




                        // parent is reassigned to s's parent here. The TaskModel test after this
                        // branch therefore checks s's parent rather than sn's.
                        parent = s.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSectionModel = parent as SectionModel;


                            // As in the task region, s's later siblings and their descendants move
                            // into sm and take its colour.
                            for (int i = parentSectionModel.ChildSections.IndexOf(s) + 1; i < parentSectionModel.ChildSections.Count; i++)
                            {
                                SectionModel child = parentSectionModel.ChildSections[i];
                                child.Colour = sm.Colour;
                                foreach (SectionModel d in child.getDescendants(child))
                                {
                                    d.Colour = sm.Colour;
                                }
                                sm.ChildSections.Add(child);
                            }


                            // Drops those siblings from parentSectionModel, so s ends up as its
                            // last child.
                            int count2 = parentSectionModel.ChildSections.Count;
                            for (int i = 0; i < count2; i++)
                            {
                                if (i > parentSectionModel.ChildSections.IndexOf(s))
                                {
                                    parentSectionModel.ChildSections.Remove(parentSectionModel.ChildSections[parentSectionModel.ChildSections.IndexOf(s) + 1]);
                                }
                            }
                        }


                        // If s hangs off the project, its child sections move to sm. Then sm's
                        // whole subtree, found through getDescendants, is repainted.
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            sm.ChildSections = s.ChildSections;
                            s.ChildSections = new ObservableCollection<SectionModel>();
                            foreach(SectionModel section in sm.getDescendants(sm))
                            {
                                section.Colour = sm.Colour;
                            }
                        }
                        // With "Top", sn moves to the front of sm's snippets and leaves s. With
                        // "Bottom", it stays as the last snippet of s.
                        if (position == "Top")
                        {
                            sm.Snippets.Insert(0, sn);
                            s.Snippets.Remove(sn);
                        }
                        
                        
                    }
                    // For a snippet under task t, the split works at several levels. First t's
                    // later snippets move into sm, then s's later tasks, and then s's later
                    // siblings or children.
                    if (parent.ToString().Contains("TaskModel"))
                    {
                        TaskModel t = parent as TaskModel;
                        SectionModel s = t.getParentSection();
                        // The anchor comes from the path of t's section.
                        parentProjectSection = getPathToSection(s.SectionID.ToString())[0];

                        // Copies t's snippets after sn into sm before the loop below removes them
                        // from t.
                        for (int i = t.Snippets.IndexOf(sn) + 1; i < t.Snippets.Count; i++)
                        {
                            sm.Snippets.Add(t.Snippets[i]);
                        }

                        // Removes those snippets from t, leaving sn as t's last snippet.
                        int count = t.Snippets.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (i > t.Snippets.IndexOf(sn))
                            {
                                t.Snippets.Remove(t.Snippets[t.Snippets.IndexOf(sn) + 1]);
                            }
                        }
                        // s's tasks after t move into sm.Tasks; t itself stays in s.
                        for (int i = s.Tasks.IndexOf(t) + 1; i < s.Tasks.Count; i++)
                        {
                            sm.Tasks.Add(s.Tasks[i]);
                        }

                        // Removes those tasks from s. For [t, u, v], passes 1 and 2 remove u and
                        // then v.
                        int count2 = s.Tasks.Count;
                        for (int i = 0; i < count2; i++)
                        {
                            if (i > s.Tasks.IndexOf(t))
                            {
                                s.Tasks.Remove(s.Tasks[s.Tasks.IndexOf(t) + 1]);
                            }
                        }


                      
                        // parent is reassigned to s's parent, as in the section branch above.
                        parent = s.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSectionModel = parent as SectionModel;


                            // s's later siblings, with their descendants repainted, move into sm.
                            for (int i = parentSectionModel.ChildSections.IndexOf(s) + 1; i < parentSectionModel.ChildSections.Count; i++)
                            {
                                SectionModel child = parentSectionModel.ChildSections[i];
                                child.Colour = sm.Colour;
                                foreach (SectionModel d in child.getDescendants(child))
                                {
                                    d.Colour = sm.Colour;
                                }
                                sm.ChildSections.Add(child);
                            }


                            // Drops the moved siblings from parentSectionModel.
                            int count3 = parentSectionModel.ChildSections.Count;
                            for (int i = 0; i < count3; i++)
                            {
                                if (i > parentSectionModel.ChildSections.IndexOf(s))
                                {
                                    parentSectionModel.ChildSections.Remove(parentSectionModel.ChildSections[parentSectionModel.ChildSections.IndexOf(s) + 1]);
                                }
                            }
                        }


                        // If s hangs off the project, its child sections move to sm and sm's
                        // subtree is repainted.
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            sm.ChildSections = s.ChildSections;
                            s.ChildSections = new ObservableCollection<SectionModel>();
                            foreach (SectionModel section in sm.getDescendants(sm))
                            {
                                section.Colour = sm.Colour;
                            }
                        }
                        // With "Top", sn moves to the front of sm's snippets and leaves t.
                        if (position == "Top")
                        {
                            sm.Snippets.Insert(0, sn);
                            t.Snippets.Remove(sn);
                        }

                    }
                    
                    // Same insert-after-anchor rule as the other regions, using the anchor found
                    // in whichever branch matched.
                    if (Globals.ProjectData.Sections.IndexOf(parentProjectSection) != Globals.ProjectData.Sections.Count - 1)
                    {
                        Globals.ProjectData.Sections.Insert(Globals.ProjectData.Sections.IndexOf(parentProjectSection) + 1, sm);
                    }
                    else
                    {
                        Globals.ProjectData.Sections.Add(sm);
                    }
                    // Marks sm as dropped and selected and refreshes highlighting and menu buttons
                    // for it.
                    droppedRow = sm;
                    selectedRow = sm;
                    highlightSelectedRow();
                    setAvaliableMenuButtons();
                }
                #endregion AddSectionSnippet

                // getRow looks up the visual row for sm. When it returns null, the rename step is
                // skipped.
                FrameworkElement mainRow = getRow(sm);
                if(mainRow != null)
                {
                    //set to rename:
                    FrameworkElement sectionName = findVisualByName(mainRow, "SectionNameCell");
                    if(sectionName != null)
                    {
                        // The TextBox is taken as the first child of the first child of the named
                        // cell. If that element is not a TextBox, the as-cast gives null and
                        // editing is not started.
                        TextBox sectionTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(sectionName, 0) as FrameworkElement, 0) as TextBox;
                
                        if(sectionTextBox != null)
                        {
                            sectionTextBox.Focusable = true;
                            // Focus is queued at ApplicationIdle, so it runs after the dispatcher
                            // has finished higher-priority work such as layout. SelectAll and the
                            // caret brush below take effect at once, before focus arrives.
                            Action a = () => { sectionTextBox.Focus(); };
                            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, a);
                            sectionTextBox.SelectAll();
                            sectionTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                            clickedTextBox = sectionTextBox;
                        }
                    }
                    
                }

                
                
                // sm becomes both the dropped and the selected row. Existing highlighting is
                // cleared first unless inSnippetsTab is set; then sm is highlighted and the menu
                // buttons are updated.
                droppedRow = sm;
                selectedRow = sm;
                if (!inSnippetsTab)
                {
                    removeHighlighting();
                }
                highlightSelectedRow();
                setAvaliableMenuButtons();
            }
        }


        

        /// <summary>
        /// Ignores its argument and returns the same fixed name every time.
        /// </summary>
        private String getNewSubsectionName(SectionModel parentSection)
        {
            return "New Subsection";
        }


        /// <summary>
        /// Creates a subsection coloured like the section it is placed next to or under, and moves
        /// the items after the row into it. Unlike AddSection, it places the new node in a
        /// ChildSections collection rather than ProjectData.Sections, and it takes over no sibling
        /// sections. It runs the same position and null checks, but it can return early without
        /// adding anything.
        /// </summary>
        public void AddSubsection(UIElement row, String position)
        {

            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            if (row != null)
            {
                // Name and colour are set inside each branch, because the section they come from
                // depends on the row.
                SectionModel sm = new SectionModel();

                # region AddSubsectionTask
                if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    TaskModel tm = (row as FrameworkElement).DataContext as TaskModel;
                    SectionModel s = tm.getParentSection();
                    // The subsection takes the colour of tm's section.
                    sm.Colour = s.Colour;

                    // Tasks after tm are copied into sm and then removed from s by the loop below.
                    for (int i = s.Tasks.IndexOf(tm) + 1; i < s.Tasks.Count; i++)
                    {
                        sm.Tasks.Add(s.Tasks[i]);
                    }


                    // Same count-then-remove pattern. With [tm, B] (tm at 0, count 2), pass 1
                    // removes B.
                    int count = s.Tasks.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (i > s.Tasks.IndexOf(tm))
                        {
                            s.Tasks.Remove(s.Tasks[s.Tasks.IndexOf(tm) + 1]);
                        }
                    }

                    


                    // With "Bottom", tm stays but hands its snippets to sm.
                    if (position == "Bottom")
                    {
                        sm.Snippets = tm.Snippets;
                        tm.Snippets = new ObservableCollection<SnippetModel>();
                    }
                    // With "Top", tm becomes sm's first task and leaves s.
                    if (position == "Top")
                    {
                        sm.Tasks.Insert(0, tm);
                        s.Tasks.Remove(tm);
                    }


                    // A top-level s gets sm as its first child, ahead of its existing children. A
                    // nested s gets sm as the sibling right after it.
                    if (Globals.ProjectData.Sections.Contains(s))
                    {
                        sm.Name = getNewSubsectionName(s);
                        s.ChildSections.Insert(0, sm);
                    }
                    else
                    {
                        object parent = s.getParent();
                        // sm is placed directly after s among its parent's children; Add is used
                        // when s is the last child.
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent as SectionModel;
                            sm.Name = getNewSubsectionName(parentSection);
                            if (parentSection.ChildSections.IndexOf(s) != parentSection.ChildSections.Count - 1)
                            {
                                parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(s) + 1, sm);
                            }
                            else
                            {
                                parentSection.ChildSections.Add(sm);
                            }
                        }

                        // When s's parent is the project itself, sm becomes s's first child, the
                        // same as the top-level case.
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            sm.Name = getNewSubsectionName(s);
                            s.ChildSections.Insert(0, sm);
                        }
                    }
                }
                #endregion AddSubsectionTask


                # region AddSubsectionSection
                // Section rows split into top-level and nested cases, mirroring AddSection.
                if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel s = (row as FrameworkElement).DataContext as SectionModel;
                    if (Globals.ProjectData.Sections.Contains(s))
                    {
                        // For a top-level s, "Top" appends sm to the end of the children of the
                        // top-level section before s, named and coloured from that section. When s
                        // is at index 2, the method returns here without adding anything and
                        // without touching selection or focus.
                        if (position == "Top")
                        {
                            if (Globals.ProjectData.Sections.IndexOf(s) != 2)
                            {
                                SectionModel parentProjectSection = Globals.ProjectData.Sections[Globals.ProjectData.Sections.IndexOf(s) - 1];
                                sm.Name = getNewSubsectionName(parentProjectSection);
                                sm.Colour = parentProjectSection.Colour;
                                parentProjectSection.ChildSections.Add(sm);
                            }
                            else
                            {
                                return;
                            }

                        }

                        // With "Bottom", s's snippets and tasks move into sm. sm becomes s's first
                        // child with s's colour, and s keeps its existing child sections after sm.
                        if (position == "Bottom")
                        {
                            sm.Snippets = s.Snippets;
                            s.Snippets = new ObservableCollection<SnippetModel>();
                            sm.Tasks = s.Tasks;
                            s.Tasks = new ObservableCollection<TaskModel>();
                            sm.Name = getNewSubsectionName(s);
                            sm.Colour = s.Colour;
                            s.ChildSections.Insert(0, sm);
                        }
                    }
                    else
                    {

                        
                        // For a nested s, sm is named and coloured from s's parent, where it will
                        // sit as a sibling of s.
                        SectionModel parentSection = s.getParent() as SectionModel;
                        sm.Name = getNewSubsectionName(parentSection);
                        sm.Colour = parentSection.Colour;
                        // Both branches insert sm at s's current index, so sm lands directly
                        // before s and takes nothing from it.
                        if (position == "Top")
                        {
                            if (parentSection.ChildSections.IndexOf(s) > 0)
                            {
                                parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(s), sm);
                            }
                            else
                            {
                                parentSection.ChildSections.Insert(0, sm);
                            }


                        }

                        // With "Bottom", s's snippets and tasks move into sm, which is inserted
                        // directly after s; s keeps its child sections.
                        if (position == "Bottom")
                        {
                            sm.Snippets = s.Snippets;
                            s.Snippets = new ObservableCollection<SnippetModel>();
                            sm.Tasks = s.Tasks;
                            s.Tasks = new ObservableCollection<TaskModel>();



                            if (parentSection.ChildSections.IndexOf(s) != parentSection.ChildSections.Count - 1)
                            {
                                parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(s) + 1, sm);
                            }
                            else
                            {
                                parentSection.ChildSections.Add(sm);
                            }

                        }

                    }

                }
                #endregion AddSubsectionSection


                # region AddSubsectionSnippet
                // Snippet rows split the snippet's container, handling a snippet under a section
                // and one under a task separately.
                if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                {
                    SnippetModel sn = (row as FrameworkElement).DataContext as SnippetModel;
                    Object parent = sn.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel s = parent as SectionModel;
                        // Name and colour come from s when s is top-level, otherwise from s's
                        // parent section.
                        if (Globals.ProjectData.Sections.Contains(s))
                        {
                            sm.Name = getNewSubsectionName(s);
                            sm.Colour = s.Colour;
                        }
                        else
                        {
                            SectionModel parentSection = s.getParent() as SectionModel;
                            sm.Name = getNewSubsectionName(parentSection);
                            sm.Colour = parentSection.Colour;
                        }


                        // Snippets after sn are copied into sm and then removed from s by the loop
                        // below.
                        for (int i = s.Snippets.IndexOf(sn) + 1; i < s.Snippets.Count; i++)
                        {
                            sm.Snippets.Add(s.Snippets[i]);
                        }

                        int count = s.Snippets.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (i > s.Snippets.IndexOf(sn))
                            {
                                s.Snippets.Remove(s.Snippets[s.Snippets.IndexOf(sn) + 1]);
                            }
                        }
                        // All of s's tasks go to sm together with the snippets that followed sn.
                        sm.Tasks = s.Tasks;
                        s.Tasks = new ObservableCollection<TaskModel>();

                        // With "Top", sn moves to the front of sm's snippets and leaves s.
                        if (position == "Top")
                        {
                            sm.Snippets.Insert(0, sn);
                            s.Snippets.Remove(sn);
                        }


                        // parent is reassigned to s's parent. This both decides placement below
                        // and is the value the TaskModel test after this branch sees.
                        parent = s.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent as SectionModel;
                            

                            // For a nested s, sm goes directly after s among its parent's
                            // children.
                            if (parentSection.ChildSections.IndexOf(s) != parentSection.ChildSections.Count - 1)
                            {
                                parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(s) + 1, sm);
                            }
                            else
                            {
                                parentSection.ChildSections.Add(sm);
                            }
                        }


                        // For an s directly under the project, sm becomes s's first child.
                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            s.ChildSections.Insert(0, sm);
                        }


                    }
                    // For a snippet under task t, t's later snippets and s's tasks after t move
                    // into sm. sm is then placed by the same rules as in the section branch.
                    if (parent.ToString().Contains("TaskModel"))
                    {
                        TaskModel t = parent as TaskModel;
                        SectionModel s = t.getParentSection();
                        // Name and colour come from s, or from s's parent when s is nested.
                        if (Globals.ProjectData.Sections.Contains(s))
                        {
                            sm.Name = getNewSubsectionName(s);
                            sm.Colour = s.Colour;
                        }
                        else
                        {
                            SectionModel parentSection = s.getParent() as SectionModel;
                            sm.Name = getNewSubsectionName(parentSection);
                            sm.Colour = parentSection.Colour;
                        }


                        // t's snippets after sn are copied into sm, then removed by the loop
                        // below.
                        for (int i = t.Snippets.IndexOf(sn) + 1; i < t.Snippets.Count; i++)
                        {
                            sm.Snippets.Add(t.Snippets[i]);
                        }

                        int count = t.Snippets.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (i > t.Snippets.IndexOf(sn))
                            {
                                t.Snippets.Remove(t.Snippets[t.Snippets.IndexOf(sn) + 1]);
                            }
                        }
                        // s's tasks after t move into sm.Tasks and are then removed from s; t
                        // stays.
                        for (int i = s.Tasks.IndexOf(t) + 1; i < s.Tasks.Count; i++)
                        {
                            sm.Tasks.Add(s.Tasks[i]);
                        }

                        int count2 = s.Tasks.Count;
                        for (int i = 0; i < count2; i++)
                        {
                            if (i > s.Tasks.IndexOf(t))
                            {
                                s.Tasks.Remove(s.Tasks[s.Tasks.IndexOf(t) + 1]);
                            }
                        }

                        // With "Top", sn moves to the front of sm's snippets and leaves t.
                        if (position == "Top")
                        {
                            sm.Snippets.Insert(0, sn);
                            t.Snippets.Remove(sn);
                        }


                        // s's parent decides placement: a section parent puts sm after s, and the
                        // project puts sm first under s.
                        parent = s.getParent();
                        if (parent.ToString().Contains("SectionModel"))
                        {
                            SectionModel parentSection = parent as SectionModel;



                            if (parentSection.ChildSections.IndexOf(s) != parentSection.ChildSections.Count - 1)
                            {
                                parentSection.ChildSections.Insert(parentSection.ChildSections.IndexOf(s) + 1, sm);
                            }
                            else
                            {
                                parentSection.ChildSections.Add(sm);
                            }
                        }


                        if (parent.ToString().Contains("ProjectDataModel"))
                        {
                            s.ChildSections.Insert(0, sm);
                        }
                    }
                    
                }
                #endregion AddSubsectionSnippet
                

                // Same rename step as in AddSection, but it looks for the subsection's name cell.
                FrameworkElement mainRow = getRow(sm);
                if (mainRow != null)
                {
                    //set to rename:
                    FrameworkElement sectionName = findVisualByName(mainRow, "SubsectionNameCell");
                    if (sectionName != null)
                    {
                        TextBox sectionTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(sectionName, 0) as FrameworkElement, 0) as TextBox;

                        if (sectionTextBox != null)
                        {
                            sectionTextBox.Focusable = true;
                            Action a = () => { sectionTextBox.Focus(); };
                            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, a);
                            sectionTextBox.SelectAll();
                            sectionTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                            clickedTextBox = sectionTextBox;
                        }
                    }
                }

                // Selection and highlighting follow the same sequence as in AddSection.
                droppedRow = sm;
                selectedRow = sm;
                if (!inSnippetsTab)
                {
                    removeHighlighting();
                }
                highlightSelectedRow();
                setAvaliableMenuButtons();
            }
        }



        /// <summary>
        /// Adds a new custom snippet, backed by a new custom source, next to the row. "Bottom" puts
        /// it just after the row and "Top" just before it, within the section or task that holds
        /// that position. No existing item moves.
        /// </summary>
        public void AddSnippet(UIElement row, String position)
        {

            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            if (row != null)
            {
                // The source is created and added to ProjectData.Sources first so its ID can link
                // the snippet. It is added even if no branch below places the snippet. Authors and
                // Editors each start with one empty entry.
                SourceModel sSM = new SourceModel { Type = SourceType.Custom, Title = "Custom Snippet", AccessDate = System.DateTime.Now };
                sSM.Authors.Add("");
                sSM.Editors.Add("");

                Globals.ProjectData.Sources.Add(sSM);

                
                // The snippet is custom and not a quote, its metadata is marked complete, and
                // SourceID ties it to the new source.
                SnippetModel snm = new SnippetModel { 
                    Name = "New Custom Snippet", 
                    SourceID = sSM.ID, 
                    Content = "Custom Snippet", 
                    HasBeenReworded = false, 
                    IsCustom = true, 
                    IsQuote=false, 
                    MetaDataComplete=true
                };


                #region AddSnippetTask
                if ((row as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
                {
                    TaskModel t = (row as FrameworkElement).DataContext as TaskModel;
                    // With "Bottom", the snippet becomes t's first snippet.
                    if (position == "Bottom")
                    {
                        t.Snippets.Insert(0, snm);
                    }
                    // With "Top", it goes to the end of the previous task's snippets, or to the
                    // end of the section's own snippets when t is the first task. With Tasks [a,
                    // t], it is added to a.Snippets.
                    if (position == "Top")
                    {
                        SectionModel s = t.getParentSection();
                        if (s.Tasks.IndexOf(t) != 0)
                        {
                            s.Tasks[s.Tasks.IndexOf(t) - 1].Snippets.Add(snm);
                        }
                        else
                        {
                            s.Snippets.Add(snm);
                        }

                    }

                }
                #endregion AddSnippetTask


                #region AddSnippetSection
                if ((row as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel s = (row as FrameworkElement).DataContext as SectionModel;
                    // With "Bottom", the snippet becomes s's first snippet.
                    if (position == "Bottom")
                    {
                        s.Snippets.Insert(0, snm);
                    }
                    // With "Top", the row above decides the container. A snippet there is replaced
                    // by its parent, and the new snippet is appended to that section's or task's
                    // snippets. If the row above is neither, nothing is added.
                    if (position == "Top")
                    {
                        object r = previousRowContext(row);
                        if(r.ToString().Contains("SnippetModel"))
                        {
                            r = (r as SnippetModel).getParent();
                        }
                        if(r.ToString().Contains("SectionModel"))
                        {
                            (r as SectionModel).Snippets.Add(snm);
                        }
                        if (r.ToString().Contains("TaskModel"))
                        {
                            (r as TaskModel).Snippets.Add(snm);
                        }

                    }

                }
                #endregion AddSnippetSection


                #region AddSnippetSnippet
                if ((row as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
                {
                    SnippetModel sn = (row as FrameworkElement).DataContext as SnippetModel;
                    object parent = sn.getParent();
                    if (parent.ToString().Contains("SectionModel"))
                    {
                        SectionModel s = parent as SectionModel;
                        // Both branches insert at sn's index, putting snm directly before sn.
                        if (position == "Top")
                        {
                            if (s.Snippets.IndexOf(sn) != 0)
                            {
                                s.Snippets.Insert(s.Snippets.IndexOf(sn), snm);
                            }
                            else
                            {
                                s.Snippets.Insert(0, snm);
                            }

                        }
                        // Inserts snm right after sn, or appends it when sn is last. For [a, sn,
                        // b], snm goes to index 2.
                        if (position == "Bottom")
                        {
                            if (s.Snippets.IndexOf(sn) != s.Snippets.Count - 1)
                            {
                                s.Snippets.Insert(s.Snippets.IndexOf(sn) + 1, snm);
                            }
                            else
                            {
                                s.Snippets.Add(snm);
                            }

                        }
                    }
                    // The same before-or-after rules apply when sn sits under a task.
                    if (parent.ToString().Contains("TaskModel"))
                    {
                        TaskModel t = parent as TaskModel;
                        if (position == "Top")
                        {
                            if (t.Snippets.IndexOf(sn) != 0)
                            {
                                t.Snippets.Insert(t.Snippets.IndexOf(sn), snm);
                            }
                            else
                            {
                                t.Snippets.Insert(0, snm);
                            }

                        }
                        if (position == "Bottom")
                        {
                            if (t.Snippets.IndexOf(sn) != t.Snippets.Count - 1)
                            {
                                t.Snippets.Insert(t.Snippets.IndexOf(sn) + 1, snm);
                            }
                            else
                            {
                                t.Snippets.Add(snm);
                            }

                        }
                    }
                    

                }
                #endregion AddSnippetSnippet


                // The new snippet becomes the dropped and selected row and highlighting is
                // refreshed as in the section methods. Focus then moves to the snippet contents.
                droppedRow = snm;
                selectedRow = snm;
                if (!inSnippetsTab)
                {
                    removeHighlighting();
                }
                highlightSelectedRow();
                setAvaliableMenuButtons();

                moveFocusToSnippetContents();
            }
        }


    }
}
