using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WritingHelper.Models;
using static System.Windows.Input.Mouse;

namespace WritingHelper.Views
{
    /// <summary>
    /// An invisible drop target covering the top or bottom half of a row. Dropping on it moves the
    /// dragged row there.
    /// </summary>
    public class rowReview_DragDropAdorner : Adorner
    {
        private string Position; // top or bottom of the row we are dragging into
        private object Control; // the base control for access to all properties

        public rowReview_DragDropAdorner(UIElement adornedElement, string position, object dataContext) 
          : base(adornedElement)
        {
            // Must be hit-testable so that DragOver and Drop reach this adorner.
            IsHitTestVisible = true;
            AllowDrop = true;
            Drop += dropRow;
            DragOver += dragRow;
            // Only "Top" and "Bottom" are accepted. Any other value throws before any state is
            // stored.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
                Position = position;
                Control = dataContext;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect rect = new Rect(AdornedElement.RenderSize);
            Point topLeft = new Point();
            Point bottomRight = new Point();

            // set up the height of the top and bottom dragOn areas of the row
            if (Control.ToString().Contains("ReviewOutputControl"))
            {
                topLeft.X = rect.TopLeft.X;
                // The area reaches beyond the row by the dragged row's height, or by
                // droppedRowHeight when no row is being dragged.
                if ((Control as ReviewOutputControl).draggedRow != null)
                {
                    topLeft.Y = rect.TopLeft.Y - (Control as ReviewOutputControl).draggedRow.ActualHeight;
                }
                else
                {
                    topLeft.Y = rect.TopLeft.Y - (Control as ReviewOutputControl).droppedRowHeight;
                }
                bottomRight.X = rect.BottomRight.X;
                if ((Control as ReviewOutputControl).draggedRow != null)
                {
                    bottomRight.Y = rect.BottomRight.Y + (Control as ReviewOutputControl).draggedRow.ActualHeight;
                }
                else
                {
                    bottomRight.Y = rect.BottomRight.Y + (Control as ReviewOutputControl).droppedRowHeight;
                }
            }

            // when the dragged row is over its own row and is not being copied, limit the area to the row itself
            if (Control.ToString().Contains("ReviewOutputControl") && !(Control as ReviewOutputControl).copy && (Control as ReviewOutputControl).draggedRow == AdornedElement)
            {
                topLeft.Y = rect.BottomRight.Y - rect.Height;
                bottomRight.Y = rect.BottomRight.Y;
            }

            Point middle = new Point();
            middle.X = rect.BottomRight.X;
            // Mid-height of the row. For example, for a row 40 high this Y is 20.
            middle.Y = rect.TopRight.Y - ((rect.TopRight.Y - rect.BottomRight.Y) / 2);

            Rect top = new Rect(rect.TopLeft, middle);
            Rect bottom = new Rect(rect.BottomLeft, middle);

            // The rectangle is transparent but still drawn, so the area can be hit-tested.
            Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), 2);
            SolidColorBrush brush = new SolidColorBrush(Colors.Transparent);
            if (this.Position == "Top")
            {
                Rect topRow = new Rect(topLeft, top.BottomRight);
                drawingContext.DrawRectangle(brush, pen, topRow);
            }
            if (this.Position == "Bottom")
            {
                Rect bottomRow = new Rect(bottom.TopLeft, bottomRight);
                drawingContext.DrawRectangle(brush, pen, bottomRow);
            }
        }

        private void dragRow(object sender, DragEventArgs e)
        {
            // Left unhandled so the event keeps routing to the elements beneath.
            e.Handled = false;
        }

        private void dropRow(object sender, DragEventArgs e)
        {
            if (Control.ToString().Contains("ReviewOutputControl"))
            {
                ReviewOutputControl reviewControl = Control as ReviewOutputControl;
                // keep the dragged row's data context before the row is moved
                object target = reviewControl.draggedRow?.DataContext;

                // moves the draggedRow, if it is assigned
                if(reviewControl.draggedRow != null)
                {
                    reviewControl.moveRow(reviewControl.draggedRow, AdornedElement as FrameworkElement, Position);
                }

                // remember the dragged row's data context as the dropped row
                reviewControl.droppedRow = target;
            }
            e.Handled = false;
        }
    }
}
