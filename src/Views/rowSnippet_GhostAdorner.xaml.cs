using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// Class to represent the ghost of a table row when it's being dragging
/// </summary>
namespace WritingHelper.Views
{
    public class rowSnippet_GhostAdorner : Adorner
    {
        public UIElement Ghost;
        public TableSnippetControl TableSnippetControl;
        public Point MousePosition;
        public double initialHeight;

        public rowSnippet_GhostAdorner(UIElement adornedElement, UIElement ghostElement, Point mousePos,
            TableSnippetControl dataContext, double initHeight) : base(adornedElement)
        {
            // Not hit-testable, so mouse events during the drag reach the table beneath instead of
            // the adorner.
            IsHitTestVisible = false;
            Focusable = false;
            AllowDrop = true;
            TableSnippetControl = dataContext;
            Ghost = ghostElement;
            initialHeight = initHeight;
            MousePosition = mousePos;
        }

        private void highlightRow(string message, System.Windows.Media.Color color, Rect highlightedRow, double mouseOffset, double y_Offset, DrawingContext drawingContext)
        {
            Pen transparentPen = new Pen(new SolidColorBrush(Colors.Transparent), 0);

            // The message box is a fixed 50 by 25 area whose right edge is at the mouse X, placing
            // it just left of the ghost row.
            var topLeft = new Point();
            topLeft.X = MousePosition.X - 50;
            topLeft.Y = MousePosition.Y;
            var bottomRight = new Point();
            bottomRight.X = topLeft.X + 50;
            bottomRight.Y = topLeft.Y + 25;

            Rect rect_Message_Container = new Rect(topLeft, bottomRight);

            FontFamilyConverter familyConverter = new FontFamilyConverter();
            var fontFamily = familyConverter.ConvertFromString("Segoe UI") as FontFamily;

            TextBlock text = new TextBlock
            {
                Text = message,
                FontSize = 14,
                FontWeight = FontWeight.FromOpenTypeWeight(999),
                FontFamily = fontFamily,
                Foreground = new SolidColorBrush(Colors.Black),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };

            Border textWrapper = new Border
            {
                Width = double.NaN,
                Height = double.NaN,
                Padding = new Thickness(0, 0, 0, 0),
                Background = new SolidColorBrush(Colors.White),
                Child = text,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(3),
            };

            VisualBrush textBrush = new VisualBrush
            {
                Visual = textWrapper,
            };

            // The TextBlock and Border are never added to the visual tree; they only reach the
            // screen through this VisualBrush.
            drawingContext.DrawRectangle(textBrush, transparentPen, rect_Message_Container);

            //  Now draw the background color of the rowSnippet

            // Create the top-left and bottom-right points for the Rectangle.
            var topLeftPoint = new Point();
            topLeftPoint.X = MousePosition.X + 2;   // Plus 2 to avoid the ghost to hide the borders of the highlighted rowsnippet
            topLeftPoint.Y = MousePosition.Y + y_Offset;

            var bottomRightPoint = new Point();
            // highlightedRow is already positioned at the mouse, so its Width plus mouseOffset
            // gives the overlay's right edge relative to MousePosition.X.
            bottomRightPoint.X = MousePosition.X + highlightedRow.Width + mouseOffset - 10;  // Minus 10 to avoid the ghost to hide the borders of the highlighted rowsnippet
            bottomRightPoint.Y = highlightedRow.BottomRight.Y;
            // highlightedRow's bottom already has y_Offset removed, so subtracting it again trims
            // a further 2 pixels from the overlay.
            bottomRightPoint.Y = highlightedRow.BottomRight.Y - y_Offset;    // Minus y_Offset to avoid the ghost to hide the borders of the highlighted rowsnippet

            // Create a rectangle using the points created before.
            var newRect = new Rect(topLeftPoint, bottomRightPoint);

            Brush colorBrush = new SolidColorBrush(color);
            // Half opacity lets the row contents show through the gold or red tint.
            colorBrush.Opacity = 0.5;

            // Draw the rectangle
            drawingContext.DrawRectangle(colorBrush, transparentPen, newRect);
        }

        /// <summary>
        /// Order matters: the copy/delete overlay is drawn first and the ghost brush after it, so
        /// the ghost row paints on top of the coloured highlight.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            //====================================================
            //            Draw the ghost adorner
            //====================================================

            VisualBrush visualBrush = new VisualBrush(Ghost);
            // The ghost rectangle uses the ghost's measured width but the height captured when the
            // drag began, so the copy keeps the row's original height.
            var adornedElementRect = new Rect();
            adornedElementRect.Width = Ghost.DesiredSize.Width;
            adornedElementRect.Height = initialHeight;
            var translateTransform = new TranslateTransform();
            // X stays 0, so the pushed transform does not move the ghost; the same 0 is passed as
            // mouseOffset to the highlight.
            translateTransform.X = 0;

            //======================================
            //  y_Offset : To mark the offset of both top & bottom borders of the adorner
            //  in order to make them visible instead of being hid by the highlight color
            //======================================
            double y_Offset = 2;    //  If we don't use y_Offset, the top & bottom borders will be hid and the difference between the adorner row and the other rows won't be seen 
            //================================================================================
            //  We have to calculate top-left and bottom-right points with respect to the mouse location manually
            //  1)  We need to place these points to the left of the mouse location. Otherwise,
            //      ghost adorner will go as a left-skewed element from the mousepoint
            //  2)  We need to place these points so the adorner will avoid to have within its
            //      width the mouse cursor to prevent the mousemove events not to work
            //================================================================================
            var topLeftPoint = adornedElementRect.TopLeft;
            // The ghost starts at the mouse X and extends right, so the cursor sits on its left
            // edge rather than inside it.
            topLeftPoint.X = MousePosition.X;
            topLeftPoint.Y = MousePosition.Y + y_Offset;     //  We add y_offset so the top border of the adorner row won't be hid by the highlighted color
            var bottomRightPoint = adornedElementRect.BottomRight;
            bottomRightPoint.X = MousePosition.X + adornedElementRect.Width;
            // With y_Offset at 2, a 30-high row spans from MousePosition.Y + 2 to MousePosition.Y
            // + 28, leaving 2 pixels top and bottom for the neighbouring borders.
            bottomRightPoint.Y = MousePosition.Y + adornedElementRect.Height - y_Offset;    //   We minus y_offset so the bottom border of the adorner row won't be hid by the highlighted color
            var newrect = new Rect(topLeftPoint, bottomRightPoint);

            //  For highlighting
            if (TableSnippetControl.copy)
                highlightRow("Copy", Colors.Gold, newrect, translateTransform.X, y_Offset, drawingContext);
            else if (TableSnippetControl.delete)
                highlightRow("Delete", Colors.Red, newrect, translateTransform.X, y_Offset, drawingContext);


            // The transform is pushed after the highlight, so it affects only the ghost brush and
            // never the overlay or message box.
            drawingContext.PushTransform(translateTransform);

            Pen transparentPen = new Pen(new SolidColorBrush(Colors.Transparent), 0);

            drawingContext.DrawRectangle(visualBrush, transparentPen, newrect);
        }

        public void updateMousePosition(Point newPosition)
        {
            // InvalidateVisual makes OnRender run again, which is what moves the ghost and the
            // message box with the mouse.
            MousePosition = newPosition;
            this.InvalidateVisual();
        }
    }
}
