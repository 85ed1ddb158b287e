/*
 * Runs the editor page for one reference source inside a ReferencesWindow. The page is its own
 * DataContext, and its Source* properties read and write straight through to the edited object.
 * The constructor keeps a clone as the baseline. Every Source* setter except SourceType's calls
 * UpdateModifiedList, which keeps ModifiedFields as pairs: a field key followed by that field's
 * original value as text. A pair is added when a value first differs from the baseline and removed
 * when it returns to it. Text-changed handlers read ModifiedFields to colour their text boxes, and
 * the author handlers find an item's index by walking the visual tree and then edit the shared
 * authors collection in place. Save hands the edited object back through the window's Result and
 * DialogResult.
 */
using HtmlAgilityPack;
using ReferenceManagerDll;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace WritingHelper.ReferenceManager.Pages
{
	public partial class SelectedSourcePage : Page, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises PropertyChanged for the calling member's name through CallerMemberName, so a
		/// property can call it without naming itself.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Snapshot taken in the constructor with Clone. UpdateModifiedList compares every tracked
		/// field against it and copies the original values out of it into ModifiedFields.
		/// </summary>
		public ReferenceManagerSourceObject OriginalSourceData;
		private ReferenceManagerSourceObject _selectedReferenceManagerSourceData;
		/// <summary>
		/// The object being edited in place. Every Source* property dereferences it, so it must be
		/// set before any binding reads those properties.
		/// </summary>
		public ReferenceManagerSourceObject SelectedReferenceManagerSourceData
		{
			get { return _selectedReferenceManagerSourceData; }
			set { _selectedReferenceManagerSourceData = value; }
		}
		/// <summary>
		/// Writes the type straight through and, unlike the other setters, records nothing in
		/// ModifiedFields.
		/// </summary>
		public SourceType SourceType 
		{
			get { return SelectedReferenceManagerSourceData.Type; }
			set { SelectedReferenceManagerSourceData.Type = value; } 
		}

		/// <summary>
		/// Each setter below stores the value and then passes a tracking key to UpdateModifiedList.
		/// The key is not always the property name: SourceSubtitle uses "BookSubtitle" and
		/// SourceURL uses "WebsiteUrl". Both the switch and the background handlers rely on these
		/// exact strings.
		/// </summary>
		public string SourceTitle
		{
			get { return SelectedReferenceManagerSourceData.Title; }
			set { SelectedReferenceManagerSourceData.Title = value; UpdateModifiedList("Title"); }
		}
		
		public string SourceSubtitle
		{
			get { return SelectedReferenceManagerSourceData.Subtitle; }
			set { SelectedReferenceManagerSourceData.Subtitle = value; UpdateModifiedList("BookSubtitle"); }
		}

		public string SourceJournalTitle
		{
			get { return SelectedReferenceManagerSourceData.JournalName; }
			set { SelectedReferenceManagerSourceData.JournalName = value; UpdateModifiedList("JournalName"); }
		}

		public string SourcePublisher
		{
			get { return SelectedReferenceManagerSourceData.Publisher; }
			set { SelectedReferenceManagerSourceData.Publisher = value; UpdateModifiedList("Publisher"); }
		}

		public DateTime? SourcePublishedDate
		{
			get { return SelectedReferenceManagerSourceData.PublishedDate; }
			set { SelectedReferenceManagerSourceData.PublishedDate = value; UpdateModifiedList("PublishDate"); }
		}

		public string SourceCityPublished 
		{
			get { return SelectedReferenceManagerSourceData.CityPublished; }
			set { SelectedReferenceManagerSourceData.CityPublished = value; UpdateModifiedList("PublishLocation"); }
		}

		public string SourceDOI
		{
			get { return SelectedReferenceManagerSourceData.DOI; }
			set { SelectedReferenceManagerSourceData.DOI = value; UpdateModifiedList("DOI"); }
		}

		public string SourceURL
		{
			get { return SelectedReferenceManagerSourceData.URL; }
			set { SelectedReferenceManagerSourceData.URL = value; UpdateModifiedList("WebsiteUrl"); }
		}

		public string SourceEdition
		{ 
			get { return SelectedReferenceManagerSourceData.Edition; } 
			set { SelectedReferenceManagerSourceData.Edition = value; UpdateModifiedList("BookEdition"); }
		}

		public string SourceIssue
		{ 
			get { return SelectedReferenceManagerSourceData.Issue; } 
			set { SelectedReferenceManagerSourceData.Issue = value; UpdateModifiedList("JournalIssue"); }
		}

		public string SourceLevel
		{
			get { return SelectedReferenceManagerSourceData.Level; }
			set { SelectedReferenceManagerSourceData.Level = value; UpdateModifiedList("Level"); }
		}

		public string SourceMagazine
		{
			get { return SelectedReferenceManagerSourceData.Magazine; }
			set { SelectedReferenceManagerSourceData.Magazine = value; UpdateModifiedList("Magazine"); }
		}

		public string SourceConferenceName
		{
			get { return SelectedReferenceManagerSourceData.ConferenceName; }
			set { SelectedReferenceManagerSourceData.ConferenceName = value; UpdateModifiedList("ConferenceName"); }
		}
		
		public string SourceConferenceLocation
		{ 
			get { return SelectedReferenceManagerSourceData.ConferenceLocation; }
			// The key for the conference location is "SourceLocation", which is the string the
			// switch tests for this field.
			set { SelectedReferenceManagerSourceData.ConferenceLocation = value; UpdateModifiedList("SourceLocation"); }
		}

		public string SourcePagesUsed
		{ 
			get { return SelectedReferenceManagerSourceData.PagesUsed; }
			set { SelectedReferenceManagerSourceData.PagesUsed = value; UpdateModifiedList("PagesUsed"); }
		}

		public string SourceUniversity
		{ 
			get { return SelectedReferenceManagerSourceData.University; }
			set { SelectedReferenceManagerSourceData.University = value; UpdateModifiedList("University"); }
		}

		public string SourceVolume
		{ 
			get { return SelectedReferenceManagerSourceData.Volume; }
			set { SelectedReferenceManagerSourceData.Volume = value; UpdateModifiedList("JournalVolume"); }
		}

		/// <summary>
		/// The author handlers assign this property the same collection instance they just changed.
		/// The assignment replaces nothing; it only runs UpdateModifiedList("Authors") against the
		/// baseline.
		/// </summary>
		public ObservableCollection<String> SourceAuthors
		{
			get { return SelectedReferenceManagerSourceData.Authors; }
			set { SelectedReferenceManagerSourceData.Authors = value; UpdateModifiedList("Authors"); }
		}

		public ObservableCollection<String> SourceEditors
		{
			get { return SelectedReferenceManagerSourceData.Editors; }
			set { SelectedReferenceManagerSourceData.Editors = value; UpdateModifiedList("Editors"); }
		}

		/// <summary>
		/// Order matters: the edited object and its clone are both in place before
		/// InitializeComponent and the DataContext assignment. Bindings and setters that fire
		/// during loading can then read the properties and compare against the baseline without
		/// hitting null.
		/// </summary>
		public SelectedSourcePage(ReferenceManagerSourceObject selectedReferenceManagerSourceData)
		{
			SelectedReferenceManagerSourceData = selectedReferenceManagerSourceData;
			OriginalSourceData = selectedReferenceManagerSourceData.Clone();
			InitializeComponent();
			DataContext = this;

			// Fills the type selector with every SourceType value. Selecting one triggers
			// SourceTypeComboBox_OnSelectionChanged, which shows or hides the field panels.
			SourceTypeComboBox.ItemsSource = Enum.GetValues(typeof(SourceType));
		}

		/// <summary>
		/// Joins the names with no separator, so ["Smith", "Jones"] becomes "SmithJones" and an
		/// empty collection gives "". The result is the single text entry stored as the original
		/// value for Authors and Editors.
		/// </summary>
		private string authorsConverter(ObservableCollection<string> inputCollection)
		{
			string outputString = "";
			foreach (string author in inputCollection) 
			{
				outputString += author;
			}
			return outputString;
		}
		/// <summary>
		/// Keeps ModifiedFields as flat [key, originalValue] pairs. The key is added only when the
		/// current value first differs from OriginalSourceData, and both entries are dropped once
		/// the value matches again. For example, Title "A" edited to "B" gives ["Title", "A"];
		/// typing "A" back empties the list. A key with no case here, such as "Level", "DOI" or
		/// "University", leaves the list unchanged.
		/// </summary>
		private void UpdateModifiedList(string property)
		{
			switch (property)
			{
				case "Title":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("Title"))
					{
						if (SelectedReferenceManagerSourceData.Title == OriginalSourceData.Title)
						{
							// The value slot is removed by index before the key is removed. If the
							// key went first, IndexOf would no longer find it, and the entry after
							// it would shift into a different position.
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("Title") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("Title");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Title != OriginalSourceData.Title)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("Title");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Title);
						}
					}
					break;
				case "Authors":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("Authors"))
					{
						// Authors are compared item by item with SequenceEqual, so the same names
						// in the same order count as unchanged even though the collection
						// instances differ.
						if (SelectedReferenceManagerSourceData.Authors.SequenceEqual(OriginalSourceData.Authors))
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("Authors") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("Authors");
							break;
						}
					}
					else
					{
						if (!SelectedReferenceManagerSourceData.Authors.SequenceEqual(OriginalSourceData.Authors))
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("Authors");
							// The original authors are stored as one concatenated string, because
							// each pair has a single text slot for the old value.
							SelectedReferenceManagerSourceData.ModifiedFields.Add(authorsConverter(new ObservableCollection<String>(OriginalSourceData.Authors)));
						}
					}
					break;
				case "Publisher":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("Publisher"))
					{
						if (SelectedReferenceManagerSourceData.Publisher == OriginalSourceData.Publisher)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("Publisher") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("Publisher");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Publisher != OriginalSourceData.Publisher)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("Publisher");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Publisher);
						}
					}
					break;
				case "PublishDate":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("PublishDate"))
					{
						if (SelectedReferenceManagerSourceData.PublishedDate == OriginalSourceData.PublishedDate)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("PublishDate") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("PublishDate");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.PublishedDate != OriginalSourceData.PublishedDate)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("PublishDate");
							// A null original date turns into an empty string through the nullable
							// ToString. A set date is written in the current culture's default
							// format.
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.PublishedDate.ToString());
						}
					}
					break;
				case "SourceLocation":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("SourceLocation"))
					{
						if (SelectedReferenceManagerSourceData.ConferenceLocation == OriginalSourceData.ConferenceLocation)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("SourceLocation") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("SourceLocation");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.ConferenceLocation != OriginalSourceData.ConferenceLocation)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("SourceLocation");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.ConferenceLocation);
						}
					}
					break;
				case "PublishLocation":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("PublishLocation"))
					{
						if (SelectedReferenceManagerSourceData.CityPublished == OriginalSourceData.CityPublished)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("PublishLocation") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("PublishLocation");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.CityPublished != OriginalSourceData.CityPublished)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("PublishLocation");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.CityPublished);
						}
					}
					break;
				case "BookSubtitle":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("BookSubtitle"))
					{
						if (SelectedReferenceManagerSourceData.Subtitle == OriginalSourceData.Subtitle)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("BookSubtitle") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("BookSubtitle");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Subtitle != OriginalSourceData.Subtitle)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("BookSubtitle");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Subtitle);
						}
					}
					break;
				case "BookEdition":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("BookEdition"))
					{
						if (SelectedReferenceManagerSourceData.Edition == OriginalSourceData.Edition)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("BookEdition") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("BookEdition");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Edition != OriginalSourceData.Edition)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("BookEdition");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Edition);
						}
					}
					break;
				case "Editors":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("Editors"))
					{
						if (SelectedReferenceManagerSourceData.Editors == OriginalSourceData.Editors)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("Editors") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("Editors");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Editors != OriginalSourceData.Editors)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("Editors");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(authorsConverter(new ObservableCollection<String>(OriginalSourceData.Editors)));
						}
					}
					break;
				case "JournalName":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("JournalName"))
					{
						if (SelectedReferenceManagerSourceData.JournalName == OriginalSourceData.JournalName)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("JournalName") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("JournalName");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.JournalName != OriginalSourceData.JournalName)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("JournalName");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.JournalName);
						}
					}
					break;
				case "JournalVolume":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("JournalVolume"))
					{
						if (SelectedReferenceManagerSourceData.Volume == OriginalSourceData.Volume)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("JournalVolume") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("JournalVolume");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Volume != OriginalSourceData.Volume)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("JournalVolume");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Volume);
						}
					}
					break;
				case "JournalIssue":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("JournalIssue"))
					{
						if (SelectedReferenceManagerSourceData.Issue == OriginalSourceData.Issue)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("JournalIssue") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("JournalIssue");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.Issue != OriginalSourceData.Issue)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("JournalIssue");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.Issue);
						}
					}
					break;
				case "WebsiteUrl":
					if (SelectedReferenceManagerSourceData.ModifiedFields.Contains("WebsiteUrl"))
					{
						if (SelectedReferenceManagerSourceData.URL == OriginalSourceData.URL)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.RemoveAt(SelectedReferenceManagerSourceData.ModifiedFields.IndexOf("WebsiteUrl") + 1);
							SelectedReferenceManagerSourceData.ModifiedFields.Remove("WebsiteUrl");
							break;
						}
					}
					else
					{
						if (SelectedReferenceManagerSourceData.URL != OriginalSourceData.URL)
						{
							SelectedReferenceManagerSourceData.ModifiedFields.Add("WebsiteUrl");
							SelectedReferenceManagerSourceData.ModifiedFields.Add(OriginalSourceData.URL);
						}
					}
					break;
			}
			
		}

		/// <summary>
		/// Picks the background from whether ModifiedFields contains an entry equal to the
		/// TextBox's Name, so the box's Name is what links it to a tracking key. A box whose field
		/// is unmodified gets LightBlue; a modified one gets the application's TextBoxBackground
		/// brush.
		/// </summary>
		private void TextBlockBackgroundUpdate(object sender, TextChangedEventArgs e)
		{
			TextBox block = (TextBox)sender;
			if (SelectedReferenceManagerSourceData.ModifiedFields.Contains(block.Name))
			{
				block.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
			}
			else
			{
				block.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("LightBlue");
			}

		}

		/// <summary>
		/// Hands the edited object (not the clone) back to the hosting ReferencesWindow and closes
		/// it with DialogResult true. With no object, it closes with false. The cast assumes the
		/// page is hosted directly in a ReferencesWindow.
		/// </summary>
		private void SaveBtn_Click(object sender, RoutedEventArgs e)
		{
			var window = (ReferencesWindow)Window.GetWindow(this);
			if (SelectedReferenceManagerSourceData != null)
			{
				window.Result = _selectedReferenceManagerSourceData;
				window.DialogResult = true;
				window.Close();
			}
			else
			{
				window.DialogResult = false;
				window.Close();
			}
		}
		private void BackBtn_Click(object sender, RoutedEventArgs e)
		{
			// Leaves the page through the navigation journal without setting a DialogResult. Edits
			// already written into the shared object stay there.
			NavigationService.GoBack();
			
		}

		/// <summary>
		/// Inserts an empty author entry after the item whose add button was clicked. For example,
		/// clicking on item 0 of ["A", "B"] gives ["A", "", "B"], and the ItemsControl shows a new
		/// blank text box there.
		/// </summary>
		private void AddAuthorButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement element1 = VisualTreeHelper.GetParent(sender as Border) as FrameworkElement;

			FrameworkElement element2 = null;
			// Climbs from the button's Border until it reaches the element named authorsControl.
			// On the way it remembers the last ContentPresenter it passed, which is the outermost
			// one: the item container that ItemContainerGenerator can map back to an index.
			while (element1 != null && !(element1.Name.Contains("authorsControl")))
			{
				if (element1.ToString().Contains("ContentPresenter"))
				{
					element2 = element1;
				}
				element1 = VisualTreeHelper.GetParent(element1) as FrameworkElement;
			}

			// If the walk ran out of parents without finding authorsControl, element1 is null and
			// the click does nothing.
			if (element1 != null)
			{
				var itemsControl = element1 as ItemsControl;
				if (element2 != null)
				{
					int index = itemsControl.ItemContainerGenerator.IndexFromContainer(element2);
					// IndexFromContainer returns a position inside the collection, so this branch
					// appends only when that position equals Count. Any valid index takes the
					// insert path.
					if (index == SourceAuthors.Count)
					{
						ObservableCollection<string> authors = SourceAuthors;
						authors.Add("");
						// Reassigning the same instance triggers the Authors comparison in
						// UpdateModifiedList.
						SourceAuthors = authors;
					}
					else
					{
						ObservableCollection<string> authors = SourceAuthors;
						authors.Insert(index + 1, "");
						SourceAuthors = authors;
					}
				}

			}			
		}
		/// <summary>
		/// Removes the clicked author entry. When one entry or none is left, it blanks the entry
		/// instead, so ["A"] becomes [""] and one text box stays on screen for typing.
		/// </summary>
		private void RemoveAuthorButton_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement element1 = VisualTreeHelper.GetParent(sender as Border) as FrameworkElement;

			// Uses the same parent walk as AddAuthorButton_Click to find the clicked item's
			// container and its index.
			FrameworkElement element2 = null;
			while (element1 != null && !(element1.Name.Contains("authorsControl")))
			{
				if (element1.ToString().Contains("ContentPresenter"))
				{
					element2 = element1;
				}
				element1 = VisualTreeHelper.GetParent(element1) as FrameworkElement; 
			}

			if (element1 != null)
			{
				var itemsControl = element1 as ItemsControl;
				if (element2 != null)
				{
					int index = itemsControl.ItemContainerGenerator.IndexFromContainer(element2);
					if (SourceAuthors.Count <= 1)
					{
						ObservableCollection<string> authors = SourceAuthors;
						authors[index] = "";
						SourceAuthors = authors;
					}
					else
					{
						ObservableCollection<string> authors = SourceAuthors;
						authors.RemoveAt(index);
						SourceAuthors = authors;
					}
				}
			}
		}

		/// <summary>
		/// Copies the typed text into the matching slot of the authors collection, then colours the
		/// box by comparing it with the original author list.
		/// </summary>
		private void AuthorTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox textBox = sender as TextBox;
			FrameworkElement element1 = VisualTreeHelper.GetParent(textBox) as FrameworkElement;

			FrameworkElement element2 = null;
			// Uses the same parent walk as the add and remove handlers, starting here from the
			// TextBox itself.
			while (element1 != null && !(element1.Name.Contains("authorsControl")))
			{
				if (element1.ToString().Contains("ContentPresenter"))
				{
					element2 = element1;
				}
				element1 = VisualTreeHelper.GetParent(element1) as FrameworkElement;
			}

			if (element1 != null)
			{
				var itemsControl = element1 as ItemsControl;
				if (element2 != null)
				{
					int index = itemsControl.ItemContainerGenerator.IndexFromContainer(element2);
					if (SourceAuthors != null) 
					{
						// A non-empty list is updated at the item's index. An empty list gets the
						// text appended, so typing into the first box still creates an entry.
						if (SourceAuthors.Count > 0)
						{
							ObservableCollection<string> authors = SourceAuthors;
							authors[index] = textBox.Text;
							SourceAuthors = authors;
						}
						else
						{
							ObservableCollection<string> authors = SourceAuthors;
							authors.Add(textBox.Text);
							SourceAuthors = authors;
						}
					}
				}

			}

			// Finds the position of the box's text among the control's items and compares it with
			// the original author at that position. A match is coloured LightBlue; a different
			// value, or a position beyond the original list, gets the TextBoxBackground brush.
			var x = authorsControl.Items.IndexOf(textBox.Text);
			if (OriginalSourceData.Authors.Count - 1 >= x)
			{
				if (textBox.Text == OriginalSourceData.Authors[x])
				{
					textBox.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("LightBlue");
				}
				else
				{
					textBox.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
				}
			}
			else
			{
				textBox.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
			}
		}
		
		/// <summary>
		/// Shows only the panels relevant to the chosen type. Generic shows every panel listed
		/// here. Book shows publisher, date, city, edition and pages. JournalArticle shows journal
		/// title, DOI, issue, pages and volume. ConferenceProceedingsArticle shows conference name
		/// and location. Any other value collapses all of them.
		/// </summary>
		private void SourceTypeComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectedValue is unboxed straight to SourceType. This works because the ItemsSource
			// is the enum's own values.
			SourceType sourceType = (SourceType)SourceTypeComboBox.SelectedValue;

			PublisherPanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.Book 
				? Visibility.Visible : Visibility.Collapsed;

			PublishDatePanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.Book
				? Visibility.Visible : Visibility.Collapsed;

			CityPublishedPanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.Book
				? Visibility.Visible : Visibility.Collapsed;

			JournalTitlePanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.JournalArticle 
				? Visibility.Visible : Visibility.Collapsed;

			DOIPanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.JournalArticle 
				? Visibility.Visible : Visibility.Collapsed;

			EditionPanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.Book 
				? Visibility.Visible : Visibility.Collapsed;

			IssuePanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.JournalArticle 
				? Visibility.Visible : Visibility.Collapsed;

			ConferenceNamePanel.Visibility = sourceType == SourceType.Generic ||  sourceType == SourceType.ConferenceProceedingsArticle 
				? Visibility.Visible : Visibility.Collapsed;

			ConferenceLocationPanel.Visibility = sourceType == SourceType.Generic ||  sourceType == SourceType.ConferenceProceedingsArticle 
				? Visibility.Visible : Visibility.Collapsed;

			PagesUsedPanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.Book || sourceType == SourceType.JournalArticle 
				? Visibility.Visible : Visibility.Collapsed;

			VolumePanel.Visibility = sourceType == SourceType.Generic || sourceType == SourceType.JournalArticle ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Highlights the surrounding frame while the field has focus. It requires the sender's
		/// logical Parent to be a Border, since the cast result is used without a null check.
		/// </summary>
		private void gotFocus(object sender, RoutedEventArgs e)
		{
			(((sender as FrameworkElement).Parent) as Border).BorderBrush = (SolidColorBrush)Application.Current.FindResource("Text_Selected");
		}

		/// <summary>
		/// Restores the frame's normal brush when focus leaves. It requires the same Border parent
		/// as gotFocus.
		/// </summary>
		private void lostFocus(object sender, RoutedEventArgs e)
		{
			(((sender as FrameworkElement).Parent) as Border).BorderBrush = (SolidColorBrush)Application.Current.FindResource("BorderBackground");
		}

		#region Helper Functions
		/// <summary>
		/// Binds the authors ItemsControl in code to the collection instance itself. Before
		/// binding, it adds one empty entry if there are none, so at least one author text box is
		/// shown. With a null Authors collection, nothing is bound.
		/// </summary>
		private void AuthorsControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			if (SourceAuthors != null)
			{
				Binding binding = new Binding();

				if (SourceAuthors.Count == 0)
				{
					ObservableCollection<string> authors = SourceAuthors;
					authors.Add("");
					// This assignment records the added blank entry in ModifiedFields whenever it
					// makes the list differ from the original.
					SourceAuthors = authors;
				}

				binding.Source = SourceAuthors;
				(sender as ItemsControl).SetBinding(ItemsControl.ItemsSourceProperty, binding);
			}
		}


		/// <summary>
		/// Runs when the DatePicker's template TextBox loads. It binds the box's Text two-way to
		/// the nearest ancestor DatePicker's SelectedDate, formatted with the current culture's
		/// short date pattern.
		/// </summary>
		private void DatePickerText_Loaded(object sender, RoutedEventArgs e)
		{
			RelativeSource source = new RelativeSource();
			source.Mode = RelativeSourceMode.FindAncestor;
			source.AncestorType = typeof(DatePicker);
			Binding newBinding = new Binding("SelectedDate");
			newBinding.Mode = BindingMode.TwoWay;
			newBinding.RelativeSource = source;
			newBinding.StringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

			(sender as TextBox).SetBinding(TextBox.TextProperty, newBinding);
			(sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
		}

		/// <summary>
		/// Writes the text to the DatePicker only when it exactly matches the short date pattern.
		/// For example, with pattern "M/d/yyyy", "3/14/2020" parses, while a half-typed "3/1" fails
		/// and leaves SelectedDate unchanged. The box is then coloured by whether "PublishDate" is
		/// recorded as modified.
		/// </summary>
		private void DatePicker_TextChanged(object sender, TextChangedEventArgs e)
		{
			TextBox dateTextBox = sender as TextBox;
			// The format pattern comes from the current culture, but the parsing uses invariant
			// culture settings.
			if (DateTime.TryParseExact(dateTextBox.Text, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, 
									CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result) == true) 
			{
				(dateTextBox.TemplatedParent as DatePicker).SelectedDate = result;
			}

			if(SelectedReferenceManagerSourceData.ModifiedFields.Contains("PublishDate"))
			{
				dateTextBox.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
			}
			else
			{
				dateTextBox.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("LightBlue");
			}

		}
		#endregion
	}
}
