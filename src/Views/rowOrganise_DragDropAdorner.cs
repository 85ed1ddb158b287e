using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Contains the logic and graphics for the invisible highlighter indicating where the current row is being dragged from and to.
    /// </summary>
    public class rowOrganise_DragDropAdorner : Adorner
    {
        //-----Fields-----\\
        private string Position;
        private object Control;


        //-----constructors-----\\
        /// <summary>
        /// The constructor for the drag & drop highlighter for sections
        /// </summary>
        public rowOrganise_DragDropAdorner(UIElement adornedElement, string position, object dataContext) : base(adornedElement)
        {
            // Unlike the ghost, this zone must take hits, because it is the element that receives
            // the drop. Drawing it opaque over the row it marks would block the drag.
            IsHitTestVisible = true; // If the highlighter draws something that covers what it highlights, it needs to not be visible or else it will stop the drag & drop motion, by blocking data.
            AllowDrop = true;
            Drop += dropRow;
            DragOver += dragRow;

            // Only "Top" and "Bottom" are accepted, because OnRender and moveRow branch on these
            // exact strings.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }

            Position = position;
            Control = dataContext;
        }



        //-----Methods-----\\
        //
        // Summary:
        //     When overridden in a derived class, participates in rendering operations that
        //     are directed by the layout system. The rendering instructions for this element
        //     are not used directly when this method is invoked, and are instead preserved
        //     for later asynchronous use by layout and drawing.
        //
        // Parameters:
        //   drawingContext:
        //     The drawing instructions for a specific element. This context is provided to
        //     the layout system.
        protected override void OnRender(DrawingContext drawingContext)
        {




            //creates the highlight on the adorned element
            Rect adornedElementRect = new Rect(AdornedElement.RenderSize);

            Point topLeft = new Point();
            Point bottomRight = new Point();


            if (Control.ToString().Contains("OrganiseStructureControl"))
            {
                //calculate transformed rectangle dimensions for normal operation
                topLeft.X = adornedElementRect.TopLeft.X;
                if ((Control as OrganiseStructureControl).draggedRow != null)
                {
                    // The zone reaches out by the dragged row's height, so the gap it leaves can
                    // be hit while the row is away.
                    topLeft.Y = adornedElementRect.TopLeft.Y - (Control as OrganiseStructureControl).draggedRow.ActualHeight;
                }
                else
                {
                    // After a drop, draggedRow is null, so the stored height of the dropped row
                    // keeps the zone the same size.
                    topLeft.Y = adornedElementRect.TopLeft.Y - (Control as OrganiseStructureControl).droppedRowHeight; //this adapts it to the final
                }


                bottomRight.X = adornedElementRect.BottomRight.X;
                if ((Control as OrganiseStructureControl).draggedRow != null)
                {
                    bottomRight.Y = adornedElementRect.BottomRight.Y + (Control as OrganiseStructureControl).draggedRow.ActualHeight;
                }
                else
                {
                    bottomRight.Y = adornedElementRect.BottomRight.Y + (Control as OrganiseStructureControl).droppedRowHeight;
                }
            }




            //keep the original dimensions when the dragged row adorns itself and is not being copied

            if(Control.ToString().Contains("OrganiseStructureControl") && ((Control as OrganiseStructureControl).copy == false && (Control as OrganiseStructureControl).draggedRow == AdornedElement))
            {
                // A row dragged over itself, and not copied, keeps its own bounds, so it does not
                // cover its neighbours.
                topLeft.Y = adornedElementRect.BottomRight.Y - adornedElementRect.Height;
                bottomRight.Y = adornedElementRect.BottomRight.Y;
            }



            //kept the same for both copy-paste and normal operations
            Point middleRight = new Point();
            middleRight.X = adornedElementRect.BottomRight.X;
            // This is the vertical midpoint. Each row is split into a top half and a bottom half,
            // one for each Position.
            middleRight.Y = adornedElementRect.TopRight.Y - (adornedElementRect.TopRight.Y - adornedElementRect.BottomRight.Y) / 2;
            Rect topHighlight = new Rect(adornedElementRect.TopLeft, middleRight);
            Rect bottomHighlight = new Rect(adornedElementRect.BottomLeft, middleRight);


            Pen drawingPen = new Pen(new SolidColorBrush(System.Windows.Media.Colors.Transparent), 2);
            System.Windows.Media.SolidColorBrush highlightBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);


            //resize rectangle
            if (Position == "Top")
            {
                Rect topHighlightReducedSize;

                //hacky solution to make subsection 1's highlights look right
                if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
                {
                    SectionModel temp = (AdornedElement as FrameworkElement).DataContext as SectionModel;
                    // Skipped if there are fewer than three sections. The extra 8 up applies only
                    // to the section at index 2.
                    if ((Control as OrganiseStructureControl).ProjectProperty.Sections.Count() > 2 && (Control as OrganiseStructureControl).ProjectProperty.Sections[2] == temp)
                    {
                        topLeft.Y = topLeft.Y - 8d;
                    }
                }

                topHighlightReducedSize = new Rect(topLeft, topHighlight.BottomRight);
                drawingContext.DrawRectangle(highlightBrush, drawingPen, topHighlightReducedSize);
            }
            if (Position == "Bottom")
            {
                Rect bottomHighlightReducedSize = new Rect(bottomHighlight.TopLeft, bottomRight);
                drawingContext.DrawRectangle(highlightBrush, drawingPen, bottomHighlightReducedSize);
            }
        }



        //method to handle the events when dragging & dropping
        private void dragRow(object sender, DragEventArgs e)
        {
            // Left unhandled so DragOver still bubbles to the outer handlers.
            e.Handled = false;
        }


        /// <summary>
        /// Handles when an item is dropped in the control
        /// </summary>
        private void dropRow(object sender, DragEventArgs e)
        {
            if (Control.ToString().Contains("OrganiseStructureControl"))
            {
                OrganiseStructureControl currentControl = Control as OrganiseStructureControl;
                // The item is read before moveRow, so it can still be stored after the row is
                // moved.
                object itemToMove = currentControl.draggedRow?.DataContext;

                if (currentControl.draggedRow != null)
                {
                    currentControl.moveRow(currentControl.draggedRow, AdornedElement as FrameworkElement, Position);
                }

                // Set even when nothing was dragged, in which case it becomes null.
                currentControl.droppedRow = itemToMove;
            }

            e.Handled = false;
        }
    }
}
