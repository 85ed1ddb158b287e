/*
 * Keeps the structure outline's toolbar buttons, selection and host tab in step with the project
 * tree. Setting selectedRow recomputes which move, add and delete buttons are enabled, based on
 * where the item sits among sections, subsections, tasks and snippets. isSelectedRowValid searches
 * the project to confirm the item still exists and clears the selection when it does not. When the
 * control is hosted in a SnippetsTabControl, found by walking up the logical tree, selection
 * changes and focus requests are passed on to that tab. this_Loaded sets inSnippetsTab and
 * inReviewTab, and later handlers read these flags to hide or retitle parts of the UI.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for OrganiseStructureControl.xaml
    /// </summary>
    public partial class OrganiseStructureControl : UserControl
    {

        /// <summary>
        /// Confirms that the current selection is still in ProjectProperty by searching two levels,
        /// top-level Sections and their ChildSections, plus the tasks and snippets they hold. If
        /// nothing matches, it clears the selection through the selectedRow setter, so every menu
        /// button ends up disabled as a side effect.
        /// </summary>
        private bool isSelectedRowValid()
        {
            // No selection counts as invalid, and this early return skips the clearing step at the
            // end.
            if (selectedRow == null)
            {
                return false;
            }

            // The kind of item is found by checking whether its ToString() text contains the model
            // name; the same test is used throughout this class.
            if (selectedRow.ToString().Contains("SectionModel"))
            {
                // Go through sections and subsections in project.
                foreach (SectionModel section in ProjectProperty.Sections)
                {
                    // Matching uses == against the selected object cast to the model type, so only
                    // an item found in the current tree counts, not merely one of the right type.
                    if (section==(selectedRow as SectionModel))
                    {
                        return true;
                    }
                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        if (subsection == (selectedRow as SectionModel))
                        {
                            return true;
                        }
                    }
                }
            }
            // A task can sit directly under a top-level section or under one of its subsections,
            // so both levels are scanned.
            if (selectedRow.ToString().Contains("TaskModel"))
            {
                // Go through tasks in sections and subsections in project.
                foreach (SectionModel section in ProjectProperty.Sections)
                {
                    foreach (TaskModel task in section.Tasks)
                    {
                        if (task == (selectedRow as TaskModel))
                        {
                            return true;
                        }
                    }
                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        foreach (TaskModel task in subsection.Tasks)
                        {
                            if (task == (selectedRow as TaskModel))
                            {
                                return true;
                            }
                        }

                    }
                }
            }
            // A snippet can hang off a section, a subsection, or a task under either of them,
            // which gives the four nested loops below.
            if (selectedRow.ToString().Contains("SnippetModel"))
            {
                // Go through snippets in sections, subsections, and tasks in project.
                foreach (SectionModel section in ProjectProperty.Sections)
                {
                    foreach (SnippetModel snippet in section.Snippets)
                    {
                        if (snippet == (selectedRow as SnippetModel))
                        {
                            return true;
                        }
                    }
                    foreach (TaskModel task in section.Tasks)
                    {
                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            if (snippet == (selectedRow as SnippetModel))
                            {
                                return true;
                            }
                        }
                    }

                    foreach (SectionModel subsection in section.ChildSections)
                    {
                        foreach (SnippetModel snippet in subsection.Snippets)
                        {
                            if (snippet == (selectedRow as SnippetModel))
                            {
                                return true;
                            }
                        }
                        foreach (TaskModel task in subsection.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                if (snippet == (selectedRow as SnippetModel))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Item that used to be selected doesnt exist anymore
            selectedRow = null;
            // Also reached when the selection is none of the three model kinds.
            return false;
        }

        /// <summary>
        /// Wrapper around SelectedRow whose setter always refreshes the menu buttons, so any
        /// assignment, including the null assignment in isSelectedRowValid, updates the toolbar at
        /// once.
        /// </summary>
        public object selectedRow
        {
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
        /// Starts from an all-disabled toolbar and enables buttons by the kind of selection:
        /// sections get Move Right but not Move Left, subsections get everything, tasks get Move
        /// Left but not Move Right, and snippets get neither. Edge positions then turn off Move Up
        /// or Move Down again. With no selection every button stays disabled.
        /// </summary>
        public void setAvaliableMenuButtons()
        {
            disableAllMenuButtons();

            if (selectedRow!=null)
            {
                // Top-level sections and subsections share SectionModel, so membership in
                // ProjectProperty.Sections decides which one this is.
                if (selectedRow.ToString().Contains("SectionModel"))
                {
                    SectionModel section = (selectedRow as SectionModel);
                    if (ProjectProperty.Sections.Contains(section))
                    {
                        // We have chosen a section.
                        enableButton(MoveUpButton);
                        enableButton(MoveDownButton);
                        enableButton(MoveRightButton);
                        enableButton(AddSectionButton);
                        enableButton(AddSubsectionButton);
                        enableButton(AddTaskButton);
                        enableButton(AddSnippetButton);
                        enableButton(DeleteRowButton);
                        // Only the section at index 2 of Sections loses Move Up and Move Right
                        // here; a section at any other index keeps both.
                        if (ProjectProperty.Sections.IndexOf(section)==2)
                        {
                            // We are at the top.
                            disableButton(MoveUpButton);
                            disableButton(MoveRightButton);
                        }
                        // For example, with five sections the one at index 4 cannot move down.
                        if (ProjectProperty.Sections.IndexOf(section) == ProjectProperty.Sections.Count - 1)
                        {
                            // We are at the bottom.
                            disableButton(MoveDownButton);
                        }
                    }
                    else
                    {
                        // We have chosen a subsection.
                        enableAllMenuButtons();
                        // getParent returns an object, so the cast gives null when the parent is
                        // not a SectionModel, and the last-position check is then skipped.
                        SectionModel parentSection = (section.getParent(ProjectProperty) as SectionModel);
                        if (parentSection!=null)
                        {
                            // Move Down is disabled only when the parent is the last top-level
                            // section and this subsection is the last of its children.
                            if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1 && parentSection.ChildSections.IndexOf(section) == parentSection.ChildSections.Count-1)
                            {
                                // This subsection is the very last object in project at all level.
                                disableButton(MoveDownButton);
                            }
                        }                       
                    }
                }
                if (selectedRow.ToString().Contains("TaskModel"))
                {
                    TaskModel task = (selectedRow as TaskModel);
                    // We have chosen a task.
                    enableButton(MoveUpButton);
                    enableButton(MoveDownButton);
                    enableButton(MoveLeftButton);
                    enableButton(AddSectionButton);
                    enableButton(AddSubsectionButton);
                    enableButton(AddTaskButton);
                    enableButton(AddSnippetButton);
                    enableButton(DeleteRowButton);
                    // The parent section may be top-level or a subsection; the Sections.Contains
                    // test below tells them apart.
                    SectionModel parentSection = task.getParentSection(ProjectProperty);
                    if (parentSection != null)
                    {
                        if (ProjectProperty.Sections.Contains(parentSection))
                        {
                            // Task is under a section.
                            if (ProjectProperty.Sections.IndexOf(parentSection)==2 && parentSection.Tasks.IndexOf(task)==0)
                            {
                                // This task is the very first object in project at all level.
                                disableButton(MoveUpButton);
                            }
                            // Under a top-level section, a task is only the last item when that
                            // section has no subsections, because subsections come after the
                            // tasks.
                            if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1 && parentSection.Tasks.IndexOf(task) == parentSection.Tasks.Count - 1 && parentSection.ChildSections.Count==0)
                            {
                                // This task is the very last object in project at all level.
                                disableButton(MoveDownButton);
                            }
                        }
                        else
                        {
                            // Task is under a subsection.
                            SectionModel section = (parentSection.getParent(ProjectProperty) as SectionModel);
                            if (section != null)
                            {
                                // For a task under a subsection, three things must all be last:
                                // the grandparent among Sections, the subsection among its
                                // siblings, and the task among its tasks.
                                if (ProjectProperty.Sections.IndexOf(section) == ProjectProperty.Sections.Count - 1 && section.ChildSections.IndexOf(parentSection) == section.ChildSections.Count - 1 && parentSection.Tasks.IndexOf(task) == parentSection.Tasks.Count - 1)
                                {
                                    // This task is the very last object in project at all level.
                                    disableButton(MoveDownButton);
                                }
                            }
                        }
                    }                    
                }
                if (selectedRow.ToString().Contains("SnippetModel"))
                {
                    SnippetModel snippet = (selectedRow as SnippetModel);
                    // We have chosen a snippet.
                    enableButton(MoveUpButton);
                    enableButton(MoveDownButton);
                    enableButton(AddSectionButton);
                    enableButton(AddSubsectionButton);
                    enableButton(AddTaskButton);
                    enableButton(AddSnippetButton);
                    enableButton(DeleteRowButton);
                    // getParent may return a SectionModel or a TaskModel, and each case is handled
                    // in its own branch below.
                    object potentialParent = snippet.getParent();
                    if (potentialParent!=null)
                    {
                        if (potentialParent.ToString().Contains("SectionModel"))
                        {
                            // Snippet is under a section.
                            SectionModel parentSection = (potentialParent as SectionModel);
                            if (ProjectProperty.Sections.Contains(parentSection))
                            {
                                // Snippet is under a section.
                                if (ProjectProperty.Sections.IndexOf(parentSection) == 2 && parentSection.Snippets.IndexOf(snippet) == 0)
                                {
                                    // This snippet is the very first object in project at all level.
                                    disableButton(MoveUpButton);
                                }
                                // A snippet is last only when its top-level section is the final
                                // one and has no subsections or tasks after it, and the snippet is
                                // the final one in Snippets.
                                if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1 && parentSection.ChildSections.Count==0 && parentSection.Tasks.Count==0 && parentSection.Snippets.IndexOf(snippet) == parentSection.Snippets.Count - 1)
                                {
                                    // This snippet is the very last object in project at all level.
                                    disableButton(MoveDownButton);
                                }
                            }
                            else
                            {
                                // Snippet is under a subsection.
                                SectionModel section = (parentSection.getParent(ProjectProperty) as SectionModel);
                                if (section!=null)
                                {
                                    // Under a subsection, the snippet must be in the last
                                    // subsection of the last section, the subsection must have no
                                    // tasks, and the snippet must be its final snippet.
                                    if (ProjectProperty.Sections.IndexOf(section) == ProjectProperty.Sections.Count - 1 && section.ChildSections.IndexOf(parentSection) == section.ChildSections.Count - 1 && parentSection.Tasks.Count == 0 && parentSection.Snippets.IndexOf(snippet) == parentSection.Snippets.Count - 1)
                                    {
                                        // This snippet is the very last object in project at all level.
                                        disableButton(MoveDownButton);
                                    }
                                }                                
                            }
                        }
                        // For a snippet inside a task, the position of the task decides whether
                        // Move Down stays on.
                        if (potentialParent.ToString().Contains("TaskModel"))
                        {
                            // Snippet is under a task.
                            TaskModel task = (potentialParent as TaskModel);
                            SectionModel parentSection = task.getParentSection(ProjectProperty);
                            if (parentSection!=null)
                            {
                                // Only the task's final snippet can be the last item in the
                                // project; earlier snippets keep Move Down enabled.
                                if (task.Snippets.IndexOf(snippet) == task.Snippets.Count - 1)
                                {
                                    if (ProjectProperty.Sections.Contains(parentSection))
                                    {
                                        // Task is under a section.
                                        if (ProjectProperty.Sections.IndexOf(parentSection) == ProjectProperty.Sections.Count - 1 && parentSection.Tasks.IndexOf(task) == parentSection.Tasks.Count - 1 && parentSection.ChildSections.Count == 0)
                                        {
                                            // This task is the very last object in project at all level.
                                            disableButton(MoveDownButton);
                                            // Leaves the method at once; nothing after this block
                                            // would change the buttons in this case.
                                            return;
                                        }

                                    }
                                    else
                                    {
                                        // Task is under a subsection.
                                        SectionModel section = (parentSection.getParent(ProjectProperty) as SectionModel);
                                        if (section != null)
                                        {
                                            // Repeats the snippet-is-last test already passed at
                                            // the outer check, together with the task, subsection
                                            // and section all being last at their own levels.
                                            if (ProjectProperty.Sections.IndexOf(section) == ProjectProperty.Sections.Count - 1 && section.ChildSections.IndexOf(parentSection) == section.ChildSections.Count - 1 && parentSection.Tasks.IndexOf(task) == parentSection.Tasks.Count - 1 && task.Snippets.IndexOf(snippet) == task.Snippets.Count-1)
                                            {
                                                // This task is the very last object in project at all level.
                                                disableButton(MoveDownButton);
                                            }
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
        /// Resets all nine toolbar Borders; setAvaliableMenuButtons calls this first so buttons
        /// from an earlier selection do not stay on.
        /// </summary>
        private void disableAllMenuButtons()
        {
            disableButton(MoveUpButton);
            disableButton(MoveDownButton);
            disableButton(MoveLeftButton);
            disableButton(MoveRightButton);
            disableButton(AddSectionButton);
            disableButton(AddSubsectionButton);
            disableButton(AddTaskButton);
            disableButton(AddSnippetButton);
            disableButton(DeleteRowButton);
        }

        /// <summary>
        /// Used for subsections, the only selection kind that may use every toolbar action.
        /// </summary>
        private void enableAllMenuButtons()
        {
            enableButton(MoveUpButton);
            enableButton(MoveDownButton);
            enableButton(MoveLeftButton);
            enableButton(MoveRightButton);
            enableButton(AddSectionButton);
            enableButton(AddSubsectionButton);
            enableButton(AddTaskButton);
            enableButton(AddSnippetButton);
            enableButton(DeleteRowButton);
        }

        /// <summary>
        /// The toolbar buttons are Borders, so disabling sets IsEnabled and swaps the background to
        /// the ButtonDisabled_Background application resource.
        /// </summary>
        private void disableButton(Border border)
        {
            border.IsEnabled = false;
            border.Background = (SolidColorBrush)Application.Current.Resources["ButtonDisabled_Background"];
            // A new drop shadow is built on every call; only its color differs from the one in
            // enableButton.
            border.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            // The margin is the same as in enableButton, so toggling a button does not shift the
            // layout.
            border.Margin = new Thickness(0, 5, 5, 5);
        }

        /// <summary>
        /// Mirror of disableButton, using the ButtonSecondaryBase_Background resource and a
        /// different shadow color.
        /// </summary>
        private void enableButton(Border border)
        {
            border.IsEnabled = true;            
            border.Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryBase_Background"];
            border.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#172B4D"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            border.Margin = new Thickness(0, 5, 5, 5);
        }

        /// <summary>
        /// Works only in the snippets tab and only while the selection is still valid. It resolves
        /// the section whose snippets should be shown: the section itself for a section, the parent
        /// section for a task, and the section or the task's section for a snippet. It then asks
        /// the host SnippetsTabControl to show that source.
        /// </summary>
        public void updateSnippetPanel()
        {
            if(inSnippetsTab && isSelectedRowValid())
            {
                // Act when on Snippets_StructureRow
                // Show Snippets for SelectedRow.
                // Find SnippetsTabControl.
                DependencyObject thisNode = LogicalTreeHelper.GetParent(this);
                // Climbs the logical tree until it reaches an element whose ToString() contains
                // the SnippetsTabControl type name; it stops at null when the control has no such
                // ancestor.
                while (thisNode != null && !thisNode.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                {
                    thisNode = LogicalTreeHelper.GetParent(thisNode);
                }
                if (thisNode != null)
                {
                    var snippetsTab = thisNode as SnippetsTabControl;
                    // We have reached SnippetsTabControl, proceed to update its snippetscontrol...

                    // if selectedRow is a Section, get it and its parent if any.
                    if (selectedRow.ToString().Contains("SectionModel"))
                    {
                        // Get selected section and its parent
                        ObservableCollection<SectionModel> clickedSection = new ObservableCollection<SectionModel>();
                        // Top-level section and subsection both end up as the single entry of
                        // clickedSection.
                        if (ProjectProperty.Sections.Contains(selectedRow as SectionModel))
                        {
                            // This is a Section.
                            clickedSection.Add(selectedRow as SectionModel);
                        }
                        else
                        {
                            // This is a subsection.
                            clickedSection.Add(selectedRow as SectionModel);
                        }

                        // Compare our currently selected Row SourceSection with the new selectedRow's parents SourceSection.
                        if (snippetsTab.tableSnippetControl.SourceSection != null && snippetsTab.tableSnippetControl.SourceSection.Count>0 && snippetsTab.tableSnippetControl.SourceSection[0] != clickedSection[0])
                        { 
                            // Deselect row and formatting.
                            snippetsTab.updateSelectedSnippet(null,false);
                        }
                                               
                        // Passes both the selected item and the section that owns it.
                        snippetsTab.updateSnippetsSource(selectedRow, clickedSection);
                    }
                    if (selectedRow.ToString().Contains("TaskModel"))
                    {
                        ObservableCollection<SectionModel> clickedSection = new ObservableCollection<SectionModel>();
                        // Get selected tasks parent and check whether thats a section or a subsection.
                        SectionModel parentSection = (selectedRow as TaskModel).getParentSection(ProjectProperty);
                        // Either way the task's parent section becomes the single entry of
                        // clickedSection.
                        if (ProjectProperty.Sections.Contains(parentSection))
                        {
                            // Parent is a Section.
                            clickedSection.Add(parentSection);
                        }
                        else
                        {
                            // This is a subsection.
                            clickedSection.Add(parentSection);
                        }
                        // Compare our currently selected Row SourceSection with the new selectedRow's parents SourceSection.
                        if (snippetsTab.tableSnippetControl.SourceSection != null && snippetsTab.tableSnippetControl.SourceSection.Count > 0 && snippetsTab.tableSnippetControl.SourceSection[0] != clickedSection[0])
                        {
                            // Deselect row and formatting.
                            snippetsTab.updateSelectedSnippet(null, false);
                        }
                        
                        snippetsTab.updateSnippetsSource(selectedRow, clickedSection);
                    }
                    if (selectedRow.ToString().Contains("SnippetModel"))
                    {
                        // Get selected snippets parent and check whether thats a section, a subsection or a task.
                        ObservableCollection<SectionModel> clickedSection = new ObservableCollection<SectionModel>();
                        object snippetsParent = (selectedRow as SnippetModel).getParent();
                        // A snippet's parent is a section, a subsection or a task; a task is
                        // resolved to the section that holds it.
                        if (snippetsParent.ToString().Contains("SectionModel"))
                        {
                            if (ProjectProperty.Sections.Contains(snippetsParent as SectionModel))
                            {
                                // This is a section.
                                clickedSection.Add(snippetsParent as SectionModel);
                            }
                            else
                            {
                                // This is a subsection.
                                clickedSection.Add(snippetsParent as SectionModel);
                            }
                        }
                        if (snippetsParent.ToString().Contains("TaskModel"))
                        {
                            // Check SourceSection of task.
                            SectionModel parentSection = (snippetsParent as TaskModel).getParentSection(ProjectProperty);
                            if (ProjectProperty.Sections.Contains(parentSection))
                            {
                                // Parent is a Section.
                                clickedSection.Add(parentSection);
                            }
                            else
                            {
                                // This is a subsection.
                                clickedSection.Add(parentSection);
                            }
                        }
                        
                        // Unlike the section and task branches, the snippet branch does not
                        // deselect first; it selects the chosen snippet in the tab right after
                        // loading its source.
                        snippetsTab.updateSnippetsSource(selectedRow, clickedSection);                        
                        snippetsTab.updateSelectedSnippet(selectedRow as SnippetModel, false);
                    }
                }
            }
        }

        
        /// <summary>
        /// Records where this control is hosted by checking the Name of its logical parent: a name
        /// containing Snippets_StructurePanel marks the snippets tab, and one containing
        /// NavigationGrid marks the review tab. Other handlers read these flags.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            if ((LogicalTreeHelper.GetParent(this) as FrameworkElement).Name.Contains("Snippets_StructurePanel"))
            {
                inSnippetsTab = true;
            }
            if ((LogicalTreeHelper.GetParent(this) as FrameworkElement).Name.Contains("NavigationGrid"))
            {
                inReviewTab = true;
            }
        }

        /// <summary>
        /// Sets the header TextBox per host; in the snippets tab it is hidden entirely, and the
        /// snippets check is made before the review check.
        /// </summary>
        private void setHeaderContents(object sender, RoutedEventArgs e)
        {
            if (inSnippetsTab)
            {
                // SnippetsTab
                (sender as TextBox).Visibility = Visibility.Collapsed;
            }
            else if (inReviewTab)
            {
                (sender as TextBox).Text = "Structure with Snippets";
            }
            else
            {
                // StructureTab
                (sender as TextBox).Text = "Outline your structure";
            }
        }

        /// <summary>
        /// Passes the focus request on to the host SnippetsTabControl; outside the snippets tab, or
        /// with no such ancestor, it does nothing.
        /// </summary>
        public void moveFocusToRewordingAndCiting()
        {
            if (inSnippetsTab)
            {
                // Find SnippetsTabControl.
                DependencyObject thisNode = LogicalTreeHelper.GetParent(this);
                while (thisNode != null && !thisNode.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                {
                    thisNode = LogicalTreeHelper.GetParent(thisNode);
                }
                if (thisNode != null)
                {
                    // We have reached SnippetsTabControl, proceed to update its snippetscontrol...
                    var snippetsTab = thisNode as SnippetsTabControl;
                    snippetsTab.moveFocusToRewordingAndCiting();
                }
            }
        }
        /// <summary>
        /// Same ancestor search as moveFocusToRewordingAndCiting, but moves focus to the snippet
        /// contents instead.
        /// </summary>
        public void moveFocusToSnippetContents()
        {
            if (inSnippetsTab)
            {
                // Find SnippetsTabControl.
                DependencyObject thisNode = LogicalTreeHelper.GetParent(this);
                while (thisNode != null && !thisNode.ToString().Contains("WritingHelper.Views.SnippetsTabControl"))
                {
                    thisNode = LogicalTreeHelper.GetParent(thisNode);
                }
                if (thisNode != null)
                {
                    // We have reached SnippetsTabControl, proceed to update its snippetscontrol...
                    var snippetsTab = thisNode as SnippetsTabControl;
                    snippetsTab.moveFocusToSnippetContents();
                }
            }
        }
        /// <summary>
        /// ToolTipService.ShowDuration is in milliseconds, so 120000 keeps the tooltip open for two
        /// minutes.
        /// </summary>
        private void ToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000);
        }        

        /// <summary>
        /// Returns false only when the user answers No. Only the section at index 2 of Sections
        /// that holds any subsections, tasks or snippets triggers the prompt; every other section
        /// returns true without asking.
        /// </summary>
        private bool confirmSectionRemoval(SectionModel sourceSection)
        {
            if (sourceSection.ChildSections.Count > 0 || sourceSection.Tasks.Count > 0 || sourceSection.Snippets.Count > 0)
            {
                if (ProjectProperty.Sections.Contains(sourceSection) && ProjectProperty.Sections.IndexOf(sourceSection) == 2)
                {
                    // The message counts each kind of content, for example a section with 2
                    // subsections, 3 tasks and 0 snippets lists those three numbers.
                    if(MessageBox.Show(
                        "Removing this section will cause:\n\n" +
                        "• " + sourceSection.ChildSections.Count.ToString() + " Subsections to be orphaned.\n" +
                        "• " + sourceSection.Tasks.Count.ToString() + " Tasks to be orphaned.\n" +
                        "• " + sourceSection.Snippets.Count.ToString() + " Snippets will be moved into 'Unsorted'.\n\n" +
                        "Are you sure you want to remove this section?",
                        "",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Warning
                        ) == MessageBoxResult.No)
                    {
                        return false;
                    }

                    // Confirmed
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the metadata window for the clicked snippet's source, taken from the element's
        /// DataContext; custom snippets, non-snippet contexts and snippets without a source are
        /// ignored.
        /// </summary>
        private void metaDataCompleteIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SnippetModel snippetInfo = (sender as FrameworkElement).DataContext as SnippetModel;
            if (snippetInfo != null && snippetInfo.IsCustom == false)
            {
                SourceModel sourceInfo = snippetInfo.GetSource();
                if (sourceInfo != null)
                {
                    SourceCreation.MetaDataWindow metaDataWindow = new SourceCreation.MetaDataWindow(sourceInfo);
                    // Owned by the main window and opened with ShowDialog, so the rest of the UI
                    // is blocked until it closes.
                    metaDataWindow.Owner = Globals.MainWindow;
                    metaDataWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// LayoutUpdated can fire often, so row highlighting is only reapplied in the snippets tab
        /// and only while droppedRow is set.
        /// </summary>
        private void this_LayoutUpdated(object sender, EventArgs e)
        {
            if (inSnippetsTab)
            {
                if (droppedRow!=null)
                {
                    updateRowHighlighting();
                }
            }
        }

        /// <summary>
        /// Snippet action buttons appear only in the snippets and review tabs; elsewhere they are
        /// collapsed. Each one also gets the two-minute tooltip.
        /// </summary>
        private void snippetAction_Loaded(object sender, RoutedEventArgs e)
        {
            if (!inSnippetsTab && !inReviewTab)
            {
                // If we are not in snippettab, hide the snippet menu buttons for all snippets.
                (sender as FrameworkElement).Visibility = Visibility.Collapsed;
            }
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000);
        }

        /// <summary>
        /// Each row reapplies the selection highlight as it loads, so rows created after the
        /// selection was made still show it.
        /// </summary>
        private void Row_Loaded(object sender, RoutedEventArgs e)
        {
            highlightSelectedRow();
        }

        /// <summary>
        /// Puts the caret in the text box of the selected section, subsection or task row so it can
        /// be edited. Snippets have no text box lookup here and are left as they are.
        /// </summary>
        public void focusSelectedRowText()
        {
            if (isSelectedRowValid())
            {
                TextBox selectedTextBox = null;

                // Get the row again in code behind by searching via the dependancy children.
                FrameworkElement row = getRow(selectedRow);
                // The row must have visual children, because the lookup below walks Border,
                // StackPanel, the bordered child at an index, its StackPanel, and then the first
                // child as a TextBox.
                if (row != null && VisualTreeHelper.GetChildrenCount(row) > 0)
                {
                    if (selectedRow.ToString().Contains("SectionModel"))
                    {
                        // The text box sits in the bordered child at index 1 for a top-level
                        // section and at index 2 for a subsection.
                        int borderIndex = 1;
                        if (ProjectProperty.Sections.Contains(selectedRow as SectionModel))
                        {
                            // A section keeps its textbox in the first bordered child.
                            borderIndex = 1;
                        }
                        else
                        {
                            // This is a subsection.
                            borderIndex = 2;
                        }
                        selectedTextBox = ((VisualTreeHelper.GetChild(((row as Border).Child as StackPanel), borderIndex) as Border)
                                         .Child as StackPanel)
                                         .Children[0] as TextBox;
                    }
                    if (selectedRow.ToString().Contains("TaskModel"))
                    {
                        // Task rows keep their text box in the bordered child at index 2, the same
                        // place as subsections.
                        selectedTextBox =((VisualTreeHelper.GetChild(((row as Border).Child as StackPanel), 2) as Border)
                                         .Child as StackPanel)
                                         .Children[0] as TextBox;
                    }                    
                }

                // Only a box that is not yet focusable is changed; a box that is already focusable
                // is left as it is and not refocused.
                if (selectedTextBox!=null && selectedTextBox.Focusable==false)
                {
                    // Focus selectedRow's textbox.
                    selectedTextBox.Focusable = true;
                    selectedTextBox.Focus();
                    // clickedTextBox records the box now being edited.
                    clickedTextBox = selectedTextBox;
                    selectedTextBox.CaretBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("Black");
                    // Selecting all text lets typing replace the whole title right away.
                    selectedTextBox.SelectAll();
                }
            }            
        }

        /// <summary>
        /// Removes the row menu adorners when the pointer leaves the control, so hover menus do not
        /// stay on screen.
        /// </summary>
        private void this_MouseLeave(object sender, MouseEventArgs e)
        {
            removeRowAdorners("rowMenuAdorner");
        }
    }
}
