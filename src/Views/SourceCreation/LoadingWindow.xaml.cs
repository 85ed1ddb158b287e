/*
 * Code-behind for a window that loads its markup and provides a size-change handler that recenters
 * the window on the primary screen.
 */
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>

    public partial class LoadingWindow : Window
    {   
        public LoadingWindow()

        {
            InitializeComponent();
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize == e.NewSize) return;
            // A window 800 wide on a 1920-wide screen gets Left = (1920 - 800) / 2 = 560.
            this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
        }
    }
}
