/*
 * Draws a round plus/minus handle on the top or bottom edge of a table row. When the handle is
 * clicked, circular menu items fan out to add a section, subsection or task next to that row, plus
 * a snippet item when snippets are allowed. The constructor checks the edge, attaches the mouse
 * and drop handlers and classifies the row from its data context. OnRender lays out the handle and
 * the items in adorner-local coordinates and stores the handle's position in parentGrid
 * coordinates in circleCenterPos; the click handlers rebuild the same layout from that stored
 * point. Clicking the handle toggles openMenu and repaints, while clicking an item calls the
 * matching Add method on the TableStructureControl and then asks it to remove row adorners.
 * OnRender sets menuWidth and menuHeight, and the click handlers read them, so item hit tests
 * follow the most recent render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;

using WritingHelper.Models;
using WritingHelper.Views;
using System.Windows.Markup;

namespace WritingHelper.Views
{
    /// <summary>
    /// Each instance owns one edge of one adorned row and keeps its own open/closed state, so the
    /// top and bottom adorners of the same row open and close independently.
    /// </summary>
    public class row_MenuAdorner : Adorner
    {

        //                 //
        // DATA Attributes //
        //                 //

        private string Position;
        /// <summary>
        /// The table that owns the rows: it supplies AllowSnippets and NestedSubsections, resolves
        /// section paths by ID, and carries out the add and adorner-removal actions that clicks
        /// trigger.
        /// </summary>
        private TableStructureControl tableStructureControl;
        /// <summary>
        /// The common reference element: the handle position and every mouse position are converted
        /// into its coordinates, so hit tests compare points in the same space; it must be a visual
        /// ancestor of this adorner, or TransformToAncestor throws.
        /// </summary>
        private FrameworkElement parentGrid;
        /// <summary>
        /// Opacity of the handle's outline and cross strokes; it starts at the caller's value and
        /// is raised to 1 once the pointer is found over the handle, in OnRender or in mouseOver.
        /// </summary>
        private double opacity;

        /// <summary>
        /// TaskDataContext and TaskParent are filled only for task rows, SectionDataContext only
        /// for section rows; the rest stay null.
        /// </summary>
        private TaskModel TaskDataContext;
        private SectionModel TaskParent;
        private SectionModel SectionDataContext;

        /// <summary>
        /// Kind of row under this adorner, written by setRowContext.
        /// </summary>
        private enum type { Section, Subsection, Task, Snippet, None }
        private type rowType;

        //                    //
        // BOOLS Atrributes //
        //                    //

        private bool topSection = false;
        /// <summary>
        /// Position flags computed once in setRowContext from the row's place in the section tree;
        /// each starts false and stays false unless a case below matches. topSection also changes
        /// the menu layout: on the top edge it shrinks the menu to the single section item.
        /// </summary>
        private bool topSubsection = false;
        private bool bottomSubsection = false;
        private bool firstSubsectionTask = false;
        private bool lastSubsectionTask = false;
        private bool firstSectionTask = false;
        private bool lastSectionTask = false;

        //                        //
        // MENU Visibility Bool's //
        //                        //

        private bool openMenu = false; // menu is currently open
        /// <summary>
        /// drawMenuItem draws nothing until opened is true, so the items first appear after the
        /// first click on the handle; after the menu closes they are still drawn and slide back
        /// into the handle.
        /// </summary>
        private bool opened = false; // menu has been opened at least once

        //                      //
        // ATTRIBUTES Menu Item //
        //                      //

        // -- attributes -------------------------- 
        private double menuWidth = radius * 4;
        /// <summary>
        /// Menu box size: 4 by 2 radii (50 × 25) for the three-item menu and 3.5 by 3 radii (43.75
        /// × 37.5) for the snippet menu. OnRender resets both on every pass, and the click handlers
        /// read whatever was set last.
        /// </summary>
        private double menuHeight = radius * 2;

        /// <summary>
        /// circleCenter is in adorner-local coordinates and is used for drawing; circleCenterPos is
        /// the same point in parentGrid coordinates and is used for hit tests. OnRender writes
        /// both.
        /// </summary>
        private Point circleCenter;
        private Point circleCenterPos;
        /// <summary>
        /// Radius of the handle and of each menu item, and also the click hit-test radius; every
        /// layout offset is a multiple of it, so changing it scales the whole menu and its click
        /// targets together.
        /// </summary>
        private static double radius = 12.5;

        /// <summary>
        /// position must be exactly "Top" or "Bottom" (the comparison is case-sensitive); any other
        /// value throws InvalidOperationException, after the event handlers have already been
        /// attached. relativePosElement becomes parentGrid.
        /// </summary>
        public row_MenuAdorner(UIElement adornedElement, string position, double opacity, TableStructureControl dataContext, FrameworkElement relativePosElement) : base(adornedElement)
        {
            this.parentGrid = relativePosElement;
            // Hit-test visibility lets the adorner receive the mouse events wired below, and
            // AllowDrop lets drop events reach it as well.
            this.IsHitTestVisible = true;
            this.AllowDrop = true;
            this.opacity = opacity;

            // drop only marks the event handled, so a drop that lands on the adorner stops here
            // instead of routing further.
            Drop += drop;
            MouseMove += mouseOver;

            // The click handler is picked once, from AllowSnippets at construction, while OnRender
            // reads the flag again on every pass; the drawn layout and the clickable layout match
            // only while the flag keeps the value it had here.
            if (dataContext.AllowSnippets)
            {
                MouseDown += clickedSnippets;
            }
            else MouseDown += clicked;

            if ((position == "Top") || (position == "Bottom"))
            {
                this.Position = position;
            }
            else throw new InvalidOperationException();

            // Must be assigned before setRowContext runs, because that method calls
            // getPathToSection on it.
            tableStructureControl = dataContext;
            setRowContext();
        }

        // --------------------
        // set context of row
        // --------------------

        private void setRowContext()
        {
            // Classifies the row by searching the text of the data context's ToString, which is
            // the full type name for a type with no override; TaskModel is tested first. The
            // adorned element must be a FrameworkElement with a non-null DataContext, or this line
            // throws.
            if (((AdornedElement as FrameworkElement).DataContext.ToString()).Contains("TaskModel"))
            {
                TaskDataContext = ((AdornedElement as FrameworkElement).DataContext as TaskModel);
                // Parent section of the task; the first and last checks below are measured against
                // it and against path[0].
                TaskParent = TaskDataContext.getParentSection();

                if (TaskParent == null) // for section not visible (not in sections are section adorner is)
                {
                    // Returning here leaves every position flag false and rowType at its default
                    // value.
                    return;
                }

                // Section path looked up by the parent's ID text; its first entry, path[0], is the
                // section that the checks below compare against.
                List<SectionModel> path = tableStructureControl.getPathToSection(TaskParent.SectionID.ToString());

                // One-entry path: the task's position in path[0]'s own task list decides the
                // flags. A first task sets both first flags. A last task sets lastSubsectionTask,
                // and also lastSectionTask when path[0] has no child sections. Example: path[0]
                // has 3 tasks and no children and the task is at index 2, so lastSubsectionTask
                // and lastSectionTask are set; a sole task at index 0 sets all four flags.
                if (path.Count == 1)
                {
                    if (path[0].ChildSections.Count == 0)
                    {
                        if (path[0].Tasks.IndexOf(TaskDataContext) == (path[0].Tasks.Count - 1))
                        {
                            lastSectionTask = true;
                        }
                    }

                    if (path[0].Tasks.IndexOf(TaskDataContext) == (path[0].Tasks.Count - 1))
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
                    // Longer path: first and last are judged inside TaskParent's own task list.
                    if (TaskParent.Tasks.IndexOf(TaskDataContext) == 0)
                    {
                        firstSubsectionTask = true;
                    }

                    if (TaskParent.Tasks.IndexOf(TaskDataContext) == (TaskParent.Tasks.Count - 1))
                    {
                        lastSubsectionTask = true;
                    }

                    // lastSectionTask needs two things: TaskParent is the last child of path[0],
                    // and the task is last inside TaskParent. Example: path[0] has 3 children and
                    // TaskParent is child 2 with 4 tasks; a task at index 3 sets
                    // lastSubsectionTask and lastSectionTask, and a task at index 1 sets neither.
                    if (path[0].ChildSections.IndexOf(TaskParent) == (path[0].ChildSections.Count - 1))
                    {
                        if (TaskParent.Tasks.IndexOf(TaskDataContext) == (TaskParent.Tasks.Count - 1))
                        {
                            lastSectionTask = true;
                        }
                    }
                }
                rowType = type.Task;
                return;
            }
            else if (((AdornedElement as FrameworkElement).DataContext.ToString()).Contains("SectionModel"))
            {
                // Section rows split into root sections, which are found directly in
                // Globals.ProjectData.Sections, and nested subsections.
                SectionDataContext = ((AdornedElement as FrameworkElement).DataContext as SectionModel);
                if (Globals.ProjectData.Sections.Contains(SectionDataContext)) // is root section
                {
                    // topSection is set only for the root entry at index 2 of the project's
                    // section list; for that row the top-edge menu shows just the section item.
                    if (Globals.ProjectData.Sections[2] == SectionDataContext)
                    {
                        topSection = true;
                    }
                    rowType = type.Section;
                }
                else
                {
                    // For a nested section, path[0] is again the section whose child list is
                    // compared.
                    List<SectionModel> path = tableStructureControl.getPathToSection(SectionDataContext.SectionID.ToString());

                    // bottomSubsection can be set by either of two routes: path[0] is the last
                    // root section, or this section is the last child of path[0]. Both routes also
                    // require the section to have no tasks and either no child sections or nested
                    // subsections turned off.
                    if (Globals.ProjectData.Sections[Globals.ProjectData.Sections.Count - 1] == path[0])
                    {
                        // With NestedSubsections false, the section's own child sections do not
                        // matter to this check.
                        if ((SectionDataContext.ChildSections.Count == 0) || (tableStructureControl.NestedSubsections == false))
                        {
                            if (SectionDataContext.Tasks.Count == 0)
                            {
                                bottomSubsection = true;
                            }
                        }
                    }
                    if (path[0].ChildSections.IndexOf(SectionDataContext) == (path[0].ChildSections.Count - 1))
                    {
                        if ((SectionDataContext.ChildSections.Count == 0) || (tableStructureControl.NestedSubsections == false))
                        {
                            if (SectionDataContext.Tasks.Count == 0)
                            {
                                bottomSubsection = true;
                            }
                        }
                    }
                    // topSubsection: this section is the first child of path[0] and path[0] has no
                    // tasks of its own. Example: path[0] has 0 tasks and children [A, B], so A
                    // gets topSubsection; if path[0] had one task, neither would.
                    if (path[0].ChildSections.IndexOf(SectionDataContext) == 0)
                    {
                        if (path[0].Tasks.Count == 0)
                        {
                            topSubsection = true;
                        }
                    }
                    rowType = type.Subsection;
                }
                return;
            }
            else if (((AdornedElement as FrameworkElement).DataContext.ToString()).Contains("SectionModel"))
            {
                rowType = type.Snippet;
            }
            rowType = type.None;
        }

        //                            //
        // ADORNER Render & Updates //
        //                            //

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A Rect built from DesiredSize has its top-left corner at (0, 0), so the local handle
            // center computed below is just an offset into the row.
            Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);

            // Handle center in parentGrid coordinates: the adorner's origin mapped into parentGrid
            // plus 21.5% of the row width. For a 400-wide row whose adorner origin sits at (30,
            // 120), X is 30 + 86 = 116. The click handlers rely on this stored value.
            circleCenterPos.X = (this.TransformToAncestor(parentGrid).Transform(new Point(0, 0)).X) + adornedElementRect.Width * 0.215;
            if (Position == "Top")
            {
                // Top edge: the handle center sits on the row's upper border, so the circle
                // reaches half above and half below it.
                circleCenterPos.Y = this.TransformToAncestor(parentGrid).Transform(new Point(0, 0)).Y;
            }
            else if (Position == "Bottom")
            {
                // Bottom edge: adds the row's desired height, putting the center on the lower
                // border; in the example above, a 40-high row gives Y = 160.
                circleCenterPos.Y = (this.TransformToAncestor(parentGrid).Transform(new Point(0, 0)).Y) + adornedElementRect.Height;
            }

            // point to evaluate if mouse is over

            Point adornedElementMousePoint = Mouse.GetPosition(parentGrid);

            // Raising the stroke to full opacity here covers renders that happen while the pointer
            // is already over the handle, without waiting for a mouse move.
            if (pointInCircle(adornedElementMousePoint, circleCenterPos, radius))
            {
                opacity = 1;
            }

            //  -- icon center on screen -- //

            if (Position == "Top")
            {
                // The same 21.5% offset in local coordinates, so circleCenter and circleCenterPos
                // differ only by the adorner's origin in parentGrid.
                circleCenter.Y = adornedElementRect.TopLeft.Y;
                circleCenter.X = adornedElementRect.TopLeft.X + adornedElementRect.Width * 0.215;
            }
            else if (Position == "Bottom")
            {
                circleCenter.Y = adornedElementRect.BottomLeft.Y;
                circleCenter.X = adornedElementRect.BottomLeft.X + adornedElementRect.Width * 0.215;
            }
            // draw context menu:
            if (tableStructureControl.AllowSnippets)
            {
                // The snippet layout needs room for four items, so it uses 43.75 × 37.5 instead of
                // 50 × 25. These values must be set before the menu is drawn, and the next click
                // reads them.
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



            //  draw white circle and lines  //

            Brush circleColor = new SolidColorBrush(Colors.White);
            circleColor.Opacity = 1;

            SolidColorBrush circleStrokeColor = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            circleStrokeColor.Opacity = opacity;
            Pen pen = new Pen(circleStrokeColor, 1);

            // The handle is drawn after the menu items, so it covers them while they slide into or
            // out of its center. The white fill stays opaque; only the outline follows opacity.
            drawingContext.DrawEllipse(circleColor, pen, circleCenter, radius, radius);

            SolidColorBrush redLineColor = new SolidColorBrush(Colors.Red);
            redLineColor.Opacity = opacity;

            // create the circular "handle" at which the red menu can appear - context menu
            pen = new Pen(circleStrokeColor, 1);
            Point linePoint = new Point();

            // Horizontal bar of the cross, radius/2 = 6.25 to each side of the center (12.5
            // across); it is drawn in both states.
            linePoint.X = circleCenter.X + radius / 2; linePoint.Y = circleCenter.Y;
            drawingContext.DrawLine(pen, circleCenter, linePoint);

            linePoint.X = circleCenter.X - radius / 2; linePoint.Y = circleCenter.Y;
            drawingContext.DrawLine(pen, circleCenter, linePoint);

            // The vertical bar is drawn only while the menu is closed, so the handle shows a plus
            // when closed and a minus when open.
            if (!openMenu)
            {
                linePoint.X = circleCenter.X; linePoint.Y = circleCenter.Y + radius / 2;
                drawingContext.DrawLine(pen, circleCenter, linePoint);

                linePoint.X = circleCenter.X; linePoint.Y = circleCenter.Y - radius / 2;
                drawingContext.DrawLine(pen, circleCenter, linePoint);
            }
        }

        /// <summary>
        /// Draws one circular item filled with an icon brush. playOpenAnimation chooses between two
        /// cases: the item slides out from the handle to menuItemCircleCenter and shows a tooltip,
        /// or it slides back into the handle with no tooltip.
        /// </summary>
        private void drawMenuItem(Point menuItemCircleCenter, string itemContent, bool playOpenAnimation, DrawingContext drawingContext)
        {
            // Nothing is drawn until the menu has been opened once, so a fresh adorner shows only
            // the handle.
            if (opened)
            {
                Pen outlineColor = new Pen(new SolidColorBrush(Color.FromRgb(208, 208, 208)), 1);

                FontFamilyConverter fontConverter = new FontFamilyConverter();
                FontFamily fontNeu = fontConverter.ConvertFromString("Segoe UI") as FontFamily;

                // Text starting with an uppercase letter gets no bottom padding and any other text
                // gets 3; itemContent must not be empty, because its first character is read.
                double plus_space;
                if (Char.IsUpper(itemContent[0]) == true)
                {
                    plus_space = 0;
                }
                else plus_space = 3;

                // icons:
                string tooltip = "";
                // Fallback brush of red text on a 16 × 16 white border, kept only when itemContent
                // matches none of the four cases below; FromOpenTypeWeight(999) is the heaviest
                // weight that method accepts.
                TextBlock tb1 = new TextBlock
                {
                    Text = itemContent,
                    FontSize = 14,
                    FontWeight = System.Windows.FontWeight.FromOpenTypeWeight(999),
                    FontFamily = fontNeu,
                    Foreground = new SolidColorBrush(Colors.Red),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };
                Border b1 = new Border
                {
                    Width = 16,
                    Height = 16,
                    Padding = new Thickness(0, 0, 0, plus_space),
                    Background = new SolidColorBrush(Colors.White),
                    Child = tb1
                    ,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };

                VisualBrush vb1 = new VisualBrush
                {
                    Visual = b1
                };

                // Each known item replaces the fallback with a XAML icon that a Frame loads from a
                // pack URI, scaled by a Viewbox into the 16 × 16 border; the padding values shift
                // each icon inside its circle, and the tooltip text is chosen here.
                if (itemContent == "Snippet")
                {
                    tooltip = "Add Snippet";
                    Frame dbrush = new Frame();
                    dbrush.Width = 40;
                    dbrush.Height = 40;
                    dbrush.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/postit_outline.xaml", UriKind.Absolute);
                    Viewbox vb = new Viewbox
                    {
                        Width = 12,
                        Height = 12,
                        Child = dbrush
                    };
                    b1 = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(2, 1, 0, 0),
                        Background = new SolidColorBrush(Colors.White),
                        Child = vb,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    vb1 = new VisualBrush
                    {
                        Visual = b1
                    };
                }
                if (itemContent == "Task")
                {
                    tooltip = "Add Task";
                    Frame dbrush = new Frame();
                    dbrush.Width = 21;
                    dbrush.Height = 21;
                    dbrush.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/task.xaml", UriKind.Absolute);
                    Viewbox vb = new Viewbox
                    {
                        Width = 11,
                        Height = 11,
                        Child = dbrush
                    };
                    b1 = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0),
                        Background = new SolidColorBrush(Colors.White),
                        Child = vb,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    vb1 = new VisualBrush
                    {
                        Visual = b1
                    };
                }
                // "S" and "s" are separate cases because the string comparison is case-sensitive:
                // the uppercase item adds a section and the lowercase one a subsection.
                if (itemContent == "S")
                {
                    tooltip = "Add Section";
                    Frame dbrush = new Frame
                    {
                        Background = new SolidColorBrush(Colors.White),
                        Margin = new Thickness(0)
                    };
                    dbrush.Width = 6;
                    dbrush.Height = 6;
                    dbrush.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_section_variant.xaml", UriKind.Absolute);
                    Viewbox vb = new Viewbox
                    {
                        Width = 11,
                        Height = 11,
                        Child = dbrush
                    };
                    b1 = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0, 0, 5, 1),
                        Background = new SolidColorBrush(Colors.White),
                        Child = vb,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center

                    };
                    vb1 = new VisualBrush
                    {
                        Visual = b1
                    };
                }
                if (itemContent == "s")
                {
                    tooltip = "Add Subsection";
                    Frame dbrush = new Frame
                    {
                        Background = new SolidColorBrush(Colors.White),
                        Margin = new Thickness(0)
                    };
                    dbrush.Width = 6;
                    dbrush.Height = 6;
                    dbrush.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_subsection_variant.xaml", UriKind.Absolute);
                    Viewbox vb = new Viewbox
                    {
                        Width = 11,
                        Height = 11,
                        Child = dbrush
                    };
                    b1 = new Border
                    {
                        Width = 16,
                        Height = 16,
                        Padding = new Thickness(0, 0, 5, 4),
                        Background = new SolidColorBrush(Colors.White),
                        Child = vb,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    vb1 = new VisualBrush
                    {
                        Visual = b1
                    };
                }

                // A new 150 ms clock is created on every call, so each repaint replays the slide.
                // Under the default hold-at-end fill behavior, an opening item stays at
                // menuItemCircleCenter and a closing item rests at the handle center, hidden under
                // the handle.
                PointAnimation pa = new PointAnimation();

                if (playOpenAnimation)
                {
                    pa.Duration = TimeSpan.FromMilliseconds(150);
                    pa.From = circleCenter;
                    pa.To = menuItemCircleCenter;
                }
                else
                {
                    pa.Duration = TimeSpan.FromMilliseconds(150);
                    pa.From = menuItemCircleCenter;
                    pa.To = circleCenter;
                }

                AnimationClock ac = pa.CreateClock();


                // The clock drives the ellipse center and overrides the static
                // menuItemCircleCenter while it runs; both radii stay fixed at radius.
                drawingContext.DrawEllipse(vb1, outlineColor, menuItemCircleCenter, ac, radius, null, radius, null);
                Typeface tf = new Typeface("Segoe UI");

                // The tooltip brush comes from the application resource MainText; the formatted
                // text is measured so the box can be sized from ft.Width and ft.Height.
                FormattedText ft = new FormattedText(
                tooltip,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                tf,
                12,
                (SolidColorBrush)Application.Current.Resources["MainText"]);

                // Tooltips appear only in the opening pass and are drawn at the item's final
                // position, without animation.
                if (playOpenAnimation == true)
                {
                    Point point = menuItemCircleCenter;
                    // The text ends 2 radii (25) left of the item center, which is 12.5 beyond the
                    // item's left edge, and is centered vertically. Example: an item at (100, 50)
                    // with text 60 wide and 16 high puts the text at (15, 42) and the box from
                    // (10, 42) to (80, 57).
                    point.X = menuItemCircleCenter.X - radius * 2 - ft.Width;
                    point.Y = menuItemCircleCenter.Y - ft.Height / 2;
                    Point topLeft = point;
                    Point topRight = point;
                    topRight.X -= 5;// 5 is the width between the menu entry circle and the start of the tooltip
                    topRight.Y = point.Y;
                    Point bottomRight = point;
                    bottomRight.X = bottomRight.X + ft.Width + 5; // 5 is for spacing width the end of the tooltip rectangle
                    bottomRight.Y = bottomRight.Y + 15; // 15 is spacing between bottom of the start of the text and the end of the tooltip rectangle

                    drawingContext.DrawRectangle(new BrushConverter().ConvertFromString("White") as SolidColorBrush, outlineColor, new Rect(topRight, bottomRight));
                    drawingContext.DrawText(ft, point);
                }
            }
        }

        /// <summary>
        /// Lays out the three-item menu around circleCenter (cx, cy). With menuWidth 50 and
        /// menuHeight 25 the corners are (cx−12.5, cy−37.5), (cx−62.5, cy+37.5) and (cx+12.5,
        /// cy−37.5). The items land at S (cx−25, cy−25), s (cx−37.5, cy) and Task (cx−25, cy+25),
        /// forming an arc to the left of the handle.
        /// </summary>
        private void drawContextMenu(DrawingContext drawingContext)
        {
            // -- convert to position - for menu items each 
            Point sectionLowerLeftCorner = new Point();
            sectionLowerLeftCorner.X = circleCenter.X - radius;
            sectionLowerLeftCorner.Y = circleCenter.Y - (radius) - menuHeight;

            Point sectionUpperRightCorner = new Point();
            sectionUpperRightCorner.X = circleCenter.X - radius - menuWidth;
            sectionUpperRightCorner.Y = circleCenter.Y + (radius) + menuHeight;

            Point sectionUpperLeftCorner = new Point();
            sectionUpperLeftCorner.X = circleCenter.X - radius + menuWidth / 2;
            sectionUpperLeftCorner.Y = circleCenter.Y - (radius) - menuHeight;

            Point menuItemCircleCenter = new Point();

            // While the menu is open, an invisible rectangle from x cx−62.5 to cx+12.5 and y
            // cy−37.5 to cy+37.5 is painted with a non-null transparent brush. That makes the area
            // hit-testable, so clicks on the items reach this adorner.
            if (openMenu == true)
            {
                Brush backgroundColorAreaMenu = new SolidColorBrush(Colors.Transparent);
                Pen penAreaMenu = new Pen(new SolidColorBrush(Colors.Transparent), 1);
                Rect menuArea = new Rect(sectionUpperRightCorner, sectionUpperLeftCorner);
                drawingContext.DrawRectangle(backgroundColorAreaMenu, penAreaMenu, menuArea);

                // On the top edge of the topSection row only the section item is shown, placed in
                // the s slot (cx−37.5, cy); s and Task are skipped.
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                }
                // S
                drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);
                //s
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);
                }
                //Task
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 4 + radius;
                    drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
                }
            }
            else
            {
                // Closed state: the same slots as above, but every item is drawn with the closing
                // animation, so it slides from its slot back into the handle.
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                }
                // S
                drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);
                //s
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
                }
                //Task
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 4 + radius;
                    drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
                }
            }
        }
        /// <summary>
        /// Four-item version of drawContextMenu. With menuWidth 43.75 and menuHeight 37.5,
        /// sectionLowerLeftCorner is (cx−12.5, cy−50) and sectionUpperRightCorner is (cx−56.25,
        /// cy+50). The items land at S (cx−15.625, cy−37.5), s (cx−31.25, cy−14), Task (cx−31.25,
        /// cy+14) and Snippet (cx−15.625, cy+37.5). The 1.5 adjustments move s and Task apart, to
        /// 28 between centers, so their 25-wide hit circles don't overlap.
        /// </summary>
        private void drawContextMenuSnippets(DrawingContext drawingContext)
        {
            // -- convert to position - for menu items each 
            Point sectionLowerLeftCorner = new Point();
            sectionLowerLeftCorner.X = circleCenter.X - radius;
            sectionLowerLeftCorner.Y = circleCenter.Y - (radius) - menuHeight;

            Point sectionUpperRightCorner = new Point();
            sectionUpperRightCorner.X = circleCenter.X - radius - menuWidth;
            sectionUpperRightCorner.Y = circleCenter.Y + (radius) + menuHeight;

            Point sectionUpperLeftCorner = new Point();
            sectionUpperLeftCorner.X = circleCenter.X - radius + menuWidth / 2;
            sectionUpperLeftCorner.Y = circleCenter.Y - (radius) - menuHeight;

            Point menuItemCircleCenter = new Point();

            if (openMenu == true)
            {
                Brush backgroundColorAreaMenu = new SolidColorBrush(Colors.Transparent);
                Pen penAreaMenu = new Pen(new SolidColorBrush(Colors.Transparent), 1);
                Rect menuArea = new Rect(sectionUpperRightCorner, sectionUpperLeftCorner);
                drawingContext.DrawRectangle(backgroundColorAreaMenu, penAreaMenu, menuArea);
                // S
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    // difference to adorned circle center
                    Point sectionLowerLeftCorner_topsection = new Point();
                    sectionLowerLeftCorner_topsection.X = circleCenter.X - radius;
                    sectionLowerLeftCorner_topsection.Y = circleCenter.Y - (radius) - radius * 2;

                    Point sectionUpperRightCorner_topsection = new Point();
                    sectionUpperRightCorner_topsection.X = circleCenter.X - radius - radius * 4;
                    sectionUpperRightCorner_topsection.Y = circleCenter.Y + (radius) + radius * 2;

                    menuItemCircleCenter.X = sectionUpperRightCorner_topsection.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner_topsection.Y + radius * 2 + radius;
                }
                drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);
                //s
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius - 1.5;
                    drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);
                }
                //Task
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionUpperRightCorner.Y - radius * 2 - radius + 1.5;
                    drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
                }
                //Snippet
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = sectionUpperRightCorner.Y - radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "Snippet", true, drawingContext);
                }
            }
            else
            {
                // S
                if (!(topSection && Position == "Top"))
                {
                    // Closed state repeats the open-state slots with the closing animation.
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    // difference to adorned circle center
                    Point sectionLowerLeftCorner_topsection = new Point();
                    sectionLowerLeftCorner_topsection.X = circleCenter.X - radius;
                    sectionLowerLeftCorner_topsection.Y = circleCenter.Y - (radius) - radius * 2;

                    Point sectionUpperRightCorner_topsection = new Point();
                    sectionUpperRightCorner_topsection.X = circleCenter.X - radius - radius * 4;
                    sectionUpperRightCorner_topsection.Y = circleCenter.Y + (radius) + radius * 2;

                    menuItemCircleCenter.X = sectionUpperRightCorner_topsection.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner_topsection.Y + radius * 2 + radius;
                }
                drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);
                //s
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionLowerLeftCorner.Y + radius * 2 + radius - 1.5;
                    drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
                }
                //Task
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenter.Y = sectionUpperRightCorner.Y - radius * 2 - radius + 1.5;
                    drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
                }
                //Snippet
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenter.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenter.Y = sectionUpperRightCorner.Y - radius * 2 + radius;
                    drawMenuItem(menuItemCircleCenter, "Snippet", false, drawingContext);
                }
            }
        }

        //                        //
        // OVERRIDES Mouse Events //
        //                        //

        // mouse hover to adjust opacity of circle
        private void mouseOver(object sender, MouseEventArgs e)
        {
            // Only raises opacity. Once it is 1, no further repaint is requested, so moving over
            // the handle doesn't keep re-rendering; each render would restart the item animations.
            Point adornedElementMousePoint = Mouse.GetPosition(parentGrid);

            if (pointInCircle(adornedElementMousePoint, circleCenterPos, radius))
            {
                if (opacity != 1)
                {
                    opacity = 1;
                    InvalidateVisual();
                }
            }
        }

        // mouse down event to open or close the menu and to trigger the menu items
        private void clicked(object sender, MouseButtonEventArgs e)
        {
            // Mouse position in parentGrid coordinates, matching circleCenterPos from the last
            // render.
            Point adornedElementMousePoint = Mouse.GetPosition(parentGrid);

            // draw and update opacity
            if (pointInCircle(adornedElementMousePoint, circleCenterPos, radius))
            {
                // A click inside the handle toggles the menu; opened is latched true here, so
                // drawMenuItem keeps drawing items from then on.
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

            // Item checks run after the toggle, so the click that opens the menu is also tested
            // against the items. It can't trigger one, because every item center lies more than 25
            // from the handle center and no point falls inside both circles. A click that closes
            // the menu skips the checks.
            if (openMenu == true)
            {
                // Rebuilds drawContextMenu's layout from circleCenterPos instead of circleCenter,
                // using the menuWidth and menuHeight left by the last render; any change to the
                // drawn slots must be copied here, or clicks and pictures drift apart.
                Point sectionLowerLeftCorner = new Point();
                sectionLowerLeftCorner.X = circleCenterPos.X - radius;
                sectionLowerLeftCorner.Y = circleCenterPos.Y - (radius) - menuHeight;

                Point sectionUpperRightCorner = new Point();
                sectionUpperRightCorner.X = circleCenterPos.X - radius - menuWidth;
                sectionUpperRightCorner.Y = circleCenterPos.Y + (radius) + menuHeight;

                Point menuItemCircleCenterS = new Point();
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenterS.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenterS.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    menuItemCircleCenterS.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenterS.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                }

                // A point left at the default (0, 0) marks an item that isn't shown; this is how s
                // and Task are skipped on the topSection top edge.
                Point menuItemCircleCenters = new Point();
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenters.X = sectionUpperRightCorner.X + radius * 2;
                    menuItemCircleCenters.Y = sectionLowerLeftCorner.Y + radius * 2 + radius;
                }

                Point menuItemCircleCenterTask = new Point();
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenterTask.X = sectionUpperRightCorner.X + menuWidth / 2 + radius;
                    menuItemCircleCenterTask.Y = sectionLowerLeftCorner.Y + radius * 4 + radius;
                }

                // for mouseclick on menu item - for task - and for section adorner
                if (menuItemCircleCenterS.X != 0 || menuItemCircleCenterS.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, menuItemCircleCenterS, radius))
                    {
                        tableStructureControl.AddSection(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
                if (menuItemCircleCenters.X != 0 || menuItemCircleCenters.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, menuItemCircleCenters, radius))
                    {
                        tableStructureControl.AddSubsection(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
                if (menuItemCircleCenterTask.X != 0 || menuItemCircleCenterTask.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, menuItemCircleCenterTask, radius))
                    {
                        tableStructureControl.AddTask(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
            }
        }
        /// <summary>
        /// Same flow as clicked, for the four-item layout of drawContextMenuSnippets, including the
        /// topSection case that puts S at (cx−37.5, cy) from the 50 × 25 box; it adds a Snippet hit
        /// that calls AddSnippet.
        /// </summary>
        private void clickedSnippets(object sender, MouseButtonEventArgs e)
        {
            Point adornedElementMousePoint = Mouse.GetPosition(parentGrid);

            // draw and update opacity
            if (pointInCircle(adornedElementMousePoint, circleCenterPos, radius))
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
                Point sectionLowerLeftCorner = new Point();
                sectionLowerLeftCorner.X = circleCenterPos.X - radius;
                sectionLowerLeftCorner.Y = circleCenterPos.Y - (radius) - menuHeight;

                Point sectionUpperRightCorner = new Point();
                sectionUpperRightCorner.X = circleCenterPos.X - radius - menuWidth;
                sectionUpperRightCorner.Y = circleCenterPos.Y + (radius) + menuHeight;

                // S
                Point menuItemCircleCenterS = new Point();
                if (!(topSection && Position == "Top"))
                {
                    menuItemCircleCenterS.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    menuItemCircleCenterS.Y = sectionLowerLeftCorner.Y + radius;
                }
                else
                {
                    // difference to adorned circle center
                    Point sectionLowerLeftCorner_topsection = new Point();
                    // Built from circleCenterPos, so this point equals the drawn S item shifted by
                    // the adorner's origin in parentGrid.
                    sectionLowerLeftCorner_topsection.X = circleCenterPos.X - radius;
                    sectionLowerLeftCorner_topsection.Y = circleCenterPos.Y - (radius) - radius * 2;

                    Point sectionUpperRightCorner_topsection = new Point();
                    sectionUpperRightCorner_topsection.X = circleCenterPos.X - radius - radius * 4;
                    sectionUpperRightCorner_topsection.Y = circleCenterPos.Y + (radius) + radius * 2;

                    menuItemCircleCenterS.X = sectionUpperRightCorner_topsection.X + radius * 2;
                    menuItemCircleCenterS.Y = sectionLowerLeftCorner_topsection.Y + radius * 2 + radius;
                }
                // s
                Point cirlceMenuItemCentersSubsection = new Point();
                if (!(topSection && Position == "Top"))
                {
                    cirlceMenuItemCentersSubsection.X = sectionUpperRightCorner.X + radius * 2;
                    cirlceMenuItemCentersSubsection.Y = sectionLowerLeftCorner.Y + radius * 2 + radius - 1.5;
                }
                // Task
                Point cirlceMenuItemCenterTask = new Point();
                if (!(topSection && Position == "Top"))
                {
                    cirlceMenuItemCenterTask.X = sectionUpperRightCorner.X + radius * 2;
                    cirlceMenuItemCenterTask.Y = sectionUpperRightCorner.Y - radius * 2 - radius + 1.5;
                }

                // Snippet
                Point cirlceMenuItemCenterSnippet = new Point();
                if (!(topSection && Position == "Top"))
                {
                    // Snippet item center: (cx−15.625, cy+37.5), more than 40 from the handle, so
                    // the click that opens the menu can't reach it.
                    cirlceMenuItemCenterSnippet.X = sectionUpperRightCorner.X + menuWidth / 2 + radius * 1.5;
                    cirlceMenuItemCenterSnippet.Y = sectionUpperRightCorner.Y - radius * 2 + radius;
                }

                // for mouseclick on menu item - for task - and for section adorner
                if (menuItemCircleCenterS.X != 0 || menuItemCircleCenterS.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, menuItemCircleCenterS, radius))
                    {
                        tableStructureControl.AddSection(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
                if (cirlceMenuItemCentersSubsection.X != 0 || cirlceMenuItemCentersSubsection.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, cirlceMenuItemCentersSubsection, radius))
                    {
                        tableStructureControl.AddSubsection(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
                if (cirlceMenuItemCenterTask.X != 0 || cirlceMenuItemCenterTask.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, cirlceMenuItemCenterTask, radius))
                    {
                        tableStructureControl.AddTask(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
                if (cirlceMenuItemCenterSnippet.X != 0 || cirlceMenuItemCenterSnippet.Y != 0)
                {
                    if (pointInCircle(adornedElementMousePoint, cirlceMenuItemCenterSnippet, radius))
                    {
                        tableStructureControl.AddSnippet(AdornedElement, this.Position);
                        tableStructureControl.removeRowAdorners("rowMenuAdorner");
                    }
                }
            }
        }

        //                         //
        // CHECK MOUSE IN CIRCLE ? //
        //                         //

        private bool pointInCircle(Point point, Point CircleCenter, double radius)
        {
            // Inclusive test: a point exactly radius away counts as inside. With radius 12.5, an
            // offset of (7.5, 10) gives a distance of 12.5 and hits, while (9, 9) gives about
            // 12.73 and misses. The parameter radius hides the static field inside this method.
            if (Math.Sqrt(Math.Pow(point.X - CircleCenter.X, 2) + Math.Pow(point.Y - CircleCenter.Y, 2)) <= radius)
            {
                return true;
            }
            return false;
        }

        private void drop(object sender, DragEventArgs e)
        {
            // No data is read from the drag; the event is only consumed.
            e.Handled = true;
        }
    }
}
