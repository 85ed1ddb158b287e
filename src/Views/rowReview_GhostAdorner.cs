/*
 * Paints a drag ghost: the supplied element is copied through a VisualBrush into a rectangle
 * anchored at the mouse, and updateMousePosition moves it and forces a redraw. When the owning
 * ReviewOutputControl has copy or delete set, a small boxed "Copy" or "Delete" label is painted
 * just left of the cursor. Quote snippets whose metadata is complete are centred horizontally on
 * the mouse instead of starting at it. Hit testing is off, so drag events reach the elements
 * underneath.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public class rowReview_GhostAdorner : Adorner
    {
        /// <summary>
        /// Element whose rendered look is copied; it is not placed in the visual tree.
        /// </summary>
        public UIElement Ghost;
        public object Control;
        /// <summary>
        /// Top-left anchor for the ghost, updated by updateMousePosition.
        /// </summary>
        public Point MousePosition;
        /// <summary>
        /// Used as the ghost's height instead of Ghost's own measured height.
        /// </summary>
        public double initialHeight;

        public rowReview_GhostAdorner(UIElement adornedElement, UIElement ghostElement, Point mousePos, object dataContext, double initHeight)
          : base(adornedElement)
        {
            IsHitTestVisible = false;
            Focusable = false;
            AllowDrop = true;
            SnapsToDevicePixels = true;
 
            Control = dataContext;
            Ghost = ghostElement;
            initialHeight = initHeight;
            MousePosition = mousePos;
        }

        /// <summary>
        /// Label box is 50×25 with its right edge at the mouse X and its top at the mouse Y; for
        /// mouse (200,80) it spans (150,80) to (200,105).
        /// </summary>
        private void highlightRow(string message, Color color, Rect highlightedRow, double mouseOffset, DrawingContext drawingContext)
        {
            Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), 0);
            Point topLeft = new Point()
            {
                X = MousePosition.X - 50,
                Y = MousePosition.Y
            };
            Point bottomRight = new Point()
            {
                X = topLeft.X + 50,
                Y = topLeft.Y + 25
            };
            Rect Position = new Rect(topLeft, bottomRight);

            FontFamilyConverter converter = new FontFamilyConverter();
            FontFamily ff = converter.ConvertFromString("Segoe UI") as FontFamily;
            // draw a bordered text label to hover over dragged row
            TextBlock textBlock = new TextBlock()
            {
                Text = message,
                FontSize = 14,
                FontWeight = FontWeight.FromOpenTypeWeight(999),
                FontFamily = ff,
                Foreground = new SolidColorBrush(Colors.Black),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };
            // NaN width and height let the border size itself to the text.
            Border border = new Border()
            {
                Width = double.NaN,
                Height = double.NaN,
                Padding = new Thickness(0, 0, 0, 0),
                Background = new SolidColorBrush(Colors.White),
                Child = textBlock,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush(Colors.Black),
                BorderThickness = new Thickness(3)
            };
            // The VisualBrush stretches the bordered text to fill the 50×25 box, so the label's
            // drawn size does not depend on the font metrics.
            VisualBrush circleVisual = new VisualBrush()
            {
                Visual = border
            };
            drawingContext.DrawRectangle(circleVisual, pen, Position);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            VisualBrush ellipse = new VisualBrush(Ghost);

            // Width comes from DesiredSize, so Ghost must already have been measured or the ghost
            // is drawn zero wide.
            Rect newRect = new Rect()
            {
                Width = Ghost.DesiredSize.Width,
                Height = initialHeight
            };

            // X stays 0, so the pushed transform leaves positions unchanged.
            TranslateTransform trans = new TranslateTransform();
            trans.X = 0;

            // Mouse (100,40) with width 300 and height 30 gives the rectangle (100,40) to
            // (400,70).
            Point topLeft = newRect.TopLeft;
            topLeft.X = MousePosition.X;
            topLeft.Y = MousePosition.Y;
            Point bottomRight = newRect.BottomRight;
            bottomRight.X = MousePosition.X + newRect.Width;
            bottomRight.Y = MousePosition.Y + newRect.Height;

            Rect Position = new Rect(topLeft, bottomRight);

            // label the dragged item when it is being copied or deleted
            if (Control.ToString().Contains("ReviewOutputControl"))
            {
                // The label is drawn first and ends at the mouse X, where the ghost starts, so the
                // two do not overlap.
                if ((Control as ReviewOutputControl).copy)
                {
                    highlightRow("Copy", Colors.Gold, Position, trans.X, drawingContext);
                }
                else if ((Control as ReviewOutputControl).delete)
                {
                    highlightRow("Delete", Colors.Red, Position, trans.X, drawingContext);
                }
            }

            drawingContext.PushTransform(trans);

            Pen pen = new Pen(new SolidColorBrush(Colors.Transparent), 0);

            // a quote snippet with complete metadata is drawn centred on the mouse
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                // Width 300 at mouse X 100 gives X from -50 to 250, centring the ghost on the
                // cursor.
                if (((Ghost as FrameworkElement).DataContext as SnippetModel).IsQuote && ((Ghost as FrameworkElement).DataContext as SnippetModel).MetaDataComplete)
                {
                    Point topLeftSquare = new Point()
                    {
                        X = MousePosition.X - (newRect.Width / 2),
                        Y = MousePosition.Y
                    };
                    Point bottomRightSquare = new Point()
                    {
                        X = MousePosition.X + (newRect.Width / 2),
                        Y = MousePosition.Y + newRect.Height
                    };
                    Rect PositionSquare = new Rect(topLeftSquare, bottomRightSquare);

                    drawingContext.DrawRectangle(ellipse, pen, PositionSquare);
                    // Returning skips the default mouse-anchored drawing below.
                    return;
                }
            }
            
            drawingContext.DrawRectangle(ellipse, pen, Position);
        }

        /// <summary>
        /// Drag handlers call this as the cursor moves; InvalidateVisual makes OnRender run again
        /// with the new anchor.
        /// </summary>
        public void updateMousePosition(Point newPosition)
        {
            // force invalidation
            MousePosition = newPosition;
            InvalidateVisual();
        }
    }
}
