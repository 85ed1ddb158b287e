/*
 * Collects details for a new source inside a creation dialog. The constructor adds the source to
 * the project's Sources list while the page is open, and both Back and Save take it out again.
 * Save hands the source to the parent window through its Tag and ends the dialog with a true
 * result. Back returns to the previous page instead.
 */
using System.Windows;
using System.Windows.Controls;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for BookDataPage.xaml
    /// </summary>
    public partial class BookDataPage : Page
    {
        
        public SourceModel SourceObject; 
        public BookDataPage(SourceModel Source)
        {
            InitializeComponent();
            SourceObject = Source;
            // The source stays in the list only while this page is open; BackBtn_Click and
            // SaveBtn_Click both remove it.
            Globals.ProjectData.Sources.Add(SourceObject);
            DataContext = new ViewModels.SourceViewModel();
        }

        #region control functions
        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            Globals.ProjectData.Sources.Remove(SourceObject);
            updateSelectedSource();
            Window parentWindow = Window.GetWindow(this);
            NavigationService.GoBack();
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            // The caller reads the finished source from Tag. Setting DialogResult requires the
            // window to have been opened with ShowDialog.
            parentWindow.Tag = SourceObject;
            Globals.ProjectData.Sources.Remove(SourceObject);
            updateSelectedSource();
            parentWindow.DialogResult = true;
            parentWindow.Close();
        }

        private void SourceMetadataControl_Loaded(object sender, RoutedEventArgs e)
        {
            MetadataFields.Source = SourceObject;
        }

        private void updateSelectedSource()
        {
            // The PDF viewer's selection is refreshed only when the main window is showing one,
            // judged by the string form of its current content.
            if (Globals.MainWindow.currentContent.ToString().Contains("PdfViewerControl"))
            {
                (Globals.MainWindow.currentContent as PdfViewerControl).updateSelectedSource(Globals.CurrentSource);
            }
        }
        #endregion
    }
}
