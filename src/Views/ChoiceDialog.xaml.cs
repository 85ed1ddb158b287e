/*
 * Shows a message with one button per supplied option and records the clicked option's text, so
 * after the window closes the caller reads DialogResult to learn the choice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WritingHelper.Views
{
  /// <summary>
  /// Interaction logic for ChoiceDialog.xaml
  /// </summary>
  public partial class ChoiceDialog : Window
  {
    /// <summary>
    /// Stays "Cancel" when the window is closed without clicking any option button.
    /// </summary>
    public string DialogResult = "Cancel";
    public ChoiceDialog(string dialogTitle, string message, List<string> DialogOptions)
    {
      InitializeComponent();
      this.Title = dialogTitle;
      MessageBox.Text = message;
      foreach (string optionString in DialogOptions)
      {
        Button btn = new Button()
        {
          Content = optionString,
          Margin = new Thickness(5, 0, 5, 0),
          Padding = new Thickness(5),
          MinWidth = 80
        };

        btn.Click += new RoutedEventHandler(Button_Click);
        ButtonStackPanel.Children.Add(btn);
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Every generated button shares this handler, so the sender's Content is the option string
      // it was built from.
      DialogResult = (sender as Button).Content.ToString();
      this.Close();
    }

    private void CenterWindow(object sender, SizeChangedEventArgs e)
    {
      if (e.PreviousSize == e.NewSize) return;
      this.Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
      this.Top = (SystemParameters.PrimaryScreenHeight - e.NewSize.Height) / 2;
    }
  }
}
