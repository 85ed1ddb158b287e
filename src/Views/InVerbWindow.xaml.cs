/*
 * Hosts InVerbControl in a window that takes the main window's icon, holding the given verb list
 * until the control has loaded and then handing it over.
 */
using System.Collections.Generic;
using System.Windows;
using WritingHelper.Models;

namespace WritingHelper.Views
{
  /// <summary>
  /// Interaction logic for InVerbWindow.xaml
  /// </summary>
  public partial class InVerbWindow : Window
  {

    private List<Word> InstructionalVerbs = new List<Word>();
    public InVerbWindow(List<Word> InstructionalVerbList)
    {
      InitializeComponent();
      this.Icon = Globals.MainWindow.Icon;
      InstructionalVerbs = InstructionalVerbList;
    }

    private void CenterWindow(object sender, SizeChangedEventArgs e)
    {
      // Uses ActualWidth and ActualHeight rather than the event's sizes, and recenters on every
      // size change without comparing old and new sizes.
      this.Left = (SystemParameters.PrimaryScreenWidth - this.ActualWidth) / 2;
      this.Top = (SystemParameters.PrimaryScreenHeight - this.ActualHeight) / 2;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void InVerbControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.InVerbControl.InstructionalVerbs = InstructionalVerbs;
    }
  }
}
