/*
 * Hosts the snippet list, the structure panel and the snippet editor, and keeps them in step.
 * Selecting a snippet feeds the editor and, through checkSelectedSnippet and updateSnippetsSource,
 * decides which top-level section the snippet list shows. Dragging a row off either panel moves
 * its ghost adorner to the parentGrid adorner layer, records that layer, and keeps the row in
 * draggedSnippet so the other panel's DragOver handler can adopt it. DragOver moves the ghost with
 * the mouse, and a Drop on the control or its grid resets both panels and clears the recorded
 * adorners. Two tab buttons switch the side bar between the unsorted snippets list and the editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for SnippetsTabControl.xaml
    /// </summary>
    public partial class SnippetsTabControl : UserControl
    {
        /// <summary>
        /// Shared by every button that uses button_MouseEnter and button_MouseLeave, so these hold
        /// only the brush and effect of the last button entered.
        /// </summary>
        private Brush prevColour;
        private Effect prevEffect;
        /// <summary>
        /// Ghost adorners taken over from the snippet table or the structure panel once a drag
        /// leaves them; both share dragSnippetAdorner_Layer, which is the parentGrid layer after
        /// the hand-over.
        /// </summary>
        private rowSnippet_GhostAdorner dragSnippetAdorner;
        private row_GhostAdorner dragSnippetAdorner_Structure;
        private AdornerLayer dragSnippetAdorner_Layer;
        /// <summary>
        /// Row being dragged across panels, set on DragLeave and cleared on Drop; while it is set,
        /// each panel's DragOver handler hands it to that panel as its draggedRow.
        /// </summary>
        private FrameworkElement draggedSnippet;
        /// <summary>
        /// Paired lists filled on each hand-over to the parentGrid layer; removeRowAdorners checks
        /// every layer against every item and then replaces both lists.
        /// </summary>
        private List<AdornerLayer> AdornerLayers_Rows = new List<AdornerLayer>();
        private List<FrameworkElement> AdornedItems_Rows = new List<FrameworkElement>();

        /// <summary>
        /// Last snippet passed to updateSelectedSnippet; checkSelectedSnippet and updateEditor read
        /// it to fill the editor.
        /// </summary>
        public SnippetModel selectedSnippet;
        private bool expanded;

        public SnippetsTabControl()
        {
            InitializeComponent();
            // The side bar shows one tab at a time, starting with the unsorted snippets.
            SwitchToUnsortedSnippetsTab();
        }

        public void setSelectedStructureToNull()
        {
            // Update tableStructureControl to ensure that nothing is selected on the structure panel, used when clicking a snippet in the unsorted snippets panel
            tableStructureControl.selectedRow = null;
            tableStructureControl.droppedRow = null;
            tableStructureControl.removeHighlighting();
            tableStructureControl.setAvaliableMenuButtons();
        }
        /// <summary>
        /// Points the snippet table at section[0] only when it is one of the first two top-level
        /// project sections. A section that is already a child of the table's current first section
        /// leaves the table unchanged: with the table showing Sections[0] and a subsection of
        /// Sections[0] passed in, update is false and nothing happens. parent only selects the
        /// empty-list message.
        /// </summary>
        public void updateSnippetsSource(object parent, ObservableCollection<SectionModel> section)
        {

            bool update = true;
            if (tableSnippetControl.SourceSection != null && tableSnippetControl.SourceSection[0] != null &&  section != null && section[0] != null)
            {
                update = !tableSnippetControl.SourceSection[0].ChildSections.Contains(section[0]);
            }
            if (update)
            {
                // Any other section, such as a subsection outside the current source, returns
                // without touching the table.
                if (section[0] != Globals.ProjectData.Sections[0] && section[0] != Globals.ProjectData.Sections[1])
                {
                    return;
                }
                tableSnippetControl.SourceSection = section;
                tableSnippetControl.updateSource();

                // parent's kind is read from its ToString() text; a section found in
                // ProjectData.Sections counts as a Section and any other section as a Subsection.
                if (parent.ToString().Contains("SectionModel") && Globals.ProjectData.Sections.Contains((parent as SectionModel)))
                {
                    tableSnippetControl.NoSnippetsText.Text = "You have no snippets in this Section";
                }

                if (parent.ToString().Contains("SectionModel") && !Globals.ProjectData.Sections.Contains((parent as SectionModel)))
                {
                    tableSnippetControl.NoSnippetsText.Text = "You have no snippets in this Subsection";
                }

                if (parent.ToString().Contains("TaskModel"))
                {
                    tableSnippetControl.NoSnippetsText.Text = "You have no snippets in this Task";
                }
            }
        }

        /// <summary>
        /// Stores the snippet on this control and as both the selected and the dropped row of the
        /// snippet table, then loads it into the editor, switching tabs only when asked.
        /// </summary>
        public void updateSelectedSnippet(SnippetModel selectedSnippet, bool switchToSnippetEditorTab)
        {
            tableSnippetControl.selectedSnippet = selectedSnippet;
            tableSnippetControl.droppedRow = selectedSnippet;
            this.selectedSnippet = selectedSnippet;
            if (switchToSnippetEditorTab == true)
            {
                updateEditor(true);
            }
            else
            {
                updateEditor(false);
            }
        }

        public void removeStructurePanelHighlighting()
        {
            tableStructureControl.removeHighlighting();
        }

        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Applies the mouse-over brush, storing the previous brush and effect to revert to on mouse leave
            prevColour = (sender as Border).Background;
            prevEffect = (sender as Border).Effect;
            (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonMouseOver"];
        }

        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores previous Brush when mouse leaves button
            if (prevColour != null)
            {
                (sender as Border).Background = prevColour;
            }

            if (prevEffect != null)
            {
                (sender as Border).Effect = prevEffect;
            }
        }

        public void removeRowAdorners(string adornerName)
        {
            // Removes adorner if user clicks off structure panel and release mouse button without dropping, passes through adorner name as table structure comes under snippet panel and would
            // remove both adorners
            foreach (AdornerLayer adornerLayer in AdornerLayers_Rows)
            {

                foreach (FrameworkElement AdornedItem in AdornedItems_Rows)
                {

                    // GetAdorners returns null when the item has no adorners on that layer, hence
                    // the check.
                    Adorner[] Adorners = adornerLayer.GetAdorners(AdornedItem);
                    if (Adorners != null)
                    {
                        foreach (Adorner currentAdorner in Adorners)
                        {
                            // An empty name removes every adorner found; otherwise only adorners
                            // whose Name matches are removed.
                            if (adornerName == "")
                            {
                                adornerLayer.Remove(currentAdorner);
                            }
                            else
                            {

                                if (currentAdorner.Name == adornerName)
                                {
                                    adornerLayer.Remove(currentAdorner);
                                }
                            }
                        }
                    }
                    // The ghost adorners are removed inside the loops, so this runs only when a
                    // DragLeave hand-over recorded at least one layer and item; each ghost's
                    // fields are nulled, so later passes skip it.
                    if (adornerName == "rowGhostAdorner" || adornerName == "")
                    {
                        if (dragSnippetAdorner != null && dragSnippetAdorner_Layer != null)
                        {
                            dragSnippetAdorner_Layer.Remove(dragSnippetAdorner);
                            dragSnippetAdorner = null;
                            dragSnippetAdorner_Layer = null;
                        }
                    }

                    if (adornerName == "rowGhostAdorner" || adornerName == "")
                    {
                        if (dragSnippetAdorner_Structure != null && dragSnippetAdorner_Layer != null)
                        {
                            dragSnippetAdorner_Layer.Remove(dragSnippetAdorner_Structure);
                            dragSnippetAdorner_Structure = null;
                            dragSnippetAdorner_Layer = null;
                        }
                    }
                }
            }

            // Fresh lists, so the next drag starts with no recorded layers.
            AdornerLayers_Rows = new List<AdornerLayer>();
            AdornedItems_Rows = new List<FrameworkElement>();

        }

        /// <summary>
        /// Ends any drag on this control. draggedSnippet is cleared first so the panels' DragOver
        /// handlers stop re-adopting the row. Each panel then resets its target row, removes its
        /// own adorners, re-runs handleKeys and forgets its dragged row, and the ghosts moved to
        /// parentGrid are removed last.
        /// </summary>
        private void this_Drop(object sender, DragEventArgs e)
        {
            draggedSnippet = null;
            tableSnippetControl.resetRow(tableSnippetControl.targetRowRelativePosition);

            tableSnippetControl.removeRowAdorners("");
            tableSnippetControl.handleKeys();
            tableSnippetControl.draggedRow = null;

            tableStructureControl.resetRow(tableStructureControl.targetRowRelativePosition);

            tableStructureControl.removeRowAdorners("");
            tableStructureControl.handleKeys();
            tableStructureControl.draggedRow = null;

            removeRowAdorners("");
        }

        /// <summary>
        /// Same clean-up as this_Drop, for drops on parentGrid.
        /// </summary>
        private void parentGrid_Drop(object sender, DragEventArgs e)
        {
            draggedSnippet = null;
            tableSnippetControl.resetRow(tableSnippetControl.targetRowRelativePosition);

            tableSnippetControl.removeRowAdorners("");
            tableSnippetControl.handleKeys();
            tableSnippetControl.draggedRow = null;

            tableStructureControl.resetRow(tableStructureControl.targetRowRelativePosition);
         
            tableStructureControl.removeRowAdorners("");
            tableStructureControl.handleKeys();
            tableStructureControl.draggedRow = null;

            removeRowAdorners("");
        }

        /// <summary>
        /// Moves whichever ghost is held with the mouse; each ghost's position is measured against
        /// the parentGrid of the panel it came from, and both panels' handleKeys run on every move.
        /// </summary>
        private void this_DragOver(object sender, DragEventArgs e)
        {
            if (dragSnippetAdorner != null)
            {
                tableSnippetControl.handleKeys();
                tableStructureControl.handleKeys();

                Point p = e.GetPosition(tableSnippetControl.parentGrid);
                dragSnippetAdorner.updateMousePosition(p);
            }

            if (dragSnippetAdorner_Structure != null)
            {
              
                tableStructureControl.handleKeys();
                tableSnippetControl.handleKeys();

                Point p = e.GetPosition(tableStructureControl.parentGrid);
                dragSnippetAdorner_Structure.updateMousePosition(p);
            }
        }

        private void tableSnippetControl_DragLeave(object sender, DragEventArgs e)
        {
            // Pass dragged snippet and snippetGhostAdorner to parentGrid adorner layer to allow dragging off snippets panel
            if (tableSnippetControl.draggedRow != null)
            {
                // draggedSnippet keeps its earlier value when the table has no dragged row, but
                // the adorner fields are overwritten either way.
                draggedSnippet = tableSnippetControl.draggedRow;
            }
            
            dragSnippetAdorner = tableSnippetControl.dragRowAdorner;
            dragSnippetAdorner_Layer = tableSnippetControl.dragRowAdorner_Layer;

            if (dragSnippetAdorner != null)
            {
                // The ghost is removed from the table's layer before it is added to the parentGrid
                // layer, and that layer is recorded so removeRowAdorners can find it later.
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(parentGrid);
                dragSnippetAdorner_Layer.Remove(dragSnippetAdorner);
                adornerLayer.Add(dragSnippetAdorner);
                dragSnippetAdorner_Layer = adornerLayer;
                AdornerLayers_Rows.Add(dragSnippetAdorner_Layer);
                AdornedItems_Rows.Add(parentGrid);
            }
        }

        /// <summary>
        /// While a row carried over from another panel is above the structure panel, it becomes
        /// that panel's draggedRow, and updateScrollbar gets the mouse position within the panel's
        /// parentGrid.
        /// </summary>
        private void tableStructureControl_DragOver(object sender, DragEventArgs e)
        {
            if (draggedSnippet != null)
            {
                tableStructureControl.draggedRow = draggedSnippet;
                tableStructureControl.handleKeys();
                var mouseCoordinates = e.GetPosition(tableStructureControl.parentGrid);
                tableStructureControl.updateScrollbar(mouseCoordinates);
            }
        }
        
        private void tableStructureControl_DragLeave(object sender, DragEventArgs e)
        {
            // Pass dragged snippetGhostAdorner to parentGrid adorner layer to allow dragging off structure panel
            if (tableStructureControl.draggedRow != null && tableStructureControl.draggedRow.DataContext.ToString().Contains("SnippetModel"))
            {
                // Reached only for rows whose data context text contains SnippetModel; section or
                // task rows dragged off the structure panel are not carried over.
                draggedSnippet = tableStructureControl.draggedRow;
                dragSnippetAdorner_Structure = tableStructureControl.dragRowAdorner;
                dragSnippetAdorner_Layer = tableStructureControl.dragRowAdorner_Layer;

                if (dragSnippetAdorner_Structure != null)
                {
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(parentGrid);
                    dragSnippetAdorner_Layer.Remove(dragSnippetAdorner_Structure);
                    adornerLayer.Add(dragSnippetAdorner_Structure);

                    dragSnippetAdorner_Layer = adornerLayer;
                    AdornerLayers_Rows.Add(dragSnippetAdorner_Layer);
                    AdornedItems_Rows.Add(parentGrid);
                }
            }
        }

        /// <summary>
        /// Mirror of tableStructureControl_DragOver for a row brought back over the snippet table.
        /// </summary>
        private void tableSnippetControl_DragOver(object sender, DragEventArgs e)
        {
            if (draggedSnippet != null)
            {
                tableSnippetControl.draggedRow = draggedSnippet;
                tableSnippetControl.handleKeys();
                var mouseCoordinates = e.GetPosition(tableSnippetControl.parentGrid);
                tableSnippetControl.updateScrollbar(mouseCoordinates);
            }
        }

        /// <summary>
        /// Handled is left false so the mouse-down keeps routing to other handlers.
        /// </summary>
        private void parentGrid_MouseDown(object sender, MouseButtonEventArgs e) { e.Handled = false; }

        private void this_MouseDown(object sender, MouseButtonEventArgs e) {e.Handled = false; }
        
        /// <summary>
        /// Marks the given data context as both the dropped and the selected row of the structure
        /// panel and refreshes its highlighting.
        /// </summary>
        public void updateStructureHighlighting(object datacontext)
        {
            tableStructureControl.droppedRow = datacontext;
            tableStructureControl.updateRowHighlighting(true);
            tableStructureControl.selectedRow = datacontext;
            tableStructureControl.highlightSelectedRow();
        }
        private void Snippets_tableStructureControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Decides what the editor shows. It shows nothing when the selected snippet has no parent,
        /// or when its parent is the second top-level section while the snippet table shows another
        /// section; otherwise it shows the selected snippet. A snippet under a task gives a null
        /// SectionModel cast, which never equals Sections[1], so it is shown.
        /// </summary>
        public void checkSelectedSnippet()
        {
            if (selectedSnippet != null && selectedSnippet.getParent() != null)
            {


                SectionModel parent = selectedSnippet.getParent() as SectionModel;
                if (Globals.ProjectData.Sections[1] == parent && tableSnippetControl.SourceSection[0] != parent)
                {
                    SnippetEditor.SourceSnippet = null;

                }
                else
                {
                    SnippetEditor.SourceSnippet = selectedSnippet;
                }
            }
            else
            {
                SnippetEditor.SourceSnippet = null;
            }

            //To update the ebb and flow of the sections and not get the structure panel and sections out of whack.
            SnippetModel editorSnippet = SnippetEditor.SourceSnippet;
            // The editor snippet's section is found directly or through the task's
            // getParentSection, then wrapped in a one-item collection for updateSnippetsSource,
            // which may switch the snippet table to that section.
            if (editorSnippet != null)
            {
                object parent = editorSnippet.getParent();
                SectionModel section = null;
                if (parent.ToString().Contains("SectionModel"))
                {
                    section = parent as SectionModel;
                }
                if (parent.ToString().Contains("TaskModel"))
                {
                    section = (parent as TaskModel).getParentSection();
                }
                
                ObservableCollection<SectionModel> sectionModel = new ObservableCollection<SectionModel>();
                sectionModel.Add(section);
               
                updateSnippetsSource(section, sectionModel);
            }

            

            SnippetEditor.updateDataContext();
        }
        /// <summary>
        /// Switches tabs first when asked, then always loads selectedSnippet into the editor, even
        /// when it is null.
        /// </summary>
        public void updateEditor(bool switchToEditorTab)
        {

           

            if (switchToEditorTab == true)
            {
                SwitchToSnippetEditorTab();
            }

            SnippetEditor.SourceSnippet = selectedSnippet;
            SnippetEditor.updateDataContext();

        }

        public void moveFocusToRewordingAndCiting()
        {
            SnippetEditor.HighlightRewordingAndCiting();
        }

        public void moveFocusToSnippetContents()
        {
            SnippetEditor.FocusContents();
        }

        private void parentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
          
        }

        private void UnsortedSnippetsBtn_OnClick(object sender, RoutedEventArgs e)
        {
            SwitchToUnsortedSnippetsTab();
        }

        private void SnippetEditorBtn_OnClick(object sender, RoutedEventArgs e)
        {
            SwitchToSnippetEditorTab();
        }

        /// <summary>
        /// Only one tab is visible at a time: the inactive tab is collapsed, the second child of
        /// its button's StackPanel is hidden but keeps its layout space, and the button is dimmed
        /// to half opacity.
        /// </summary>
        public void SwitchToSnippetEditorTab()
        {
            // Sets the side bar visibilty to true
            sideBarStackPanel.Visibility = System.Windows.Visibility.Visible;

            // Decolerate the apperance of the unsorted snippets tab.
            this.UnsortedSnippetsTab.Visibility = System.Windows.Visibility.Collapsed;
            (this.UnsortedSnippetsBtn.Content as StackPanel).Children[1].Visibility = Visibility.Hidden;
            this.UnsortedSnippetsBtn.Opacity = 0.5;

            // Decolerate the apperance of the snippet editor tab.
            this.SnippetEditorTab.Visibility = System.Windows.Visibility.Visible;
            (this.SnippetEditorBtn.Content as StackPanel).Children[1].Visibility = Visibility.Visible;
            this.SnippetEditorBtn.Opacity = 1;       
        }

        /// <summary>
        /// Mirror of SwitchToSnippetEditorTab with the roles of the two tabs swapped.
        /// </summary>
        public void SwitchToUnsortedSnippetsTab()
        {
            // Sets the side bar visibilty to true
            sideBarStackPanel.Visibility = System.Windows.Visibility.Visible;

            // Decolerate the apperance of the unsorted snippets tab.
            this.UnsortedSnippetsTab.Visibility = System.Windows.Visibility.Visible;
            (this.UnsortedSnippetsBtn.Content as StackPanel).Children[1].Visibility = Visibility.Visible;
            this.UnsortedSnippetsBtn.Opacity = 1;

            // Decolerate the apperance of the snippet editor tab.
            this.SnippetEditorTab.Visibility = System.Windows.Visibility.Collapsed;
            (this.SnippetEditorBtn.Content as StackPanel).Children[1].Visibility = Visibility.Hidden;
            this.SnippetEditorBtn.Opacity = 0.5;

            // The snippet table's click count starts from zero whenever the list tab is shown.
            tableSnippetControl.SnippetClickCount = 0;
        }
    }
}
