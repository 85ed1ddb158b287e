  /*
   * Shows search results in a list box, keeping only the items whose Data.Type matches SearchType,
   * or every item when SearchType is ALL. The page keeps its query, app id and paging offset, so
   * Load More asks for the offset ten further on and appends new items under the same filter. A
   * new search from the search box goes through a loading page and builds a fresh results page.
   * Choosing an item opens SelectedSourcePage with its SourceData, and Back rebuilds the search
   * page with the same SearchType.
   */
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  
  using ReferenceManager.UserControls;
  using ReferenceManagerDll;
  
  using WritingHelper.Models;
  using SourceType = ReferenceManagerDll.SourceType;
  
  namespace WritingHelper.ReferenceManager.Pages
  {
    /// <summary>
    /// Interaction logic for SourceSearchResults.xaml
    /// </summary>
    public partial class SourceSearchResults : Page
    {
      public SourceType SearchType = SourceType.ALL;
      internal bool JsonGathered = true;
      /// <summary>
      /// This is the query that Load More repeats; editing SearchBox does not change it, because a
      /// new search builds a new page.
      /// </summary>
      private string SearchQuery = string.Empty;
      private string ApplicationID = "YOUR_APP_ID";
      /// <summary>
      /// Offset of the last page requested. The constructor's items come from offset 0, so the
      /// first Load More asks for 10 and the second for 20.
      /// </summary>
      private int Offset = 0;
      public SourceSearchResults(string input, List<SourceItem> sourceItems, SourceType type)
      {
        InitializeComponent();

        SearchType = type;

        SearchQuery = input;
        SearchBox.Text = SearchQuery;

        foreach (SourceItem item in sourceItems)
        {
          if (SearchType == SourceType.ALL)
          {
            SourcesListBox.Items.Add(item);
          }
          else if (SearchType == item.Data.Type)
          {
            SourcesListBox.Items.Add(item);
          }
        }

        // The count is taken after filtering, so a type filter that removes every item also hides
        // Load More and shows the no-results text.
        if (SourcesListBox.Items.Count == 0)
        {
          LoadMoreButton.Visibility = Visibility.Collapsed;
          NoResultsTextBox.Visibility = Visibility.Visible;
        }
      }

      /// <summary>
      /// SourcesListBox_SelectionChanged disables SelectBtn when the selection clears; this check
      /// returns quietly if nothing is selected.
      /// </summary>
      private void SelectBtn_Click(object sender, System.Windows.RoutedEventArgs e)
      {
        //No sources were selected
        if (SourcesListBox.SelectedItem == null)
        {
          return;
        }

        //Get the selected item
        SourceData selectedSource = ((SourceItem)SourcesListBox.SelectedItem).Data;
        SelectedSourcePage ssPage = new SelectedSourcePage(selectedSource);
        System.Windows.Window window = System.Windows.Window.GetWindow(this);

        //Navigate
        NavigationService.Navigate(ssPage);
      }


      /// <summary>
      /// Builds a new search page rather than going back, passing SearchType on so the filter
      /// survives.
      /// </summary>
      private void BackBtn_Click(object sender, RoutedEventArgs e)
      {
        //Go back to search page
        NavigationService.Navigate(new SourceSearchPage(SearchType));
      }

      private async void LoadMoreButton_OnClick(object sender, RoutedEventArgs e)
      {
        //Increase call offset by 10
        Offset += 10;

        List<SourceItem> sourceItems;
        try
        {
          sourceItems = await ReferenceManagerDll.ReferenceManager.GetReferenceData(ApplicationID, SearchQuery, Offset);
        }
        catch (OperationCanceledException)
        {
          // Offset is rolled back on cancellation, so the next click asks for the same offset
          // again. TaskCanceledException is caught here too, since it derives from
          // OperationCanceledException.
          Offset -= 10;
          return;
        }

        //No results Found
        if (sourceItems == null)
        {
          // A null result leaves the list unchanged, while Offset keeps its advanced value.
          return; //Exit out
        }

        // Same filter as the constructor, so appended items also obey SearchType.
        foreach (SourceItem item in sourceItems)
        {
          if (SearchType == SourceType.ALL)
          {
            SourcesListBox.Items.Add(item);
          }
          else if (SearchType == item.Data.Type)
          {
            SourcesListBox.Items.Add(item);
          }
        }
      }
      private void BookTitleTextBox_KeyUp(object sender, KeyEventArgs e)
      {
        // Return only searches while SearchButton is enabled, matching the button click path.
        if (e.Key == Key.Return && SearchButton.IsEnabled)
        {
          string input = SearchBox.Text;

          Globals.InternetConnectionAvailable = null;
          if (Globals.ProjectData.HasInternetConnection())
          {
            UpdateReferenceSearch(input);
          }

          else
          {
            System.Windows.MessageBox.Show("No internet connection available. An internet connection is required to Search.");
            return;
          }
        }
      }
      private void SearchBtn_Click(object sender, System.Windows.RoutedEventArgs e)
      {
        string input = SearchBox.Text;

        Globals.InternetConnectionAvailable = null;
        if (Globals.ProjectData.HasInternetConnection())
        {
          UpdateReferenceSearch(input);
        }
        else
        {
          System.Windows.MessageBox.Show("No internet connection available. An internet connection is required to Search.");
          return;
        }
      }
      /// <summary>
      /// Starts a new search from offset 0; the loading page then moves on to a new results page,
      /// whose own Offset starts at 0.
      /// </summary>
      private async void UpdateReferenceSearch(string input)
      {
        LoadingPage loadingPage = new LoadingPage();
        NavigationService.Navigate(loadingPage);

        //Get the Reference data and store them
        List<SourceItem> sourceItems;
        try
        {
          sourceItems = await ReferenceManagerDll.ReferenceManager.GetReferenceData(ApplicationID, input, 0);
        }
        catch (OperationCanceledException)
        {
          // On cancellation the loading page navigates back to this same instance, so its list,
          // query and Offset are kept.
          loadingPage.NavigateTo(this);
          return;
        }

        //No results Found
        if (sourceItems == null)
        {
          // On a null result the results page is shown empty, with its no-results text.
          loadingPage.NavigateTo(new SourceSearchResults(input, new List<SourceItem>(), SearchType));
          return; //Exit out
        }

        loadingPage.NavigateTo(new SourceSearchResults(input, sourceItems, SearchType));
      }
      /// <summary>
      /// Keeps SelectBtn enabled only while an item is selected.
      /// </summary>
      private void SourcesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
        //Check that an item is selected
        if (SourcesListBox.SelectedItem != null)
        {
          SelectBtn.IsEnabled = true;
        }
        else
        {
          SelectBtn.IsEnabled = false;
        }
      }
      /// <summary>
      /// As on the search page, the sender's parent must be a Border; focus turns its brush black,
      /// and lostFocus restores #EBECF0.
      /// </summary>
      private void gotFocus(object sender, System.Windows.RoutedEventArgs e)
      {
        System.Windows.FrameworkElement textBox = sender as System.Windows.FrameworkElement;
        System.Windows.Controls.Border border = textBox.Parent as System.Windows.Controls.Border; //Each Border contains one Textbox component
        border.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("Black");
      }
      private void lostFocus(object sender, System.Windows.RoutedEventArgs e)
      {
        System.Windows.FrameworkElement textBox = sender as System.Windows.FrameworkElement;
        System.Windows.Controls.Border border = textBox.Parent as System.Windows.Controls.Border; //Each Border contains one Textbox component
        border.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#EBECF0");
      }
    }
  }
