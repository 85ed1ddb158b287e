using System;
using System.ComponentModel;
using System.IO;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Patagames.Pdf.Net.Controls.Wpf;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for PdfViewerControl.xaml: the Sources screen. The PDF viewer with its
    /// toolbar sits beside the source list, the source details, the highlights and the keywords.
    /// The toolbar, the keys, the mouse and dropped files are handed to PdfViewerViewModel.
    /// </summary>
    public partial class PdfViewerControl : UserControl
    {
        public PdfViewerViewModel pdfViewModel;

        /// <summary>
        /// True while typewriter mode is on: the next click on the page places a typed note.
        /// </summary>
        public bool annotationButtonToggled;

        /// <summary>
        /// True while the select cursor is on; false for the hand cursor.
        /// </summary>
        public bool cursorButtonToggled;

        public PdfViewerControl()
        {
            InitializeComponent();

            pdfViewModel = new PdfViewerViewModel();
            DataContext = pdfViewModel;

            // The view model reaches the viewer, the toolbar and the section list through these.
            PdfViewerViewModel.MainWindow = this;
            PdfViewerViewModel.PdfViewer = PdfViewer;
            PdfViewerViewModel.sectionList = sectionComboBox;

            PdfViewer.CurrentPageChanged += PdfViewer_CurrentPageChanged;
            // A project loaded later brings its own sections.
            pdfViewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Sections")
                {
                    updateSectionList();
                }
            };
            Loaded += (sender, e) => updateSectionList();

            // Whoever sets the highlights' source (the source list among them) gets the list
            // rebuilt for it.
            DependencyPropertyDescriptor.FromProperty(HighlightsControl.sourceDP, typeof(HighlightsControl))
                .AddValueChanged(highlightsControl, (sender, e) => highlightsControl.updateSource());

            DisableButtons();
            selectTab(SourcesTabBtn, SourcesTab);
        }

        #region Methods called from elsewhere

        /// <summary>
        /// Hands the current page to text recognition when it shows no text (a scanned page) and
        /// the settings allow it. The page is tried once per source; when text is found the
        /// document is reloaded with it.
        /// </summary>
        public void CheckForOCR()
        {
            try
            {
                if (PdfViewer.Document == null || Globals.CurrentSource == null || string.IsNullOrEmpty(Globals.CurrentSourcePath))
                {
                    return;
                }
                int pageIndex = PdfViewer.CurrentIndex;
                if (!Globals.OCR.PageNeedsOcr(Globals.CurrentSource, pageIndex, PdfViewer.CurrentPage.Text.CountChars))
                {
                    return;
                }

                // Changes not yet saved go into the file first, as recognition reads the file.
                if (pdfViewModel.bSave)
                {
                    pdfViewModel.SaveFile(true);
                }
                Globals.CurrentSource.OcrPages.Add(pageIndex);

                string ocrPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");
                Mouse.OverrideCursor = Cursors.Wait;
                bool recognised = Globals.OCR.RecognisePage(Globals.CurrentSourcePath, pageIndex, ocrPath);
                Mouse.OverrideCursor = null;
                if (recognised)
                {
                    PdfViewer.CloseDocument();
                    File.Copy(ocrPath, Globals.CurrentSourcePath, true);
                    PdfViewer.LoadDocument(Globals.CurrentSourcePath);
                    PdfViewer.CurrentIndex = pageIndex;
                    pdfViewModel.DoesPDFHaveText();
                }
                if (File.Exists(ocrPath))
                {
                    File.Delete(ocrPath);
                }
            }
            catch (Exception exception)
            {
                Mouse.OverrideCursor = null;
                Console.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Puts the toggle buttons (cursors, typewriter, highlight) back to their raised look,
        /// all but the one given, and turns off the modes they stand for in this control.
        /// </summary>
        public void DeselectButtons(Border button)
        {
            foreach (Border toggle in new Border[] { SelectCursorBtn, HandCursorBtn, AnnotationBtn, HighlightBtn })
            {
                if (toggle != button)
                {
                    setButtonRaised(toggle);
                }
            }
            if (button != AnnotationBtn)
            {
                annotationButtonToggled = false;
            }
            if (button != SelectCursorBtn)
            {
                cursorButtonToggled = false;
            }
        }

        /// <summary>
        /// Turns off every toolbar button that works on a document, and their modes. Open stays.
        /// </summary>
        public void DisableButtons()
        {
            DeselectButtons(new Border());
            DisabledViewModeButtons(new Border());
            foreach (UIElement element in new UIElement[] { SelectCursorBtn, HandCursorBtn, AnnotationBtn, HighlightBtn, sectionComboBox,
                ZoomInBtn, ZoomOutBtn, FitToHeightBtn, FitToWidthBtn, CloseBtn })
            {
                element.IsEnabled = false;
            }
        }

        /// <summary>
        /// Puts the view-mode buttons (fit to height, fit to width) back to their raised look, all
        /// but the one given.
        /// </summary>
        public void DisabledViewModeButtons(Border button)
        {
            foreach (Border viewMode in new Border[] { FitToHeightBtn, FitToWidthBtn })
            {
                if (viewMode != button)
                {
                    setButtonRaised(viewMode);
                }
            }
        }

        public void switchToHighlightsTab()
        {
            selectTab(HighlightsTabBtn, HighlightsTab);
        }

        /// <summary>
        /// Shows the source's details, as MetaDataWindow does.
        /// </summary>
        public void updateMetadataSource(SourceModel source)
        {
            // The details read the project's sources through a SourceViewModel, which keeps a copy
            // of them as they are now.
            SourceViewModel sourceViewModel = new SourceViewModel();
            MetadataTypeSelector.DataContext = sourceViewModel;
            MetadataFields.DataContext = sourceViewModel;
            MetadataTypeSelector.Source = source;
            MetadataFields.Source = source;
            MetadataTypeSelector.updateSource();
            MetadataFields.updateSource();
        }

        /// <summary>
        /// Marks the source in the source list, after it was added or opened elsewhere.
        /// </summary>
        public void updateSelectedSource(SourceModel source)
        {
            sourceListControl.selectedSource = source;
            sourceListControl.updateSourceList();
        }

        #endregion

        #region Toolbar

        private void OpenBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            runAndFollowDocument(() => pdfViewModel.OpenFile());
        }

        private void WebBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The web page's closing handlers set DialogResult, so the window is shown as a dialog.
            new SourceCreation.WebSourceCreationWindow { Owner = Globals.MainWindow }.ShowDialog();
        }

        private void SaveBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.SaveFile(true);
        }

        private void CloseBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            runAndFollowDocument(() => pdfViewModel.CloseFile());
        }

        private void SelectCursorBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            selectCursor();
        }

        private void HandCursorBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.ResetFlagsAndToggleButtons();
            DeselectButtons(HandCursorBtn);
            setButtonPressed(HandCursorBtn);
            PdfViewer.MouseMode = MouseModes.PanTool;
            PdfViewer.Cursor = Cursors.Hand;
        }

        private void AnnotationBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (annotationButtonToggled)
            {
                selectCursor();
                return;
            }
            pdfViewModel.ResetFlagsAndToggleButtons();
            DeselectButtons(AnnotationBtn);
            setButtonPressed(AnnotationBtn);
            annotationButtonToggled = true;
            pdfViewModel.bTypewriter = true;
            PdfViewer.MouseMode = MouseModes.SelectTextTool;
            PdfViewer.Cursor = Cursors.IBeam;
        }

        private void HighlightBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (pdfViewModel.bHighlight)
            {
                pdfViewModel.bHighlight = false;
                setButtonRaised(HighlightBtn);
                return;
            }
            // Highlighting works on selected text, so it brings back the select cursor.
            selectCursor();
            setButtonPressed(HighlightBtn);
            pdfViewModel.bHighlight = true;
            // Text selected before the button was pressed is highlighted at once.
            pdfViewModel.SelectionChanged();
        }

        private void ZoomInBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.ZoomToolPDF(true);
        }

        private void ZoomOutBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.ZoomToolPDF(false);
        }

        private void FitToHeightBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.ZoomPDF(SizeModes.FitToHeight);
            DisabledViewModeButtons(FitToHeightBtn);
            setButtonPressed(FitToHeightBtn);
        }

        private void FitToWidthBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            pdfViewModel.ZoomPDF(SizeModes.FitToWidth);
            DisabledViewModeButtons(FitToWidthBtn);
            setButtonPressed(FitToWidthBtn);
        }

        private void ReadAloudBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            createTextReader();
            // Reads from the last clicked character, or stops when already reading.
            pdfViewModel.PlayTextPDF();
        }

        private void selectCursor()
        {
            pdfViewModel.ResetFlagsAndToggleButtons();
            DeselectButtons(SelectCursorBtn);
            setButtonPressed(SelectCursorBtn);
            cursorButtonToggled = true;
            PdfViewer.MouseMode = MouseModes.SelectTextTool;
            PdfViewer.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// The raised look of a button that is not pressed, as PdfViewerViewModel.OpenFile gives
        /// the close button.
        /// </summary>
        private void setButtonRaised(Border button)
        {
            button.Background = (SolidColorBrush)TryFindResource("ButtonSecondaryBase_Background");
            button.Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("#6F6F6F"),
                Direction = 270,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            button.Margin = new Thickness(0, 0, 5, 0);
        }

        /// <summary>
        /// The pressed look of a button whose mode is on, as PdfViewerViewModel.OpenFile gives the
        /// select cursor button.
        /// </summary>
        private void setButtonPressed(Border button)
        {
            button.Background = (SolidColorBrush)TryFindResource("ButtonSecondaryClick_Background");
            button.Effect = new DropShadowEffect
            {
                Color = (Color)ColorConverter.ConvertFromString("Transparent"),
                Direction = 90,
                ShadowDepth = 3,
                BlurRadius = 1,
                Opacity = 0.44
            };
            button.Margin = new Thickness(0, 5, 5, 0);
        }

        /// <summary>
        /// The reader that reads the PDF aloud is made when it is first needed, and each spoken
        /// sentence leads the view model on to the next.
        /// </summary>
        private void createTextReader()
        {
            if (pdfViewModel.textReader == null)
            {
                pdfViewModel.textReader = new SpeechSynthesizer();
                pdfViewModel.textReader.SpeakCompleted += pdfViewModel.SpeechFinish;
            }
        }

        #endregion

        #region The document, the keys and the mouse

        /// <summary>
        /// Runs an action that may open or close the document, then brings the side panel in line
        /// with what is open.
        /// </summary>
        private void runAndFollowDocument(Action action)
        {
            string path = pdfViewModel.sPath;
            SourceModel source = Globals.CurrentSource;
            action();
            if (path != pdfViewModel.sPath || source != Globals.CurrentSource)
            {
                showCurrentSource();
            }
        }

        /// <summary>
        /// Shows the current source (none after closing) in the source list, the details, the
        /// highlights and the keywords.
        /// </summary>
        private void showCurrentSource()
        {
            SourceModel source = PdfViewer.Document == null ? null : Globals.CurrentSource;
            updateSelectedSource(source);
            updateMetadataSource(source);
            highlightsControl.Source = source;
            keywordsControl.Keywords.Clear();
            keywordsControl.Source = source;
            keywordsControl.updateSource();
        }

        private void PdfViewerControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into the side panel's fields stay there.
            if (e.OriginalSource is TextBoxBase)
            {
                return;
            }
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.None)
            {
                deleteSelectedHighlight();
                return;
            }
            if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.Return || e.Key == Key.NumPad5 || e.Key == Key.D5))
            {
                createTextReader();
            }
            runAndFollowDocument(() => pdfViewModel.KeyDownPDF(ref e));
        }

        private void PdfViewerControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                updateSectionList();
                // The keys reach the viewer from the start.
                Dispatcher.BeginInvoke(new Action(() => PdfViewer.Focus()), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Lists the sections a highlight can go into: every top-level section but the second,
        /// the bin, as PdfViewerViewModel.ExecuteHighlight maps the list's index to the sections.
        /// </summary>
        private void updateSectionList()
        {
            if (Globals.ProjectData == null)
            {
                return;
            }
            int selectedIndex = sectionComboBox.SelectedIndex;
            CollectionViewSource sections = new CollectionViewSource();
            sections.Source = pdfViewModel.Sections;
            sections.Filter += (sender, e) => e.Accepted = Globals.ProjectData.Sections.IndexOf(e.Item as SectionModel) != 1;
            sectionComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = sections });
            sectionComboBox.SelectedIndex = selectedIndex >= 0 && selectedIndex < sectionComboBox.Items.Count ? selectedIndex : 0;
        }

        private void PdfViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PdfViewer.Focus();
            // Outlines the highlight under the cursor (so the menu can delete it), places a typed
            // note in typewriter mode, or moves the reader's start to the clicked character.
            pdfViewModel.ClickPDF(sender, e);
        }

        private void PdfViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Once the viewer has finished the selection, highlight mode turns it into a highlight.
            Dispatcher.BeginInvoke(new Action(() => pdfViewModel.SelectionChanged()), DispatcherPriority.Input);
        }

        private void PdfViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // With the hand cursor, the select tool takes over while the cursor is on a highlight,
            // so its menu can be used.
            if (!cursorButtonToggled && !annotationButtonToggled)
            {
                pdfViewModel.PdfViewer_MouseMove();
            }
        }

        private void PdfViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            System.Windows.Forms.MouseEventArgs args = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.None, 0, 0, 0, e.Delta);
            pdfViewModel.MouseWheelPDF(ref args);
            // Ctrl and the wheel zoom instead of scrolling.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
            }
        }

        private void PdfViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            pdfViewModel.updateZoomLevels();
        }

        private void PdfViewer_CurrentPageChanged(object sender, EventArgs e)
        {
            pdfViewModel.ChangePagePDF();
            // Checked once the page change, and any opening that made it, is over.
            Dispatcher.BeginInvoke(new Action(CheckForOCR), DispatcherPriority.ApplicationIdle);
        }

        private void DeleteHighlight_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            deleteSelectedHighlight();
        }

        /// <summary>
        /// Deletes the highlight a click has outlined, from the PDF and from the source.
        /// </summary>
        private void deleteSelectedHighlight()
        {
            if (PdfViewer.Document == null)
            {
                return;
            }
            string name = pdfViewModel.getSelectedAnnotationName();
            pdfViewModel.DeleteHighlight();
            // The highlight goes from the source too, found by its ID, the annotation's name.
            if (Globals.CurrentSource != null && !string.IsNullOrEmpty(name))
            {
                foreach (HighlightModel highlight in Globals.CurrentSource.Highlights)
                {
                    if (highlight.HightlightID.ToString() == name)
                    {
                        pdfViewModel.removeHighlight(highlight, true, true);
                        Globals.CurrentSource.Highlights.Remove(highlight);
                        highlightsControl.updateSource();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns a dropped file into the Windows Forms form PdfViewerViewModel takes, and its
        /// answer back.
        /// </summary>
        private System.Windows.Forms.DragEventArgs toFormsDragEventArgs(DragEventArgs e)
        {
            System.Windows.Forms.DataObject data = new System.Windows.Forms.DataObject();
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                data.SetData(System.Windows.Forms.DataFormats.FileDrop, e.Data.GetData(DataFormats.FileDrop));
            }
            return new System.Windows.Forms.DragEventArgs(data, 0, 0, 0, System.Windows.Forms.DragDropEffects.Copy, System.Windows.Forms.DragDropEffects.None);
        }

        private void Viewer_DragEnter(object sender, DragEventArgs e)
        {
            System.Windows.Forms.DragEventArgs args = toFormsDragEventArgs(e);
            pdfViewModel.DragEnterPDF(ref args);
            e.Effects = args.Effect == System.Windows.Forms.DragDropEffects.Copy ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void Viewer_Drop(object sender, DragEventArgs e)
        {
            System.Windows.Forms.DragEventArgs args = toFormsDragEventArgs(e);
            runAndFollowDocument(() => pdfViewModel.DragDropPDF(ref args));
            e.Handled = true;
        }

        #endregion

        #region Side panel tabs

        private void TabBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender == SourcesTabBtn)
            {
                selectTab(SourcesTabBtn, SourcesTab);
            }
            else if (sender == MetadataTabBtn)
            {
                selectTab(MetadataTabBtn, MetadataTab);
            }
            else if (sender == HighlightsTabBtn)
            {
                selectTab(HighlightsTabBtn, HighlightsTab);
            }
            else if (sender == KeywordsTabBtn)
            {
                selectTab(KeywordsTabBtn, KeywordsTab);
            }
        }

        private void selectTab(Border header, FrameworkElement tab)
        {
            foreach (FrameworkElement element in new FrameworkElement[] { SourcesTab, MetadataTab, HighlightsTab, KeywordsTab })
            {
                element.Visibility = element == tab ? Visibility.Visible : Visibility.Collapsed;
            }
            foreach (Border element in new Border[] { SourcesTabBtn, MetadataTabBtn, HighlightsTabBtn, KeywordsTabBtn })
            {
                element.SetResourceReference(Border.BackgroundProperty, element == header ? "RightPanelSelectedTabBackground" : "RightPanelUnselectedTabBackground");
            }
        }

        #endregion
    }
}
