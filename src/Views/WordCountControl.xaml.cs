/*
 * Lets the user choose the project's target word count from four preset buttons or from a custom
 * number box inside the fifth button. Each choice writes Globals.ProjectData.WordCount and raises
 * WordCount_Changed, while previousSelection tracks which button carries the thick selection
 * border. refreshWordCount works the other way, reading the stored count to pick and highlight the
 * matching button, and it runs on load. The custom box accepts only digit and editing keys, caps
 * its value at MaxWordCount, and shows a placeholder brush while empty and unfocused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    public partial class WordCountControl : UserControl
    {
        /// <summary>
        /// The button currently drawn with the 3-wide selection border; its border is set back to 1
        /// when another button is chosen.
        /// </summary>
        private Button previousSelection;
        public WordCountControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wrapper around the optionFontSize dependency property so it can be set and bound from
        /// XAML. The registration has no default metadata, so an unset value reads 0.
        /// </summary>
        public int OptionFontSize
        {
            get { return (int)GetValue(optionFontSize); }
            set { SetValue(optionFontSize, value); }
        }

        /// <summary>
        /// Raised after the stored word count may have changed. Handlers read
        /// Globals.ProjectData.WordCount themselves, since EventArgs.Empty carries no data.
        /// </summary>
        public event EventHandler WordCount_Changed;
        public static readonly DependencyProperty optionFontSize =
            DependencyProperty.Register("OptionFontSize", typeof(int), typeof(WordCountControl));

        /// <summary>
        /// Upper limit for typed counts; any larger value is replaced by this one.
        /// </summary>
        public int MaxWordCount = 99999;
        #region Content Control Methods
        private void CustomWordCount_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Without keyboard focus, for example when refreshWordCount fills or clears the box,
            // only the background and the event are updated. The stored count is left alone in
            // that case.
            if (!(sender as TextBox).IsKeyboardFocused)
            {
                if ((sender as TextBox).Text.Trim() == "")
                {
                    (sender as TextBox).Background = this.FindResource("PlaceHolderText") as Brush;
                }
                else
                {
                    (sender as TextBox).Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
                }

                if (WordCount_Changed != null)
                    WordCount_Changed(this, EventArgs.Empty);
                return;
            }

            TextBox customWordCount = sender as TextBox;
            customWordCount.Text = customWordCount.Text.Trim();
            if (customWordCount.Text.Trim() != "")
            {
                try
                {
                    // Example: typing 123456 exceeds 99999, so 99999 is stored and written back
                    // into the box. Text that is not a number, or is too large for an int, throws
                    // and is swallowed, leaving the stored count unchanged.
                    int wordCount = Int32.Parse(customWordCount.Text.Trim(), CultureInfo.InvariantCulture);
                    if (wordCount > MaxWordCount)
                    {
                        Globals.ProjectData.WordCount = MaxWordCount;
                        customWordCount.Text = MaxWordCount.ToString();
                        if (WordCount_Changed != null)
                            WordCount_Changed(this, EventArgs.Empty);
                    }
                    else
                    {
                        Globals.ProjectData.WordCount = wordCount;
                        if (WordCount_Changed != null)
                            WordCount_Changed(this, EventArgs.Empty);
                    }
                }
                catch { }
            }
            else
            {
                // An empty box stores 0, which refreshWordCount shows with no button selected.
                Globals.ProjectData.WordCount = 0;
                if (WordCount_Changed != null)
                    WordCount_Changed(this, EventArgs.Empty);
            }
        }

        private void CustomWordCount_KeyDown(object sender, KeyEventArgs e)
        {
            // Allows only digits from the main row or the keypad, Backspace, Delete, the left and
            // right arrows, and Ctrl+A. Every other key, Tab included, is marked handled.
            if(!(e.Key >= Key.D0 && e.Key <= Key.D9 ||
                e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) &&
                e.Key != Key.Back && e.Key != Key.Delete &&
                e.Key != Key.Left && e.Key != Key.Right &&
                !(e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control))
            {
                e.Handled = true;
            }

            // Tab was marked handled above, so focus is moved to the next element here explicitly.
            if (e.Key == Key.Tab)
            {
                (Keyboard.FocusedElement as UIElement).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the padding on all five options, then moves the thick border from
        /// previousSelection to the clicked button.
        /// </summary>
        private void Option_Clicked(object sender, RoutedEventArgs e)
        {
            ((Button)Option1).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option2).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option3).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option4).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option5).Padding = new Thickness(0, 0, 0, 0);

            if (previousSelection != null)
            {
                previousSelection.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            ((Button)sender).BorderThickness = new Thickness(3, 3, 3, 3);

            previousSelection = sender as Button;
            // A preset's content is its number as text; Option5 holds the custom box in a Border.
            string wordCountText = (sender as Button).Content is Border ? CustomWordCount.Text : (sender as Button).Content as string;

            // Content that is neither a string nor a Border gives null and skips the update. An
            // empty custom box makes Parse throw, so choosing Option5 with no number keeps the old
            // count.
            if (wordCountText != null)
            {
                try
                {
                    Globals.ProjectData.WordCount = Int32.Parse(wordCountText.Trim(), CultureInfo.InvariantCulture);
                    if (WordCount_Changed != null)
                        WordCount_Changed(this, EventArgs.Empty);
                }
                catch { }
            }
        }

        private void CustomWordCount_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ((Button)Option1).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option2).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option3).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option4).Padding = new Thickness(0, 0, 0, 0);
            ((Button)Option5).Padding = new Thickness(0, 0, 0, 0);

            if (previousSelection != null)
            {
                previousSelection.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            // Walks from the clicked TextBox up through its Border to the owning button, so
            // clicking the box itself highlights the custom option.
            Button b = ((sender as FrameworkElement).Parent as Border).Parent as Button;
            b.BorderThickness = new Thickness(3, 3, 3, 3);

            previousSelection = b;

            // Uses the same parsing and capping at MaxWordCount as CustomWordCount_TextChanged, so
            // clicking the box makes its current value the stored count.
            if ((sender as TextBox).Text.Trim() != "")
            {
                try
                {
                    int wordCount = Int32.Parse((sender as TextBox).Text.Trim(), CultureInfo.InvariantCulture);
                    if (wordCount > MaxWordCount)
                    {
                        Globals.ProjectData.WordCount = MaxWordCount;
                        (sender as TextBox).Text = MaxWordCount.ToString();
                        if (WordCount_Changed != null)
                            WordCount_Changed(this, EventArgs.Empty);
                    }
                    else
                    {
                        Globals.ProjectData.WordCount = wordCount;
                        if (WordCount_Changed != null)
                            WordCount_Changed(this, EventArgs.Empty);
                    }
                }
                catch { }
            }
            else
            {
                Globals.ProjectData.WordCount = 0;
                if (WordCount_Changed != null)
                    WordCount_Changed(this, EventArgs.Empty);
            }
        }

        #endregion

        private void WordCountControl_Loaded(object sender, RoutedEventArgs e)
        {
            refreshWordCount();
        }

        /// <summary>
        /// The custom box is cleared first, so only a count outside the presets refills it. When
        /// that clear actually changes the text, the TextChanged handler raises WordCount_Changed.
        /// </summary>
        public void refreshWordCount()
        {
            ((Option5.Content as Border).Child as TextBox).Text = "";

            if (previousSelection != null)
            {
                previousSelection.BorderThickness = new Thickness(1, 1, 1, 1);
            }

            int wordCount = Globals.ProjectData.WordCount;
            // Example: 2500 highlights Option3, 0 leaves every option plain, and 1500 falls to the
            // default case, which highlights Option5 and writes 1500 into its box.
            switch (wordCount)
            {
                case 1000:
                    previousSelection = Option1;
                    ((Button)Option1).Padding = new Thickness(0, 0, 0, 0);
                    ((Button)Option1).BorderThickness = new Thickness(3, 3, 3, 3);
                    break;

                case 2000:
                    previousSelection = Option2;

                    ((Button)Option2).Padding = new Thickness(0, 0, 0, 0);
                    ((Button)Option2).BorderThickness = new Thickness(3, 3, 3, 3);
                    break;

                case 2500:
                    previousSelection = Option3;

                    ((Button)Option3).Padding = new Thickness(0, 0, 0, 0);
                    ((Button)Option3).BorderThickness = new Thickness(3, 3, 3, 3);
                    break;

                case 3000:
                    previousSelection = Option4;

                    ((Button)Option4).Padding = new Thickness(0, 0, 0, 0);
                    ((Button)Option4).BorderThickness = new Thickness(3, 3, 3, 3);
                    break;
                case 0:
                    break;
                default:

                    previousSelection = Option5;

                    ((Button)Option5).Padding = new Thickness(0, 0, 0, 0);
                    ((Button)Option5).BorderThickness = new Thickness(3, 3, 3, 3);

                    ((Option5.Content as Border).Child as TextBox).Text = Globals.ProjectData.WordCount.ToString();
                    break;
            }
        }

        private void CustomWordCount_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The placeholder brush shows only once focus has left and the box is empty; while
            // focused, the normal background shows even with no text.
            if (!(sender as TextBox).IsKeyboardFocusWithin && (sender as TextBox).Text.Trim() == "")
            {
                CustomWordCount.Background = this.FindResource("PlaceHolderText") as Brush;
            }
            else
            {
                CustomWordCount.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
            }
        }

        private void CustomWordCount_Loaded(object sender, RoutedEventArgs e)
        {
            // Sets the starting background by the same empty-text rule, before any focus change
            // has happened.
            if ((sender as TextBox).Text.Trim() == "")
            {
                CustomWordCount.Background = this.FindResource("PlaceHolderText") as Brush;
            }
            else
            {
                CustomWordCount.Background = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"];
            }
        }
    }
}
