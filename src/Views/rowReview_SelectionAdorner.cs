/*
 * Marks a selected row with two solid bars, one on each side, in the application's "MainText"
 * brush. The row's box is RelativePoint plus the row's actual width and height; each bar sits 45
 * units outside that box and reaches 5 units above and below it. Hit testing is off, so the marks
 * never take input.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace WritingHelper.Views
{
    public class rowReview_SelectionAdorner : Adorner
    {
        private object Datacontext;
        private FrameworkElement Row;
        private Point RelativePoint;

        public rowReview_SelectionAdorner(UIElement adornedElement, FrameworkElement row, Point relativePoint, object dataContext)
          : base(adornedElement)
        {
            IsHitTestVisible = false;
            AllowDrop = true;
            Row = row;
            Datacontext = dataContext;
            RelativePoint = relativePoint;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point topLeft = RelativePoint;
            Point bottomRight = new Point(topLeft.X+Row.ActualWidth, topLeft.Y+Row.ActualHeight);
            Rect Position = new Rect(topLeft, bottomRight);

            double offset = 45;
            double verticalOffset = 5;
            double thickness = 6.6;

            {
                // Row at (10,20) sized 200×30 gives a left bar from X -35 to -41.6 and Y 15 to 55;
                // the Rect constructor orders the two corners itself.
                Point topLeft2 = new Point(topLeft.X-offset, topLeft.Y- verticalOffset); 
                Point bottomRight2 = new Point(topLeft.X-offset - thickness, bottomRight.Y+ verticalOffset);
                Rect Position2 = new Rect(topLeft2, bottomRight2);

                // Same row gives a right bar from X 255 to 261.6.
                Point topLeft3 = new Point(bottomRight.X+offset, topLeft.Y- verticalOffset);
                Point bottomRight3 = new Point(bottomRight.X+offset + thickness, bottomRight.Y+ verticalOffset);
                Rect Position3 = new Rect(topLeft3, bottomRight3);

                // The cast needs a SolidColorBrush stored under "MainText" in the application
                // resources.
                Pen pen = new Pen((SolidColorBrush)Application.Current.Resources["MainText"], 2);
                SolidColorBrush brush = (SolidColorBrush)Application.Current.Resources["MainText"];

                drawingContext.DrawRectangle(brush, pen, Position2);
                drawingContext.DrawRectangle(brush, pen, Position3);
            }
        }
    }
}
