/*
 * Draws drag-and-drop feedback for rows of a TableStructureControl as two WPF adorners.
 * row_GhostAdorner paints a picture of the dragged element at the stored mouse position. The
 * caller moves that picture by passing each new position to updateMousePosition, which triggers a
 * fresh OnRender. row_DragDropAdorner sits on a row as a Top or Bottom drop zone; its transparent
 * rectangles give a drop an area to land on, and its Drop handler asks the control to move the
 * dragged row. Both read the control's copy, delete, draggedRow and droppedRowHeight fields, and
 * the drop handler writes droppedRow back.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Adorner that renders a copy of the Ghost element rather than the adorned element, shifted
    /// horizontally according to the kind of model the ghost shows.
    /// </summary>
    public class row_GhostAdorner : Adorner
    {
        public UIElement Ghost;
        public Object Control;
        public Point MousePosition;
        /// <summary>
        /// Height of the drawn picture, fixed at construction; the width comes from Ghost's
        /// DesiredSize instead.
        /// </summary>
        public double initialHeight = 0d;

        public row_GhostAdorner(UIElement adornedElement, UIElement ghostElement, Point mousePos, object dataContext, double initHeight)
            : base(adornedElement)
        {
            // The ghost is not hit-testable, so drag events pass through it to the drop-zone
            // adorners on the rows underneath.
            IsHitTestVisible = false;
            Focusable = false;
            AllowDrop = true;
            SnapsToDevicePixels = true;

            Control = dataContext as Object;
            Ghost = ghostElement;
            initialHeight = initHeight;

            MousePosition = mousePos;
        }


        /// <summary>
        /// Draws a fixed 50 by 25 label box ending at the mouse X, moved 47 further left for
        /// snippets. For example, a mouse at (300, 120) gives the box (250,120)-(300,145). The text
        /// sits in a white Border with a thick black outline, and that Border is painted through a
        /// VisualBrush instead of being added to the visual tree.
        /// </summary>
        private void highlightRow(string message, System.Windows.Media.Color color, Rect highlightedRow, double mouseOffset, DrawingContext drawingContext)
        {
            Pen transPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 0);

            Point offset = new Point();
            offset.X = MousePosition.X - 50;
            offset.Y = MousePosition.Y;
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                offset.X -= 47;
            }

            Point rectBottomRight = new Point();
            rectBottomRight.X = offset.X + 50;
            rectBottomRight.Y = offset.Y + 25;
            Rect selectedWord = new Rect(offset, rectBottomRight);

            FontFamilyConverter fontFamilyConverter = new FontFamilyConverter();
            FontFamily fontFamily = fontFamilyConverter.ConvertFromString("Segoe UI") as FontFamily;

            TextBlock textContent = new TextBlock()
            {
                Text = message,
                FontSize = 14,
                FontWeight = FontWeight.FromOpenTypeWeight(999),
                FontFamily = fontFamily,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center,
            };

            Border customStyleBorder = new Border()
            {
                Width = double.NaN,
                Height = double.NaN,
                Padding = new Thickness(0, 0, 0, 0),
                Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                Child = textContent,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Black),
                BorderThickness = new Thickness(3)
            };

            VisualBrush customTextBrush = new VisualBrush
            {
                Visual = customStyleBorder
            };

            // Fill highlight content with visual brush
            drawingContext.DrawRectangle(customTextBrush, transPen, selectedWord);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            VisualBrush renderBrush = new VisualBrush(Ghost);
            
            // Only Width and Height are set, so the rect starts at the origin; its position comes
            // from MousePosition below.
            Rect renderRect = new Rect
            {
                Width = Ghost.DesiredSize.Width,
                Height = initialHeight
            };

            TranslateTransform transform = new TranslateTransform();
            transform.X = 0;

            // The model type is recognised from the text returned by DataContext.ToString(). For a
            // 200-wide snippet the shift is -(200 * 0.215 - 31) = -12, so the picture moves 12
            // units left.
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                transform.X = -1 * ((renderRect.Width * 0.215) - 31);
            }

            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                // For a 200-wide task the shift is -21.5. The checks run in order, so a later
                // match overwrites an earlier X.
                transform.X = -1 * ((renderRect.Width * 0.1075));
            }

            // Applies only to a section that is not an entry of Globals.ProjectData.Sections; for
            // a 200-wide one the shift is -10.75.
            if ((Ghost as FrameworkElement).DataContext.ToString().Contains("SectionModel") && !Globals.ProjectData.Sections.Contains(((Ghost as FrameworkElement).DataContext as SectionModel)))
            {
                transform.X = -1 * ((renderRect.Width * 0.05375));
            }

            Point offset = renderRect.TopLeft;
            offset.X = MousePosition.X;
            offset.Y = MousePosition.Y;

            Point rectBottomRight = renderRect.BottomRight;
            rectBottomRight.X = MousePosition.X + renderRect.Width;
            rectBottomRight.Y = MousePosition.Y + renderRect.Height;

            Rect contentNew = new Rect(offset, rectBottomRight);
  
            // Highlight element if copying/deleting
            if (Control.ToString().Contains("TableStructureControl"))
            {
                // The label is drawn before PushTransform, so the model-specific shift moves the
                // ghost picture but not the Copy or Delete box. When both flags are set, Copy is
                // shown.
                if ((Control as TableStructureControl).copy == true)
                {
                    highlightRow("Copy", System.Windows.Media.Colors.Gold, contentNew, transform.X, drawingContext);
                }
                else if ((Control as TableStructureControl).delete == true)
                {
                    highlightRow("Delete", System.Windows.Media.Colors.Red, contentNew, transform.X, drawingContext);
                }
            }

            // Push transform in for offset
            drawingContext.PushTransform(transform);

            // Render content at the mouse position
            Pen transPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 0);
            // Draws the picture with its top-left at the mouse point, moved by the pushed
            // transform.
            drawingContext.DrawRectangle(renderBrush, transPen, contentNew);
        }

        /// <summary>
        /// Called with each new pointer position; InvalidateVisual makes WPF run OnRender again, so
        /// the ghost follows the mouse.
        /// </summary>
        public void updateMousePosition(Point newPosition)
        {

            MousePosition = newPosition;

            InvalidateVisual();
        }
    }

    /// <summary>
    /// Drop-zone adorner for one half of a row. Position chooses whether the transparent hit area
    /// covers the upper or the lower half, extended outward by a row height.
    /// </summary>
    public class row_DragDropAdorner : Adorner
    {
        private string Position;
        private Object Control;

        public row_DragDropAdorner(UIElement adornedElement, String position, object dataContext) : base(adornedElement)
        {
            // Hit testing stays on and the handlers are attached here, so this adorner receives
            // DragOver and Drop in place of the row beneath it.
            IsHitTestVisible = true;
            AllowDrop = true;
            Drop += dropRow;
            DragOver += dragRow; 

            // Only these two exact, case-sensitive strings are accepted; anything else throws
            // before any state is stored.
            if (position != "Top" && position != "Bottom")
                throw new InvalidOperationException();

            Position = position;

            Control = dataContext as Object;
        }

        /// <summary>
        /// A transparent SolidColorBrush still takes part in hit testing, so the rectangles drawn
        /// here set where a drop is accepted while nothing is visible.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect content = new Rect(AdornedElement.RenderSize);

            // Rectangle enclosing "Top" indicator
            Point offset = new Point();
            Point rectTopBottomRight = new Point();

            // offset and rectTopBottomRight mark the outer top and outer bottom of the zone. Each
            // lies one row height beyond the element, taken from the dragged row if there is one
            // and from droppedRowHeight otherwise. If Control is not a TableStructureControl, both
            // stay at (0,0).
            if (Control.ToString().Contains("TableStructureControl"))
            {
                offset.X = content.TopLeft.X;
                if ((Control as TableStructureControl).draggedRow != null)
                {
                    offset.Y = content.TopLeft.Y - (Control as TableStructureControl).draggedRow.ActualHeight;
                }
                else
                {
                    offset.Y = content.TopLeft.Y - (Control as TableStructureControl).droppedRowHeight;
                }
                rectTopBottomRight.X = content.BottomRight.X;
                if ((Control as TableStructureControl).draggedRow != null)
                {
                    rectTopBottomRight.Y = content.BottomRight.Y + (Control as TableStructureControl).draggedRow.ActualHeight;
                }
                else
                {
                    rectTopBottomRight.Y = content.BottomRight.Y + (Control as TableStructureControl).droppedRowHeight;
                }
            }

            // When a row is moved over itself, the zone shrinks back to the row's own bounds,
            // because bottom minus height equals the top edge.
            if (Control.ToString().Contains("TableStructureControl") && (Control as TableStructureControl).copy == false && (Control as TableStructureControl).draggedRow == AdornedElement)
            {
                offset.Y = content.BottomRight.Y - content.Height;
                rectTopBottomRight.Y = content.BottomRight.Y;
            }

            // Rectangle enclosing "Bottom" indicator
            Point rectBottomTopRight = new Point();
            rectBottomTopRight.X = content.BottomRight.X;
            // Vertical midpoint: for a row spanning Y 0 to 30, 0 - (0 - 30) / 2 = 15. topRect
            // covers the upper half and bottomRect the lower half, since Rect orders its two
            // corners.
            rectBottomTopRight.Y = content.TopRight.Y - (content.TopRight.Y - content.BottomRight.Y) / 2;

            Rect topRect = new Rect(content.TopLeft, rectBottomTopRight);
            Rect bottomRect = new Rect(content.BottomLeft, rectBottomTopRight);

            Pen transPen = new Pen(new SolidColorBrush(Colors.Transparent), 2);

            SolidColorBrush topColor = new SolidColorBrush(Colors.Transparent);

            if (Position == "Top")
            {
                Rect selectToTopBorder;

                // For the section at index 2 of Sections, the outer edge of the top zone is raised
                // by another 8 units.
                if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel specificData = (AdornedElement as FrameworkElement).DataContext as SectionModel;

                    // Only checked when Sections has at least three entries.
                    if (Globals.ProjectData.Sections.Count > 2 && Globals.ProjectData.Sections[2] == specificData)
                    {
                        offset.Y -= 8;
                    }
                }

                // Top zone runs from the outer top corner down to the right end of the midpoint
                // line. For a 30-high row with a 30-high dragged row, that is Y -30 to 15.
                selectToTopBorder = new Rect(offset, topRect.BottomRight);

                drawingContext.DrawRectangle(topColor, transPen, selectToTopBorder);
            }

            if (Position == "Bottom")
            {
                // Bottom zone runs from the left end of the midpoint line down to the outer bottom
                // corner; with the same numbers, that is Y 15 to 60.
                Rect selectToBottomBorder = new Rect(bottomRect.TopLeft, rectTopBottomRight);

                drawingContext.DrawRectangle(topColor, transPen, selectToBottomBorder);
            }
        }

        private void dragRow(object sender, System.Windows.DragEventArgs e)
        {
            // Leaving Handled false lets DragOver keep routing to other handlers.
            e.Handled = false;
        }

        private void dropRow(object sender, DragEventArgs e)
        {
            
            if (Control.ToString().Contains("TableStructureControl"))
            {
                TableStructureControl control = Control as TableStructureControl;

                // The dragged row's DataContext is read before moveRow runs and is stored as
                // droppedRow afterward; it is null when no row was being dragged.
                var tempContext = control.draggedRow != null ? control.draggedRow.DataContext : null;

                // If dragged row is not null, move element 
                if (control.draggedRow != null)
                {
                    // Move row 
                    control.moveRow(control.draggedRow, AdornedElement as FrameworkElement, Position);
                }

                control.droppedRow = tempContext;

            }
            // Handled stays false, so the Drop event keeps routing after this handler.
            e.Handled = false;
        }
    }

}
