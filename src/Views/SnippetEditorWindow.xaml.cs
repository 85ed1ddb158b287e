using System.Windows;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    public partial class SnippetEditorWindow : Window
    {
        SnippetModel Snippet;
        public SnippetEditorWindow(SnippetModel snippet)
        {
            this.Snippet = snippet;
            this.InitializeComponent();
            this.Icon = Globals.MainWindow.Icon;
        }


        /// <summary>
        /// This exsists so that every time the size of the window is set this recenters the window
        /// </summary>
        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            // Get width and height of window and the screen to set window's position to Center
            Left = (SystemParameters.PrimaryScreenWidth - this.ActualWidth) / 2;
            // A 1920-wide screen and 800-wide window give Left 560; windows larger than the screen
            // get negative offsets.
            Top = (SystemParameters.PrimaryScreenHeight - this.ActualHeight) / 2;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }



        private void SnippetEditor_Loaded(object sender, RoutedEventArgs e)
        {
            SnippetEditor.SourceSnippet = Snippet;
            SnippetEditor.updateDataContext();
            // Custom snippets are edited in their content box, others in the rewording box.
            if (Snippet.IsCustom)
            {
                SnippetEditor.contentTextBox.Focus();
                // Caret goes after the last character; empty text puts it at 0.
                SnippetEditor.contentTextBox.CaretIndex = SnippetEditor.contentTextBox.Text.Length;
            }
            else
            {
                SnippetEditor.rewordingTextBox.Focus();
                SnippetEditor.rewordingTextBox.CaretIndex = SnippetEditor.rewordingTextBox.Text.Length;
            }
        }
    }
}
