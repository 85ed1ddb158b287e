/*
 * Collects a journal title, enables searching only while the box is non-empty, and on search
 * navigates to the result list built by SourceListCreationViewModel.JournalList.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using HtmlAgilityPack;

namespace WritingHelper.Views.SourceCreation
{
    public partial class JournalLookupPage : Page
    {
        public JournalLookupPage()
        {
            InitializeComponent();
        }

        private void JournalTitleTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Checked on every key release, so emptying the box by typing disables the button
            // again.
            if (JournalTitleTextBox.Text != string.Empty)
            {
                SearchBtn.IsEnabled = true;
            }
            else
            {
                SearchBtn.IsEnabled = false;
            }
        }

        private void SearchBtn_Click(object sender, RoutedEventArgs e)
        {
            JournalListPage Next = SourceListCreationViewModel.JournalList(JournalTitleTextBox.Text);
            // A null page leaves the user on this page.
            if (Next != null)
            {
                NavigationService.Navigate(Next);
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
    }
}
