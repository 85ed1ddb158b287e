/*
 * Draws a small plus/minus circle at the top or bottom edge of one row in the organise view and,
 * when the circle is clicked, fans out round buttons for adding a section, subsection, task and,
 * optionally, a snippet. The constructor checks the position, picks one click handler and reads
 * the row's data context once to set the position flags. OnRender computes the circle centre
 * twice: once in the adorner's own coordinates for drawing and once in parentGrid coordinates for
 * hit testing. The mouse handlers run later and read that parentGrid centre and the menu size
 * stored by the last render, so a render must happen before clicks can match anything. A click on
 * a menu button calls the matching Add method on the organise control, then asks it to remove row
 * adorners under the key "rowMenuAdorner".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WritingHelper.Models;
using System.Speech.Synthesis;
using System.Speech.Synthesis.TtsEngine;
using System.Globalization;

namespace WritingHelper.Views
{
	/// <summary>
	/// Adorner on one row that owns the menu's state: open or closed, whether it has been opened
	/// once, the stroke opacity and the row-position flags. Drawing and hit testing repeat the same
	/// geometry, so a change to one layout formula must also be made in the matching click handler.
	/// </summary>
	public class rowOrganise_MenuAdorner : Adorner
	{
		// Radius in pixels of the menu circle
		const double radius = 12.5;
		/// <summary>
		/// Either "Top" or "Bottom"; the constructor throws for any other value. It decides whether
		/// the circle sits on the row's top or bottom edge and is also passed to the Add calls.
		/// </summary>
		string Position { get; set; }
		/// <summary>
		/// Owning control; supplies the project, the AllowSnippets and NestedSubsections options,
		/// path lookup and the Add and remove operations.
		/// </summary>
		OrganiseStructureControl OrganiseStructureControl;
		/// <summary>
		/// Ancestor element whose coordinate space is used for mouse positions and circleCenterPos;
		/// TransformToAncestor in OnRender needs it to be a visual ancestor of this adorner.
		/// </summary>
		FrameworkElement parentGrid;
		/// <summary>
		/// Menu extent used by both layout and hit testing. OnRender resets it each pass: 50 by 25
		/// without snippets, 43.75 by 37.5 with snippets (radius 12.5).
		/// </summary>
		double menuWidth = radius * 4;
		double menuHeight = radius * 2;
		TaskModel TaskDataContext { get; set; }
		/// <summary>
		/// Section returned by getParentSection for a task row; if it is null, setRowContext stops
		/// before any task flag is set.
		/// </summary>
		SectionModel TaskParent { get; set; }
		SectionModel SectionDataContext { get; set; }
		/// <summary>
		/// Circle centre in the adorner's own coordinates, where drawing happens.
		/// </summary>
		Point circleCenter = new Point();
		/// <summary>
		/// The same centre expressed in parentGrid coordinates, compared against
		/// Mouse.GetPosition(parentGrid) in every hit test.
		/// </summary>
		Point circleCenterPos = new Point();
		/// <summary>
		/// True while the menu is shown as expanded; toggled by a click inside the circle and read
		/// by rendering (minus instead of plus, open versus close animation) and by the click
		/// handlers.
		/// </summary>
		bool openMenu = false;
		/// <summary>
		/// Becomes true on the first open and is never reset here, so menu items are drawn only
		/// after the first open, and on later closes they still play the animation back into the
		/// circle.
		/// </summary>
		bool opened = false;
		type rowType = type.None;
		/// <summary>
		/// Position flags set once by setRowContext. In the shown code only topSection changes the
		/// layout, hiding the subsection, task and snippet buttons on the top edge.
		/// </summary>
		bool topSection = false;
		bool topSubsection = false;
		bool bottomSubsection = false;
		bool firstSubsectionTask = false;
		bool lastSubsectionTask = false;
		bool firstSectionTask = false;
		bool lastSectionTask = false;
		/// <summary>
		/// Opacity of the circle's black outline. It starts at the constructor argument and is
		/// raised to 1 when the mouse is inside the circle; nothing here lowers it again.
		/// </summary>
		double opacity;
		/// <summary>
		/// Row kind derived from the data context in setRowContext.
		/// </summary>
		enum type
        {
			Section,
			Subsection,
			Task,
			Snippet,
			None
        }
		public rowOrganise_MenuAdorner(UIElement adornedElement, string position, double opacity, OrganiseStructureControl dataContext, FrameworkElement relativePosElement) : base(adornedElement)
		{
			// The supplied element becomes the coordinate space for all mouse hit tests.
			parentGrid = relativePosElement;

			// Enables vents 
            this.IsHitTestVisible = true;
			// AllowDrop together with the drop handler lets the adorner take drops and mark them
			// handled.
			this.AllowDrop = true;
			this.opacity = opacity;
			this.Drop += new DragEventHandler(drop);
			this.MouseMove += new MouseEventHandler(mouseOver);

			// The click handler is chosen once, here, while OnRender checks AllowSnippets again on
			// every pass to pick the menu layout.
			if (dataContext.AllowSnippets)
            {
				this.MouseDown += new MouseButtonEventHandler(clickedSnippets);
			}
			else
			{ 
				this.MouseDown += new MouseButtonEventHandler(clicked);
			}

			// Only the exact strings "Top" and "Bottom" are accepted; any other value, null
			// included, throws.
			if (position != "Top" && position != "Bottom")
            {
				throw new InvalidOperationException();
            }
			Position = position;
			this.OrganiseStructureControl = dataContext;
			// Must run after OrganiseStructureControl is assigned, because setRowContext reads the
			// project and path data through it.
			setRowContext();
		}

		/// <summary>
		/// Classifies the adorned row and sets the position flags. The row's DataContext must not
		/// be null, because it is read through ToString, and that ToString result has to contain
		/// the model's type name for a branch to match.
		/// </summary>
		private void setRowContext()
        {
			if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("TaskModel"))
			{
				this.TaskDataContext = (AdornedElement as FrameworkElement).DataContext as TaskModel;
				// The parent lookup is done against the control's current project, so the flags
				// reflect the structure at construction time.
				this.TaskParent = TaskDataContext.getParentSection(this.OrganiseStructureControl.ProjectProperty);

				if (TaskParent == null)
					return;

				// The path is a list of sections from the top level down to the task's parent;
				// element 0 is treated as the top-level section that contains it.
				var currentSectionPath = this.OrganiseStructureControl.getPathToSection(TaskParent.SectionID.ToString());

				// Only state taskcould be last if there are no sections in a project
				if (currentSectionPath.Count == 1)
                {
					// A path of length 1 means the task sits directly in a top-level section. When
					// that section also has no child sections and the task is at the last index,
					// the task counts as the last one in the whole section.
					if (currentSectionPath[0].ChildSections.Count == 0)
                    {
						if (currentSectionPath[0].Tasks.IndexOf(this.TaskDataContext) == (currentSectionPath[0].Tasks.Count - 1))
                        {
							lastSectionTask = true;
						}
                    }

					// Is the last task in section or subsection
					if(currentSectionPath[0].Tasks.IndexOf(this.TaskDataContext) == (currentSectionPath[0].Tasks.Count - 1))
                    {
						// With a direct parent, "last in subsection" and "last in section" compare
						// against the same task list.
						lastSubsectionTask = true;
                    }

					if (currentSectionPath[0].Tasks.IndexOf(this.TaskDataContext) == 0)
					{
						firstSectionTask = true;

						firstSubsectionTask = true;
					}
				}
                else
                {
					// For a nested task, first and last are measured inside its own parent
					// section's task list, not inside the top-level section.
					if (TaskParent.Tasks.IndexOf(this.TaskDataContext) == 0)
					{
						firstSubsectionTask = true;
					}
					
					// Example: a parent holding 4 tasks, with this task at index 3, gives 3 == 4 -
					// 1 and sets lastSubsectionTask.
					if (TaskParent.Tasks.IndexOf(this.TaskDataContext) == TaskParent.Tasks.Count - 1)
					{
						lastSubsectionTask = true;
					}

					// Check if task is last of the last subsection, meaning its the last task of the last section
					if(currentSectionPath[0].ChildSections.IndexOf(TaskParent) == currentSectionPath[0].ChildSections.Count - 1)
                    {
						// Check if task is last
						if(TaskParent.Tasks.IndexOf(this.TaskDataContext) == TaskParent.Tasks.Count - 1)
                        {
							// Reached only when the parent is the last child of the top-level
							// section and the task is last in that parent.
							lastSectionTask = true;
                        }
                    }
				}

				rowType = type.Task;
			}
			else if ((AdornedElement as FrameworkElement).DataContext.ToString().Contains("SectionModel"))
			{
				this.SectionDataContext = (AdornedElement as FrameworkElement).DataContext as SectionModel;

				// A section found in the project's top-level list is handled as a section;
				// anything else goes on as a subsection.
				if (this.OrganiseStructureControl.ProjectProperty.Sections.Contains(SectionDataContext))
                {
					// Top section
					if (OrganiseStructureControl.ProjectProperty.Sections[2] == SectionDataContext)
                    {
						topSection = true;
					}
					rowType = type.Section;
				}
				else
                {
					// For a subsection, element 0 of the path is its top-level ancestor section.
					var currentSectionPath = this.OrganiseStructureControl.getPathToSection(SectionDataContext.SectionID.ToString());

					// Check if subsection is last, only allow add subsection and task for last subsection
					if(this.OrganiseStructureControl.ProjectProperty.Sections[this.OrganiseStructureControl.ProjectProperty.Sections.Count - 1] == currentSectionPath[0])
					{
						// When the ancestor is the project's last top-level section, the
						// subsection is marked bottom if it is empty: no tasks, and either no
						// child sections or nesting turned off.
						if (SectionDataContext.ChildSections.Count == 0 || this.OrganiseStructureControl.NestedSubsections == false)
						{
							if(SectionDataContext.Tasks.Count == 0)
								this.bottomSubsection = true;
						}

					}

					// Last subsection
					if (currentSectionPath[0].ChildSections.IndexOf(SectionDataContext) == currentSectionPath[0].ChildSections.Count - 1)
					{
						// The same emptiness rule also marks the subsection as bottom when it is
						// the last child of its ancestor, whichever top-level section that is.
						if (SectionDataContext.ChildSections.Count == 0 || this.OrganiseStructureControl.NestedSubsections == false)
						{
							if(SectionDataContext.Tasks.Count == 0)
								this.bottomSubsection = true;
						}
					}

					//Only show add task and subsection
					if (currentSectionPath[0].ChildSections.IndexOf(SectionDataContext) == 0 && currentSectionPath[0].Tasks.Count == 0)
					{
						// First child of an ancestor that has no direct tasks.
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
        /// Runs on every invalidation. It recomputes both circle centres, sets the menu size for
        /// the current snippet mode, draws the menu items under the circle and then draws the
        /// circle with its plus or minus sign on top.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
			// DesiredSize gives a rectangle at origin 0,0 in the adorner's space, so the drawing
			// centre depends only on the element's size.
			Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);	
			
			// The position to rens circle in sectioncontrol grid as point
			Point adornedElementPosInSection = this.TransformToAncestor(parentGrid).Transform(new Point(0,0));
			// The circle sits at 21.5% of the row width; for a 400-pixel row that is 86 pixels
			// from the row's left edge.
			circleCenterPos.X = adornedElementPosInSection.X + (adornedElementRect.Width * 0.215);

			// Set circles position either in top or bottom
			if (this.Position == "Top")
            {
				circleCenterPos.Y = adornedElementPosInSection.Y;
			}
			if (this.Position == "Bottom")
			{
				circleCenterPos.Y = adornedElementPosInSection.Y + (adornedElementRect.Height);
			}

			// Check mouseposition in sectioncontrol grid
			Point mousePositionInSectionContril = Mouse.GetPosition(this.parentGrid);
			// Hovering over the circle during a render also brings the outline to full opacity.
			if(pointInCircle(mousePositionInSectionContril, circleCenterPos, radius))
            {
				this.opacity = 1;
			}

			// Set circle position which its rendered
			if (this.Position == "Top")
			{
				// Same 21.5% horizontal rule as circleCenterPos, but in local coordinates, on the
				// top or bottom edge.
				circleCenter.Y = adornedElementRect.TopLeft.Y;
				circleCenter.X = adornedElementRect.TopLeft.X + (adornedElementRect.Width * 0.215);
			}
			if (this.Position == "Bottom")
			{
				circleCenter.Y = adornedElementRect.BottomLeft.Y;
				circleCenter.X = adornedElementRect.BottomLeft.X + (adornedElementRect.Width * 0.215);
			}

			if (this.OrganiseStructureControl.AllowSnippets)
			{
				this.menuWidth = radius * 3.5;
				this.menuHeight = radius * 3;
				// The menu is drawn before the circle so the circle is painted over the items when
				// they animate back into it.
				drawContextMenuSnippets(drawingContext);
			}
			else
            {
				this.menuWidth = radius * 4;
				this.menuHeight = radius * 2;
				drawContextMenu(drawingContext);
			}


			// Draw adorner
			SolidColorBrush renderBrush = new SolidColorBrush(Colors.White);
			renderBrush.Opacity = 1;

			SolidColorBrush black = new SolidColorBrush(Color.FromRgb(0, 0, 0));
			black.Opacity = opacity;
			Pen renderPen = new Pen(black, 1);
			// White filled circle of radius 12.5 with a 1-pixel black outline at the current
			// opacity.
			drawingContext.DrawEllipse(renderBrush, renderPen, circleCenter, radius, radius);


			SolidColorBrush lineBrush = new SolidColorBrush(Colors.Red);
			lineBrush.Opacity = opacity;
			
			renderPen = new Pen(black, 1);
			Point renderPoint = new Point();
			renderPoint.X = circleCenter.X + radius / 2;
			renderPoint.Y = circleCenter.Y;
			// Horizontal bar from the centre 6.25 pixels (radius / 2) to each side; it is always
			// drawn and forms the minus sign.
			drawingContext.DrawLine(renderPen, circleCenter, renderPoint);

			renderPoint.X = circleCenter.X - radius / 2;
			renderPoint.Y = circleCenter.Y;
			drawingContext.DrawLine(renderPen, circleCenter, renderPoint);


			// The vertical bar is added only while closed, turning the minus into a plus.
			if (!openMenu)
            {
				renderPoint.X = circleCenter.X;
				renderPoint.Y = circleCenter.Y + radius / 2;
				drawingContext.DrawLine(renderPen, circleCenter, renderPoint);

				renderPoint.X = circleCenter.X;
				renderPoint.Y = circleCenter.Y - radius / 2;
				drawingContext.DrawLine(renderPen, circleCenter, renderPoint);
			}
		}

		/// <summary>
		/// Draws one round menu button and, when opening, its label. Nothing is drawn before the
		/// menu's first open. The button is an ellipse filled with a VisualBrush of a 16 by 16
		/// icon, and its centre is animated for 150 ms between the main circle and the item
		/// position.
		/// </summary>
		private void drawMenuItem(Point menuItemCircleCenter, string itemContent, bool playOpenAnimation, DrawingContext drawingContext)
        {
			if (this.opened)
			{
				Pen renderPen = new Pen(new SolidColorBrush(Color.FromRgb(208, 208, 208)), 1);

				// Convert to FontFamily
				FontFamilyConverter converter = new FontFamilyConverter();
				FontFamily segoe = converter.ConvertFromString("Segoe UI") as FontFamily;

				double symbolOffset;
				// itemContent must be non-empty because its first character is read. A lowercase
				// first character gets 3 pixels of bottom padding on the text symbol.
				if (Char.IsUpper(itemContent[0]))
				{
					symbolOffset = 0;
				}
				else
				{
					// Some font symbols need offset for proper alignment 
					symbolOffset = 3;
				}

				// Create symbol
				string appendix = "";
				// Default fill for the button: the item text in red at weight 999, the top of the
				// OpenType weight range. It is replaced below by an icon for "Snippet", "Task",
				// "S" and "s".
				TextBlock symbol = new TextBlock
				{
					Text = itemContent,
					FontSize = 14,
					FontWeight = FontWeight.FromOpenTypeWeight(999),
					FontFamily = segoe,
					Foreground = new SolidColorBrush(Colors.Red),
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center,
					TextAlignment = TextAlignment.Center
				};
				// Create border which contans symbol
				Border symbolContainer = new Border
				{
					Width = 16,
					Height = 16,
					Padding = new Thickness(0, 0, 0, symbolOffset),
					Background = new SolidColorBrush(Colors.White),
					Child = symbol,
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Center
				};
				VisualBrush symbolBrush = new VisualBrush
				{
					Visual = symbolContainer
				};

				// Create snippet icon (POSTIT)
				if (itemContent == "Snippet")
				{
					// The label text is chosen together with the icon; a string that matches none
					// of the four keys keeps an empty label.
					appendix = "Add Snippet";
                    Frame postItOutlineFrame = new Frame();
                    postItOutlineFrame.Width = 40;
                    postItOutlineFrame.Height = 40;
                    // Icons are XAML frames loaded from pack URIs inside the application assembly,
                    // scaled by a Viewbox and padded by hand so they sit centred in the 16 by 16
                    // border.
                    postItOutlineFrame.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/postit_outline.xaml", UriKind.Absolute); ;
                    Viewbox postItViewBox = new Viewbox();
                    postItViewBox.Width = 12;
                    postItViewBox.Height = 12;
                    postItViewBox.Child = postItOutlineFrame;
                    Border postItContainer = new Border
					{
						Width = 16,
						Height = 16,
						Padding = new Thickness(2, 1, 00, 0),
						Background = new SolidColorBrush(Colors.White),
						Child = postItViewBox,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					};
					symbolBrush = new VisualBrush
					{
						Visual = postItContainer
					};
				}

				if (itemContent == "Task")
				{
					appendix = "Add Task";
					Frame taskFrame = new Frame();
					taskFrame.Width = 21;
					taskFrame.Height = 21;
					taskFrame.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/NoPadding/task.xaml", UriKind.Absolute); ;
					Viewbox taskViewBox = new Viewbox();
					taskViewBox.Width = 11;
					taskViewBox.Height = 11;
					taskViewBox.Child = taskFrame;
					Border taskContainer = new Border
					{
						Width = 16,
						Height = 16,
						Padding = new Thickness(0, 0, 00, 0),
						Background = new SolidColorBrush(Colors.White),
						Child = taskViewBox,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					};
					symbolBrush = new VisualBrush
					{
						Visual = taskContainer
					};
				}

				// "S" (uppercase) is the section item and "s" (lowercase) is the subsection item;
				// the two checks are case-sensitive.
				if (itemContent == "S")
				{
					appendix = "Add Section";
					// Create section icon
					Frame sectionFrame = new Frame();
					sectionFrame.Background = new SolidColorBrush(Colors.White);
					sectionFrame.Margin = new System.Windows.Thickness(0, 0, 0, 0);
					sectionFrame.Width = 6;
					sectionFrame.Height = 6;
					sectionFrame.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_section_variant.xaml", UriKind.Absolute); ;
					Viewbox sectionViewBox = new Viewbox();
					sectionViewBox.Width = 11;
					sectionViewBox.Height = 11;
					sectionViewBox.Child = sectionFrame;
					Border sectionContainer = new Border
					{
						Width = 16,
						Height = 16,
						Padding = new Thickness(0, 0, 5, 1),
						Background = new SolidColorBrush(Colors.White),
						Child = sectionViewBox,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					};
					symbolBrush = new VisualBrush
					{
						Visual = sectionContainer
					};
				}

				if (itemContent == "s")
				{
					// Create subsection icon
					appendix = "Add Subsection";
					Frame subsectionFrame = new Frame();
					subsectionFrame.Background = new SolidColorBrush(Colors.White);
					subsectionFrame.Margin = new System.Windows.Thickness(0, 0, 0, 0);
					subsectionFrame.Width = 6;
					subsectionFrame.Height = 6;
					subsectionFrame.Source = new Uri("pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/add_subsection_variant.xaml", UriKind.Absolute);
					Viewbox subsectionViewBox = new Viewbox();
					subsectionViewBox.Width = 11;
					subsectionViewBox.Height = 11;
					subsectionViewBox.Child = subsectionFrame;
					Border subsectionContainer = new Border
					{
						Width = 16,
						Height = 16,
						Padding = new Thickness(0, 0, 5, 4),
						Background = new SolidColorBrush(Colors.White),
						Child = subsectionViewBox,
						HorizontalAlignment = HorizontalAlignment.Center,
						VerticalAlignment = VerticalAlignment.Center
					};
					symbolBrush = new VisualBrush
					{
						Visual = subsectionContainer
					};
				}


				// Play open animation if true
				PointAnimation sa = new PointAnimation();

				// On open, the centre moves from the main circle out to the item position; on
				// close, it moves back, so the collapse is animated before the item ends up hidden
				// behind the main circle.
				if (playOpenAnimation)
				{ 
					sa.Duration = TimeSpan.FromMilliseconds(150);
					sa.From = this.circleCenter;
					sa.To = menuItemCircleCenter;
				}
				else
				{
					sa.Duration = TimeSpan.FromMilliseconds(150);
					sa.From = menuItemCircleCenter;
					sa.To = this.circleCenter;
				}
				// The clock starts when it is created, so each render restarts the 150 ms
				// movement.
				var pAnimation = sa.CreateClock();
				// Only the centre is animated; both radii stay fixed at 12.5.
				drawingContext.DrawEllipse(symbolBrush, renderPen, menuItemCircleCenter, pAnimation, radius , null, radius, null);


				// Draw appendix
				Typeface appendixTypeface = new Typeface("Segoe UI");
				// The application resources must contain "MainText" as a SolidColorBrush, or the
				// cast fails.
				FormattedText appendixText = new FormattedText(appendix, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, appendixTypeface, 12, (SolidColorBrush)Application.Current.Resources["MainText"]);
				// Labels appear only while the menu is open.
				if (playOpenAnimation)
                {
					Point rectLocation = menuItemCircleCenter;

					// The label is placed to the left of the button and centred on it vertically.
					// Example: an item at (100, 50) with a label 60 wide and 16 high starts the
					// text at (15, 42).
					rectLocation.X = menuItemCircleCenter.X - radius * 2 - (appendixText.Width);
					rectLocation.Y = menuItemCircleCenter.Y - (appendixText.Height/2);

					Point rectMinMargin = rectLocation;
					rectMinMargin.X = rectLocation.X - 5;
					rectMinMargin.Y = rectLocation.Y;

					Point rectMaxMargin = rectLocation;
					rectMaxMargin.X = rectMaxMargin.X + appendixText.Width + 5;
					rectMaxMargin.Y = rectMaxMargin.Y + 15;

					// White box 5 pixels wider on each side and 15 high. For the example above it
					// runs from (10, 42) to (80, 57), which leaves 7.5 pixels before the button's
					// left edge at 87.5.
					drawingContext.DrawRectangle(new BrushConverter().ConvertFromString("White") as SolidColorBrush, renderPen, new Rect(rectMinMargin, rectMaxMargin));
					drawingContext.DrawText(appendixText, rectLocation);
				}
			}
		}

		/// <summary>
		/// Lays out three buttons to the left of the circle. With a centre at (cx, cy), width 50
		/// and height 25, the section button sits at (cx - 25, cy - 25), the subsection at (cx -
		/// 37.5, cy) and the task at (cx - 25, cy + 25). clicked recomputes these same positions
		/// for hit testing.
		/// </summary>
		private void drawContextMenu(DrawingContext drawingContext)
		{
			// Calculate rect top left
			Point rectTopLeft = new Point();
			rectTopLeft.X = circleCenter.X - radius;
			rectTopLeft.Y = circleCenter.Y - radius - menuHeight;

			// Calculate rect bottom right 
			Point rectBottomRight = new Point();
			// The name aside, this point lies to the left of and below the circle: (cx - 62.5, cy
			// + 37.5).
			rectBottomRight.X = circleCenter.X - radius - menuWidth;
			rectBottomRight.Y = circleCenter.Y + radius + menuHeight;

			// Calculate rect height
			Point rectCutoffPoint = new Point();
			rectCutoffPoint.X = (circleCenter.X - radius) + (menuWidth / 2);
			rectCutoffPoint.Y = circleCenter.Y - radius - menuHeight;


			Point menuItemCircleCenter = new Point();

			// Open menu animation
			if (openMenu)
			{
				// Draw context menu rect
				Brush renderBrush = new SolidColorBrush(Colors.Transparent);
				Pen renderPen = new Pen(new SolidColorBrush(Colors.Transparent), 1);
				// Rect normalises the two corners, giving a 75 by 75 transparent square from cx -
				// 62.5 to cx + 12.5. A Transparent fill still takes part in WPF hit testing, so
				// mouse events over the buttons reach this adorner.
				Rect containerRect = new Rect(rectBottomRight, rectCutoffPoint);
				drawingContext.DrawRectangle(renderBrush, renderPen, containerRect);

				// If condition is top section! 
				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius;
				}
				else
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius;
				}
				drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);

				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius;
					drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);
				}

				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 4 + radius;
					drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
				}
			}
			else
			{
				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius;
				}
				else
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius;
				}
				drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);

				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius;
					drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
				}

				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 4 + radius;
					drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
				}
			}
		}

		/// <summary>
		/// Layout with a fourth, snippet button, using width 43.75 and height 37.5. With a centre
		/// at (cx, cy): section at (cx - 15.625, cy - 37.5), subsection at (cx - 31.25, cy - 14),
		/// task at (cx - 31.25, cy + 14) and snippet at (cx - 15.625, cy + 37.5). clickedSnippets
		/// uses the same formulas.
		/// </summary>
		private void drawContextMenuSnippets(DrawingContext drawingContext)
        {
			// Calculate rect top left
			Point rectTopLeft = new Point();
			rectTopLeft.X = circleCenter.X - radius;
			rectTopLeft.Y = circleCenter.Y - radius - menuHeight;

			// Calculate rect bottom right 
			Point rectBottomRight = new Point();
			rectBottomRight.X = circleCenter.X - radius - menuWidth;
			rectBottomRight.Y = circleCenter.Y + radius + menuHeight;

			// Calculate rect height
			Point rectCutoffPoint = new Point();
			rectCutoffPoint.X = (circleCenter.X - radius) + (menuWidth / 2);
			rectCutoffPoint.Y = circleCenter.Y - radius - menuHeight;


			Point menuItemCircleCenter = new Point();

			// Open menu animation
			if (openMenu)
			{
				// Draw context menu rect
				Brush renderBrush = new SolidColorBrush(Colors.Transparent);
				Pen renderPen = new Pen(new SolidColorBrush(Colors.Transparent), 1);
				// Transparent hit area from (cx - 56.25, cy + 50) to (cx + 9.375, cy - 50).
				Rect containerRect = new Rect(rectBottomRight, rectCutoffPoint);
				drawingContext.DrawRectangle(renderBrush, renderPen, containerRect);

				// If condition is top section! 
				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius *1.5;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius;
				}
				else
				{
					// The top-section case uses the fixed non-snippet sizes (width 50, height 25),
					// which puts the lone section button at (cx - 37.5, cy), the same spot as in
					// drawContextMenu.
					Point topRect = new Point();
					topRect.X = circleCenter.X - radius;
					topRect.Y = circleCenter.Y - radius - radius * 2;

					Point bottomRect = new Point();
					bottomRect.X = circleCenter.X - radius - radius * 4;
					bottomRect.Y = circleCenter.Y + radius + radius * 2;


					menuItemCircleCenter.X = bottomRect.X + radius * 2;
					menuItemCircleCenter.Y = topRect.Y + radius * 2 + radius;
				}
				drawMenuItem(menuItemCircleCenter, "S", true, drawingContext);

				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					// The 1.5-pixel shifts pull the subsection and task buttons toward each other
					// vertically: -1.5 for the subsection and +1.5 for the task.
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius - 1.5;
					drawMenuItem(menuItemCircleCenter, "s", true, drawingContext);
				}

				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectBottomRight.Y - radius * 2 - radius + 1.5;
						drawMenuItem(menuItemCircleCenter, "Task", true, drawingContext);
				}

				if(!topSection || !(Position == "Top"))
                {
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius * 1.5;
					menuItemCircleCenter.Y = rectBottomRight.Y - (radius * 2) + radius;
					drawMenuItem(menuItemCircleCenter, "Snippet", true, drawingContext);
				}
			}
			else
			{
				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius * 1.5;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius;
				}
				else
				{
					Point topRect = new Point();
					topRect.X = circleCenter.X - radius;
					topRect.Y = circleCenter.Y - radius - radius * 2;

					Point bottomRect = new Point();
					bottomRect.X = circleCenter.X - radius - radius * 4;
					bottomRect.Y = circleCenter.Y + radius + radius * 2;


					menuItemCircleCenter.X = bottomRect.X + radius * 2;
					menuItemCircleCenter.Y = topRect.Y + radius * 2 + radius;
				}
				drawMenuItem(menuItemCircleCenter, "S", false, drawingContext);

				if (!topSection || !(Position == "Top"))
				{
					menuItemCircleCenter.X = rectBottomRight.X + radius * 2;
					menuItemCircleCenter.Y = rectTopLeft.Y + radius * 2 + radius -1.5;
					drawMenuItem(menuItemCircleCenter, "s", false, drawingContext);
				}

				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + radius* 2;
					menuItemCircleCenter.Y = rectBottomRight.Y - radius * 2 - radius + 1.5;
					drawMenuItem(menuItemCircleCenter, "Task", false, drawingContext);
				}

				if (!topSection || !(Position == "Top"))
				{ 
					menuItemCircleCenter.X = rectBottomRight.X + (menuWidth / 2) + radius * 1.5;
					menuItemCircleCenter.Y = rectBottomRight.Y - (radius * 2 ) + radius;
					drawMenuItem(menuItemCircleCenter, "Snippet", false, drawingContext);
				}
			}
		}

		//CIRCLE ADORNERS
		private void mouseOver(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Check if mouse is over to hide the adorner element, (cant use ismouse due to its hit test true)
			Point mousePosition = Mouse.GetPosition(this.parentGrid);
			// Geometric test rather than IsMouseOver, because the adorner is hit-test visible over
			// its whole area. The adorner is redrawn only when opacity actually changes.
			if (pointInCircle(mousePosition, circleCenterPos, radius))
			{
				if (opacity != 1)
				{
					this.opacity = 1;
					InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Handles clicks without snippets. A click inside the main circle toggles the menu and
		/// redraws it. Then, if the menu is open, the same click is tested against each button at
		/// the positions drawContextMenu uses, but in parentGrid coordinates.
		/// </summary>
		private void clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point mousePosition = Mouse.GetPosition(this.parentGrid);
			if (pointInCircle(mousePosition, circleCenterPos, radius ))
			{
				if (this.openMenu == false)
				{
					this.openMenu = true;
					// Setting opened here is what first lets drawMenuItem draw anything.
					this.opened = true;
				}
				else
				{
					this.openMenu = false;
				}
				this.InvalidateVisual();
			}

			// Open menu true?
			if (this.openMenu)
            {
				// Calc su radius menius posiciją

				// Calculate rect top left
				Point rectTopLeft = new Point();
				rectTopLeft.X = circleCenterPos.X - radius;
				rectTopLeft.Y = circleCenterPos.Y - radius - menuHeight;

				// Calculate rect bottom right 
				Point rectBottomRight = new Point();
				// menuWidth and menuHeight are the values stored by the last OnRender, so the
				// layout and these hit tests stay in step only while the render has run.
				rectBottomRight.X = circleCenterPos.X - radius - menuWidth;
				rectBottomRight.Y = circleCenterPos.Y + radius + menuHeight;

				// Calculate section
				Point sectionRect = new Point();
                {
					// Same branch as drawing: on the top edge of the top section, the section
					// button moves to the middle-left slot and the subsection and task points are
					// not set.
					if (!topSection || !(Position == "Top"))
					{
						sectionRect.X = rectBottomRight.X + (menuWidth / 2) + radius;
						sectionRect.Y = rectTopLeft.Y + radius;
					}
					else
					{
						sectionRect.X = rectBottomRight.X + radius * 2;
						sectionRect.Y = rectTopLeft.Y + radius * 2 + radius;
					}
				}

				// Calculate subsection
				Point subsectionRect = new Point();
				if (!topSection || !(Position == "Top"))
				{ 
					subsectionRect.X = rectBottomRight.X + radius * 2;
					subsectionRect.Y = rectTopLeft.Y + radius * 2 + radius;
				}

				// Calculate task
				Point taskRect = new Point();
				if (!topSection || !(Position == "Top"))
				{
					taskRect.X = rectBottomRight.X + (menuWidth / 2) + radius;
					taskRect.Y = rectTopLeft.Y + radius * 4 + radius;
				}

				// A point still at (0, 0) was not assigned by its branch, and that check skips the
				// button. Buttons are at least 35 pixels from the main circle's centre (for
				// example the section offset of 25, 25), so the click that opens the menu cannot
				// also trigger one.
				if (sectionRect.X != 0 || sectionRect.Y != 0)
				{
					if(this.pointInCircle(mousePosition, sectionRect, radius))
                    {
						// Inserts relative to the adorned row on this adorner's side, then asks
						// the control to clear the row menu adorners.
						this.OrganiseStructureControl.AddSection(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
				if (subsectionRect.X != 0 || subsectionRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, subsectionRect, radius))
					{
						this.OrganiseStructureControl.AddSubsection(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
				if (taskRect.X != 0 || taskRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, taskRect, radius))
					{
						this.OrganiseStructureControl.AddTask(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
			}
		}

		/// <summary>
		/// Snippet version of clicked, with the same toggle and the same order of steps,
		/// hit-testing four buttons at the positions drawContextMenuSnippets draws and calling
		/// AddSnippet for the fourth.
		/// </summary>
		private void clickedSnippets(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point mousePosition = Mouse.GetPosition(this.parentGrid);
			if (pointInCircle(mousePosition, circleCenterPos, radius))
			{
				if (this.openMenu == false)
				{
					this.openMenu = true;
					this.opened = true;
				}
				else
				{
					this.openMenu = false;
				}
				this.InvalidateVisual();
			}

			// Open menu true?
			if (this.openMenu)
			{
				// Calc su radius menius posiciją

				// Calculate rect top left
				Point rectTopLeft = new Point();
				rectTopLeft.X = circleCenterPos.X - radius;
				rectTopLeft.Y = circleCenterPos.Y - radius - menuHeight;

				// Calculate rect bottom right 
				Point rectBottomRight = new Point();
				rectBottomRight.X = circleCenterPos.X - radius - menuWidth;
				rectBottomRight.Y = circleCenterPos.Y + radius + menuHeight;

				// Calculate section
				Point sectionRect = new Point();
				{
					if (!topSection || !(Position == "Top"))
					{
						sectionRect.X = rectBottomRight.X + (menuWidth / 2) + radius * 1.5;
						sectionRect.Y = rectTopLeft.Y + radius;
					}
					else
					{
						// First section?
						Point topRect = new Point();
						topRect.X = circleCenterPos.X - radius;
						topRect.Y = circleCenterPos.Y - radius - radius * 2;

						Point bottomRect = new Point();
						bottomRect.X = circleCenterPos.X - radius - radius * 4; 
						bottomRect.Y = circleCenterPos.Y + radius + radius * 2;


						// With the 12.5 radius this lands at (cx - 37.5, cy) in parentGrid
						// coordinates, matching the drawn top-section button.
						sectionRect.X = bottomRect.X + radius * 2;
						sectionRect.Y = topRect.Y + radius * 2 + radius;
					}
				}

				// Calculate subsection
				Point subsectionRect = new Point();
				if (!topSection || !(Position == "Top"))
				{ 
					subsectionRect.X = rectBottomRight.X + radius * 2;
					subsectionRect.Y = rectTopLeft.Y + radius * 2 + radius - 1.5;
				}

				// Calculate task
				Point taskRect = new Point();
				if (!topSection || !(Position == "Top"))
				{ 
					taskRect.X = rectBottomRight.X + radius * 2;
					taskRect.Y = rectBottomRight.Y - radius * 2 - radius + 1.5;
				}

				// Calc snippet
				Point snippetRect = new Point();
				if (!topSection || !(Position == "Top"))
				{ 
					snippetRect.X = rectBottomRight.X + (menuWidth / 2) + radius * 1.5;
					snippetRect.Y = rectBottomRight.Y - radius * 2 + radius;
				}

				if (sectionRect.X != 0 || sectionRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, sectionRect, radius))
					{
						this.OrganiseStructureControl.AddSection(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
				if (subsectionRect.X != 0 || subsectionRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, subsectionRect, radius))
					{
						this.OrganiseStructureControl.AddSubsection(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
				if (taskRect.X != 0 || taskRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, taskRect, radius))
					{
						this.OrganiseStructureControl.AddTask(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
				// The snippet point stays at (0, 0), and is skipped, in the top-section-at-Top
				// case, like the subsection and task points.
				if (snippetRect.X != 0 || snippetRect.Y != 0)
				{
					if (this.pointInCircle(mousePosition, snippetRect, radius))
					{
						this.OrganiseStructureControl.AddSnippet(this.AdornedElement, this.Position);
						this.OrganiseStructureControl.removeRowAdorners("rowMenuAdorner");
					}
				}
			}
		}

		/// <summary>
		/// Euclidean distance test including the boundary: a point (3, 4) away from the centre is
		/// at distance 5, so it counts as inside for radius 5.
		/// </summary>
		private bool pointInCircle(Point point, Point CircleCenter, double radius)
		{
			if (Math.Sqrt(Math.Pow(point.X - CircleCenter.X, 2) + Math.Pow(point.Y - CircleCenter.Y, 2)) <= radius)
			{
				return true;
			}
			return false;
		}
		private void drop(object sender, DragEventArgs e)
		{
			// Marks every drop on the adorner as handled; nothing else is done with the dropped
			// data.
			e.Handled = true;
		}
	}
}
