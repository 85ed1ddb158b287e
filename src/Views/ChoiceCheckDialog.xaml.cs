/*
 * Message dialog that builds one button per caller-supplied option. It also binds a checkbox to a
 * settings property named at run time, and keeps itself centred on the primary screen.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public partial class ChoiceCheckDialog : Window
    {
        /// <summary>
        /// This string field hides the inherited bool DialogResult. Callers read the clicked
        /// option's text here, and it stays "Cancel" when the window is closed without a button.
        /// </summary>
        public string DialogResult = "Cancel";
        public string Setting = "";
        public ChoiceCheckDialog(string dialogTitle, string message, string message2, string setting, List<string> DialogOptions)
        {
            InitializeComponent();

            this.Title = dialogTitle;
            this.MessageBox.Text = message;
            this.MessageBox2.Text = message2;
            this.Setting = setting;


            // Buttons appear in list order, and all of them share one click handler.
            foreach (string option in DialogOptions)
            {
                var choiceButton = new Button() { Content = option , Margin = new Thickness(5, 0, 5, 0), Padding = new Thickness(5), MinWidth = 80 };
                choiceButton.Click += new RoutedEventHandler(Button_Click);
                this.ButtonStackPanel.Children.Add(choiceButton);
            }
        }

        // Setting and binding the checkbox for userSettings
        private void Checkbox_Loaded(object sender, RoutedEventArgs e)
        {
            // set the DataContext just for this binding

            (sender as CheckBox).DataContext = Globals.Settings;

            // set the binding and link it up to the DataContext
            Binding newBinding = new Binding(this.Setting);
            // TwoWay lets a click on the checkbox write back to the Globals.Settings property
            // whose name is in Setting.
            newBinding.Mode = BindingMode.TwoWay;
            (sender as CheckBox).SetBinding(CheckBox.IsCheckedProperty, newBinding);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button's label itself becomes the result, so option texts double as result
            // codes.
            DialogResult = (sender as Button).Content.ToString();
            this.Close();
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            if (e.PreviousSize == e.NewSize) return;
            // The window is re-centred on every size change. For example, a 400-wide window on a
            // 1920-wide screen gets Left = 760.
            this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
        }
    }
}
