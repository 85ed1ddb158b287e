/*
 * Shows a journal source's fields in editable boxes and, on save, writes them back into the same
 * SourceModel and finishes source creation. The constructor fills the boxes through ApplyValues.
 * SaveBtn_Click then copies every box back, marks the hosting LocalSourceCreationWindow as done,
 * closes it, makes the source current and hands it to
 * SourceDataCreationViewModel.AddSourceToProject.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views.SourceCreation
{
    public partial class JournalDataPage : Page
    {
        public SourceModel SourceObject;
        public JournalDataPage(SourceModel Source)
        {
            InitializeComponent();
            SourceObject = Source;
            ApplyValues();
        }

        public void ApplyValues()
        {
            TitleTextBox.Text = SourceObject.Title;
            JournalTextBox.Text = SourceObject.JournalName;
            if(SourceObject.Authors != null)
            {
                foreach (string author in SourceObject.Authors)
                {
                    // Authors are joined with commas and the trailing comma is trimmed, so
                    // ["Smith", "Lee"] becomes "Smith,Lee," and then "Smith,Lee".
                    AuthorsTextBox.Text += author + ",";
                }
                AuthorsTextBox.Text = AuthorsTextBox.Text.TrimEnd(',');
            }
            VolumeTextBox.Text = SourceObject.JournalVolume;
            IssueTextBox.Text = SourceObject.JournalIssue;
            PublisherTextBox.Text = SourceObject.Publisher;
            PublishDateTextBox.SelectedDate = SourceObject.PublishDate;
            UrlTextBox.Text = SourceObject.WebsiteUrl;
            AccessDateBox.SelectedDate = SourceObject.AccessDate;
        }
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.GoBack();
        }
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the page to be hosted inside a LocalSourceCreationWindow.
            var SourceCreation = (LocalSourceCreationWindow)Window.GetWindow(this);
            SourceObject.Title = TitleTextBox.Text;
            SourceObject.JournalName = JournalTextBox.Text;
            // Splitting on commas reverses the join in ApplyValues but keeps any spaces, and an
            // empty box gives a one-item list holding an empty string.
            SourceObject.Authors = new System.Collections.ObjectModel.ObservableCollection<string>(AuthorsTextBox.Text.Split(','));
            SourceObject.JournalVolume = VolumeTextBox.Text;
            SourceObject.JournalIssue = IssueTextBox.Text;
            SourceObject.Publisher = PublisherTextBox.Text;
            SourceObject.PublishDate = PublishDateTextBox.SelectedDate;
            SourceObject.WebsiteUrl = UrlTextBox.Text;
            // The publish date may stay null; with no access date picked the source keeps its own.
            SourceObject.AccessDate = AccessDateBox.SelectedDate ?? SourceObject.AccessDate;
            // The flag must be set before Close, because otherwise that window's Closing handler
            // replaces the current source with a blank placeholder.
            SourceCreation.sourceCreated = true;
            SourceCreation.Close();
            Globals.CurrentSource = SourceObject;
            SourceDataCreationViewModel.AddSourceToProject(SourceObject);
        }
    }
}
