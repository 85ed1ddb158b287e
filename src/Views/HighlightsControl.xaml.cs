/*
 * Shows the highlights of the current source as a sortable, filterable list and lets the user
 * recolour, reassign, delete, read aloud or turn each highlight into a snippet. Setting Source and
 * calling updateSource builds the list: section IDs are normalised, the highlights are ordered by
 * selectedFilter, and those that already have snippets are hidden. Changes are passed to the
 * enclosing PdfViewerControl, found by walking up the visual tree. Per-item visuals are found by
 * fixed child indexes in the item template, so the template and the tree walks here must change
 * together. Speech state comes from the shared Globals.TextToSpeech, whose state changes refresh
 * the play and stop icons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using WritingHelper.Models;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Speech.Synthesis;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for HighlightsControl.xaml
    /// </summary>
    public partial class HighlightsControl : UserControl
    {
        /// <summary>
        /// Registered under the name "Source", so XAML bindings to Source go through this property;
        /// it is read back through the Source wrapper below.
        /// </summary>
        public static readonly DependencyProperty sourceDP =
            DependencyProperty.Register("Source", typeof(SourceModel), typeof(HighlightsControl));

        /// <summary>
        /// Stays false until the items control has loaded, so radio-button Checked events raised
        /// during start-up don't rebuild the list early.
        /// </summary>
        private bool itemControlLoaded;
        /// <summary>
        /// Set by a mouse-up on a combo box option or a wheel turn, and cleared after the change is
        /// applied, so SelectionChanged from code (such as preselection) is ignored.
        /// </summary>
        private bool userChangedSelection; //Boolean to keep track of when the user changes the selection of the combobox

        /// <summary>
        /// One of "Source", "Essay" or "Added"; the default matches the radio button that
        /// updateRadioButtons checks first.
        /// </summary>
        private string selectedFilter = "Added";

        public SourceModel Source
        {
            get { return (SourceModel)GetValue(sourceDP); }
            set { SetValue(sourceDP, value); }
        }

        /// <summary>
        /// Mirrors the scroll viewer's computed vertical scroll bar visibility so XAML can bind to
        /// it.
        /// </summary>
        public static readonly DependencyProperty scrollBarVisible =
            DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(HighlightsControl));

        public bool ScrollBarVisible
        {
            get { return (bool)GetValue(scrollBarVisible); }
            set { SetValue(scrollBarVisible, value); }
        }

        /// <summary>
        /// ScrollBarVisible has no dependency of its own on the scroll viewer, so a value-changed
        /// hook on ComputedVerticalScrollBarVisibility keeps it up to date.
        /// </summary>
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyPropertyDescriptor desc = DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));
            desc.AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        /// <summary>
        /// Only Visible counts as true; both Hidden and Collapsed give false.
        /// </summary>
        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible) ScrollBarVisible = true;
            else ScrollBarVisible = false; 
        }

        /// <summary>
        /// The handler is attached to the shared synthesizer, so TTS icons refresh whenever speech
        /// starts, pauses or ends, whatever started it.
        /// </summary>
        public HighlightsControl()
        {
            InitializeComponent();

            Globals.TextToSpeech.SpeechSynthesizer.StateChanged += SpeechSynthesizer_StateChanged;
        }

        /// <summary>
        /// Insertion sort into a new list: each highlight goes before the first already-placed item
        /// that ranks after it, or at the end, so equal items keep their input order. Any format
        /// other than "Source" or "Essay" returns the input collection itself, unchanged.
        /// </summary>
        private ObservableCollection<HighlightModel> sortHighlights(ObservableCollection<HighlightModel> highlights, string format)
        {
            //Do not sort added highlights list
            if (!(new string[] { "Source", "Essay"}.Contains(format)))
            {
                return highlights;
            }

            ObservableCollection<HighlightModel> sortedHighlights = new ObservableCollection<HighlightModel>();
            List<HighlightModel> highlightsToSort = new List<HighlightModel>();

            foreach (HighlightModel highlight in highlights)
            {
                bool isInserted = false;

                //Sort based on placement in essay 
                if (format == "Essay")
                {
                    // IndexOf gives -1 for a section that is not in the top-level list, so such
                    // highlights sort before all others.
                    Int32 sectionIndex = Globals.ProjectData.Sections.IndexOf(highlight.getSection());

                    for (int i = 0; i < highlightsToSort.Count; i++)
                    {
                        if (Globals.ProjectData.Sections.IndexOf(highlightsToSort[i].getSection()) > sectionIndex)
                        {
                            highlightsToSort.Insert(i, highlight);
                            isInserted = true;
                            break;
                        }
                    }
                }

                //Sort based on placement in source
                if (format == "Source")
                {
                    for (int i = 0; i < highlightsToSort.Count; i++)
                    {

                        // The lower of the start and end pages is the highlight's first page. For
                        // example, existing (page 3, char 10) and new (page 3, char 5) are on the
                        // same page with 10 > 5, so the new one goes first. A new (page 2, char
                        // 50) also goes first because 3 > 2.
                        int pageA = Math.Min(highlightsToSort[i].StartPage, highlightsToSort[i].EndPage);                      
                        int pageB = Math.Min(highlight.StartPage, highlight.EndPage);

                        // Items on an earlier page, or on the same page at an equal or earlier
                        // position, are passed over and the new highlight moves further down the
                        // list.
                        if (pageA == pageB && highlightsToSort[i].PosCharOnPage > highlight.PosCharOnPage)
                        {
                            highlightsToSort.Insert(i, highlight);
                            isInserted = true;
                            break;
                        }
                        else if (pageA > pageB)
                        {
                            highlightsToSort.Insert(i, highlight);
                            isInserted = true;
                            break;
                        }


                    }
                }

                //Sort based on creation time
                if (format == "Added")
                {
                    for (int i = 0; i < highlightsToSort.Count; i++)
                    {
                        if (highlightsToSort[i].CreationTime > highlight.CreationTime)
                        {
                            highlightsToSort.Insert(i, highlight);
                            isInserted = true;
                            break;
                        }
                    }
                }

                //Highlight was not inserted for some reason (e.g. List was empty, or we have reached the end)
                if (isInserted == false)
                {
                    // An empty list, or no item that ranks after this highlight, means it belongs
                    // at the end.
                    highlightsToSort.Add(highlight);
                }
            }

            foreach (HighlightModel h in highlightsToSort)
            {
                sortedHighlights.Add(h);
            }

            return sortedHighlights;
        }

        /// <summary>
        /// Rebuilds the list binding from scratch each time, so every action that changes
        /// Source.Highlights or their snippets calls this to refresh the view.
        /// </summary>
        public void updateSource()
        {
            if (Source != null)
            {
                Binding highlightbinding = new Binding();

                CollectionViewSource collectionSource = new CollectionViewSource();
     
                // With subsections off, a highlight pointing at a direct child section is moved to
                // that child's top-level parent. The scan stops once the highlight's ID matches a
                // top-level section, so later sections are never searched. Only ChildSections are
                // checked, not deeper descendants.
                if (!Globals.Settings.MoveHighlightsIntoSubsections)
                {
                    foreach (HighlightModel h in Source.Highlights)
                    {
                        foreach (SectionModel s in Globals.ProjectData.Sections)
                        {
                            if (s.SectionID == h.SectionID) break;
                            
                            foreach (SectionModel c in s.ChildSections)
                            {
                                if (c.SectionID == h.SectionID)
                                {
                                    h.SectionID = s.SectionID;
                                }
                            }
                        }
                    }
                }

                // For "Added" the source is Source.Highlights itself, so the view stays in
                // collection order.
                collectionSource.Source = sortHighlights(Source.Highlights, selectedFilter);          

                // Highlights that already have snippets are filtered out of the view but stay in
                // Source.Highlights.
                collectionSource.Filter += highlightsFilter;

                highlightbinding.Source = collectionSource;

                HighlightItemControl.SetBinding(ItemsControl.ItemsSourceProperty, highlightbinding);
                // Runs after the new binding so section moves made by CheckSourceHighlightColours
                // are shown. Backgrounds of containers that are not yet generated are applied
                // later by setBackground.
                CheckSourceHighlightColours();
                updateHighlightbackgrounds();
                scrollViewer.Visibility = Visibility.Visible;
                noSourceContainer.Visibility = Visibility.Collapsed;
            }
            else
            {
                scrollViewer.Visibility = Visibility.Collapsed;
                noSourceContainer.Visibility = Visibility.Visible;
            }
        }

        //Make sure highlights are in the correct sections
        public void CheckSourceHighlightColours()
        {
            try
            {
                PdfViewerControl pdfViewer = getParentUserControl();
                if (pdfViewer != null && Source != null)
                {
                    foreach (HighlightModel h in Source.Highlights)
                    {
                        foreach ((object, SnippetModel) snippet in h.getAssociatedSnippets())
                        {
                            SectionModel parent = null;
                            // The owner type is found by its ToString text. If neither name
                            // matches, parent stays null, and the NullReferenceException on the
                            // next line ends the whole pass and is written to the console.
                            if (snippet.Item1.ToString().Contains("SectionModel")) parent = snippet.Item1 as SectionModel;
                            if (snippet.Item1.ToString().Contains("TaskModel")) parent = (snippet.Item1 as TaskModel).getParentSection();

                            if (parent.SectionID != h.SectionID)
                            {
                                h.SectionID = parent.SectionID;
                                pdfViewer.pdfViewModel.updateHighlight(h);
                            }

                        }
                    }
                }
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        //Update the background of the highlights to the correct colours
        void updateHighlightbackgrounds()
        {
            for (int i = 0; i < HighlightItemControl.Items.Count; i++)
            {
                var container = HighlightItemControl.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (container == null || VisualTreeHelper.GetChildrenCount(container) == 0)
                {
                    break;
                }

                var panel = VisualTreeHelper.GetChild(container, 0) as StackPanel;
                Border border = VisualTreeHelper.GetChild(panel, 0) as Border;
                setHighlightBackground(border);
            }
        }


        /// <summary>
        /// Radio buttons are synced before itemControlLoaded is set, so the Checked event they
        /// raise only sets selectedFilter again and doesn't rebuild. The single updateSource call
        /// then builds the list once.
        /// </summary>
        private void HighlightItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateRadioButtons();

            itemControlLoaded = true;

            updateSource();
        }

        /// <summary>
        /// Any selectedFilter value other than the three known names leaves the buttons as they
        /// are.
        /// </summary>
        public void updateRadioButtons()
        {
            switch (selectedFilter)
            {
                case "Source":
                {
                    SourceRadioBtn.IsChecked = true;
                    EssayRadioBtn.IsChecked = false;
                    AddedRadioBtn.IsChecked = false;

                    break;
                }
                case "Essay":
                {
                    SourceRadioBtn.IsChecked = false;
                    EssayRadioBtn.IsChecked = true;
                    AddedRadioBtn.IsChecked = false;

                    break;
                }
                case "Added":
                {
                    SourceRadioBtn.IsChecked = false;
                    EssayRadioBtn.IsChecked = false;
                    AddedRadioBtn.IsChecked = true;

                    break;
                }
            }
        }

        /// <summary>
        /// The section's Colour string is parsed by BrushConverter, so it must be a colour form WPF
        /// accepts, such as "#FF8800" or a named colour. Borders without a HighlightModel context
        /// keep their background.
        /// </summary>
        private void setHighlightBackground(Border border)
        {
            HighlightModel h = border.DataContext as HighlightModel;
            if (h != null)
            {        
                border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(h.getSection().Colour);
            }
        }

        /// <summary>
        /// Walks up by ToString text until a PdfViewerControl is found. The walk ends with null at
        /// the root or at any parent that is not a FrameworkElement.
        /// </summary>
        private PdfViewerControl getParentUserControl()
        {
            DependencyObject parent = VisualTreeHelper.GetParent(this) as FrameworkElement;
            while (parent != null && !parent.ToString().Contains("PdfViewerControl"))
            {
                parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
            }

            if (parent != null)
            {
               return parent as PdfViewerControl;
            }

            return null;
        }

        /// <summary>
        /// Loaded handler for each highlight border, which covers containers generated after
        /// updateHighlightbackgrounds has run.
        /// </summary>
        private void setBackground(object sender, RoutedEventArgs e)
        {
            Border border = sender as Border;
            setHighlightBackground(border);
        }

        /// <summary>
        /// Fills a highlight's section combo box and preselects its current section. The Border
        /// four Parent levels up carries the highlight as DataContext, so this depends on the
        /// template's nesting.
        /// </summary>
        private void sectionComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox combobox = sender as ComboBox;

            Border border = ((FrameworkElement)((FrameworkElement)((FrameworkElement)combobox.Parent).Parent).Parent).Parent as Border;

            Binding myBinding = new Binding();

            CollectionViewSource collectionSource = new CollectionViewSource();

            // With subsections on, the list is flat: each top-level section is followed by its
            // descendants, and the section at index 1 is left out with its descendants. Otherwise
            // only top-level sections are shown, with index 1 removed by Bin_Filter.
            if (Globals.Settings.MoveHighlightsIntoSubsections && border.DataContext is HighlightModel)
            {
                ObservableCollection<SectionModel> filteredSections = new ObservableCollection<SectionModel>();
                foreach (SectionModel section in Globals.ProjectData.Sections)
                {
                    if (Globals.ProjectData.Sections.IndexOf(section) != 1)
                    {
                        filteredSections.Add(section);
                        foreach (SectionModel d in section.getDescendants(section))
                        {
                            filteredSections.Add(d);
                        }
                    }
                }
                collectionSource.Source = filteredSections;
            }
            else
            {
                collectionSource.Source = Globals.ProjectData.Sections;
                collectionSource.Filter += Bin_Filter;
            }

            myBinding.Source = collectionSource;
            combobox.SetBinding(ComboBox.ItemsSourceProperty, myBinding);

            // Setting SelectedItem here raises SelectionChanged, but userChangedSelection is still
            // false, so the highlight is not written back.
            foreach (SectionModel section in combobox.Items)
            {
                if (border.DataContext is HighlightModel && section.SectionID == (border.DataContext as HighlightModel).SectionID)
                {
                    combobox.SelectedItem = section;
                }
            }
        }

        private void ChangeSectionSelection(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            userChangedSelection = true;
        }

        /// <summary>
        /// Handled stays false so the wheel still changes the selection, which is then treated as a
        /// user change.
        /// </summary>
        private void sectionComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            userChangedSelection = true;
            e.Handled = false;
        }

        /// <summary>
        /// Clicking toggles speech for this highlight. Ready starts it. Speaking the same text
        /// pauses, and paused on the same text resumes. Any other text is stopped and restarted
        /// with the new text.
        /// </summary>
        private void tts_HighlightContent(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HighlightModel h = (sender as FrameworkElement).DataContext as HighlightModel;
            if (h == null)
            {
                return;
            }

            string text = h.Content;

            switch (Globals.TextToSpeech.SpeechSynthesizer.State)
            {
                case SynthesizerState.Ready:
                    {
                        // Text is set before Stop and Play, and updateTTSBindings runs between
                        // them so the icons reflect the stopped state before playback starts.
                        Globals.TextToSpeech.Text = text;
                        Globals.TextToSpeech.Stop();
                        //Update bindings
                        updateTTSBindings();
                        Globals.TextToSpeech.Play();

                        break;
                    }
                case SynthesizerState.Paused:
                    {
                        //Resume Speech
                        if (Globals.TextToSpeech.Text == text)
                        {
                            Globals.TextToSpeech.Resume();
                        }
                        else
                        {
                            Globals.TextToSpeech.Text = text;
                            Globals.TextToSpeech.Stop();
                            //Update bindings
                            updateTTSBindings();
                            Globals.TextToSpeech.Play();
                            // In this branch the synthesizer was paused, and Resume follows Play,
                            // unlike in the Ready branch.
                            Globals.TextToSpeech.Resume();
                        }

                        break;
                    }
                case SynthesizerState.Speaking:
                    {

                        if (Globals.TextToSpeech.Text == text)
                        {
                            Globals.TextToSpeech.Pause();
                        }
                        else
                        {
                            Globals.TextToSpeech.Text = text;
                            Globals.TextToSpeech.Stop();
                            //Update bindings
                            updateTTSBindings();
                            Globals.TextToSpeech.Play();
                        }


                        break;
                    }
            }
        }

        /// <summary>
        /// Stops whatever is playing and refreshes every item's icons straight away.
        /// </summary>
        private void tts_stop(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Globals.TextToSpeech.Stop();
            updateTTSBindings();
        }

        private void SpeechSynthesizer_StateChanged(object sender, StateChangedEventArgs e)
        {
            updateTTSBindings();
        }

        /// <summary>
        /// Goes down a fixed template path to each item's play icon frame and stop viewbox. If the
        /// template changes, a hard cast throws. The loop stops at the first container that is not
        /// generated.
        /// </summary>
        private void updateTTSBindings()
        {
            for (int i = 0; i < HighlightItemControl.Items.Count; i++)
            {
                var container = (ContentPresenter)HighlightItemControl.ItemContainerGenerator.ContainerFromIndex(i);
                if (container == null)
                {
                    break;
                }
                var panel = (StackPanel)VisualTreeHelper.GetChild(container, 0);
                var border = (Border)VisualTreeHelper.GetChild(panel, 0);
                var border_child = (StackPanel)VisualTreeHelper.GetChild(border, 0);
                var header_panel = (DockPanel)VisualTreeHelper.GetChild(border_child, 0);
                var viewbox_panel = (StackPanel)VisualTreeHelper.GetChild(header_panel, 1);
                var tts_panel = (StackPanel)VisualTreeHelper.GetChild(viewbox_panel, 1);
                var viewbox = (Viewbox)VisualTreeHelper.GetChild(tts_panel, 0);
                var container_visual = (ContainerVisual)VisualTreeHelper.GetChild(viewbox, 0);
                var frame = (Frame)VisualTreeHelper.GetChild(container_visual, 0);
                var stop_vb = (Viewbox)VisualTreeHelper.GetChild(tts_panel, 1);

                //Update TTS Bindings
                frame.GetBindingExpression(Frame.SourceProperty).UpdateTarget();
                stop_vb.GetBindingExpression(VisibilityProperty).UpdateTarget();

            }
        }

        /// <summary>
        /// Removes the section at index 1 of the top-level list. Items that are not sections give
        /// IndexOf -1 and are kept.
        /// </summary>
        private void Bin_Filter(object sender, FilterEventArgs e)
        {
            if (Globals.ProjectData.Sections.IndexOf(e.Item as SectionModel) == 1)
            {
                e.Accepted = false;
            }
            else
            {

                e.Accepted = true;
            }
        }

        /// <summary>
        /// Hides highlights that already have one or more snippets, which is how converted
        /// highlights leave the list.
        /// </summary>
        private void highlightsFilter(object sender, FilterEventArgs e)
        {
            HighlightModel h = e.Item as HighlightModel;
            if (h.AssociatedSnippetGuids.Count > 0)
            {
                e.Accepted = false;
            }
            else
            {
                e.Accepted = true;
            }
        }
        /// <summary>
        /// Removes the highlight from the PDF view model, when one is found, and from
        /// Source.Highlights, then rebuilds the list.
        /// </summary>
        private void binHighlight(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HighlightModel h = (sender as FrameworkElement).DataContext as HighlightModel;

            PdfViewerControl parent = getParentUserControl();
            if (parent != null) parent.pdfViewModel.removeHighlight(h, true, true);

            Source.Highlights.Remove(h);

            updateSource();
        }

        /// <summary>
        /// Makes a snippet in the highlight's section and records its ID on the highlight.
        /// highlightsFilter then hides the highlight once updateSource rebuilds the list. For pages
        /// 7 to 5, SourcePage is "5".
        /// </summary>
        private void highlightToSnippet(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HighlightModel h = (sender as FrameworkElement).DataContext as HighlightModel;

            if (h != null)
            {
                SnippetModel newSnippet = new SnippetModel
                {
                    IsCustom = false,
                    Content = h.Content,
                    SourcePage = Math.Min(h.StartPage, h.EndPage).ToString(),
                    SourceID = Source.ID,
                    HasBeenReworded = false,
                    HighlightID = h.HightlightID,
                };
                newSnippet.updateMetaDataComplete();

                h.getSection().Snippets.Add(newSnippet);

                h.AssociatedSnippetGuids.Add(newSnippet.SnippetID);
                updateSource();
            }
        }

        /// <summary>
        /// Acts only on user-made changes. It stores the chosen section's ID, sends the highlight
        /// to the PDF view model, and recolours the border found four Parent levels up.
        /// </summary>
        private void sectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (userChangedSelection)
            {
                try
                {
                    ComboBox combobox = sender as ComboBox;
                    if (combobox == null)
                    {
                        return;
                    }

                    HighlightModel h = combobox.DataContext as HighlightModel;
                    if (h == null)
                    {
                        return;
                    }

                    h.SectionID = (combobox.SelectedItem as SectionModel).SectionID;

                    PdfViewerControl parent = getParentUserControl();
                    if (parent != null) parent.pdfViewModel.updateHighlight(h);

                    Border border = ((FrameworkElement)((FrameworkElement)((FrameworkElement)combobox.Parent).Parent).Parent).Parent as Border;
                    setHighlightBackground(border);

                    userChangedSelection = false;
                }
                catch (NullReferenceException exception)
                {
                    userChangedSelection = false;
                    ErrorHandler.LogError(exception);
                }
            }
        }

        /// <summary>
        /// A double-click scrolls the PDF viewer to the highlight's first page minus one, then to
        /// its character position. For example, pages 4 to 3 scroll to 2.
        /// </summary>
        private void highlightMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            HighlightModel h = (sender as FrameworkElement).DataContext as HighlightModel;

            if (h != null && e.ClickCount == 2)
            {
                PdfViewerControl pdfViewer = getParentUserControl();
                int startPage = Math.Min(h.StartPage, h.EndPage);
                pdfViewer.PdfViewer.ScrollToPage(startPage - 1);
                pdfViewer.PdfViewer.ScrollToChar(h.PosCharOnPage);
            }
        }

        /// <summary>
        /// Converts every highlight that has no snippet yet, then rebuilds once at the end instead
        /// of once per highlight.
        /// </summary>
        private void allToSnippetsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Source != null)
            {
                foreach (HighlightModel h in Source.Highlights)
                {
                    if (h != null && h.AssociatedSnippetGuids.Count == 0)
                    {
                        SnippetModel newSnippet = new SnippetModel
                        {
                            IsCustom = false,
                            Content = h.Content,
                            SourcePage = Math.Min(h.StartPage, h.EndPage).ToString(),
                            SourceID = Source.ID,
                            HasBeenReworded = false,
                            HighlightID = h.HightlightID,
                        };
                        newSnippet.updateMetaDataComplete();

                        h.getSection().Snippets.Add(newSnippet);

                        h.AssociatedSnippetGuids.Add(newSnippet.SnippetID);
                    }
                }
                updateSource();
            }
        }

        /// <summary>
        /// Maps the checked radio button's name to selectedFilter. The list is rebuilt only after
        /// the items control has loaded.
        /// </summary>
        private void SortBy_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            switch ((sender as FrameworkElement).Name)
            {
                case "SourceRadioBtn":
                {
                    selectedFilter = "Source";
                    break;
                }
                case "EssayRadioBtn":
                {
                    selectedFilter = "Essay";
                    break;
                }
                case "AddedRadioBtn":
                {
                    selectedFilter = "Added";
                    break;
                }
            }

            if (itemControlLoaded)
            {
                updateSource();
            }

        }

        /// <summary>
        /// Walks up from an option element to the first ancestor whose ToString contains
        /// "ComboBox". If that is a ComboBoxItem, a mouse-up on it marks the next selection change
        /// as user-made.
        /// </summary>
        private void ComboBoxOption_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = (sender as FrameworkElement);
            while (parent != null && !parent.ToString().Contains("ComboBox"))
            {
                parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
            }

            if (parent != null)
            {
                ComboBoxItem item = parent as ComboBoxItem;

                if (item != null)
                {
                    item.PreviewMouseUp += ChangeSectionSelection;
                }
            }
        }

        /// <summary>
        /// Keeps tooltips open for 120000 ms, which is two minutes.
        /// </summary>
        private void ToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000);
        }

        /// <summary>
        /// Same removal as binHighlight, reached from the context menu.
        /// </summary>
        private void Delete_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            HighlightModel h = (sender as FrameworkElement).DataContext as HighlightModel;

            PdfViewerControl parent = getParentUserControl();
            if (parent != null) parent.pdfViewModel.removeHighlight(h, true, true);

            Source.Highlights.Remove(h);

            updateSource();
        }
    }
}
