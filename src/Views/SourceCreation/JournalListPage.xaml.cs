/*
 * Lists journal search results as clickable rows and passes the chosen one on to the journal data
 * page. CreateBookContainers keeps the raw JSON in data and adds, for each dictionary, a Grid
 * named "b" plus its 1-based position, followed by a gray separator. The mouse handlers share
 * hoverItem and selectedItem: entering and leaving a row tint it, and a click turns the hovered
 * row green and enables the select button. SelectBtn_Click reads the position back out of the
 * row's Name and asks SourceDataCreationViewModel.Journal to build a JournalDataPage from data and
 * that index.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Threading;
using WritingHelper.Models;
using HtmlAgilityPack;
using Microsoft.VisualBasic;
using WritingHelper.ViewModels;

namespace WritingHelper.Views.SourceCreation
{
    public partial class JournalListPage : Page
    {
        /// <summary>
        /// Row currently under the mouse, or null once the mouse leaves it; the click handler
        /// depends on ContainerMouseEnter having set it.
        /// </summary>
        public Grid hoverItem;
        /// <summary>
        /// Row chosen for SelectBtn_Click; its Name carries the result's position.
        /// </summary>
        public Grid selectedItem;
        public JObject data = new JObject();
        public JournalListPage()
        {
            InitializeComponent();
        }

        // Populate journal list
        public void CreateBookContainers(JObject jsonData, List<Dictionary<string, string>> journalList)
        {
            data = jsonData;
            // Starts at 1, so rows are named "b1", "b2" and so on; SelectBtn_Click subtracts 1 to
            // get back a zero-based index.
            int lastIndx = 1;
            foreach (Dictionary<string, string> journal in journalList)
            {
                Grid container = new Grid();
                StackPanel lines = new StackPanel();
                TextBlock titleTxtBlock = new TextBlock();
                TextBlock authorTxtBlock = new TextBlock();
                TextBlock publicationTxtBlock = new TextBlock();
                TextBlock publisherTxtBlock = new TextBlock();
                Rectangle sep = new Rectangle();

                container.Name = "b" + lastIndx.ToString();
                // Leaves 18 units of the page width clear of the row.
                container.Width = this.Width - 18;
                container.HorizontalAlignment = HorizontalAlignment.Left;
                container.MouseEnter += ContainerMouseEnter;
                container.MouseLeave += ContainerMouseLeave;
                container.MouseLeftButtonDown += ContainerMouseClick;
                // Each dictionary must hold the keys title, authors, volume and publisher; the
                // indexer throws KeyNotFoundException for a missing one.
                titleTxtBlock.Text = journal["title"];
                titleTxtBlock.TextWrapping = TextWrapping.Wrap;
                titleTxtBlock.FontSize += 4;
                titleTxtBlock.Margin = new Thickness(10, 10, 0, 0);
                authorTxtBlock.Text = journal["authors"];
                authorTxtBlock.TextWrapping = TextWrapping.Wrap;
                authorTxtBlock.FontStyle = FontStyles.Oblique;
                authorTxtBlock.Margin = new Thickness(10, 0, 0, 0);
                publicationTxtBlock.Text = journal["volume"];
                publicationTxtBlock.TextWrapping = TextWrapping.Wrap;
                publicationTxtBlock.Margin = new Thickness(10, 0, 0, 0);
                publisherTxtBlock.Text = journal["publisher"];
                publisherTxtBlock.TextWrapping = TextWrapping.Wrap;
                publisherTxtBlock.Margin = new Thickness(10, 0, 0, 10);
                sep.Width = this.Width;
                sep.Height = 2;
                sep.Fill = new SolidColorBrush(Colors.Gray);

                // Rows and separators alternate in Stack, so a row's index among Stack's children
                // is not its result index; that index lives in the Name instead.
                Stack.Children.Add(container);
                container.Children.Add(lines);
                lines.Children.Add(titleTxtBlock);
                lines.Children.Add(authorTxtBlock);
                lines.Children.Add(publicationTxtBlock);
                lines.Children.Add(publisherTxtBlock);
                Stack.Children.Add(sep);


                lastIndx++;
            }
        }

        private void ContainerMouseEnter(object sender, MouseEventArgs e)
        {
            Grid item = e.Source as Grid;
            // The selected row keeps its green background while hovered.
            if (item != selectedItem)
            {
                item.Background = new SolidColorBrush(Colors.LightSteelBlue);
            }
            hoverItem = item;
        }
        private void ContainerMouseLeave(object sender, MouseEventArgs e)
        {
            Grid item = e.Source as Grid;
            if (item != selectedItem)
            {
                item.Background = new SolidColorBrush(Colors.Transparent);
            }
            hoverItem = null;
        }
        private void ContainerMouseClick(object sender, MouseEventArgs e)
        {
            // A click with no hovered row clears the selection and disables selecting again.
            if(hoverItem == null)
            {
                selectedItem.Background = new SolidColorBrush(Colors.Transparent);
                selectedItem = null;
                SelectBtn.IsEnabled = false;
                return;
            }
            // Clicking the row that is already selected leaves it selected.
            if (hoverItem != selectedItem)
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
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        private void SelectBtn_Click(object sender, RoutedEventArgs e)
        {
            // "b3" loses its first character to give "3", which is parsed with the invariant
            // culture; minus 1 gives index 2 into the list the rows were built from.
            int selctectedIndex = int.Parse(selectedItem.Name.Remove(0, 1), CultureInfo.InvariantCulture) - 1;
            JournalDataPage JournalCreationPage = SourceDataCreationViewModel.Journal(data, selctectedIndex);
            var SourceCreation = (LocalSourceCreationWindow)Window.GetWindow(this);
            SourceCreation.WindowFrame.Navigate(JournalCreationPage);
        }
    }
}
