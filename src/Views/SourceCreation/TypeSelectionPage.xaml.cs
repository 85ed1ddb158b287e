/*
 * Offers the choice of source type and navigates the hosting frame to a fresh BookLookupPage or
 * JournalLookupPage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    public partial class TypeSelectionPage : Page
    {
        public TypeSelectionPage()
        {
            InitializeComponent();
        }
        private void BookBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new BookLookupPage());
        }
        private void JournalBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new JournalLookupPage());
        }
    }
}
