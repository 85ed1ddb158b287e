using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Contains the logic for the semi-transparent row that moves with the mouse
    /// </summary>
    public class rowOrganise_GhostAdorner : Adorner
    {
        //-----Fields-----\\
        public UIElement Ghost;
        public object Control;
        public Point MousePosition;
        public double initialHeight;


        //-----constructor-----\\
        /// <summary>
        /// Describes the graphic that moves with the mouse.
        /// </summary>
        /// <param name="adornedElement">Describes the element the ghost will adorn</param>
        /// <param name="ghostElement">Describe's the element that the ghost will mimick</param>
        /// <param name="mousePos">Describe's the position of the mouse on the window</param>
        /// <param name="dataContext">Describes the object being adorned currently, passes the source control through</param>
        public rowOrganise_GhostAdorner(UIElement adornedElement, UIElement ghostElement, Point mousePos, object dataContext, double initHeight) : base(adornedElement)
        {
            // Must stay false: the ghost sits under the mouse, and hit testing on it would block
            // the drop zones below from receiving DragOver and Drop.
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
        /// Draws the Copy or Delete label just left of the cursor; the color, row rect and offset
        /// parameters are not used by the drawing.
        /// </summary>
        private void highlightRow(string message, System.Windows.Media.Color color, Rect highlightedRow, double mouseOffset, DrawingContext drawingContext)
        {

            Pen drawingPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 0);



            //translate transformation for highlight
            Point topLeft = new Point();
            // The label is a 50 by 25 box whose top-left is 50 to the left of the cursor, so it
            // ends at the cursor's X.
            topLeft.X = MousePosition.X-50;
            topLeft.Y = MousePosition.Y;

            // Matches the model by type name text, so renaming the model classes silently drops
            // these offsets.
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                // Snippet rows get a further 47 to the left, so the label box spans.
                topLeft.X = topLeft.X - 47;
            }



            Point bottomRight = new Point();
            bottomRight.X = topLeft.X+50;
            bottomRight.Y = topLeft.Y + 25;
            Rect highlightedText = new Rect(topLeft, bottomRight);


            //configure highlight graphic
            System.Windows.Media.FontFamilyConverter familoConverter = new System.Windows.Media.FontFamilyConverter();
            FontFamily fontFamily2 = familoConverter.ConvertFromString("Segoe UI") as FontFamily;
            // A weight of 999 is the top of the OpenType range, giving the heaviest available
            // face.
            TextBlock textBlock = new TextBlock() { Text = message, FontSize = 14, FontWeight = FontWeight.FromOpenTypeWeight(999), FontFamily = fontFamily2, Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, TextAlignment = TextAlignment.Center };
            Border highlighter = new Border() { Width = double.NaN, Height = double.NaN, Padding = new Thickness(0, 0, 0, 0), Background = new SolidColorBrush(System.Windows.Media.Colors.White), Child = textBlock, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black), BorderThickness = new Thickness(3d)};
            System.Windows.Media.VisualBrush highlightBrush = new System.Windows.Media.VisualBrush() { Visual = highlighter };



            //draw
            drawingContext.DrawRectangle(highlightBrush, drawingPen, highlightedText);
        }

        //
        // Summary:
        //     Causes an adorner to redraw the visual content of its container.
        //
        // Parameters:
        //   drawingContext:
        //     The drawing instructions for a specific element. This context is provided to the
        //     layout system.
        //
        // Remarks:
        //     In classes that derive from FrameworkElement, when this method is called, member
        //     overrides of the Adorner base class also call the DrawingContext.Close method
        //     to persist the content for rendering.
        protected override void OnRender(DrawingContext drawingContext)
        {
            //initialize visual brush
            VisualBrush visualGhost = new System.Windows.Media.VisualBrush(Ghost);


            //get element size
            Rect rect = new Rect();
            // Width follows the live layout, but height uses the value captured at drag start so
            // the preview keeps the row's original height.
            rect.Width = Ghost.DesiredSize.Width;
            rect.Height = initialHeight;


            //initialize translation
            TranslateTransform translation = new TranslateTransform();
            translation.X = 0;

            // The shift depends on the row kind. For example, a 400 wide snippet moves left by
            // 400*0.215-31 = 55.
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                translation.X = -1 * (rect.Width * 0.215-31d);
            }

            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                // A 400 wide task moves left by 43.
                translation.X = -1 * (rect.Width *0.1075);
            }

            // Only sections not found in the top-level Sections list get this shift; a 400 wide
            // one moves left by 21.5. Control must be an OrganiseStructureControl here, or the
            // cast gives null and this throws.
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SectionModel") && !(Control as OrganiseStructureControl).ProjectProperty.Sections.Contains((Ghost as FrameworkElement).DataContext as SectionModel))
            {
                translation.X = -1 * (rect.Width * 0.05375);
            }




            //get transformed points
            Point topLeft = rect.TopLeft;
            topLeft.X = MousePosition.X;
            topLeft.Y = MousePosition.Y;

            Point bottomRight = rect.BottomRight;
            bottomRight.X = MousePosition.X + rect.Width;
            bottomRight.Y = MousePosition.Y + rect.Height;

            Rect transformedRect = new Rect(topLeft, bottomRight);




            //additional conditions
            if (Control.ToString().Contains("OrganiseStructureControl"))
            {
                //label the ghost when it is being copied or deleted
                if ((Control as OrganiseStructureControl).copy == true)
                {
                    // The label is drawn before the transform is pushed, so the row shift does not
                    // move it.
                    highlightRow("Copy", System.Windows.Media.Colors.Gold, transformedRect, translation.X, drawingContext);
                }
                else if ((Control as OrganiseStructureControl).delete == true)
                {
                    highlightRow("Delete", System.Windows.Media.Colors.Red, transformedRect, translation.X, drawingContext);
                }
            }




            //transform due to mouse
            drawingContext.PushTransform(translation);
            Pen drawingPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 0);


            //draw 
            drawingContext.DrawRectangle(visualGhost, drawingPen, transformedRect);
        }

        /// <summary>
        /// Called on every mouse move; InvalidateVisual makes OnRender run again at the new
        /// position.
        /// </summary>
        public void updateMousePosition(Point newPosition)
        {
            MousePosition = newPosition;
            InvalidateVisual();
        }
    }
}
