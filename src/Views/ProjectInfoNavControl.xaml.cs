/*
 * Code-behind for a project-info panel whose bindings use the shared project data. It drives a
 * date picker's inner text box in both directions and highlights the border of the focused field.
 * It shows placeholder styling on required fields while they are blank. Word-count interactions
 * refresh the Publish tab's health check, and the chosen reference style is stored back on the
 * project data.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using WritingHelper.Models;
using System.Globalization;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ProjectInfoNavControl.xaml
    /// </summary>
    public partial class ProjectInfoNavControl : UserControl
    {
        public ProjectInfoNavControl()
        {
            // The data context is assigned before InitializeComponent, so the bindings declared in
            // XAML already have the project data as their source when they are created.
            DataContext = Globals.ProjectData;

            InitializeComponent();
        }

        /// <summary>
        /// The template text box's Text is bound two-way to SelectedDate on the nearest DatePicker
        /// ancestor and formatted with the current culture's short date pattern. UpdateTarget
        /// copies the current date into the box at once, so the box does not wait for the date to
        /// change before showing it.
        /// </summary>
        private void DatePickerText_Loaded(object sender, RoutedEventArgs e)
        {
            RelativeSource dataViewRelativeSource = new RelativeSource();
            dataViewRelativeSource.Mode = RelativeSourceMode.FindAncestor;
            dataViewRelativeSource.AncestorType = typeof(DatePicker);

            Binding binding = new Binding("SelectedDate");
            {
                binding.Mode = BindingMode.TwoWay;
                binding.RelativeSource = dataViewRelativeSource;
                binding.StringFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            };

            (sender as TextBox).SetBinding(TextBox.TextProperty, binding);
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty).UpdateTarget();
        }

        /// <summary>
        /// Text must match the short date pattern exactly. Until it does, for example while a date
        /// is half typed, SelectedDate keeps its previous value. On a match the handler climbs two
        /// templated parents to reach the owning DatePicker.
        /// </summary>
        private void DatePicker_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tex = sender as TextBox;
            if (DateTime.TryParseExact(tex.Text, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                (((tex.TemplatedParent as FrameworkElement).TemplatedParent as DatePicker)).SelectedDate = date;
            }
        }

        /// <summary>
        /// The sender's parent must be a Border inside a StackPanel; the border turns black on
        /// focus, and lostFocus sets it back to #EBECF0.
        /// </summary>
        private void gotFocus(object sender, RoutedEventArgs e)
        {
            var parentBorder = (sender as FrameworkElement).Parent as Border;
            UIElement child = (parentBorder.Parent as StackPanel).Children[0];
            parentBorder.BorderBrush = new BrushConverter().ConvertFromString("Black") as SolidColorBrush;
        }

        private void lostFocus(object sender, RoutedEventArgs e)
        {
            Border parentBorder = (sender as FrameworkElement).Parent as Border;
            UIElement child = (parentBorder.Parent as StackPanel).Children[0];
            parentBorder.BorderBrush = new BrushConverter().ConvertFromString("#EBECF0") as SolidColorBrush;
        }

        /// <summary>
        /// On keyboard focus the caret moves to the end of the existing text, so new typing appends
        /// instead of landing at the start.
        /// </summary>
        private void DatePicker_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
        }

        public void refreshWordCount()
        {
            this.WordCount.refreshWordCount();
        }

        /// <summary>
        /// Text that is empty or only whitespace gets the PlaceHolderText resource as its
        /// background and a transparent caret. Any other text gets a white background with a black
        /// caret. Both Loaded and TextChanged call this, so the look matches the starting value and
        /// each edit.
        /// </summary>
        private void updateRequiredField(TextBox requiredField)
        {
            if (requiredField.Text.Trim() == "")
            {
                requiredField.Background = this.FindResource("PlaceHolderText") as Brush;
                requiredField.CaretBrush = new BrushConverter().ConvertFromString("Transparent") as SolidColorBrush;
            }
            else
            {
                requiredField.Background = new BrushConverter().ConvertFromString("White") as SolidColorBrush;
                requiredField.CaretBrush = new BrushConverter().ConvertFromString("Black") as SolidColorBrush;
            }
        }

        private void requiredField_TextChanged(object sender, TextChangedEventArgs e)
        {
            updateRequiredField(sender as TextBox);
        }

        private void requiredField_Loaded(object sender, RoutedEventArgs e)
        {
            updateRequiredField(sender as TextBox);
        }

        /// <summary>
        /// The key-up, mouse-move and mouse-up handlers do the same work: they refresh the health
        /// check only while the main window's current content name contains "Publish".
        /// </summary>
        private void WordCount_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Globals.MainWindow.currentContent.Name.Contains("Publish"))
            {
                (Globals.MainWindow.currentContent as PublishTabControl).updateWordsHealthCheck();
            }
        }

        private void WordCount_MouseMove(object sender, MouseEventArgs e)
        {
            if (Globals.MainWindow.currentContent.Name.Contains("Publish"))
            {
                (Globals.MainWindow.currentContent as PublishTabControl).updateWordsHealthCheck();
            }
        }

        private void WordCount_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Globals.MainWindow.currentContent.Name.Contains("Publish"))
            {
                (Globals.MainWindow.currentContent as PublishTabControl).updateWordsHealthCheck();
            }
        }

        private void ReferenceSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // The combo box lists every value of the ReferenceStyle enum.
            ReferenceSelector.ItemsSource = ((Common.ReferenceStyle[])Enum.GetValues(typeof(Common.ReferenceStyle))).Cast<Common.ReferenceStyle>();
        }

        private void ReferenceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The enum name is stored as a string, and it becomes null when the selection is
            // cleared.
            Globals.ProjectData.ReferenceStyle = (sender as ComboBox).SelectedItem?.ToString();
        }
    }
}
