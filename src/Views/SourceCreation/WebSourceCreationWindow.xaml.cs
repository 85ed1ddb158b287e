/*
 * Hosts the web-address input control in a window that copies the main window's icon and recenters
 * itself on the primary screen whenever its size changes.
 */
using System.Windows;
using System.Windows.Controls;
using WritingHelper.Models;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for WebSourceCreationWindow.xaml
    /// </summary>

    public partial class WebSourceCreationWindow : Window
    {   
        public WebSourceCreationWindow()

        {
            InitializeComponent();

            // Globals.MainWindow must already be set when this window is constructed.
            this.Icon = Globals.MainWindow.Icon;

            WebSourceControl.Content = new WebAddressInputControl();
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            // An unchanged size needs no recentering.
            if (e.PreviousSize == e.NewSize) return;
            this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
        }
    }
}
