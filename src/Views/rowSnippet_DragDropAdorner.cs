/*
 * Provides an invisible drop zone over one half of a snippet row, extended past the row's edge by
 * the dragged row's height, so drops just above or below the row are caught. On drop it asks
 * TableSnippetControl to move the dragged row beside the adorned row at the Top or Bottom
 * position, then refreshes highlighting and clears the structure selection.
 */
using System.Windows.Documents;
using System.Windows.Media;
using System;
using System.Windows;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public class rowSnippet_DragDropAdorner : Adorner
    {
        // Adorner for Snippets not yet placed in a structure - rectangle placement for dragover position for translucent drag

        private string Position;
        private TableSnippetControl TableSnippetControl;
        public rowSnippet_DragDropAdorner(UIElement adornedElement, string position, TableSnippetControl dataContext)
            : base(adornedElement)
        {
            IsHitTestVisible = true;
            AllowDrop = true;
            Drop += dropRow;
            DragOver += dragRow;
            // Any position other than "Top" or "Bottom" throws, after the handlers are already
            // attached.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            this.Position = position;
            TableSnippetControl = dataContext;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // With a row 200 by 40 and a dragged row 30 high, midPoint sits at y 20, the Top zone
            // spans y -30 to 20, and the Bottom zone spans 20 to 70; droppedRowHeight replaces the
            // dragged height when no row is dragged.
            var rectangle = new Rect(this.AdornedElement.RenderSize);
            
            var topLeft = new Point();
            topLeft.X = rectangle.TopLeft.X;
            if (TableSnippetControl.draggedRow != null)
            {
                topLeft.Y = rectangle.TopLeft.Y - TableSnippetControl.draggedRow.ActualHeight;
            }
            else
            {
                topLeft.Y = rectangle.TopLeft.Y - TableSnippetControl.droppedRowHeight;
            }
            var bottomRight = new Point();
            bottomRight.X = rectangle.BottomRight.X;
            if (TableSnippetControl.draggedRow != null)
            {
                bottomRight.Y = rectangle.BottomRight.Y + TableSnippetControl.draggedRow.ActualHeight;
            }
            else
            {
                bottomRight.Y = rectangle.BottomRight.Y + TableSnippetControl.droppedRowHeight;
            }
            var midPoint = new Point();
            midPoint.X = rectangle.BottomRight.X;
            midPoint.Y = rectangle.TopRight.Y - (rectangle.TopRight.Y - rectangle.BottomRight.Y) / 2;

            Rect topRectangle = new Rect(rectangle.TopLeft, midPoint);
            Rect bottomRectangle = new Rect(rectangle.BottomLeft, midPoint);
         
            // Pen and fill are transparent, so nothing shows, yet a transparent brush still takes
            // hit tests, which lets the zone receive drops.
            var redPen = new Pen(new SolidColorBrush(Colors.Transparent), 2.0);

      
            SolidColorBrush redBrush = new SolidColorBrush(Colors.Transparent);

            if (Position == "Top")
            {
                var topRectangleTopLeft = new Rect(topLeft, topRectangle.BottomRight);

                drawingContext.DrawRectangle(redBrush, redPen, topRectangleTopLeft);
            }
            if (Position == "Bottom")
            {
                var bottomRectangleTopLeft = new Rect(bottomRectangle.TopLeft, bottomRight);

                drawingContext.DrawRectangle(redBrush, redPen, bottomRectangleTopLeft);
            }
        }


        /// <summary>
        /// DragOver stays unhandled so it keeps routing to ancestors.
        /// </summary>
        private void dragRow(object sender, DragEventArgs e)
        {
            e.Handled = false;
        }

        private void dropRow(object sender, DragEventArgs e)
        {
            // Read before moveRow runs and assigned as droppedRow afterwards; it is null when
            // nothing was dragged, yet the structure selection is cleared either way, and Handled
            // stays false so ancestors' Drop handlers also run.
            object data = TableSnippetControl.draggedRow?.DataContext;

            // Pass drag/drop updates to TableSnippetControl 
            if (TableSnippetControl.draggedRow != null)
            {
                TableSnippetControl.moveRow(TableSnippetControl.draggedRow, AdornedElement as FrameworkElement, Position);
                TableSnippetControl.highlightSelectedSnippet();
            }

            TableSnippetControl.droppedRow = data;
            TableSnippetControl.setStructureSelectionToNull();
            e.Handled = false;
        }
    }
}
