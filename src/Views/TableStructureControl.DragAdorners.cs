/*
 * Gives drag-and-drop feedback for rows of the structure view and decides whether a dragged row
 * may be dropped above or below another. The drag-over handlers take the pointer position relative
 * to parentGrid, refresh the copy and delete flags through handleKeys, move dragRowAdorner, and
 * scroll near the top or bottom edge. isValidDrop reads those same flags, so its copy and delete
 * rules follow the keys only as far as handleKeys has polled them during the drag. Row kinds are
 * told apart by whether a row's DataContext ToString() contains SectionModel, TaskModel or
 * SnippetModel. removeRowAdorners keeps AdornerLayers_Rows and AdornedItems_Rows paired index by
 * index.
 */
namespace WritingHelper.Views
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Remoting.Messaging;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Threading;
	using WritingHelper.Models;

	/// <summary>
	/// Interaction logic for TableStructureControl.xaml
	/// </summary>
	public partial class TableStructureControl : UserControl
	{
		/// <summary>
		/// Each index i pairs a layer in AdornerLayers_Rows with the row it adorns in
		/// AdornedItems_Rows. An empty name removes every adorner on each row; any other name
		/// removes only adorners whose Name matches. A pair leaves both lists once its row has no
		/// adorners left.
		/// </summary>
		public void removeRowAdorners(string adornerName)
		{
			for (int i = AdornerLayers_Rows.Count - 1; i >= 0; i--)
			{
				AdornerLayer layer = AdornerLayers_Rows[i];
				FrameworkElement row = AdornedItems_Rows[i];
				Adorner[] adorners = layer.GetAdorners(row);
				if (adorners != null)
				{
					foreach (Adorner adorner in adorners)
					{
						if (adornerName == "")
						{
							layer.Remove(adorner);
						}
						else if (adorner.Name == adornerName)
						{
							layer.Remove(adorner);
						}
						// The drag adorner sits on its own layer and goes with either a ghost
						// clear or a full clear. This step sits inside the loop, so it runs only
						// for a row that had adorners. After it runs, dragRowAdorner is null and
						// later passes skip it.
						if ((adornerName == "rowGhostAdorner" || adornerName == "") && dragRowAdorner != null)
						{
							dragRowAdorner_Layer.Remove(dragRowAdorner);
							dragRowAdorner = null;
							dragRowAdorner_Layer = null;
						}
					}
					// Asking again after the removals shows whether anything is still attached to
					// this row.
					adorners = layer.GetAdorners(row);
					if (adorners == null)
					{
						// Removing entries here shrinks both lists at the same index; the walk
						// runs backwards, so no entry still to be visited shifts.
						AdornerLayers_Rows.RemoveAt(i);
						AdornedItems_Rows.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Polls the current keyboard state instead of handling key events. Either Ctrl sets copy,
		/// and Delete or Backspace sets delete. lastPressedCopy and lastPressedDelete remember
		/// which key of each pair last set its flag, so releasing the other key does not clear it.
		/// Example: with Left Ctrl held, Right Ctrl is pressed and released. On the next call the
		/// Left Ctrl check sets lastPressedCopy back to LeftCtrl, so the Right Ctrl release test
		/// fails and copy stays true. A flag stays set until a call sees its key released.
		/// </summary>
		public void handleKeys()
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				copy = true;
				lastPressedCopy = Key.LeftCtrl;
			}
			if (Keyboard.IsKeyUp(Key.LeftCtrl) && lastPressedCopy == Key.LeftCtrl)
			{
				copy = false;
			}
			if (Keyboard.IsKeyDown(Key.RightCtrl))
			{
				copy = true;
				lastPressedCopy = Key.RightCtrl;
			}
			if (Keyboard.IsKeyUp(Key.RightCtrl) && lastPressedCopy == Key.RightCtrl)
			{
				copy = false;
			}
			if (Keyboard.IsKeyDown(Key.Delete))
			{
				delete = true;
				lastPressedDelete = Key.Delete;
			}
			if (Keyboard.IsKeyUp(Key.Delete) && lastPressedDelete == Key.Delete)
			{
				delete = false;
			}
			if (Keyboard.IsKeyDown(Key.Back))
			{
				delete = true;
				lastPressedDelete = Key.Back;
			}
			if (Keyboard.IsKeyUp(Key.Back) && lastPressedDelete == Key.Back)
			{
				delete = false;
			}
		}

		/// <summary>
		/// The scroll step is scrollMargin/600 of the viewer's height. A 600-pixel viewer moves 8
		/// pixels per call, or 16 while a snippet row is dragged. The lower zone starts 50 pixels
		/// above the grid height minus twice its bottom margin. Example: a 700-high grid with a
		/// bottom margin of 10 scrolls down past y = 630, and a 30-high header scrolls up below y =
		/// 80. Each call scrolls once, so speed follows how often it is called.
		/// </summary>
		public void updateScrollbar(Point mousePos)
		{
			double scrollMargin = 8.0;
			if (draggedRow != null && draggedRow.DataContext.ToString().Contains("SnippetModel"))
			{
				scrollMargin = 16.0;
			}
			double scrollStep = scrollViewer.ActualHeight * (scrollMargin / 600.0);
			if (mousePos.Y > parentGrid.ActualHeight - parentGrid.Margin.Bottom * 2.0 - 50.0)
			{
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollStep);
			}
			else if (mousePos.Y < 50.0 + structureHeader.ActualHeight)
			{
				scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollStep);
			}
		}

		/// <summary>
		/// Moves the ghost and scrolls only when a row drag has created dragRowAdorner. With no
		/// dragged row, leftover ghost adorners are cleared instead.
		/// </summary>
		private void ParentGrid_DragOver(object sender, DragEventArgs e)
		{
			if (draggedRow != null)
			{
				if (dragRowAdorner != null)
				{
					Point position = e.GetPosition(parentGrid);
					handleKeys();
					dragRowAdorner.updateMousePosition(position);
					updateScrollbar(position);
				}
			}
			else
			{
				removeRowAdorners("rowGhostAdorner");
			}
			// Left unhandled so that handlers further along the route still receive the event.
			e.Handled = false;
		}

		private void ParentGrid_MouseMove(object sender, MouseEventArgs e)
		{
			// Moving the pointer with the left button up while row adorners are still registered
			// clears the ghost adorners. The Count test skips the walk when nothing is registered.
			if (e.LeftButton != MouseButtonState.Pressed && AdornerLayers_Rows.Count > 0)
			{
				removeRowAdorners("rowGhostAdorner");
			}
		}

		/// <summary>
		/// Uses the same edge zones as updateScrollbar but scrolls by the ScrollViewer's LineDown
		/// and LineUp steps. Unlike ParentGrid_DragOver, it clears nothing when no row is dragged.
		/// </summary>
		private void This_DragOver(object sender, DragEventArgs e)
		{
			if (draggedRow != null && dragRowAdorner != null)
			{
				Point position = e.GetPosition(parentGrid);
				handleKeys();
				dragRowAdorner.updateMousePosition(position);
				if (e.GetPosition(parentGrid).Y > parentGrid.ActualHeight - parentGrid.Margin.Bottom * 2.0 - 50.0)
				{
					scrollViewer.LineDown();
				}
				else if (e.GetPosition(parentGrid).Y < 50.0 + structureHeader.ActualHeight)
				{
					scrollViewer.LineUp();
				}
			}
			e.Handled = false;
		}

		/// <summary>
		/// position must be "Top" (drop above target) or "Bottom" (drop below); anything else
		/// throws. While the delete flag is set, every drop is refused. The checks run in order and
		/// the first return wins, so reordering them changes results. Most rules refuse a drop that
		/// would leave the source where it already sits, and are skipped when copy is set.
		/// </summary>
		private bool isValidDrop(FrameworkElement source, FrameworkElement target, string position)
		{
			if (position != "Top" && position != "Bottom")
			{
				throw new InvalidOperationException();
			}
			if (delete)
			{
				return false;
			}
			// The row just below the target may be a snippet row, since ignoreSnippets is false.
			object nextRow = nextRowContext(target, ignoreSnippets: false);
			object previousRow = previousRowContext(target);
			List<object> neighbourRows = new List<object>();
			// For a drop below the target, neighbourRows gathers the row underneath and, for a
			// snippet, its parent. A task parent also adds the task's section. A section missing
			// from the top-level ProjectData.Sections also adds its own parent. A non-copy drop is
			// refused when the source is any of these.
			if (!copy && position == "Bottom" && nextRow != null)
			{
				neighbourRows.Add(nextRow);
				if (nextRow.ToString().Contains("SnippetModel"))
				{
					object parent = ((SnippetModel)nextRow).getParent();
					neighbourRows.Add(parent);
					if (parent.ToString().Contains("TaskModel"))
					{
						SectionModel parentSection = ((TaskModel)parent).getParentSection();
						neighbourRows.Add(parentSection);
						if (!Globals.ProjectData.Sections.Contains(parentSection))
						{
							neighbourRows.Add(parentSection.getParent());
						}
					}
					if (parent.ToString().Contains("SectionModel"))
					{
						SectionModel sectionModel = parent as SectionModel;
						if (!Globals.ProjectData.Sections.Contains(sectionModel))
						{
							neighbourRows.Add(sectionModel.getParent());
						}
					}
				}
				if (neighbourRows.Contains(source.DataContext))
				{
					return false;
				}
			}
			// This mirrors the previous check for a drop above the target, using the row above it.
			// Only one of the two blocks can run, so neighbourRows never mixes both sides.
			if (!copy && position == "Top" && previousRow != null)
			{
				neighbourRows.Add(previousRow);
				if (previousRow.ToString().Contains("SnippetModel"))
				{
					object parent2 = ((SnippetModel)previousRow).getParent();
					neighbourRows.Add(parent2);
					if (parent2.ToString().Contains("TaskModel"))
					{
						SectionModel parentSection2 = ((TaskModel)parent2).getParentSection();
						neighbourRows.Add(parentSection2);
						if (!Globals.ProjectData.Sections.Contains(parentSection2))
						{
							neighbourRows.Add(parentSection2.getParent());
						}
					}
					if (parent2.ToString().Contains("SectionModel"))
					{
						SectionModel sectionModel2 = parent2 as SectionModel;
						if (!Globals.ProjectData.Sections.Contains(sectionModel2))
						{
							neighbourRows.Add(sectionModel2.getParent());
						}
					}
				}
				if (neighbourRows.Contains(source.DataContext))
				{
					return false;
				}
			}
			// Each `as` cast gives null if the DataContext is not that type, so later rules test
			// these variables for null to learn the row kinds.
			SectionModel sourceSection = null;
			TaskModel sourceTask = null;
			SnippetModel sourceSnippet = null;
			if (source.DataContext.ToString().Contains("SectionModel"))
			{
				sourceSection = (source.DataContext as SectionModel);
			}
			if (source.DataContext.ToString().Contains("TaskModel"))
			{
				sourceTask = (source.DataContext as TaskModel);
			}
			if (source.DataContext.ToString().Contains("SnippetModel"))
			{
				sourceSnippet = (source.DataContext as SnippetModel);
			}
			SectionModel targetSection = null;
			TaskModel targetTask = null;
			SnippetModel targetSnippet = null;
			if (target.DataContext.ToString().Contains("SectionModel"))
			{
				targetSection = (target.DataContext as SectionModel);
			}
			if (target.DataContext.ToString().Contains("TaskModel"))
			{
				targetTask = (target.DataContext as TaskModel);
			}
			if (target.DataContext.ToString().Contains("SnippetModel"))
			{
				targetSnippet = (target.DataContext as SnippetModel);
			}
			// A snippet source is settled here. It is refused above the top-level section at index
			// 2, and refused onto itself unless copying. Every other target accepts it.
			if (sourceSnippet != null)
			{
				if (targetSection != null && Globals.ProjectData.Sections.Contains(targetSection) && Globals.ProjectData.Sections.IndexOf(targetSection) == 2 && position == "Top")
				{
					return false;
				}
				if (targetSnippet != null && sourceSnippet == targetSnippet && !copy)
				{
					return false;
				}
				return true;
			}
			// A non-snippet source dropped below a section lands ahead of that section's own child
			// rows. It is refused if the section has snippets and AllowSnippets is on, or if it
			// has tasks and the source is not a task.
			if (targetSection != null && position == "Bottom")
			{
				if (sourceSnippet == null && targetSection.Snippets.Count > 0 && AllowSnippets)
				{
					return false;
				}
				if (sourceTask == null && targetSection.Tasks.Count > 0)
				{
					return false;
				}
			}
			// The same rule applies below a task that owns snippets.
			if (targetTask != null && position == "Bottom" && sourceSnippet == null && targetTask.Snippets.Count > 0 && AllowSnippets)
			{
				return false;
			}
			// For a non-snippet source aimed at a snippet row: under a section, it is refused
			// above the first snippet, and below any snippet when the section has tasks and the
			// source is no task. Under a task, it is refused above the first snippet unless the
			// source is a task. It is also refused below any snippet that is not the last snippet
			// of the section's last task. Example: section with tasks A and B, and B holding s1
			// and s2. A section may go below s2 but not below s1 or below any snippet of A.
			if (targetSnippet != null)
			{
				object parent3 = targetSnippet.getParent();
				if (parent3.ToString().Contains("SectionModel"))
				{
					if ((parent3 as SectionModel).Snippets.IndexOf(targetSnippet) == 0 && position == "Top" && sourceSnippet == null)
					{
						return false;
					}
					if ((parent3 as SectionModel).Tasks.Count > 0 && position == "Bottom" && sourceSnippet == null && sourceTask == null)
					{
						return false;
					}
				}
				if (parent3.ToString().Contains("TaskModel"))
				{
					if ((parent3 as TaskModel).Snippets.IndexOf(targetSnippet) == 0 && position == "Top" && sourceSnippet == null && sourceTask == null)
					{
						return false;
					}
					if (((parent3 as TaskModel).Snippets.IndexOf(targetSnippet) != (parent3 as TaskModel).Snippets.Count - 1 || (parent3 as TaskModel).getParentSection().Tasks.IndexOf(parent3 as TaskModel) != (parent3 as TaskModel).getParentSection().Tasks.Count - 1) && position == "Bottom" && sourceSnippet == null && sourceTask == null)
					{
						return false;
					}
				}
			}
			// Above the first task of a section, only task or snippet sources pass.
			if (targetTask != null && targetTask.getParentSection().Tasks.IndexOf(targetTask) == 0 && position == "Top" && sourceTask == null && sourceSnippet == null)
			{
				return false;
			}
			if (targetSection != null)
			{
				// A section dropped below a section that still has tasks, or snippets with
				// AllowSnippets on, would split that section from its children.
				if (sourceSection != null && position == "Bottom" && targetSection.Tasks.Count > 0)
				{
					return false;
				}
				if (sourceSection != null && position == "Bottom" && targetSection.Snippets.Count > 0 && AllowSnippets)
				{
					return false;
				}
			}
			// For a snippet source, these checks refuse non-copy drops beside the place the
			// snippet already holds. They work by finding the row that would sit next to the drop
			// point.
			if (sourceSnippet != null)
			{
				if (targetSection != null && Globals.ProjectData.Sections.Contains(targetSection) && Globals.ProjectData.Sections.IndexOf(targetSection) == 2)
				{
					return false;
				}
				if (targetSnippet != null)
				{
					if (sourceSnippet == targetSnippet && !copy)
					{
						return false;
					}
					object parent4 = sourceSnippet.getParent();
					object parent5 = targetSnippet.getParent();
					// For siblings under one parent, source index = target index − 1 means the
					// source is directly above the target. Example: snippets [a, b, c], with a
					// dropped above b, gives 0 == 1 − 1, which is refused. The Bottom case is the
					// mirror.
					if (parent4 == parent5)
					{
						if (parent4.ToString().Contains("SectionModel"))
						{
							int num = (parent4 as SectionModel).Snippets.IndexOf(sourceSnippet);
							int num2 = (parent5 as SectionModel).Snippets.IndexOf(targetSnippet);
							if (position == "Top" && num == num2 - 1 && !copy)
							{
								return false;
							}
							if (position == "Bottom" && num == num2 + 1 && !copy)
							{
								return false;
							}
						}
						if (parent4.ToString().Contains("TaskModel"))
						{
							int num3 = (parent4 as TaskModel).Snippets.IndexOf(sourceSnippet);
							int num4 = (parent5 as TaskModel).Snippets.IndexOf(targetSnippet);
							if (position == "Top" && num3 == num4 - 1 && !copy)
							{
								return false;
							}
							if (position == "Bottom" && num3 == num4 + 1 && !copy)
							{
								return false;
							}
						}
					}
					return true;
				}
				if (targetTask != null)
				{
					if (position == "Bottom" && targetTask.Snippets.Count > 0 && targetTask.Snippets[targetTask.Snippets.Count - 1] == sourceSnippet && !copy)
					{
						return false;
					}
					// Above a section's first task, the preceding row is the section's last
					// snippet. Otherwise the code compares with the last snippet of the section's
					// last task.
					if (position == "Top")
					{
						SectionModel parentSection3 = targetTask.getParentSection();
						if (parentSection3.Tasks[0] == targetTask)
						{
							if (parentSection3.Snippets.Count > 0 && parentSection3.Snippets[parentSection3.Snippets.Count - 1] == sourceSnippet && !copy)
							{
								return false;
							}
						}
						else
						{
							TaskModel taskModel3 = parentSection3.Tasks[parentSection3.Tasks.Count - 1];
							if (taskModel3.Snippets.Count > 0 && taskModel3.Snippets[taskModel3.Snippets.Count - 1] == sourceSnippet && !copy)
							{
								return false;
							}
						}
					}
				}
				if (targetSection != null)
				{
					if (position == "Bottom" && targetSection.Snippets.Count > 0 && targetSection.Snippets[targetSection.Snippets.Count - 1] == sourceSnippet && !copy)
					{
						return false;
					}
					// Above a section, the row before it is the last snippet reached through the
					// previous sibling's or parent's last child section or last task, or their own
					// last snippet. The top-level section at index 2 is refused outright.
					if (position == "Top")
					{
						object parent6 = targetSection.getParent();
						SectionModel sectionModel5 = null;
						ProjectDataModel projectDataModel = null;
						if (parent6.ToString().Contains("SectionModel"))
						{
							sectionModel5 = (parent6 as SectionModel);
						}
						if (parent6.ToString().Contains("ProjectDataModel"))
						{
							projectDataModel = (parent6 as ProjectDataModel);
						}
						if (projectDataModel != null)
						{
							if (projectDataModel.Sections[2] == targetSection)
							{
								return false;
							}
							SectionModel sectionModel6 = projectDataModel.Sections[projectDataModel.Sections.IndexOf(targetSection) - 1];
							if (sectionModel6.ChildSections.Count > 0)
							{
								SectionModel sectionModel7 = sectionModel6.ChildSections[sectionModel6.ChildSections.Count - 1];
								if (sectionModel7.Tasks.Count > 0)
								{
									TaskModel taskModel4 = sectionModel7.Tasks[sectionModel7.Tasks.Count - 1];
									if (taskModel4.Snippets.Count > 0 && taskModel4.Snippets[taskModel4.Snippets.Count - 1] == sourceSnippet && !copy)
									{
										return false;
									}
								}
								else if (sectionModel7.Snippets.Count > 0 && sectionModel7.Snippets[sectionModel7.Snippets.Count - 1] == sourceSnippet && !copy)
								{
									return false;
								}
							}
							else if (sectionModel6.Tasks.Count > 0)
							{
								TaskModel taskModel5 = sectionModel6.Tasks[sectionModel6.Tasks.Count - 1];
								if (taskModel5.Snippets.Count > 0 && taskModel5.Snippets[taskModel5.Snippets.Count - 1] == sourceSnippet && !copy)
								{
									return false;
								}
							}
							else if (sectionModel6.Snippets.Count > 0 && sectionModel6.Snippets[sectionModel6.Snippets.Count - 1] == sourceSnippet && !copy)
							{
								return false;
							}
						}
						if (sectionModel5 != null)
						{
							if (sectionModel5.ChildSections[0] == targetSection)
							{
								if (sectionModel5.Tasks.Count > 0)
								{
									TaskModel taskModel6 = sectionModel5.Tasks[sectionModel5.Tasks.Count - 1];
									if (taskModel6.Snippets.Count > 0 && taskModel6.Snippets[taskModel6.Snippets.Count - 1] == sourceSnippet && !copy)
									{
										return false;
									}
								}
								else if (sectionModel5.Snippets.Count > 0 && sectionModel5.Snippets[sectionModel5.Snippets.Count - 1] == sourceSnippet && !copy)
								{
									return false;
								}
							}
							else
							{
								SectionModel sectionModel8 = sectionModel5.ChildSections[sectionModel5.ChildSections.IndexOf(targetSection) - 1];
								if (sectionModel8.Tasks.Count > 0)
								{
									TaskModel taskModel7 = sectionModel8.Tasks[sectionModel8.Tasks.Count - 1];
									if (taskModel7.Snippets.Count > 0 && taskModel7.Snippets[taskModel7.Snippets.Count - 1] == sourceSnippet && !copy)
									{
										return false;
									}
								}
								else if (sectionModel8.Snippets.Count > 0 && sectionModel8.Snippets[sectionModel8.Snippets.Count - 1] == sourceSnippet && !copy)
								{
									return false;
								}
							}
						}
					}
				}
			}
			// A section or task source cannot go among its own snippets, and a section cannot go
			// among the snippets of its child section or of one of its tasks. Otherwise only a
			// drop below the parent's last snippet passes outright. Any other spot passes only
			// when copying. Example: a task dropped below the last snippet of an unrelated section
			// is accepted.
			if (targetSnippet != null)
			{
				object parent7 = targetSnippet.getParent();
				SectionModel sectionModel9 = null;
				TaskModel taskModel8 = null;
				if (parent7.ToString().Contains("SectionModel"))
				{
					sectionModel9 = (parent7 as SectionModel);
					if (sourceSection == sectionModel9)
					{
						return false;
					}
					if (!Globals.ProjectData.Sections.Contains(sectionModel9) && sourceSection == (sectionModel9.getParent() as SectionModel))
					{
						return false;
					}
				}
				if (parent7.ToString().Contains("TaskModel"))
				{
					taskModel8 = (parent7 as TaskModel);
					if (sourceTask == taskModel8)
					{
						return false;
					}
					SectionModel parentSection4 = taskModel8.getParentSection();
					if (sourceSection == parentSection4)
					{
						return false;
					}
					if (!Globals.ProjectData.Sections.Contains(parentSection4) && sourceSection == (parentSection4.getParent() as SectionModel))
					{
						return false;
					}
				}
				if (position == "Bottom")
				{
					if (sectionModel9 != null && sectionModel9.Snippets.IndexOf(targetSnippet) == sectionModel9.Snippets.Count - 1)
					{
						return true;
					}
					if (taskModel8 != null && taskModel8.Snippets.IndexOf(targetSnippet) == taskModel8.Snippets.Count - 1)
					{
						return true;
					}
				}
				if (!copy)
				{
					return false;
				}
				return true;
			}
			if (sourceSection != null && targetSection != null && !delete)
			{
				// getPathToSection's second-to-last entry is used as the parent section; a path of
				// length 1 marks a top-level section, whose siblings are ProjectData.Sections.
				List<SectionModel> pathToSection = getPathToSection(sourceSection.SectionID.ToString());
				List<SectionModel> pathToSection2 = getPathToSection(targetSection.SectionID.ToString());
				SectionModel sectionModel10 = null;
				SectionModel sectionModel11 = null;
				ProjectDataModel projectDataModel2 = null;
				if (pathToSection.Count > 1)
				{
					sectionModel10 = pathToSection[pathToSection.Count - 2];
				}
				if (pathToSection2.Count > 1)
				{
					sectionModel11 = pathToSection2[pathToSection2.Count - 2];
				}
				else
				{
					projectDataModel2 = Globals.ProjectData;
				}
				int num5 = 0;
				num5 = ((sectionModel11 == null) ? projectDataModel2.Sections.IndexOf(targetSection) : sectionModel11.ChildSections.IndexOf(targetSection));
				// A section is refused onto itself, onto a sibling right beside it, and onto its
				// own descendants. Example: siblings [A, B, C], with A dropped above B, gives num5
				// = 1 == 0 + 1, which is refused. The same holds for B dropped below A.
				if (sourceSection == targetSection && !copy)
				{
					return false;
				}
				if (sectionModel10 != null && sectionModel11 != null)
				{
					if (sectionModel10 == sectionModel11)
					{
						if (position == "Top" && num5 == sectionModel11.ChildSections.IndexOf(sourceSection) + 1 && !copy)
						{
							return false;
						}
						if (position == "Bottom" && num5 == sectionModel11.ChildSections.IndexOf(sourceSection) - 1 && !copy)
						{
							return false;
						}
					}
				}
				else if (sectionModel10 == null && sectionModel11 == null)
				{
					if (position == "Top" && num5 == projectDataModel2.Sections.IndexOf(sourceSection) + 1 && !copy)
					{
						return false;
					}
					if (position == "Bottom" && num5 == projectDataModel2.Sections.IndexOf(sourceSection) - 1 && !copy)
					{
						return false;
					}
				}
				if (sourceSection.getDescendants(sourceSection).Contains(targetSection) && !copy)
				{
					return false;
				}
			}
			// A task source is refused above the top-level section at index 2, and onto its own
			// row unless copying.
			if (sourceTask != null && !delete)
			{
				if (targetSection != null && Globals.ProjectData.Sections.Contains(targetSection) && Globals.ProjectData.Sections.IndexOf(targetSection) == 2 && position == "Top")
				{
					return false;
				}
				if (sourceTask == targetTask && !copy)
				{
					return false;
				}
			}
			// A section dropped onto a task may go only below the section's last task or above its
			// first. It then faces the same self, adjacent-sibling and descendant checks as above,
			// measured against the task's section.
			if (targetTask != null && sourceTask == null && sourceSection != null && !delete)
			{
				SectionModel parentSection5 = targetTask.getParentSection();
				if (position == "Bottom")
				{
					if (parentSection5.Tasks.IndexOf(targetTask) == parentSection5.Tasks.Count - 1)
					{
						List<SectionModel> pathToSection3 = getPathToSection(sourceSection.SectionID.ToString());
						List<SectionModel> pathToSection4 = getPathToSection(parentSection5.SectionID.ToString());
						SectionModel sectionModel12 = null;
						SectionModel sectionModel13 = null;
						ProjectDataModel projectDataModel3 = null;
						if (pathToSection3.Count > 1)
						{
							sectionModel12 = pathToSection3[pathToSection3.Count - 2];
						}
						if (pathToSection4.Count > 1)
						{
							sectionModel13 = pathToSection4[pathToSection4.Count - 2];
						}
						else
						{
							projectDataModel3 = Globals.ProjectData;
						}
						int num6 = 0;
						num6 = ((sectionModel13 == null) ? projectDataModel3.Sections.IndexOf(parentSection5) : sectionModel13.ChildSections.IndexOf(parentSection5));
						if (sourceSection == parentSection5 && !copy)
						{
							return false;
						}
						if (sectionModel12 != null && sectionModel13 != null)
						{
							if (sectionModel12 == sectionModel13)
							{
								if (position == "Top" && num6 == sectionModel13.ChildSections.IndexOf(sourceSection) + 1 && !copy)
								{
									return false;
								}
								if (position == "Bottom" && num6 == sectionModel13.ChildSections.IndexOf(sourceSection) - 1 && !copy)
								{
									return false;
								}
							}
						}
						else if (sectionModel12 == null && sectionModel13 == null)
						{
							if (position == "Top" && num6 == projectDataModel3.Sections.IndexOf(sourceSection) + 1 && !copy)
							{
								return false;
							}
							if (position == "Bottom" && num6 == projectDataModel3.Sections.IndexOf(sourceSection) - 1 && !copy)
							{
								return false;
							}
						}
						if (sourceSection.getDescendants(sourceSection).Contains(parentSection5) && !copy)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
				else if (position == "Top")
				{
					// Example for the Top case: siblings [P, S], with S dropped above the first
					// task of P. This gives num7 = 0 == 1 − 1, which is refused without copy.
					if (parentSection5.Tasks.IndexOf(targetTask) == 0)
					{
						List<SectionModel> pathToSection5 = getPathToSection(sourceSection.SectionID.ToString());
						List<SectionModel> pathToSection6 = getPathToSection(parentSection5.SectionID.ToString());
						SectionModel sectionModel14 = null;
						SectionModel sectionModel15 = null;
						ProjectDataModel projectDataModel4 = null;
						if (pathToSection5.Count > 1)
						{
							sectionModel14 = pathToSection5[pathToSection5.Count - 2];
						}
						if (pathToSection6.Count > 1)
						{
							sectionModel15 = pathToSection6[pathToSection6.Count - 2];
						}
						else
						{
							projectDataModel4 = Globals.ProjectData;
						}
						int num7 = 0;
						num7 = ((sectionModel15 == null) ? projectDataModel4.Sections.IndexOf(parentSection5) : sectionModel15.ChildSections.IndexOf(parentSection5));
						if (sourceSection == parentSection5 && !copy)
						{
							return false;
						}
						if (sectionModel14 != null && sectionModel15 != null)
						{
							if (sectionModel14 == sectionModel15)
							{
								if (num7 == sectionModel15.ChildSections.IndexOf(sourceSection) - 1 && !copy)
								{
									return false;
								}
							}
						}
						else if (sectionModel14 == null && sectionModel15 == null && num7 == projectDataModel4.Sections.IndexOf(sourceSection) - 1 && !copy)
						{
							return false;
						}
						if (sourceSection.getDescendants(sourceSection).Contains(parentSection5) && !copy)
						{
							return false;
						}
					}
					else
					{
						return false;
					}
				}
			}
			// A drop that no rule above refused is allowed.
			return true;
		}
	}
}
