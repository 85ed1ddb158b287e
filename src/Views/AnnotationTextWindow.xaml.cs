/*
 * Dialog whose Apply button closes it with a true result, so ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.Views
{
    public partial class AnnotationTextWindow : Window
    {        
        public AnnotationTextWindow()
        {
            InitializeComponent();
        }

        private void ApplyBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }
    }
}
