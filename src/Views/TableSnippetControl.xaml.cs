using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// The snippet list in the Snippets tab's side bar: the snippets of SourceSection[0], which
    /// SnippetsTabControl.updateSnippetsSource limits to the Unsorted (Sections[0]) and Bin
    /// (Sections[1]) sections. Its rows are dragged, copied (Ctrl) and deleted (Delete or
    /// Backspace) with the same machinery as the structure panel beside it, whose moveRow and
    /// key polling do the work.
    /// </summary>
    public partial class TableSnippetControl : UserControl
    {
        public ObservableCollection<SectionModel> SourceSection;
        public SnippetModel selectedSnippet;
        // Consecutive left clicks on the same snippet, counted as the structure panel counts them.
        public int SnippetClickCount = 0;

        // adorners being displayed: a layer and its adorned element share an index
        private List<AdornerLayer> AdornerLayers_Rows = new List<AdornerLayer>();
        private List<FrameworkElement> AdornedItems_Rows = new List<FrameworkElement>();
        public rowSnippet_GhostAdorner dragRowAdorner;
        public AdornerLayer dragRowAdorner_Layer;
        public double droppedRowHeight = double.NaN;
        public string targetRowRelativePosition = "";
        private double initialHeight = 0;

        public bool copy = false;
        public bool delete = false;

        // holding objects being dragged/dropped
        public FrameworkElement draggedRow = null;
        public object droppedRow = null;
        private FrameworkElement targetRow = null;

        public TableSnippetControl()
        {
            InitializeComponent();
        }

        private void this_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this_Loaded(sender, null);
        }

        /// <summary>
        /// Until a section is chosen the list shows the project's Unsorted snippets, also after
        /// another project has been loaded (the tab may stay loaded while hidden, so this also runs
        /// when it is shown).
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            SnippetsTabControl tab = getSnippetsTab();
            if (tab != null && Globals.ProjectData != null && Globals.ProjectData.Sections.Count > 0
                && (SourceSection == null || !Globals.ProjectData.Sections.Contains(SourceSection[0])))
            {
                ObservableCollection<SectionModel> unsorted = new ObservableCollection<SectionModel>();
                unsorted.Add(Globals.ProjectData.Sections[0]);
                tab.updateSnippetsSource(Globals.ProjectData.Sections[0], unsorted);
            }
        }

        public void updateSource()
        {
            // The list binds to the section's Snippets, so later changes to them show at once.
            if (SourceSection != null && SourceSection.Count > 0)
            {
                SnippetItemControl.DataContext = SourceSection[0];
            }
            else
            {
                SnippetItemControl.DataContext = null;
            }
        }

        /// <summary>
        /// The Snippets tab holding this list, found up the logical tree as the structure panel
        /// finds it; null outside that tab.
        /// </summary>
        private SnippetsTabControl getSnippetsTab()
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(this);
            while (parent != null && !(parent is SnippetsTabControl))
            {
                parent = LogicalTreeHelper.GetParent(parent);
            }
            return parent as SnippetsTabControl;
        }

        /// <summary>
        /// Polls Ctrl (copy) and Delete/Backspace (delete) through the structure panel, so both
        /// panels read the keys the same way during a drag.
        /// </summary>
        public void handleKeys()
        {
            SnippetsTabControl tab = getSnippetsTab();
            if (tab != null)
            {
                tab.tableStructureControl.handleKeys();
                copy = tab.tableStructureControl.copy;
                delete = tab.tableStructureControl.delete;
            }
        }

        /// <summary>
        /// Moves, copies or deletes the dragged snippet relative to the target row through the
        /// structure panel's moveRow, which reads its own copy and delete flags; this list's
        /// flags are handed over for the call. The drag is finished afterwards, so the drop
        /// handlers further along the route only tidy up.
        /// </summary>
        public void moveRow(FrameworkElement source, FrameworkElement target, string position)
        {
            SnippetsTabControl tab = getSnippetsTab();
            if (tab != null)
            {
                TableStructureControl structure = tab.tableStructureControl;
                bool structureCopy = structure.copy;
                structure.copy = copy;
                structure.delete = delete;
                structure.moveRow(source, target, position);
                structure.copy = structureCopy;
                structure.delete = false;
            }
            delete = false;
            if (source != null)
            {
                droppedRowHeight = source.ActualHeight;
            }
            draggedRow = null;
        }

        /// <summary>
        /// An empty name removes every adorner this list added, any other name only the adorners
        /// with that Name; the ghost goes for "" and "rowGhostAdorner". Rows left without
        /// adorners stop being tracked.
        /// </summary>
        public void removeRowAdorners(string adornerName)
        {
            for (int i = AdornerLayers_Rows.Count - 1; i >= 0; i--)
            {
                AdornerLayer layer = AdornerLayers_Rows[i];
                Adorner[] adorners = layer != null ? layer.GetAdorners(AdornedItems_Rows[i]) : null;
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        if (adornerName == "" || adorner.Name == adornerName)
                        {
                            layer.Remove(adorner);
                        }
                    }
                }
                if (layer == null || layer.GetAdorners(AdornedItems_Rows[i]) == null)
                {
                    AdornerLayers_Rows.RemoveAt(i);
                    AdornedItems_Rows.RemoveAt(i);
                }
            }
            // The ghost may have been handed to the Snippets tab's layer, which removes it there.
            if ((adornerName == "rowGhostAdorner" || adornerName == "") && dragRowAdorner != null)
            {
                dragRowAdorner_Layer.Remove(dragRowAdorner);
                dragRowAdorner = null;
                dragRowAdorner_Layer = null;
            }
        }

        /// <summary>
        /// Closes the gap opened on the last target row; only "Top" and "Bottom" do anything.
        /// </summary>
        public void resetRow(string previous_position)
        {
            if (targetRow != null && (previous_position == "Top" || previous_position == "Bottom"))
            {
                animateMargin(targetRow, "");
            }
        }

        /// <summary>
        /// Opens a gap the height of the dragged row (or of the last dropped one) above ("Top") or
        /// below ("Bottom") the row over 250 ms, as the structure panel does; any other position
        /// returns it to its 4px top margin.
        /// </summary>
        private void animateMargin(FrameworkElement target, string position)
        {
            double height = draggedRow != null ? draggedRow.ActualHeight : droppedRowHeight;
            Thickness margin = new Thickness(0, 4, 0, 0);
            if (position == "Top")
            {
                margin = new Thickness(0, height, 0, 0);
            }
            if (position == "Bottom")
            {
                margin = new Thickness(0, 4, 0, height);
            }
            target.BeginAnimation(FrameworkElement.MarginProperty, new ThicknessAnimation(margin, TimeSpan.FromMilliseconds(250)));
        }

        /// <summary>
        /// Scrolls while the mouse is within 50 units of the list's bottom or top edge, by the
        /// share of the viewport the structure panel uses for snippet rows (16 in 600).
        /// </summary>
        public void updateScrollbar(Point mousePos)
        {
            double step = scrollViewer.ActualHeight * (16.0 / 600.0);
            if (mousePos.Y > parentGrid.ActualHeight - 50.0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + step);
            }
            else if (mousePos.Y < 50.0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - step);
            }
        }

        public void highlightSelectedSnippet()
        {
            for (int i = 0; i < SnippetItemControl.Items.Count; i++)
            {
                ContentPresenter container = SnippetItemControl.ItemContainerGenerator.ContainerFromIndex(i) as ContentPresenter;
                if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                {
                    highlightRow(VisualTreeHelper.GetChild(container, 0) as Border);
                }
            }
        }

        // The selected snippet's row is framed with the selection brush, the others get the plain row border.
        private void highlightRow(Border row)
        {
            if (row != null && row.DataContext == selectedSnippet)
            {
                row.SetResourceReference(Border.BorderBrushProperty, "Text_Selected");
                row.BorderThickness = new Thickness(2);
            }
            else if (row != null)
            {
                row.SetResourceReference(Border.BorderBrushProperty, "RowShadowBackground");
                row.BorderThickness = new Thickness(0, 0, 0, 1.5);
            }
        }

        public void setStructureSelectionToNull()
        {
            SnippetsTabControl tab = getSnippetsTab();
            if (tab != null)
            {
                tab.setSelectedStructureToNull();
            }
        }

        private void Row_Loaded(object sender, RoutedEventArgs e)
        {
            highlightRow(sender as Border);
        }

        /// <summary>
        /// After a drop the dropped snippet, once it is in this list, becomes the selected one
        /// without leaving the list, as the structure panel does with its dropped row. droppedRow
        /// is cleared so this runs once per drop or selection.
        /// </summary>
        private void this_LayoutUpdated(object sender, EventArgs e)
        {
            if (droppedRow != null)
            {
                SnippetModel dropped = droppedRow as SnippetModel;
                droppedRow = null;
                SnippetsTabControl tab = getSnippetsTab();
                if (tab != null && dropped != null && dropped != selectedSnippet
                    && SourceSection != null && SourceSection.Count > 0 && SourceSection[0].Snippets.Contains(dropped))
                {
                    tab.updateSelectedSnippet(dropped, false);
                    droppedRow = null;
                }
                highlightSelectedSnippet();
            }
        }

        /// <summary>
        /// A click opens the snippet in the editor and clears the structure panel's selection.
        /// A snippet that is neither a quote nor reworded yet takes the focus to the rewording.
        /// </summary>
        private void Row_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SnippetModel snippet = (sender as FrameworkElement).DataContext as SnippetModel;
            SnippetsTabControl tab = getSnippetsTab();
            if (snippet == null || tab == null)
            {
                return;
            }
            // The count restarts on another snippet or after two counted clicks.
            if (SnippetClickCount == 2 || snippet != selectedSnippet)
            {
                SnippetClickCount = 0;
            }
            if (e.ChangedButton == MouseButton.Left)
            {
                SnippetClickCount += 1;
            }

            setStructureSelectionToNull();
            tab.updateSelectedSnippet(snippet, true);
            highlightSelectedSnippet();
            if (snippet.IsQuote == false && snippet.HasBeenReworded == false)
            {
                tab.moveFocusToRewordingAndCiting();
            }
            e.Handled = false;
        }

        /// <summary>
        /// Pressing on a row and moving starts dragging it, with its ghost following the mouse on
        /// parentGrid. DoDragDrop blocks until the drop; whatever no drop handler cleared is
        /// cleared afterwards so the next drag can begin.
        /// </summary>
        private void Row_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && draggedRow == null)
            {
                initialHeight = (sender as FrameworkElement).ActualHeight;
                draggedRow = sender as FrameworkElement;
                removeRowAdorners("");
                applyGhostAdorner(draggedRow, e.GetPosition(parentGrid));
                try
                {
                    // Run at ApplicationIdle so layout and the ghost render before the drag blocks.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DragDrop.DoDragDrop(sender as DependencyObject, sender as DependencyObject, DragDropEffects.Move | DragDropEffects.Copy);
                    }, DispatcherPriority.ApplicationIdle);
                }
                catch (InvalidOperationException)
                {
                }
                if (draggedRow != null)
                {
                    resetRow(targetRowRelativePosition);
                    removeRowAdorners("");
                    droppedRowHeight = draggedRow.ActualHeight;
                    draggedRow = null;
                }
            }
            e.Handled = false;
        }

        private void applyGhostAdorner(FrameworkElement ghostElement, Point mousePos)
        {
            removeRowAdorners("rowGhostAdorner");
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(parentGrid);
            if (adornerLayer != null)
            {
                rowSnippet_GhostAdorner adorner = new rowSnippet_GhostAdorner(parentGrid, ghostElement, mousePos, this, initialHeight);
                adorner.Name = "rowGhostAdorner";
                adornerLayer.Add(adorner);
                dragRowAdorner = adorner;
                dragRowAdorner_Layer = adornerLayer;
                AdornerLayers_Rows.Add(adornerLayer);
                AdornedItems_Rows.Add(parentGrid);
            }
        }

        /// <summary>
        /// The upper half of a row means "insert above" and the lower half "insert below". A gap
        /// opens there unless the drop deletes or a move would drop the snippet onto itself; the
        /// hit box adorner that takes the drop is shown in either case.
        /// </summary>
        private void Row_DragOver(object sender, DragEventArgs e)
        {
            if (targetRow != null)
            {
                resetRow(targetRowRelativePosition);
            }
            targetRow = sender as FrameworkElement;
            if (draggedRow != null)
            {
                if (e.GetPosition(targetRow).Y < targetRow.ActualHeight / 2)
                {
                    targetRowRelativePosition = "Top";
                }
                else
                {
                    targetRowRelativePosition = "Bottom";
                }
                if (!delete && (copy || draggedRow.DataContext != targetRow.DataContext))
                {
                    animateMargin(targetRow, targetRowRelativePosition);
                }
                removeRowAdorners("rowHitBoxAdorner");
                AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(targetRow);
                if (adornerLayer != null)
                {
                    rowSnippet_DragDropAdorner hitBox = new rowSnippet_DragDropAdorner(targetRow, targetRowRelativePosition, this);
                    hitBox.Name = "rowHitBoxAdorner";
                    adornerLayer.Add(hitBox);
                    AdornerLayers_Rows.Add(adornerLayer);
                    AdornedItems_Rows.Add(targetRow);
                }
            }
        }

        private void ParentGrid_DragOver(object sender, DragEventArgs e)
        {
            if (draggedRow != null)
            {
                if (dragRowAdorner != null)
                {
                    Point position = e.GetPosition(parentGrid);
                    handleKeys();
                    dragRowAdorner.updateMousePosition(position);
                    updateScrollbar(position);
                }
            }
            else
            {
                removeRowAdorners("rowGhostAdorner");
            }
            e.Handled = false;
        }

        private void ParentGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse movement with the button up means a drag ended without cleanup.
            if (e.LeftButton != MouseButtonState.Pressed && AdornerLayers_Rows.Count > 0)
            {
                removeRowAdorners("rowGhostAdorner");
            }
            // A row handed over by a drag that was cancelled outside this tab is dropped too.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                draggedRow = null;
            }
        }

        /// <summary>
        /// A drop that reaches here still dragging missed every row: with delete held the snippet
        /// is deleted, otherwise it goes to the end of the list (copied with Ctrl), as the
        /// structure panel does with a drop below its last row.
        /// </summary>
        private void ParentGrid_Drop(object sender, DragEventArgs e)
        {
            resetRow(targetRowRelativePosition);
            removeRowAdorners("");
            if (draggedRow != null && SourceSection != null && SourceSection.Count > 0)
            {
                FrameworkElement relative_target = new FrameworkElement();
                if (delete)
                {
                    relative_target = draggedRow;
                }
                else if (SourceSection[0].Snippets.Count > 0)
                {
                    relative_target.DataContext = SourceSection[0].Snippets[SourceSection[0].Snippets.Count - 1];
                }
                else
                {
                    relative_target.DataContext = SourceSection[0];
                }
                droppedRow = draggedRow.DataContext;
                moveRow(draggedRow, relative_target, "Bottom");
                setStructureSelectionToNull();
            }
            draggedRow = null;
        }
    }
}
