/*
 * Two adorners draw rectangles over an element, spanning a top-left and a bottom-right point in
 * that element's coordinates. pdfBox_Adorner always paints a solid red box. pdfHighlight_Adorner
 * is drawn from string colours, a fill opacity and a border thickness, and updateMousePosition
 * resizes it live, with each call redrawing it. Both keep the data context they are given, and the
 * highlight's mouse-up handler casts it to PdfViewerControl to call CheckForOCR.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WritingHelper.Views {
    public class pdfBox_Adorner : Adorner {
        private object Control;
        private Point BottomRight;
        private Point TopLeft;

        // Be sure to call the base class constructor.
        public pdfBox_Adorner ( UIElement adornedElement, object dataContext, Point topLeft, Point bottomRight ) : base( adornedElement ) {
            IsHitTestVisible = true;
            AllowDrop = true;
            TopLeft = topLeft;
            BottomRight = bottomRight;
            Control = dataContext;
        }

        protected override void OnRender ( DrawingContext drawingContext ) {
            Rect adornedElementRect = new Rect( TopLeft, BottomRight );

            Pen renderPen = new Pen( new SolidColorBrush( Colors.Red ), 2 );
            var renderBrush = new SolidColorBrush( Colors.Red );
            drawingContext.DrawRectangle( renderBrush, renderPen, adornedElementRect );
        }

    }
    public class pdfHighlight_Adorner : Adorner {
        private object Control;
        public Point TopLeft;
        public Point BottomRight;
        public string BorderColour;
        public string FillColour;
        public int BorderThickness;
        public double FillOpacity;

        public pdfHighlight_Adorner ( UIElement adornedElement, object dataContext, Point topLeft, Point bottomRight, string borderColour, string fillColour, double fillOpacity, int borderThickness ) : base( adornedElement ) {
            IsHitTestVisible = true;
            AllowDrop = true;
            Control = dataContext;
            TopLeft = topLeft;
            BottomRight = bottomRight;
            BorderColour = borderColour;
            FillColour = fillColour;
            FillOpacity = fillOpacity;
            BorderThickness = borderThickness;
            MouseUp += PdfHighlight_Adorner_MouseUp;

            IsHitTestVisible = false;
        }
        protected override void OnRender ( DrawingContext drawingContext ) {
            // A corner left at the origin counts as unset, so nothing is drawn, and a selection
            // touching (0,0) is skipped too.
            if (TopLeft == new Point( 0, 0 ) || BottomRight == new Point( 0, 0 )) {
                return;
            }
            // A Rect built from two points covers both whatever their order, so dragging up-left
            // works: (50,40) and (10,20) give x 10, y 20, width 40, height 20.
            Rect adornedElementRect = new Rect( TopLeft, BottomRight );
            BrushConverter bc = new BrushConverter();

            // BrushConverter accepts strings such as "#FF0000" or "Red", and the cast expects it
            // to yield a SolidColorBrush.
            Pen renderPen = new Pen( (SolidColorBrush)bc.ConvertFromString( BorderColour ), BorderThickness );
            var renderBrush = (SolidColorBrush)bc.ConvertFromString( FillColour );
            renderBrush.Opacity = FillOpacity;
            drawingContext.DrawRectangle( renderBrush, renderPen, adornedElementRect );
        }
        private void PdfHighlight_Adorner_MouseUp ( object sender, MouseButtonEventArgs e ) {
            (Control as PdfViewerControl).CheckForOCR();
        }

        /// <summary>
        /// Only the bottom-right corner follows the pointer, and InvalidateVisual queues OnRender
        /// to redraw at the new size.
        /// </summary>
        public void updateMousePosition ( Point newPosition ) {
            BottomRight = newPosition;
            InvalidateVisual();

        }
    }
}
