/*
 * This is the first step of book lookup. The title typed here is passed to
 * SourceListCreationViewModel.BookList, and the result page it returns, if any, is navigated to.
 * Pressing Enter in the text box and clicking Search run the same search. Back steps back through
 * the frame's history, or closes the window when there is none.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WritingHelper.ViewModels;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for BookLookupPage.xaml
    /// </summary>
    public partial class BookLookupPage : Page
    {
        public BookLookupPage()
        {
            InitializeComponent();
        }
        #region control functions
        private void BookTitleTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter searches only while the Search button is enabled, so both paths share its
            // enabled state.
            if (e.Key == Key.Return && SearchBtn.IsEnabled)
            {
                BookListPage finalPage = SourceListCreationViewModel.BookList(BookTitleTextBox.Text);
                // A null page leaves the user on this page with no change.
                if (finalPage != null && NavigationService != null)
                {
                    NavigationService.Navigate(finalPage);
                }
            }
        }

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            BookListPage finalPage = SourceListCreationViewModel.BookList(BookTitleTextBox.Text);
            if (finalPage != null && NavigationService != null)
            {
                NavigationService.Navigate(finalPage);
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                Window parentWindow = Window.GetWindow(this);
                parentWindow.Close();
            }
        }

        private void BookTitleTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets both logical and keyboard focus so typing can start as soon as the page
            // appears.
            BookTitleTextBox.Focus();
            Keyboard.Focus(BookTitleTextBox);
        }
        #endregion
    }
}
