/*
 * Shows book search results as a list of clickable entries and passes the chosen one on to the
 * details page. CreateBookContainers builds one grid per book, names each by its 1-based position,
 * and keeps the full JSON response in data. The mouse handlers share hoverItem and selectedItem:
 * hovering tints an entry blue, and a click makes the hovered entry the green selection and
 * enables Select. SelectBtn_Click turns the selected grid's name back into a zero-based index and
 * asks SourceDataCreationViewModel.Book for the page to navigate to.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Shapes;
using System.Globalization;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using System.Windows.Input;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for BookListPage.xaml
    /// </summary>
    public partial class BookListPage : Page
    {
        /// <summary>
        /// Holds the whole search response, kept so SelectBtn_Click can pass it along with the
        /// chosen index.
        /// </summary>
        public JObject data = new JObject();
        /// <summary>
        /// hoverItem is the entry under the pointer, or null when there is none; selectedItem is
        /// the entry picked by the last click and tinted green.
        /// </summary>
        public Grid hoverItem, selectedItem;
        public BookListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each dictionary must hold the keys bookCover, title, authors, publisher and publishDate.
        /// A missing text key throws, but the cover is optional. Entries are appended to Stack,
        /// each followed by a gray separator, so calling this again adds to the existing list.
        /// </summary>
        public void CreateBookContainers(JObject jsonData, List<Dictionary<string, string>> bookList)
        {
            data = jsonData;
            int count = 1;
            foreach (var book in bookList)
            {
                Grid container = new Grid();
                StackPanel stack = new StackPanel();
                ColumnDefinition column1 = new ColumnDefinition();
                ColumnDefinition column2 = new ColumnDefinition();
                RowDefinition row1 = new RowDefinition();
                Image image = new Image();
                TextBlock title = new TextBlock();
                TextBlock authors = new TextBlock();
                TextBlock publisher = new TextBlock();
                TextBlock publishDate = new TextBlock();
                Rectangle seperator = new Rectangle();

                // The position is encoded in the name: the third book becomes "b3", which
                // SelectBtn_Click parses back to index 2.
                container.Name = "b" + count.ToString();
                // Each entry is made 18 units narrower than the page.
                container.Width = this.Width - 18;
                container.HorizontalAlignment = HorizontalAlignment.Left;
                container.ColumnDefinitions.Add(column1);
                container.ColumnDefinitions.Add(column2);

                container.MouseEnter += ContainerMouseEnter;
                container.MouseLeave += ContainerMouseLeave;
                container.MouseLeftButtonDown += ContainerMouseClick;

                // Any failure loading the cover, such as a missing key or a malformed URI, is
                // swallowed. The image is then left empty and never gets its fixed width and
                // margin.
                try
                {
                    BitmapImage bi3 = new BitmapImage();

                    bi3.BeginInit();
                    bi3.UriSource = new Uri(book["bookCover"]);
                    bi3.EndInit();
                    image.Source = bi3;
                    image.Width = 80;
                    image.Margin = new Thickness(0, 10, 0, 10);
                }
                catch { }

                title.Text = book["title"];
                title.TextWrapping = TextWrapping.Wrap;
                title.FontSize += 4;

                authors.Text = book["authors"];
                authors.TextWrapping = TextWrapping.Wrap;
                authors.FontStyle = FontStyles.Oblique;

                publisher.Text = book["publisher"];
                publisher.TextWrapping = TextWrapping.Wrap;

                publishDate.Text = book["publishDate"];
                publishDate.TextWrapping = TextWrapping.Wrap;

                seperator.Width = this.Width;
                seperator.Height = 2;
                seperator.Fill = new SolidColorBrush(Colors.Gray);

                Stack.Children.Add(container);
                Grid.SetColumn(image, 0);
                Grid.SetColumn(stack, 1);
                container.Children.Add(image);
                container.Children.Add(stack);
                stack.Children.Add(title);
                stack.Children.Add(authors);
                stack.Children.Add(publisher);
                stack.Children.Add(publishDate);
                Stack.Children.Add(seperator);

                count += 1;
            }
        }

        private void ContainerMouseEnter(object sender, MouseEventArgs e)
        {
            Grid container = (e.Source as Grid);
            // An entry that is already selected keeps its green tint while the pointer is over it.
            if (container != selectedItem)
            {
                container.Background = new SolidColorBrush(Colors.LightSteelBlue);
            }
            // Recorded even for the selected entry, so the click handler can tell which entry was
            // clicked.
            hoverItem = container;
        }

        private void ContainerMouseLeave(object sender, MouseEventArgs e)
        {
            Grid container = (e.Source as Grid);
            if (container != selectedItem)
            {
                container.Background = new SolidColorBrush(Colors.Transparent);
            }
            hoverItem = null;
        }

        private void ContainerMouseClick(object sender, MouseEventArgs e)
        {
            // With nothing under the pointer, the selection is cleared and Select is disabled.
            // Clicking the entry that is already selected changes nothing.
            if (hoverItem == null)
            {
                selectedItem.Background = new SolidColorBrush(Colors.Transparent);
                selectedItem = null;
                SelectBtn.IsEnabled = false;
            }
            else if (hoverItem != selectedItem)
            {
                if (selectedItem != null)
                {
                    selectedItem.Background = new SolidColorBrush(Colors.Transparent);
                }
                selectedItem = hoverItem;
                selectedItem.Background = new SolidColorBrush(Colors.LightGreen);
                SelectBtn.IsEnabled = true;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }

        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (selectedItem == null)
            {
                return;
            }
            // Drops the leading "b" and subtracts one: "b3" gives 3, which becomes index 2 into
            // the book list.
            int index = Int32.Parse(selectedItem.Name.Remove(0, 1), NumberFormatInfo.InvariantInfo) - 1;
            // The returned page is shown in the window's root Frame.
            BookDataPage newPage = SourceDataCreationViewModel.Book(data, index);
            (Window.GetWindow(this).Content as Frame).Navigate(newPage);
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
