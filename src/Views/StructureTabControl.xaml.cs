/*
 * Structure tab whose import button opens ImportStructureWindow as a modal dialog owned by the
 * main window.
 */
using System.Windows.Controls;
using System.Windows.Input;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for StructureTabControl.xaml
    /// </summary>
    public partial class StructureTabControl : UserControl
    {
        public StructureTabControl()
        {
            InitializeComponent();
        }

        private void ImportStructureButton_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ImportStructureWindow importStructureWindow = new ImportStructureWindow();
            importStructureWindow.Owner = Globals.MainWindow;
            // ShowDialog blocks this handler until the window closes, and the Owner set just
            // before keeps the dialog in front of the main window.
            importStructureWindow.ShowDialog();
        }
    }
}
