  /*
   * Lets the user type a query and start a source search. Both the Return key and the search
   * button check connectivity first and show a message box when offline. Otherwise the search
   * switches to a loading page and awaits ReferenceManager.GetReferenceData from offset 0. From
   * that loading page it then either moves on to a results page or goes back here. SearchType is
   * only carried forward to the results page, which does the filtering.
   */
  using System;
  using System.Collections.Generic;
  using System.Windows.Controls;
  using System.Windows.Input;
  
  using ReferenceManager.UserControls;
  using ReferenceManagerDll;
  
  using WritingHelper.Models;
  using SourceType = ReferenceManagerDll.SourceType;
  
  namespace WritingHelper.ReferenceManager.Pages
  {
    /// <summary>
    /// Interaction logic for SourceSearchPage.xaml
    /// </summary>
    public partial class SourceSearchPage : Page
    {
      /// <summary>
      /// Source type given by the caller; ALL means the results page applies no type filter.
      /// </summary>
      public SourceType SearchType = SourceType.ALL;
      public SourceSearchPage(SourceType type)
      {
        InitializeComponent();

        SearchType = type;
      }

      /// <summary>
      /// Retrieves the Sources from the search of the provided text and handles displaying them
      /// </summary>
      /// <param name="input"></param>
      private async void StartReferenceSearch(string input)
      {
        //Hide the Search Page elements
        LoadingPage loadingPage = new LoadingPage();
        // The loading page is shown before the await, so it stays visible while the request runs,
        // and its NavigationService drives the next step.
        NavigationService.Navigate(loadingPage);

        //Get the Reference data and store them
        List<SourceItem> itemList = null;

        try
        {
          //uses default app id
          itemList = await ReferenceManagerDll.ReferenceManager.GetReferenceData("YOUR_APP_ID", input, 0);
        }
        catch (System.Threading.Tasks.TaskCanceledException)
        {
          // A cancelled request returns from the loading page to the page it was reached from,
          // this search page.
          loadingPage.NavigationService.GoBack();

          return; //Exit out
        }


        //No results Found
        if (itemList == null)
        {
          // A null list means no results; the user lands back on the search page without any
          // message.
          loadingPage.NavigationService.GoBack();

          return; //Exit out
        }

        loadingPage.NavigateTo(new SourceSearchResults(input, itemList, SearchType));
      }


      private void BookTitleTextBox_KeyUp(object sender, KeyEventArgs e)
      {
        // Return only searches while SearchBtn is enabled, so the key follows the same gating as
        // the button.
        if (e.Key == Key.Return && SearchBtn.IsEnabled)
        {
          string input = BookTitleTextBox.Text;

          Globals.InternetConnectionAvailable = null;
          if (Globals.ProjectData.HasInternetConnection())
          {
            StartReferenceSearch(input);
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
        string input = BookTitleTextBox.Text;

        Globals.InternetConnectionAvailable = null;
        if (Globals.ProjectData.HasInternetConnection())
        {
          StartReferenceSearch(input);
        }
        else
        {
          System.Windows.MessageBox.Show("No internet connection available. An internet connection is required to Search.");
          return;
        }
      }
      private void BackBtn_Click(object sender, System.Windows.RoutedEventArgs e)
      {
        System.Windows.Window window = System.Windows.Window.GetWindow(this);
        // Back closes the whole hosting window instead of navigating.
        window.Close();
      }
      private void gotFocus(object sender, System.Windows.RoutedEventArgs e)
      {
        System.Windows.FrameworkElement textBox = sender as System.Windows.FrameworkElement;
        // The sender must sit directly inside a Border; that border turns black on focus and goes
        // back to #EBECF0 in lostFocus.
        System.Windows.Controls.Border border = textBox.Parent as System.Windows.Controls.Border; //Each Border contains one Textbox component
        border.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("Black");
      }
      private void lostFocus(object sender, System.Windows.RoutedEventArgs e)
      {
        System.Windows.FrameworkElement textBox = sender as System.Windows.FrameworkElement;
        System.Windows.Controls.Border border = textBox.Parent as System.Windows.Controls.Border; //Each Border contains one Textbox component
        border.BorderBrush = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#EBECF0");
      }

      //Focus the Search Bar initially when it is loaded
      private void BookTitleTextBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
        //Focus on the search bar initially
        BookTitleTextBox.Focus();
        Keyboard.Focus(BookTitleTextBox);
      }
    }
  }
