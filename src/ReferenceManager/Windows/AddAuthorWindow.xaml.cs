/*
 * A dialog whose Add button closes it with a positive result for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.ReferenceManager.Windows
{
    /// <summary>
    /// Interaction logic for AddAuthorWindow.xaml
    /// </summary>
    public partial class AddAuthorWindow : Window
    {
        public AddAuthorWindow()
        {
            InitializeComponent();
        }

        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A true DialogResult makes a ShowDialog caller receive true. Closing any other way
            // leaves no true result.
            DialogResult = true;
            Close();
        }
    }
}
