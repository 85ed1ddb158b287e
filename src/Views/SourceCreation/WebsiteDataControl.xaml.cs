/*
 * Hosts the metadata fields for a website source that is added to the project as soon as the
 * control is built. Saving or closing the window makes the source current and pushes it to the
 * PdfViewerControl shown in the main window. Loaded hooks the window's Closing event so that
 * closing without saving takes the same path.
 */
using System.Windows;
using System.Windows.Controls;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    public partial class WebsiteDataControl : UserControl
    {
        private SourceModel SourceObject;
        private bool SourceCreated;

        public WebsiteDataControl(SourceModel source)
        {
            InitializeComponent();
            SourceObject = source;
            // The source joins Globals.ProjectData.Sources here, before any save, so it stays in
            // the project even if the window is closed without saving.
            Globals.ProjectData.Sources.Add(SourceObject);
            DataContext = new ViewModels.SourceViewModel();
        }
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            Globals.CurrentSource = this.SourceObject;
            updateSelectedSource();
            SourceCreated = true;
            window.Close();
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!SourceCreated)
            {
                Globals.CurrentSource = this.SourceObject;
                SourceCreated = true;
            }
            updateSelectedSource();
        }

        private void SourceMetadataControl_Loaded(object sender, RoutedEventArgs e)
        {
            MetadataFields.Source = this.SourceObject;
            // The control has no Closing event of its own; it follows its window's.
            Window.GetWindow(this).Closing += window_Closing;
        }

        private void updateSelectedSource() {
            // The cast requires the main window's current content to be a PdfViewerControl.
            PdfViewerControl PdfViewer = (PdfViewerControl)Globals.MainWindow.currentContent;
            PdfViewer.updateSelectedSource(Globals.CurrentSource);
        }
    }
}
