/*
 * Edits the metadata of one source in a window with two child controls, MetadataTypeSelector and
 * MetadataFields, which both receive that source once they have loaded. A fresh SourceViewModel
 * serves as the DataContext, and the save button only closes the window.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    public partial class MetaDataWindow : Window
    {
        private SourceModel Source;

        public MetaDataWindow(SourceModel source)
        {
            Source = source;
            InitializeComponent();
            this.Icon = Globals.MainWindow.Icon;
            // The metadata controls compare edits with the SourceViewModel's copy of the sources.
            DataContext = new ViewModels.SourceViewModel();
        }

        public void updateMetadataSource(SourceModel source)
        {
            // Both controls get the source before either updateSource call runs.
            MetadataTypeSelector.Source = source;
            MetadataFields.Source = source;
            MetadataTypeSelector.updateSource();
            MetadataFields.updateSource();
        }

        private void SourceMetadataControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateMetadataSource(Source);
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            // Uses the window's actual size, so a 600-high window on a 1080-high screen gets Top
            // 240.
            this.Left = (SystemParameters.PrimaryScreenWidth - this.ActualWidth) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - this.ActualHeight) / 2;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
