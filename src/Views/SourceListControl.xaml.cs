/*
 * Shows the project's sources as a clickable, sortable list and opens the chosen one in the PDF
 * viewer. A click handler records the clicked source in the `Globals` state, loads its file into
 * the viewer, and points the keywords and highlights panels at it. The sort radio buttons store
 * their name in `selectedFilter`. `updateSourceList` then re-sorts `Globals.ProjectData.Sources`
 * into a new collection and rebinds the items control through a filtered view that hides custom
 * sources. Highlighting is done by walking each item's visual tree to its `sourceBorder` and
 * changing the border's brush, thickness and padding. Deleting a source also strips its snippets
 * from sections, child sections and tasks, then removes its file.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WritingHelper.Views.SourceCreation;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for SourceListControl.xaml
    /// </summary>
    public partial class SourceListControl : UserControl
    {
        /// <summary>
        /// The source last picked by a single click in this list, used to skip reloading on repeat
        /// clicks and to find which border to highlight after the list is rebuilt.
        /// </summary>
        public SourceModel selectedSource;
        /// <summary>
        /// Stays false until the items control has loaded, so that radio-button Checked events
        /// raised during setup only store the filter and do not rebuild the list early.
        /// </summary>
        bool itemControlLoaded = false;
        /// <summary>
        /// Registered without metadata, so the value starts as false until the scroll viewer
        /// reports a visible vertical bar.
        /// </summary>
        public static readonly DependencyProperty scrollBarVisible =
             DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(SourceListControl));

        /// <summary>
        /// Exposes whether the list's vertical scrollbar is currently shown, so bindings can react
        /// to it.
        /// </summary>
        public bool ScrollBarVisible
        {
            get { return (bool)GetValue(scrollBarVisible); }
            set { SetValue(scrollBarVisible, value); }
        }

        //Use this property to update the scrollbar properties
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes to changes of the computed vertical scrollbar visibility, which has no
            // changed event of its own.
            DependencyPropertyDescriptor.FromProperty(
                ScrollViewer.ComputedVerticalScrollBarVisibilityProperty,
                typeof(ScrollViewer))
                .AddValueChanged(scrollViewer,
                    VerticalScrollBarIsChanged);
        }

        /// <summary>
        /// Mirrors the scroll viewer's computed vertical scrollbar state into ScrollBarVisible.
        /// </summary>
        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            // Only Visible counts as shown; Hidden and Collapsed both map to false.
            if (scrollViewer.ComputedVerticalScrollBarVisibility
                == Visibility.Visible)
            {
               //bool is the value of scrollbar visible
                ScrollBarVisible = true;
            }
            else
            {
                ScrollBarVisible = false;
            }
        }

        //Instantiate the view model
        internal SourceBrowserViewModel sourceBrowserVM = new SourceBrowserViewModel();
        /// <summary>
        /// Holds the Name of the checked sort radio button; the default sorts by AccessDate. The
        /// switch statements below match on these exact names.
        /// </summary>
        private string selectedFilter = "AddedRadioBtn";
        
        
        public SourceListControl()
        {
            // The DataContext is set before InitializeComponent, so XAML bindings resolve against
            // the view model from the start.
            DataContext = sourceBrowserVM;
            InitializeComponent();

        }

        /// <summary>
        /// Handles clicks on a source border. A double click arrives after its first click has
        /// already raised ClickCount 1. That first click loads the source and makes it current, so
        /// the second click with ClickCount 2 matches Globals.CurrentSource and opens the metadata
        /// dialog.
        /// </summary>
        private void source_Clicked(object sender, MouseButtonEventArgs e)
        {
            //If that source has been selected before
            if (e.ClickCount == 2)
            {
                // The dialog only opens for the source that is already current, so double-clicking
                // a different source does nothing on the second click.
                if (Globals.CurrentSource == (sender as Border).DataContext as SourceModel)
                {
                    MetaDataWindow metaDataWindow = new MetaDataWindow(Globals.CurrentSource);
                    metaDataWindow.Owner = Globals.MainWindow;
                    metaDataWindow.ShowDialog();
                }

                return;
            }
            else
            {
                // Clicking the source that is already selected again does not reload the PDF.
                if (e.ClickCount == 1 && selectedSource != (sender as Border).DataContext as SourceModel)
                {
                    // Loads the source first, then clears every border before highlighting this
                    // one, so only one item is marked at a time.
                    OpenSavedSource((sender as FrameworkElement).DataContext as SourceModel);
                    removeAllHighlighting();
                    highlightSource(sender as Border, false);
                    selectedSource = (sender as Border).DataContext as SourceModel;
                }

            }


        }

        /// <summary>
        /// Clicks on a text box inside an item are routed here and passed on as if the enclosing
        /// border had been clicked.
        /// </summary>
        private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the text box until it reaches the first Border, which
            // is taken to be the source item's border.
            FrameworkElement SourceDataContext = sender as FrameworkElement;
            //Captures the parent control that contains the source border for the textbox
            while (SourceDataContext != null && !(SourceDataContext is Border))
            {
                SourceDataContext = VisualTreeHelper.GetParent(SourceDataContext) as FrameworkElement;
            }

            // If no Border ancestor exists, the click is ignored.
            if (SourceDataContext != null)
            {
                source_Clicked(SourceDataContext, e);
            }
        }
        /// <summary>
        /// Makes the given source current, opens its file in the viewer, and refreshes the
        /// metadata, keywords and highlights panels for it. A null source leaves everything
        /// unchanged.
        /// </summary>
        private void OpenSavedSource(SourceModel source)
        {
            if (source != null)
            {
                // CurrentSource is set before the viewer and panels are updated, because
                // updateMetaDataSource and the panels read it from Globals.
                Globals.CurrentSource = source;
                // This expects the main window's current content to be a PdfViewerControl, because
                // the casts below assume it.
                Globals.PdfViewerVM.OpenFile(source.SourceLocation, false, true);
                Globals.CurrentSourcePath = source.SourceLocation;

                updateMetaDataSource();

                //Load or update keywords for this source
                (Globals.MainWindow.currentContent as PdfViewerControl).keywordsControl.Keywords.Clear();
                (Globals.MainWindow.currentContent as PdfViewerControl).keywordsControl.Source = Globals.CurrentSource;
                (Globals.MainWindow.currentContent as PdfViewerControl).keywordsControl.updateSource();

                //Reset Pdf Highlights Control
                (Globals.MainWindow.currentContent as PdfViewerControl).highlightsControl.Source = Globals.CurrentSource;
                (Globals.MainWindow.currentContent as PdfViewerControl).highlightsControl.CheckSourceHighlightColours();
            }

         

        }
        private string escapetitle(string input)
        {
            string result = input.Trim();
            if (input.Length >= 50)
            {
                result = input.Substring(0, 49).Trim();
            }
            result = result + " - " + Guid.NewGuid().ToString();

            var problemCharacterSet = new[] { "*", ".", "\"", "/", "\\", "[", "]", ":", ";", "|", ",", "<", ">", "?" };
            foreach (string problemChar in problemCharacterSet)
            {
                result = result.Replace(problemChar, "");
            }

            return result.Trim();

        }

        /// <summary>
        /// Switches a border between the selected and unselected looks. Selected has a 3-pixel
        /// border and 3 padding on every side, so content sits 6 pixels in. Unselected has only a
        /// 2-pixel bottom line and 6 padding, keeping the same 6-pixel inset on the left, right and
        /// top. A null border is ignored.
        /// </summary>
        private void highlightSource(Border border, bool remove)
        {
            if (border != null)
            {
                if (!remove)
                {
                    border.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#666666");
                    border.BorderThickness = new Thickness(3);
                    border.Padding = new Thickness(3);
                }
                else
                {
                    border.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#d0d0d0");
                    border.BorderThickness = new Thickness(0, 0, 0, 2);
                    border.Padding = new Thickness(6);

                }
            }
        }

        /// <summary>
        /// Resets every realised item to the unselected look. Items without a generated container,
        /// or whose container has no children, are skipped.
        /// </summary>
        private void removeAllHighlighting()
        {
            foreach (var item in SourceItemControl.Items)
            {
                if (item != null)
                {
                    //Retrieve each container on the items control
                    FrameworkElement container = SourceItemControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                    // ContainerFromItem returns null for items whose container has not been
                    // generated yet.
                    if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                    {
                        //Retrieve the container that contains the source border element
                        FrameworkElement sourceContainer = (FrameworkElement)VisualTreeHelper.GetChild(container, 0);

                        //Find the source border element inside the container
                        while (sourceContainer != null && VisualTreeHelper.GetChildrenCount(sourceContainer) > 0 && !sourceContainer.Name.Contains("sourceBorder"))
                        {
                            // Descends only through first children until it reaches an element
                            // whose Name contains sourceBorder, or a leaf. If the leaf is not a
                            // Border, the as-cast yields null and highlightSource ignores it.
                            sourceContainer = (FrameworkElement)VisualTreeHelper.GetChild(sourceContainer, 0);
                        }
                        //Reset the highlighting of the source border
                        if (sourceContainer != null)
                        {
                            highlightSource(sourceContainer as Border, true);
                        }


                    }


                }
            }
        }
        /// <summary>
        /// Asks for confirmation, then deletes the clicked source, its snippets, its open view and
        /// its file.
        /// </summary>
        private void DeleteSource(object sender, MouseButtonEventArgs e)
        {
            // This local shadows the selectedSource field; it is the item whose delete control was
            // clicked, not necessarily the highlighted one.
            SourceModel selectedSource = (sender as FrameworkElement).DataContext as SourceModel;
            if (selectedSource != null)
            {
                MessageBoxResult response = System.Windows.MessageBox.Show(Globals.MainWindow, "Deleting this source will also delete all associated snippets.  Do you want to continue?", "Delete Source?", MessageBoxButton.YesNo);

                if (response == MessageBoxResult.Yes)
                {
                    // Any exception in the steps below only shows a message; work finished before
                    // the failure is not rolled back.
                    try
                    {
                        var sources = sourceBrowserVM.Sources;
                        Guid selectedSourceGuid = selectedSource.ID;

                        //Delete all snippets that correspond to the removed source
                        //Sections
                        foreach (SectionModel section in Globals.ProjectData.Sections)
                        {
                            // Matches are gathered first and removed afterwards, so no collection
                            // is changed while it is being enumerated.
                            List<SnippetModel> snippetsToBeDeleted = new List<SnippetModel>();
                            foreach (SnippetModel snippet in section.Snippets)
                            {
                                if (snippet.SourceID == selectedSourceGuid)
                                {
                                    snippetsToBeDeleted.Add(snippet);
                                }

                            }
                            foreach (SnippetModel snippet in snippetsToBeDeleted)
                            {
                                section.Snippets.Remove(snippet);
                            }

                            // The list is renewed after each group of removals so that the next
                            // group does not try to remove the same snippets again.
                            snippetsToBeDeleted = new List<SnippetModel>();

                            //Tasks
                            foreach (TaskModel task in section.Tasks)
                            {
                                foreach (SnippetModel snippet in task.Snippets)
                                {
                                    if (snippet.SourceID == selectedSourceGuid)
                                    {
                                        snippetsToBeDeleted.Add(snippet);
                                    }

                                }
                                foreach (SnippetModel snippet in snippetsToBeDeleted)
                                {
                                    task.Snippets.Remove(snippet);
                                }

                                snippetsToBeDeleted = new List<SnippetModel>();

                            }


                            //Child Sections
                            foreach (SectionModel childSection in section.ChildSections)
                            {
                                snippetsToBeDeleted = new List<SnippetModel>();

                                //Snippets
                                foreach (SnippetModel snippet in childSection.Snippets)
                                {
                                    if (snippet.SourceID == selectedSourceGuid)
                                    {
                                        snippetsToBeDeleted.Add(snippet);
                                    }

                                }
                                foreach (SnippetModel snippet in snippetsToBeDeleted)
                                {
                                    childSection.Snippets.Remove(snippet);
                                }

                                snippetsToBeDeleted = new List<SnippetModel>();

                                //Tasks
                                foreach (TaskModel task in childSection.Tasks)
                                {
                                    foreach (SnippetModel snippet in task.Snippets)
                                    {
                                        if (snippet.SourceID == selectedSourceGuid)
                                        {
                                            snippetsToBeDeleted.Add(snippet);
                                        }

                                    }
                                    foreach (SnippetModel snippet in snippetsToBeDeleted)
                                    {
                                        task.Snippets.Remove(snippet);
                                    }


                                    snippetsToBeDeleted = new List<SnippetModel>();

                                }

                            }


                        }


                        //Close the displayed source if its the one that was just deleted
                        if (Globals.CurrentSource != null && selectedSourceGuid == Globals.CurrentSource.ID)
                        {
                            if (Globals.CurrentSource != null && Globals.CurrentSourcePath != null && Globals.CurrentSourcePath != "")
                            {
                                Globals.PdfViewerVM.CloseFile(null);
                            }

                            Globals.CurrentSource = null;
                            Globals.CurrentSourcePath = null;
                        }


                        //Delete the source
                        sources.Remove(selectedSource);
                        // Assigns the same collection back to the view model's Sources property.
                        sourceBrowserVM.Sources = sources;

                        //Delete the pdf for this source
                        if (selectedSource.SourceLocation != null && selectedSource.SourceLocation != "")
                        {
                            File.Delete(selectedSource.SourceLocation);
                        }
                    }
                    catch
                    {
                        System.Windows.MessageBox.Show("Something went wrong while deleting the source.  If the source did not delete correctly, please try again.");
                    }

                }
            }
        }
        /// <summary>
        /// Finds the PdfViewerControl among this control's ancestors and passes it the current
        /// source for its metadata display.
        /// </summary>
        private void updateMetaDataSource()
        {
            // The search starts at the logical parent and then moves up visual parents, matching
            // on the type name given by ToString.
            FrameworkElement SourceDataContext = this.Parent as FrameworkElement;
            //Captures the pdfviewercontrol
            while (SourceDataContext != null && !SourceDataContext.ToString().Contains("PdfViewerControl"))
            {
                SourceDataContext = VisualTreeHelper.GetParent(SourceDataContext) as FrameworkElement;
            }

            if (SourceDataContext != null)
            {
                (SourceDataContext as PdfViewerControl).updateMetadataSource(Globals.CurrentSource);

            }
        }

        /// <summary>
        /// Re-sorts the sources and rebinds the list. sortSources replaces
        /// Globals.ProjectData.Sources with a new collection, so the binding has to be rebuilt to
        /// point at it.
        /// </summary>
        public void updateSourceList()
        {
            //This method is used to update the source list
            sortSources();

            //Bind the backend sources to the display
            Binding myBinding = new Binding();
            // The view source wraps the sorted collection so the filter can hide custom sources
            // without removing them from the project data.
            CollectionViewSource uFactionList = new CollectionViewSource();
            uFactionList.Source = Globals.ProjectData.Sources;
            uFactionList.Filter += new FilterEventHandler(CustomSource_Filter);
            myBinding.Source = uFactionList;
            SourceItemControl.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);

            //Highlight the new source if needed
            highlightSelectedSource();
        }

        /// <summary>
        /// Accepts every source except those of type Custom.
        /// </summary>
        private void CustomSource_Filter(object sender, FilterEventArgs e)
        {
            //Hide custom sources from the list
            if ((e.Item as SourceModel).Type == SourceType.Custom)
            {
                e.Accepted = false;
            }
            else e.Accepted = true;
        }

        /// <summary>
        /// Checks the radio button matching selectedFilter before setting itemControlLoaded. Any
        /// Checked event this raises therefore only stores the filter, and the list is then built
        /// once by updateSourceList.
        /// </summary>
        private void SourceItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            //This method is used to load the control and highlight the correct source if need be
            updateRadioButtons();
            itemControlLoaded = true;
            updateSourceList();
        }

        /// <summary>
        /// Checks exactly one of the four sort buttons according to selectedFilter. Any other value
        /// leaves the buttons unchanged.
        /// </summary>
        public void updateRadioButtons()
        {
            switch (selectedFilter)
            {
                case "AuthorRadioBtn":
                    AuthorRadioBtn.IsChecked = true;
                    TitleRadioBtn.IsChecked = false;
                    YearRadioBtn.IsChecked = false;
                    AddedRadioBtn.IsChecked = false;
                    break;

                case "TitleRadioBtn":
                    AuthorRadioBtn.IsChecked = false;
                    TitleRadioBtn.IsChecked = true;
                    YearRadioBtn.IsChecked = false;
                    AddedRadioBtn.IsChecked = false;
                    break;

                case "YearRadioBtn":
                    AuthorRadioBtn.IsChecked = false;
                    TitleRadioBtn.IsChecked = false;
                    YearRadioBtn.IsChecked = true;
                    AddedRadioBtn.IsChecked = false;
                    break;

                case "AddedRadioBtn":
                    AuthorRadioBtn.IsChecked = false;
                    TitleRadioBtn.IsChecked = false;
                    YearRadioBtn.IsChecked = false;
                    AddedRadioBtn.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Asks each source to refresh its metadata-complete state as its item is loaded into the
        /// list.
        /// </summary>
        private void source_Loaded(object sender, RoutedEventArgs e)
        {

            SourceModel selectedSource = (sender as FrameworkElement).DataContext as SourceModel;
            if (selectedSource != null)
            {
                selectedSource.updateMetaDataComplete();
            }
        }

        /// <summary>
        /// Clears all highlighting and then marks the border whose data is selectedSource, stopping
        /// at the first match. With no selection, all items are left unhighlighted.
        /// </summary>
        public void highlightSelectedSource()
        {
            //Update the layout before searching the item containers
            this.UpdateLayout();
            removeAllHighlighting();
            if (selectedSource != null)
            {
                foreach (var item in SourceItemControl.Items)
                {
                    if (item != null)
                    {
                        //Retrieve each container on the items control
                        FrameworkElement container = SourceItemControl.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                        if (container != null && VisualTreeHelper.GetChildrenCount(container) > 0)
                        {
                            //Retrieve the container that contains the source border element
                            FrameworkElement sourceContainer = (FrameworkElement)VisualTreeHelper.GetChild(container, 0);

                            //Find the source border element inside the container
                            while (sourceContainer != null && VisualTreeHelper.GetChildrenCount(sourceContainer) > 0 && !sourceContainer.Name.Contains("sourceBorder"))
                            {
                                sourceContainer = (FrameworkElement)VisualTreeHelper.GetChild(sourceContainer, 0);
                            }
                            //Highlight the border with the selected source
                            if (sourceContainer != null && (sourceContainer as Border).DataContext as SourceModel == selectedSource)
                            {
                                highlightSource(sourceContainer as Border, false);
                                return;
                            }


                        }


                    }
                }
            }



        }

        /// <summary>
        /// Each sort radio button shares this handler; its Name becomes the new filter, for example
        /// TitleRadioBtn sorts by Title.
        /// </summary>
        private void SortBy_Checked(object sender, RoutedEventArgs e)
        {
            //Store the selected sort option
            selectedFilter = (sender as FrameworkElement).Name;
            if (itemControlLoaded)
            {
                updateSourceList();
            }

        }

        /// <summary>
        /// Builds a sorted copy of the project's sources using the current filter and stores it
        /// back as a new ObservableCollection. OrderBy is stable, so sources with equal keys keep
        /// their existing relative order.
        /// </summary>
        private void sortSources()
        {
            //This method takes the user selection and sorts the source accordingly
            List<SourceModel> sourceList = new List<SourceModel>();
            ObservableCollection<SourceModel> sortedCollection = new ObservableCollection<SourceModel>();
            foreach (SourceModel source in Globals.ProjectData.Sources)
            {
                sourceList.Add(source);
            }
            switch (selectedFilter)
            {
                case "AuthorRadioBtn":
                    sourceList = new List<SourceModel>();
                    foreach (SourceModel source in Globals.ProjectData.Sources)
                    {
                        // Sources without authors get a temporary empty author so Authors[0] can
                        // be read as a sort key. An empty string orders before any name, so for
                        // example authors "Smith", none and "Adams" sort as none, Adams, Smith.
                        if (source.Authors.Count == 0)
                        {
                            source.Authors.Add("");
                        }
                        sourceList.Add(source);
                    }
                    sourceList = sourceList.OrderBy(s => s.Authors[0]).ToList();
                    // The placeholder is removed again afterwards, but only where it is the single
                    // author, so real author lists are left as they were.
                    foreach (SourceModel source in sourceList)
                    {
                        if (source.Authors.Count == 1 && source.Authors[0] == "")
                        {
                            source.Authors.RemoveAt(0);
                        }
                    }

                    break;

                case "TitleRadioBtn":
                    sourceList = sourceList.OrderBy(s => s.Title).ToList(); ;
                    break;

                case "YearRadioBtn":
                    sourceList = sourceList.OrderBy(s => s.PublishDate).ToList();
                    break;

                // A filter name with no matching case leaves the sources in their current order.
                case "AddedRadioBtn":
                    sourceList = sourceList.OrderBy(s => s.AccessDate).ToList();
                    break;
            }

            //Update the collection
            foreach (SourceModel source in sourceList)
            {
                sortedCollection.Add(source);
            }
            // Replacing the collection means any existing binding still points at the old one
            // until updateSourceList rebinds it.
            Globals.ProjectData.Sources = sortedCollection;
        }
        /// <summary>
        /// ShowDuration is in milliseconds, so tooltips stay open for two minutes.
        /// </summary>
        private void ToolTip_Loaded(object sender, RoutedEventArgs e)
        {
            ToolTipService.SetShowDuration(sender as FrameworkElement, 120000);
        }

        /// <summary>
        /// Like the double click, the metadata dialog opens only when the icon belongs to the
        /// source that is already current.
        /// </summary>
        private void metaDataCompleteIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Globals.CurrentSource == (sender as FrameworkElement).DataContext as SourceModel)
            {
                MetaDataWindow metaDataWindow = new MetaDataWindow(Globals.CurrentSource);
                metaDataWindow.Owner = Globals.MainWindow;
                metaDataWindow.ShowDialog();
            }
        }
    }


}
