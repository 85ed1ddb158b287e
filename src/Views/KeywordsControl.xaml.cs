using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Patagames.Pdf.Net;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for KeywordsControl.xaml: the project's keywords (ProjectData.Keywords),
    /// and the places in the open source where they stand, each of which can become a highlight.
    /// </summary>
    public partial class KeywordsControl : UserControl
    {
        public static readonly DependencyProperty sourceDP =
            DependencyProperty.Register("Source", typeof(SourceModel), typeof(KeywordsControl));

        public SourceModel Source
        {
            get { return (SourceModel)GetValue(sourceDP); }
            set { SetValue(sourceDP, value); }
        }

        /// <summary>
        /// The places found in the open source, page by page.
        /// </summary>
        public ObservableCollection<Keyword> Keywords { get; } = new ObservableCollection<Keyword>();

        public KeywordsControl()
        {
            InitializeComponent();
        }

        private void KeywordsControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateSource();
        }

        /// <summary>
        /// Lists the keywords, and looks for them in every page of the open PDF when a source is
        /// set.
        /// </summary>
        public void updateSource()
        {
            if (Globals.ProjectData == null)
            {
                return;
            }
            WordItemControl.ItemsSource = Globals.ProjectData.Keywords;
            Keywords.Clear();
            PdfDocument document = PdfViewerViewModel.PdfViewer?.Document;
            if (Source != null && document != null)
            {
                for (int i = 0; i < document.Pages.Count; i++)
                {
                    PdfText text = document.Pages[i].Text;
                    foreach (Keyword keyword in Keyword.FindAll(text.GetText(0, text.CountChars), i, Globals.ProjectData.Keywords))
                    {
                        Keywords.Add(keyword);
                    }
                }
                scrollViewer.Visibility = Visibility.Visible;
                noSourceContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                scrollViewer.Visibility = Visibility.Collapsed;
                noSourceContainer.Visibility = Visibility.Visible;
            }
        }

        private void addKeyword()
        {
            string word = newKeywordTextBox.Text.Trim();
            // A word already listed, in any case, is not added again.
            if (word.Length > 0 && !Globals.ProjectData.Keywords.Any(k => string.Equals(k, word, StringComparison.OrdinalIgnoreCase)))
            {
                Globals.ProjectData.Keywords.Add(word);
            }
            newKeywordTextBox.Clear();
            updateSource();
        }

        private void AddKeywordButton_Click(object sender, RoutedEventArgs e)
        {
            addKeyword();
        }

        private void newKeywordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                addKeyword();
            }
        }

        private void RemoveKeyword_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Globals.ProjectData.Keywords.Remove((sender as FrameworkElement).DataContext as string);
            updateSource();
        }

        private void Keyword_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyword keyword = (sender as FrameworkElement).DataContext as Keyword;
            if (keyword != null && e.ClickCount == 2 && PdfViewerViewModel.PdfViewer?.Document != null)
            {
                PdfViewerViewModel.PdfViewer.ScrollToPage(keyword.PageIndex);
                PdfViewerViewModel.PdfViewer.ScrollToChar(keyword.CharIndex);
            }
        }

        /// <summary>
        /// Highlights the place into the section chosen in the viewer's section list, with a
        /// snippet of it; the place then leaves the list.
        /// </summary>
        private void HighlightKeyword_Click(object sender, RoutedEventArgs e)
        {
            Keyword keyword = (sender as FrameworkElement).DataContext as Keyword;
            if (keyword == null || Source == null || Globals.PdfViewerVM == null || PdfViewerViewModel.PdfViewer?.Document == null)
            {
                return;
            }
            keyword.Section = PdfViewerViewModel.sectionList?.SelectedItem as SectionModel ?? Globals.ProjectData.Sections[0];
            try
            {
                Globals.PdfViewerVM.CreateHighlightAnnotation(keyword, Source);
                Keywords.Remove(keyword);
            }
            catch (Exception exception)
            {
                ErrorHandler.LogError(exception);
            }
        }
    }
}
