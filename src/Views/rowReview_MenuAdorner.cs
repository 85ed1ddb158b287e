/*
 * Draws a small circular plus button on the top or bottom edge of a review row. When the button is
 * clicked, it fans out round menu items for adding a section, a subsection and a task, plus a
 * snippet when the owning control allows snippets. The constructor classifies the row from its
 * data context. OnRender then works out the button centre twice: in the adorner's own coordinates
 * for drawing, and in the coordinates of the supplied relative element for hit testing. The mouse
 * handlers toggle openMenu, rebuild the same item layout in relative coordinates to find which
 * item was pressed, and hand that action to ReviewOutputControl. Drawing and click testing share
 * the menuWidth, menuHeight, Position and topSection fields, so any change to the layout in a draw
 * method must be matched in its click handler.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Each instance serves exactly one edge of its row, chosen by the position argument to the
    /// constructor.
    /// </summary>
    public class rowReview_MenuAdorner : Adorner
    {

        /// <summary>
        /// Row kind set by setRowContext; None marks a data context that matched none of its tests.
        /// </summary>
        private enum type { Section, Subsection, Task, Snippet, None}
        private type rowType;


        /// <summary>
        /// Holds either "Top" or "Bottom"; the constructor rejects anything else, and every layout
        /// branch compares against these exact strings.
        /// </summary>
        private string Position;
        private ReviewOutputControl ReviewOutputControl;
        /// <summary>
        /// Element the button position is measured against. The handlers read the mouse relative to
        /// it too, so circleCenterPos and the mouse point share one coordinate space.
        /// </summary>
        private FrameworkElement parentGrid;
        private TaskModel TaskDataContext;
        private SectionModel TaskParent;

        private SectionModel SectionDataContext;

        /// <summary>
        /// Row flags set by setRowContext. Of these, only topSection changes the menu here: when it
        /// is set on a Top adorner, just the section item is offered.
        /// </summary>
        private bool topSection;
        private bool topSubsection;
        private bool bottomSubsection;
        private bool firstSubsectionTask;
        private bool lastSubsectionTask;
        private bool firstSectionTask;
        private bool lastSectionTask;

        /// <summary>
        /// Button centre in the adorner's own coordinates, used for drawing and as the start or end
        /// point of the item animations.
        /// </summary>
        private Point circleCenter;
        /// <summary>
        /// Same centre in parentGrid coordinates, used by every hit test and refreshed on each
        /// render.
        /// </summary>
        private Point circleCenterPos;
        /// <summary>
        /// Opacity of the button outline and marks; this class only ever raises it to 1, on hover,
        /// and never lowers it again.
        /// </summary>
        private double opacity;
        /// <summary>
        /// Static so the field initialisers below can use it; it is also the radius of each menu
        /// item and of every hit circle.
        /// </summary>
        private static double radius = 12.5;
        /// <summary>
        /// The defaults match the three-item layout (50 by 25). OnRender resets both values on each
        /// pass according to AllowSnippets, and the click handlers read whatever the last render
        /// left.
        /// </summary>
        private double menuWidth = radius * 4;
        private double menuHeight = radius * 2;
        /// <summary>
        /// openMenu is the current toggle state. opened latches true on the first open, so
        /// drawMenuItem keeps drawing items while they animate back after the menu closes.
        /// </summary>
        private bool openMenu;
        private bool opened;

        /// <summary>
        /// relativePosElement must be an ancestor of this adorner, because OnRender calls
        /// TransformToAncestor on it.
        /// </summary>
        public rowReview_MenuAdorner(UIElement adornedElement, string position, double opacity, ReviewOutputControl dataContext, FrameworkElement relativePosElement) : base(adornedElement)
        {
            parentGrid = relativePosElement;
            IsHitTestVisible = true;
            AllowDrop = true;
            this.opacity = opacity;
            Drop += drop;
            MouseMove += mouseOver;

            // Exactly one click handler is attached, chosen once here. Its hit geometry must match
            // the layout that OnRender draws for the same AllowSnippets value.
            if (dataContext.AllowSnippets)
            {
                MouseDown += clickedSnippets;
            }
            else
            {
                MouseDown += clicked;
            }

            // Checked after the handlers are attached, so a bad position throws before any row
            // context is read.
            if (position != "Top" && position != "Bottom")
            {
                throw new InvalidOperationException();
            }
            Position = position;
            ReviewOutputControl = dataContext;
            
            // Must run after ReviewOutputControl is assigned, because the task and subsection
            // cases call its getPathToSection.
            setRowContext();
        }

        /// <summary>
        /// This method defines the rowtype of the adorner
        /// </summary>
        private void setRowContext()
        {
            //The adorner is created for a task
            if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                // Rows are classified by the text of the data context's ToString. TaskParent is
                // the section that owns the task, and its path decides which neighbourhood flags
                // apply.
                TaskDataContext = (AdornedElement as FrameworkElement).DataContext as TaskModel;
                TaskParent = TaskDataContext.getParentSection();
                List<SectionModel> path = ReviewOutputControl.getPathToSection(TaskParent.SectionID.ToString());
                // With a one-entry path, path[0] itself holds the task, so first and last are
                // judged in its own Tasks list; lastSectionTask also needs that section to have no
                // child sections. Example: with three tasks and this one at index 2, both last
                // flags are set; at index 0, both first flags are set.
                if (path.Count == 1)
                {
                    if (path[0].ChildSections.Count == 0 && path[0].Tasks.IndexOf(TaskDataContext) == path[0].Tasks.Count - 1)
                    {
                        lastSectionTask = true;
                    }
                    if (path[0].Tasks.IndexOf(TaskDataContext) == path[0].Tasks.Count - 1)
                    {
                        lastSubsectionTask = true;
                    }
                    if (path[0].Tasks.IndexOf(TaskDataContext) == 0)
                    {
                        firstSectionTask = true;
                        firstSubsectionTask = true;
                    }
                }
                else
                {
                    // Otherwise the task's parent lies below path[0]. First and last are judged in
                    // the parent's Tasks, and lastSectionTask also needs the parent to be the
                    // final entry of path[0].ChildSections.
                    if (TaskParent.Tasks.IndexOf(TaskDataContext) == 0)
                    {
                        firstSubsectionTask = true;
                    }
                    if (TaskParent.Tasks.IndexOf(TaskDataContext) == TaskParent.Tasks.Count - 1)
                    {
                        lastSubsectionTask = true;
                    }

                    if (path[0].ChildSections.IndexOf(TaskParent) == path[0].ChildSections.Count - 1 && TaskParent.Tasks.IndexOf(TaskDataContext) == TaskParent.Tasks.Count - 1)
                    {
                        lastSectionTask = true;
                    }
                    
                }
                rowType = type.Task;
            }
            //The adorner is created for a section
            else if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                // Membership in Globals.ProjectData.Sections separates a top-level section from a
                // subsection.
                SectionDataContext = (AdornedElement as FrameworkElement).DataContext as SectionModel;
                if (Globals.ProjectData.Sections.Contains(SectionDataContext))
                {
                    // topSection is set only for the entry at index 2 of that list; it is the flag
                    // the menu layout reads.
                    if (Globals.ProjectData.Sections[2] == SectionDataContext)
                    {
                        topSection = true;
                    }
                    rowType = type.Section;
                }
                else
                {
                    // For a subsection, the first entry of its path is compared with the top-level
                    // list and searched for this subsection among its ChildSections.
                    List<SectionModel> parent = ReviewOutputControl.getPathToSection(SectionDataContext.SectionID.ToString());
                    // bottomSubsection needs an empty subsection: no tasks, and no child sections
                    // unless nesting is off. That subsection must also sit either under the final
                    // top-level section or last among path[0]'s ChildSections. Both checks can set
                    // the flag, and neither clears it.
                    if (Globals.ProjectData.Sections[Globals.ProjectData.Sections.Count - 1] == parent[0])
                    {
                        if (SectionDataContext.ChildSections.Count == 0 || !ReviewOutputControl.NestedSubsections)
                        {
                            if (SectionDataContext.Tasks.Count == 0)
                            {
                                bottomSubsection = true;
                            }
                        }
                    }
                    if(parent[0].ChildSections.IndexOf(SectionDataContext) == parent[0].ChildSections.Count - 1)
                    {
                        if (SectionDataContext.ChildSections.Count == 0 || !ReviewOutputControl.NestedSubsections)
                        {
                            if (SectionDataContext.Tasks.Count == 0)
                            {
                                bottomSubsection = true;
                            }
                        }
                    }
                    // topSubsection means this is the first child of path[0] and path[0] has no
                    // tasks of its own.
                    if(parent[0].ChildSections.IndexOf(SectionDataContext) == 0 && parent[0].Tasks.Count == 0)
                    {
                        topSubsection = true;
                    }

                    rowType = type.Subsection;
                }
                
            }
            else if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
            {
                rowType = type.Snippet;
            }
            else
            {
                rowType = type.None;
            }
        }
        
        /// <summary>
        /// Recomputes the button position on every pass, then draws the menu items before the
        /// button. Items animating out from circleCenter therefore start hidden beneath the
        /// button's white fill.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            
            // The rect sits at the origin, so TopLeft is (0, 0) and BottomLeft is (0, Height) of
            // the row's measured size.
            Rect adornedElementRect = new Rect(AdornedElement.DesiredSize);

            // Horizontal nudge of the button by row kind: 5 for a reworded snippet, 8 for one not
            // reworded, 2 for a task and 0 otherwise.
            double x = 0;
            if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SnippetModel"))
            {
                if(((AdornedElement as FrameworkElement).DataContext as SnippetModel).HasBeenReworded == true)
                {
                    x = 5;
                }
                if(((AdornedElement as FrameworkElement).DataContext as SnippetModel).HasBeenReworded == false)
                {
                    x = 8;
                }
            }
            if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
            {
                x = 2;
            }

            // Adorner origin in parentGrid coordinates. Example: origin (40, 100) on a task row of
            // height 30 with Position Bottom gives circleCenterPos (42, 130).
            Point p = TransformToAncestor(parentGrid).Transform(new Point(0, 0));



            circleCenterPos.X = p.X + x;
            if (Position == "Top")
            {
                circleCenterPos.Y = p.Y;
            }
            if (Position == "Bottom")
            {
                circleCenterPos.Y = p.Y + adornedElementRect.Height;
            }

            // Hover is also checked at render time, so a button already under the mouse is drawn
            // at full opacity without waiting for a MouseMove.
            Point point = Mouse.GetPosition(parentGrid);

            if(pointInCircle(point, circleCenterPos, radius) == true)
            {
                opacity = 1;
            }

            // The local centre uses the same x nudge as circleCenterPos, so drawing and hit
            // testing stay aligned.
            if (Position == "Top")
            {
                circleCenter.Y = adornedElementRect.TopLeft.Y;
                circleCenter.X = adornedElementRect.TopLeft.X + x;
            }
            if (Position == "Bottom")
            {
                circleCenter.Y = adornedElementRect.BottomLeft.Y;
                circleCenter.X = adornedElementRect.BottomLeft.X + x;
            }

            // The snippet layout is 43.75 by 37.5 with four items; the plain layout is 50 by 25
            // with three. Both sizes are set before drawing because the draw methods and the next
            // click read them.
            if(ReviewOutputControl.AllowSnippets == true)
            {
                menuWidth = radius * 3.5;
                menuHeight = radius * 3;
                drawContextMenuSnippets(drawingContext);
            }
            else
            {
                menuWidth = radius * 4;
                menuHeight = radius * 2;
                drawContextMenu(drawingContext);
            }

                

            // The white fill is fully opaque so items resting under the button stay hidden; only
            // the black outline and the marks follow the hover opacity.
            SolidColorBrush fillBrush = new SolidColorBrush(Colors.White);
            fillBrush.Opacity = 1;
            SolidColorBrush borderBrush = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            borderBrush.Opacity = opacity;
            Pen borderPen = new Pen(borderBrush, 1);
            drawingContext.DrawEllipse(fillBrush, borderPen, circleCenter, radius, radius);

            SolidColorBrush strokeBrush = new SolidColorBrush(Colors.Red);
            strokeBrush.Opacity = opacity;

            // The horizontal bar is always drawn, from the centre out by half the radius (6.25) on
            // each side.
            Point firstLinePoint = new Point();
            firstLinePoint.X = circleCenter.X + radius / 2;
            firstLinePoint.Y = circleCenter.Y;
            drawingContext.DrawLine(borderPen, circleCenter, firstLinePoint);
            firstLinePoint.X = circleCenter.X - radius / 2;
            firstLinePoint.Y = circleCenter.Y;
            drawingContext.DrawLine(borderPen, circleCenter, firstLinePoint);


            // The vertical bar is drawn only while the menu is closed, so the button reads as a
            // plus when closed and a minus when open.
            if (openMenu == false)
            {
                firstLinePoint.X = circleCenter.X;
                firstLinePoint.Y = circleCenter.Y + radius / 2;
                drawingContext.DrawLine(borderPen, circleCenter, firstLinePoint);
                firstLinePoint.X = circleCenter.X;
                firstLinePoint.Y = circleCenter.Y - radius / 2;
                drawingContext.DrawLine(borderPen, circleCenter, firstLinePoint);

            }
            
            
            } 

        /// <summary>
        /// Draws one item circle whose centre animates between the button and the item's slot, plus
        /// a text label while opening. Nothing is drawn until the menu has been opened once.
        /// itemContent selects the face: "S", "s", "Task" or "Snippet".
        /// </summary>
        private void drawMenuItem(Point menuItemCircleCenter, string itemContent, bool playOpenAnimation, DrawingContext drawingContext)
        {
            if (opened)
            {
                // A light grey outline is shared by the item circle and its label box.
                Pen outlinePen = new Pen(new SolidColorBrush(Color.FromRgb(208, 208, 208)), 1);

                FontFamilyConverter ffconv = new System.Windows.Media.FontFamilyConverter();
                // The font family comes from a converter; it is used only by the default text face
                // below.
                FontFamily stdFamily = ffconv.ConvertFromString("Segoe UI") as FontFamily;

                double heightOffset;
                // A lower-case first letter gets 3 units of bottom padding. The first character is
                // read, so itemContent must not be empty.
                if (char.IsUpper(itemContent[0]))
                {
                    heightOffset = 0;
                }
                else
                {
                    heightOffset = 3;
                }

                string description = "";
                // Default face: the text itself, at weight 999 (the highest FromOpenTypeWeight
                // accepts), in a white 16 by 16 border painted through a VisualBrush. Each of the
                // four named items below replaces this brush with an icon.
                TextBlock center = new TextBlock
                {
                    Text = itemContent,
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeight.FromOpenTypeWeight(999),
                    FontFamily = stdFamily,
                    Foreground = new SolidColorBrush(Colors.Red),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };
                Border centerBorder = new Border
                {
                    Width = 16,
                    Height = 16,
                    Padding = new Thickness(0, 0, 0, heightOffset),
                    Background = new SolidColorBrush(Colors.White),
                    Child = center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                VisualBrush visualbrush = new VisualBrush
                {
                    Visual = centerBorder
                };


                // Each icon is a XAML page from the application's resources, loaded into a Frame
                // and scaled by a Viewbox into the same white 16 by 16 border. The differing
                // paddings nudge each icon within that border.
                if (itemContent == "Snippet")
                {
                    description = "Add Snippet";
                    Frame frame = new Frame();
                    frame.Width = 40;
                    frame.Height = 40;
                    frame.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/postit_outline.xaml", UriKind.Absolute);
                    Viewbox viewbox = new Viewbox();
                    viewbox.Width = 12;
                    viewbox.Height = 12;
                    viewbox.Child = frame;
                    
                    centerBorder = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(2, 1, 0, 0),
                        Background = new SolidColorBrush(Colors.White),
                        Child = viewbox,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    visualbrush = new VisualBrush
                    {
                        Visual = centerBorder
                    };
                }
                if (itemContent == "Task")
                {
                    description = "Add Task";
                    Frame frame = new Frame();
                    frame.Width = 21;
                    frame.Height = 21;
                    frame.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/task.xaml", UriKind.Absolute);
                    Viewbox viewbox = new Viewbox();
                    viewbox.Width = 11;
                    viewbox.Height = 11;
                    viewbox.Child = frame;

                    centerBorder = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0, 0, 0, 0),
                        Background = new SolidColorBrush(Colors.White),
                        Child = viewbox,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    visualbrush = new VisualBrush
                    {
                        Visual = centerBorder
                    };
                }
                if (itemContent == "S")
                {
                    description = "Add Section";
                    Frame frame = new Frame
                    {
                        Background = new SolidColorBrush(Colors.White),
                        Margin = new Thickness(0, 0, 0, 0)
                    };
                    frame.Width = 6;
                    frame.Height = 6;
                    frame.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_section_variant.xaml", UriKind.Absolute);
                    Viewbox viewbox = new Viewbox();
                    viewbox.Width = 11;
                    viewbox.Height = 11;
                    viewbox.Child = frame;

                    centerBorder = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0, 0, 5, 1),
                        Background = new SolidColorBrush(Colors.White),
                        Child = viewbox,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    visualbrush = new VisualBrush
                    {
                        Visual = centerBorder
                    };
                }
                if (itemContent == "s")
                {
                    description = "Add Subsection";

                    Frame frame = new Frame
                    {
                        Background = new SolidColorBrush(Colors.White),
                        Margin = new Thickness(0,0,0,0)
                    };
                    frame.Width = 6;
                    frame.Height = 6;
                    frame.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_subsection_variant.xaml", UriKind.Absolute);
                    Viewbox viewbox = new Viewbox();
                    viewbox.Width = 11;
                    viewbox.Height = 11;
                    viewbox.Child = frame;
                    
                    centerBorder = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0, 0, 5, 4),
                        Background = new SolidColorBrush(Colors.White),
                        Child = viewbox,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    visualbrush = new VisualBrush
                    {
                        Visual = centerBorder
                    };
                }

                // With playOpenAnimation, the centre runs from the button to its slot in 150 ms.
                // Otherwise it runs back, which is how items retract after the menu closes.
                PointAnimation itemPointAnimation = new PointAnimation();

                if(playOpenAnimation == true)
                {
                    itemPointAnimation.Duration = TimeSpan.FromMilliseconds(150);
                    itemPointAnimation.From = circleCenter;
                    itemPointAnimation.To = menuItemCircleCenter;

                }
                else
                {
                    itemPointAnimation.Duration = TimeSpan.FromMilliseconds(150);
                    itemPointAnimation.From = menuItemCircleCenter;
                    itemPointAnimation.To = circleCenter;
                }

                AnimationClock itemclockAnimation = itemPointAnimation.CreateClock();
                // The ellipse centre is bound to the animation clock. Since From and To are both
                // set, the clock's values place the item while its radius stays fixed.
                drawingContext.DrawEllipse(visualbrush, outlinePen, menuItemCircleCenter, itemclockAnimation, radius, null, radius, null);

                Typeface typeface = new Typeface("Segoe UI");

                // The label needs the application resource "MainText" to be a SolidColorBrush, or
                // the cast fails.
                FormattedText ft = new FormattedText(
                description,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                12,
                (SolidColorBrush)Application.Current.Resources["MainText"]);

                // The label appears only while opening and sits left of the item. Its right end is
                // two radii (25) left of the item centre, vertically centred, in a white box
                // padded 5 on each side and 15 high. Example: item x -25 and text width 60 give
                // text at x -110 and a box from -115 to -45.
                if (playOpenAnimation == true)
                {
                    Point descPoint = menuItemCircleCenter;
                    descPoint.X = menuItemCircleCenter.X - radius * 2 - ft.Width;
                    descPoint.Y = menuItemCircleCenter.Y - ft.Height / 2;
                    Point descRectTopLeft = descPoint;
                    descRectTopLeft.X = descRectTopLeft.X - 5;
                    descRectTopLeft.Y = descRectTopLeft.Y;
                    Point descRectBottomRight = descPoint;
                    descRectBottomRight.X = descRectBottomRight.X + ft.Width + 5;
                    descRectBottomRight.Y = descRectBottomRight.Y + 15;
                    drawingContext.DrawRectangle(new BrushConverter().ConvertFromString("White") as SolidColorBrush, outlinePen, new Rect(descRectTopLeft, descRectBottomRight));
                    drawingContext.DrawText(ft, descPoint);
                }
            }
        }

        /// <summary>
        /// Lays out the three plain items to the left of the button. With sizes 50 by 25 and the
        /// button at (0, 0), menuBottomLeft is (-12.5, -37.5) and menuTopRight is (-62.5, 62.5).
        /// That places "S" at (-25, -25), "s" at (-37.5, 0) and "Task" at (-25, 25), an arc around
        /// the button's left side.
        /// </summary>
        private void drawContextMenu(DrawingContext drawingContext)
        {

            Point menuBottomLeft = new Point()
            {
                X = circleCenter.X - radius,
                Y = circleCenter.Y - radius - menuHeight
            };

            Point menuTopRight = new Point()
            {
                X = circleCenter.X - radius - menuWidth,
                Y = circleCenter.Y + radius + menuHeight
            };
            // Together with menuTopRight, this spans x from -62.5 to 12.5 and y from -37.5 to 62.5
            // in that example, covering the button and every slot.
            Point GrandparentContainerTopRight = new Point()
            {
                X = circleCenter.X - radius + menuWidth / 2,
                Y = circleCenter.Y - radius - menuHeight
            };


            Point menuItemCircleCenter = new Point();

            // The transparent rectangle is drawn only while open. Its non-null brush makes the
            // whole menu area hit-testable, so presses between items still reach this adorner.
            if(openMenu == true)
            {  
                    Brush lineBrush = new SolidColorBrush(Colors.Transparent);
                    Pen linePen = new Pen(new SolidColorBrush(Colors.Transparent), 1);
                    Rect containerBackground = new Rect(menuTopRight, GrandparentContainerTopRight);
                    drawingContext.DrawRectangle(lineBrush, linePen, containerBackground);

                    // On a Top adorner of the top section, only the section item is drawn, moved
                    // to the middle slot (-37.5, 0) in the example; the subsection and task items
                    // are skipped.
                    if (topSection == false || Position != "Top")
                    {
                        menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius;
                        menuItemCircleCenter.Y = menuBottomLeft.Y + radius;
                    }
                    else
                    {
                        menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                        menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 2 + radius;
                    }
                    drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);
                    if (topSection == false || Position != "Top")
                    {
                        menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                        menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 2 + radius;
                        drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);
                        
                    }
                    if (topSection == false || Position != "Top")
                    {
                        menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius;
                        menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 4 + radius;
                        drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
                    }
            }
            else
            {
                // This branch repeats the open layout exactly, with playOpenAnimation false so the
                // items run back into the button. A change to any slot must be made in both
                // branches and in clicked.
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius;
                }
                else
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 2 + radius;
                }
                drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius *2;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius *2 + radius;
                    drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
                }
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 4 + radius;
                    drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
                }
            }

        }

        /// <summary>
        /// Four-item layout used when snippets are allowed. With sizes 43.75 by 37.5 and the button
        /// at (0, 0), menuBottomLeft is (-12.5, -50) and menuTopRight is (-56.25, 50). That places
        /// "S" at (-15.625, -37.5), "s" at (-31.25, -14), "Task" at (-31.25, 14) and "Snippet" at
        /// (-15.625, 37.5).
        /// </summary>
        private void drawContextMenuSnippets(DrawingContext drawingContext)
        {

            Point menuBottomLeft = new Point()
            {
                X = circleCenter.X - radius,
                Y = circleCenter.Y - radius - menuHeight
            };

            Point menuTopRight = new Point()
            {
                X = circleCenter.X - radius - menuWidth,
                Y = circleCenter.Y + radius + menuHeight
            };
            Point GrandparentContainerTopRight = new Point()
            {
                X = circleCenter.X - radius + menuWidth / 2,
                Y = circleCenter.Y - radius - menuHeight
            };


            Point menuItemCircleCenter = new Point();

            if (openMenu == true)
            {
                Brush lineBrush = new SolidColorBrush(Colors.Transparent);
                Pen linePen = new Pen(new SolidColorBrush(Colors.Transparent), 1);
                Rect containerBackground = new Rect(menuTopRight, GrandparentContainerTopRight);
                drawingContext.DrawRectangle(lineBrush, linePen, containerBackground);

                // The 1.5 offsets on the two inner items push them 1.5 units further apart
                // vertically, from -12.5 and 12.5 to -14 and 14.
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius*1.5;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius;
                }
                else
                {
                    // For the top section's Top adorner, the single section item uses a local
                    // container of the plain 50 by 25 size. It lands at (-37.5, 0), the same slot
                    // as in the plain layout.
                    Point containerBottomLeft = new Point()
                    {
                        X = circleCenter.X - radius,
                        Y = circleCenter.Y - radius - radius * 2
                    };

                    Point containerTopRight = new Point()
                    {
                        X = circleCenter.X - radius - radius * 4,
                        Y = circleCenter.Y + radius + radius * 2
                    };
                    menuItemCircleCenter.X = containerTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = containerBottomLeft.Y + radius * 2 + radius;
                }
                drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 2 + radius - 1.5;
                    drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);

                }
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = menuTopRight.Y - radius*2 - radius + 1.5;
                    drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
                }
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius*1.5;
                    menuItemCircleCenter.Y = menuTopRight.Y - radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "Snippet", true, drawingContext);
                }
            }
            else
            {
                // This branch mirrors the open layout with playOpenAnimation false. Slot changes
                // must be made here, above and in clickedSnippets together.
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius;
                }
                else
                {
                    Point containerBottomLeft = new Point()
                    {
                        X = circleCenter.X - radius,
                        Y = circleCenter.Y - radius - radius * 2
                    };

                    Point containerTopRight = new Point()
                    {
                        X = circleCenter.X - radius - radius * 4,
                        Y = circleCenter.Y + radius + radius * 2
                    };
                    menuItemCircleCenter.X = containerTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = containerBottomLeft.Y + radius * 2 + radius;
                }
                drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = menuBottomLeft.Y + radius * 2 + radius - 1.5;
                    drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
                }
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + radius * 2;
                    menuItemCircleCenter.Y = menuTopRight.Y - radius * 2 - radius + 1.5;
                    drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
                }
                if (topSection == false || Position != "Top")
                {
                    menuItemCircleCenter.X = menuTopRight.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = menuTopRight.Y - radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "Snippet", false, drawingContext);
                }
            }

        }

        /// <summary>
        /// Raises the button to full opacity the first time the mouse is over it; the opacity check
        /// stops a re-render on every later move.
        /// </summary>
        private void mouseOver(object sender, MouseEventArgs e)
        {
            Point point = Mouse.GetPosition(parentGrid);
            if (pointInCircle(point, circleCenterPos, radius) == true && opacity != 1)
            {
                opacity = 1;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Handles a press for the three-item layout. A press inside the button toggles the menu
        /// and re-renders. Then, if the menu is open, the press is tested against each slot,
        /// rebuilt in parentGrid coordinates from circleCenterPos with the drawContextMenu
        /// formulas.
        /// </summary>
        private void clicked(object sender, MouseButtonEventArgs e)
        {
            Point point = Mouse.GetPosition(parentGrid);
            if (pointInCircle(point, circleCenterPos, radius))
            {
                if(openMenu == false)
                {
                    openMenu = true;
                    opened = true;
                }
                else
                {
                    openMenu = false;
                }
                InvalidateVisual();
            }
            // This also runs on the press that just opened the menu. Every slot lies at least 35
            // units from the button centre, so a press inside the button's 12.5 circle cannot also
            // hit an item.
            if(openMenu == true)
            {
                Point menuBottomLeft = new Point()
                {
                    X = circleCenterPos.X - radius,
                    Y = circleCenterPos.Y - radius - menuHeight
                };

                Point menuTopRight = new Point()
                {
                    X = circleCenterPos.X - radius - menuWidth,
                    Y = circleCenterPos.Y + radius + menuHeight
                };

                // A slot left at (0, 0) counts as not shown. The subsection and task slots stay
                // there on the top section's Top adorner, so only the section item can be picked.
                Point menuSConePos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuSConePos.X = menuTopRight.X + menuWidth / 2 + radius;
                    menuSConePos.Y = menuBottomLeft.Y + radius;
                }
                else
                {
                    menuSConePos.X = menuTopRight.X + radius * 2;
                    menuSConePos.Y = menuBottomLeft.Y + radius * 2 + radius;
                }

                Point menuSStwoPos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuSStwoPos.X = menuTopRight.X + radius * 2;
                    menuSStwoPos.Y = menuBottomLeft.Y + radius * 2 + radius;
                }
                Point menuTaskPos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuTaskPos.X = menuTopRight.X + menuWidth / 2 + radius;
                    menuTaskPos.Y = menuBottomLeft.Y + radius * 4 + radius;
                }

                if((menuSConePos.X != 0 || menuSConePos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuSConePos, radius) == true)
                    {
                        // After the owning control adds the row, this handler asks it to remove
                        // the adorners named "rowMenuAdorner" and sets selectRowText.
                        ReviewOutputControl.AddSection(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
                if((menuSStwoPos.X != 0 || menuSStwoPos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuSStwoPos, radius) == true)
                    {
                        ReviewOutputControl.AddSubsection(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
                if((menuTaskPos.X != 0 || menuTaskPos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuTaskPos, radius) == true)
                    {
                        ReviewOutputControl.AddTask(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
            }
            
        }

        /// <summary>
        /// Same flow as clicked, but for the four-item layout, with slot formulas taken from
        /// drawContextMenuSnippets. menuWidth and menuHeight hold the snippet sizes only after
        /// OnRender has run with AllowSnippets set.
        /// </summary>
        private void clickedSnippets(object sender, MouseButtonEventArgs e)
        {
            Point point = Mouse.GetPosition(parentGrid);
            if (pointInCircle(point, circleCenterPos, radius))
            {
                if (openMenu == false)
                {
                    openMenu = true;
                    opened = true;
                }
                else
                {
                    openMenu = false;
                }
                InvalidateVisual();
            }
            if (openMenu == true)
            {
                Point menuBottomLeft = new Point()
                {
                    X = circleCenterPos.X - radius,
                    Y = circleCenterPos.Y - radius - menuHeight
                };

                Point menuTopRight = new Point()
                {
                    X = circleCenterPos.X - radius - menuWidth,
                    Y = circleCenterPos.Y + radius + menuHeight
                };

                Point menuSConePos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuSConePos.X = menuTopRight.X + menuWidth / 2 + radius*1.5;
                    menuSConePos.Y = menuBottomLeft.Y + radius;
                }
                else
                {
                    Point containerBottomLeft = new Point()
                    {
                        X = circleCenterPos.X - radius,
                        Y = circleCenterPos.Y - radius - radius * 2
                    };

                    Point containerTopRight = new Point()
                    {
                        X = circleCenterPos.X - radius - radius * 4,
                        Y = circleCenterPos.Y + radius + radius * 2
                    };
                    menuSConePos.X = containerTopRight.X + radius * 2;
                    menuSConePos.Y = containerBottomLeft.Y + radius * 2 + radius;
                }

                Point menuSStwoPos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuSStwoPos.X = menuTopRight.X + radius * 2;
                    menuSStwoPos.Y = menuBottomLeft.Y + radius * 2 + radius - 1.5;
                }
                Point menuTaskPos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuTaskPos.X = menuTopRight.X + radius * 2;
                    menuTaskPos.Y = menuTopRight.Y - radius * 2 - radius + 1.5;
                }
                // The snippet slot also stays at (0, 0) on the top section's Top adorner and is
                // then skipped.
                Point menuSnippetPos = new Point();
                if (topSection == false || Position != "Top")
                {
                    menuSnippetPos.X = menuTopRight.X + menuWidth / 2 + radius*1.5;
                    menuSnippetPos.Y = menuTopRight.Y - radius * 2 + radius;
                }

                if ((menuSConePos.X != 0 || menuSConePos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuSConePos, radius) == true)
                    {
                        ReviewOutputControl.AddSection(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
                if ((menuSStwoPos.X != 0 || menuSStwoPos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuSStwoPos, radius) == true)
                    {
                        ReviewOutputControl.AddSubsection(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
                if ((menuTaskPos.X != 0 || menuTaskPos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuTaskPos, radius) == true)
                    {
                        ReviewOutputControl.AddTask(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
                if ((menuSnippetPos.X != 0 || menuSnippetPos.Y != 0) == true)
                {
                    if (pointInCircle(point, menuSnippetPos, radius) == true)
                    {
                        // Snippet insertion goes through the owning control the same way as the
                        // other three items.
                        ReviewOutputControl.AddSnippet(AdornedElement, Position);
                        ReviewOutputControl.removeRowAdorners("rowMenuAdorner");
                        ReviewOutputControl.selectRowText = true;
                    }
                }
            }

        }


        /// <summary>
        /// Inclusive distance test: a point exactly radius away counts as inside. Example: (3, 4)
        /// against centre (0, 0) is 5 away, which is inside 12.5. The radius parameter shadows the
        /// static field.
        /// </summary>
        private bool pointInCircle(Point point, Point CircleCenter, double radius)
        {
            if (Math.Sqrt(Math.Pow(point.X - CircleCenter.X, 2) + Math.Pow(point.Y - CircleCenter.Y, 2)) <= radius)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Because AllowDrop is set, drops over the adorner arrive here and are marked handled,
        /// which stops further routing of the Drop event.
        /// </summary>
        private void drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }
    }
}
