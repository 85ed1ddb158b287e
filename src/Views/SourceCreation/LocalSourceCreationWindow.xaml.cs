/*
 * Hosts the source creation pages and, when it is closed before a source was saved, makes a blank
 * placeholder source current. Pages set sourceCreated before closing it, which skips that step.
 * CenterWindow keeps the window centered on the primary screen whenever its size changes.
 */
using System;
using System.Windows;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    public partial class LocalSourceCreationWindow : Window
    {
        public SourceModel SourceObject;
        public bool sourceCreated = false;
        
        public LocalSourceCreationWindow()
        {
            InitializeComponent();
            this.Icon = Globals.MainWindow.Icon;
        }

        private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!sourceCreated)
            {
                // The Authors and Editors initializers each add one empty string to the
                // collections the new model already holds.
                SourceObject = new SourceModel()
                {
                    ID = Guid.NewGuid(),
                    Title = "New Source",
                    Authors = { "" },
                    Editors = { "" },
                    Type = SourceType.Unspecified,
                    SourceLocation = Globals.CurrentSourcePath,
                    AccessDate = DateTime.Now
                };
                Globals.CurrentSource = SourceObject;
                // Setting DialogResult requires the window to have been opened with ShowDialog.
                this.DialogResult = true;
            }
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            if(e.PreviousSize == e.NewSize) { return;}
            // For a 1920-wide screen and an 800-wide window, Left becomes 560.
            this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
        }
    }
}
