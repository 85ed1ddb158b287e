/*
 * Code-behind for a project info form in which the author name and the title must be filled in.
 * The date picker's inner text box is bound to SelectedDate in a long weekday-day-month-year
 * format, and typed text is parsed back with that same format. Focus handlers recolour a field's
 * border and description. RequiredFieldChanged blocks the main window's navigation until both
 * required fields have text, and InitialTabActions moves focus to the author name once the
 * dispatcher is idle.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WritingHelper.Models;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace WritingHelper.Views {
    /// <summary>
    /// Interaction logic for ProjectInfoControl.xaml
    /// </summary>
    public partial class ProjectInfoControl : UserControl {
        public ProjectInfoControl () {
            InitializeComponent();
        }

        private void DatePickerText_Loaded ( object sender, RoutedEventArgs e ) {
            // Walks up to the DatePicker whose template holds this text box and binds its
            // SelectedDate two-way, using the format that DatePicker_TextChanged parses.
            RelativeSource source = new RelativeSource( RelativeSourceMode.FindAncestor ) {
                AncestorType = typeof( DatePicker )
            };

            Binding bind = new Binding( "SelectedDate" ) {
                Mode = BindingMode.TwoWay,
                RelativeSource = source,
                StringFormat = "dddd dd MMMM yyyy"
            };

            (sender as TextBox).SetBinding( TextBox.TextProperty, bind );
            (sender as TextBox).GetBindingExpression( TextBox.TextProperty ).UpdateTarget();
        }

        private void DatePicker_TextChanged ( object sender, TextChangedEventArgs e ) {
            TextBox tb = (sender as TextBox);

            // InvariantCulture means English day and month names are expected, and text that does
            // not match the exact pattern leaves SelectedDate untouched.
            if (DateTime.TryParseExact( tb.Text, "dddd dd MMMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date )) {
                (((tb as TextBox).TemplatedParent as FrameworkElement).TemplatedParent as DatePicker).SelectedDate = date;

            }
        }
        private void Title_Loaded ( object sender, RoutedEventArgs e ) {
            (sender as TextBox).DataContext = Globals.ProjectData;
        }
        private void AuthorName_Loaded ( object sender, RoutedEventArgs e ) {
            (sender as TextBox).DataContext = Globals.ProjectData;
        }

        #region Tab interface

        /// <summary>
        /// Enable the border when any items are focused
        /// </summary>
        private void gotFocus ( object sender, RoutedEventArgs e ) {
            // Expects the focused control to sit directly in a Border inside a StackPanel whose
            // first child is the RichTextBox description.
            Border CellBorder = (sender as FrameworkElement).Parent as Border;
            var description = ((CellBorder.Parent as StackPanel).Children[0] as RichTextBox);

            CellBorder.BorderBrush = (SolidColorBrush)Application.Current.FindResource( "Text_Selected" );
            description.Foreground = (SolidColorBrush)Application.Current.FindResource( "Text_Selected" );
        }

        /// <summary>
        /// Disable the border when items are no longer focused
        /// </summary>
        private void lostFocus ( object sender, RoutedEventArgs e ) {
            Border CellBorder = (sender as FrameworkElement).Parent as Border;
            var description = ((CellBorder.Parent as StackPanel).Children[0] as RichTextBox);

            CellBorder.BorderBrush = (SolidColorBrush)Application.Current.FindResource( "BorderBackground" );
            description.Foreground = (SolidColorBrush)Application.Current.Resources["SubheadingText"];
        }

        private void DatePicker_GotKeyboardFocus ( object sender, KeyboardFocusChangedEventArgs e ) {
            (sender as TextBox).CaretIndex = (sender as TextBox).Text.Length;
        }

        public void checkRequiredFields () {
            if (AuthorName.Text.Trim() == "") {
                // Flashes an empty or whitespace-only field red, fading it to white over one
                // second.
                ColorAnimation a = new ColorAnimation {
                    From = Colors.Red,
                    To = Colors.White,
                    Duration = TimeSpan.FromSeconds( 1 )
                };

                // A new brush is assigned first, so the animation runs on a brush created here
                // rather than on one from a style or resource.
                AuthorName.Background = new SolidColorBrush( Colors.White );
                AuthorName.Background.BeginAnimation( SolidColorBrush.ColorProperty, a );
            }

            if (Title.Text.Trim() == "") {
                ColorAnimation a = new ColorAnimation {
                    From = Colors.Red,
                    To = Colors.White,
                    Duration = TimeSpan.FromSeconds( 1 )
                };

                Title.Background = new SolidColorBrush( Colors.White );
                Title.Background.BeginAnimation( SolidColorBrush.ColorProperty, a );
            }
        }
        private void RequiredFieldChanged ( object sender, TextChangedEventArgs e ) {
            // TextChanged can fire while InitializeComponent is still assigning named fields, so
            // both fields must exist before use.
            if (Title == null || AuthorName == null) {
                return;
            }
            // Only text typed in the name field is saved to settings, so changes made while
            // another element has focus are not stored.
            if (AuthorName.IsKeyboardFocused) {
                Globals.Settings.UsersName = AuthorName.Text;
            }

            // With both fields filled, the navigation panel takes clicks; otherwise the covering
            // hit box becomes hit-testable and catches them instead.
            if (Title.Text.Trim() != "" && AuthorName.Text.Trim() != "") {
                Globals.MainWindow.NavigationPanel.IsHitTestVisible = true;
                Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = false;
            } else {
                Globals.MainWindow.NavigationPanel.IsHitTestVisible = false;
                Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = true;
            }
        }


        public void InitialTabActions () {
            // wait a moment and then focus the author name field (wait to give the tab change transition time to finish)
            Task longTask = new Task( () => {
                selectFirstField();
            } );

            longTask.Start();
        }

        /// <summary>
        /// Focus the author name box
        /// </summary>
        private void selectFirstField () {
            // ApplicationIdle priority waits until the dispatcher has finished higher-priority
            // work such as layout and rendering before it focuses the box.
            Application.Current.Dispatcher.Invoke( (Action)(() => {
                AuthorName.Focus();
                Keyboard.Focus( AuthorName );
                AuthorName.CaretIndex = AuthorName.Text.Length;
            }), DispatcherPriority.ApplicationIdle );
        }

        private void AuthorName_IsVisibleChanged ( object sender, DependencyPropertyChangedEventArgs e ) {
            // Runs the same focus steps as selectFirstField, but only when the box turns visible,
            // not when it is hidden.
            if (AuthorName.IsVisible) {
                AuthorName.Focus();
                Keyboard.Focus( AuthorName );
                AuthorName.CaretIndex = AuthorName.Text.Length;
            }
        }
        #endregion
    }
}
