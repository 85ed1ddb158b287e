/*
 * A page that can move its hosting frame on to another page through NavigateTo.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace WritingHelper.ReferenceManager.Pages
{
    /// <summary>
    /// Interaction logic for LoadingPage.xaml
    /// </summary>
    public partial class LoadingPage : Page
    {
        public LoadingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Uses the page's own NavigationService, which exists only while the page is hosted in a
        /// frame or navigation window.
        /// </summary>
        internal void NavigateTo(object pageObject)
        {
            NavigationService.Navigate(pageObject);
        }
    }
}
