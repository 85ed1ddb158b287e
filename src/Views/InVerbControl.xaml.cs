/*
 * Shows a strip of verb tabs, the dictionary definitions of the selected verb, and clickable
 * related words that open new tabs. The tabs hold instructional verbs followed by verbs the user
 * added. Every click handler changes the shared state (InstructionalVerbs, UserAddedVerbs,
 * selectedVerb, selectedVerbDefinitions) and then calls updateVerbList. That method rebinds both
 * item lists and writes the selected verb into the heading. Rebinding regenerates the templated
 * tabs, so their Loaded handlers run again and reapply selection styling and close-button
 * visibility.
 */
using WritingHelper.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for InVerbControl.xaml
    /// </summary>
    public partial class InVerbControl : UserControl
    {

        /// <summary>
        /// Mirrors whether the definitions scroll viewer currently shows its vertical scrollbar,
        /// exposing it as a bindable property of the control.
        /// </summary>
        public static readonly DependencyProperty definitionScrollBarVisible = DependencyProperty.Register("DefinitionScrollBarVisible", typeof(Boolean), typeof(InVerbControl));

        public Boolean DefinitionScrollBarVisible
        {
            get { return (Boolean)this.GetValue(definitionScrollBarVisible); }
            set { SetValue(definitionScrollBarVisible, value); }
        }

        private void definitionScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // ComputedVerticalScrollBarVisibility raises no change event of its own, so a
            // value-changed callback is attached through its property descriptor.
            DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer)).AddValueChanged(definitionScrollViewer, DefinitionScrollBarIsChanged);
        }

        private void DefinitionScrollBarIsChanged(object sender, EventArgs e)
        {
            // Both Hidden and Collapsed count as not visible.
            if (definitionScrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                DefinitionScrollBarVisible = true;
            }
            else
            {
                DefinitionScrollBarVisible = false;
            }
        }

        /// <summary>
        /// Empty by default. A call to updateVerbList(true) then replaces it with every distinct
        /// word in the verb dictionary.
        /// </summary>
        public List<Word> InstructionalVerbs = new List<Word>();
        /// <summary>
        /// Filled by clicking related words. Entries whose text matches an instructional verb are
        /// dropped on the next updateVerbList call.
        /// </summary>
        public List<Word> UserAddedVerbs = new List<Word>() ;

        public InVerbControl()
        {
            InitializeComponent();
        }

        public InVerbControl(List<Word> InstructionalVerbList)
        {
            InitializeComponent();
            // If the supplied list is empty, updateVerbList(true) still replaces it with the full
            // dictionary.
            InstructionalVerbs = InstructionalVerbList;
        }

        public Word selectedVerb { get; set; }
        /// <summary>
        /// Every dictionary entry whose WordText equals the selected verb's. It is null when there
        /// are none or when nothing is selected.
        /// </summary>
        public List<Word> selectedVerbDefinitions { get; set; }

        public void updateVerbList(Boolean checkForNoVerbs)
        {
            // Keeps the first dictionary entry of each spelling. For example, entries "analyse",
            // "analyse", "compare" give two tabs, and the first "analyse" entry is kept.
            if (checkForNoVerbs == true && InstructionalVerbs.Count == 0) // If no instructional verbs are passed in then use all of the instructional verbs.
            {
                List<Word> uniqueWordList = new List<Word>();
                foreach (Word word in Globals.VerbDictionary.Dictionary)
                {
                    bool addWordToList = true;
                    foreach (Word existingWord in uniqueWordList)
                    {
                        if (existingWord.WordText == word.WordText)
                        {
                            addWordToList = false;
                            break;
                        }
                    }

                    if (addWordToList)
                    {
                        uniqueWordList.Add(word);
                    }
                }

                InstructionalVerbs = uniqueWordList;
            }

            // As the user adds more verbs, remove those that are already instructional verbs from the user added list.
            for (int i = 0; i < UserAddedVerbs.Count; i++)
            {
                foreach (Word instructionalWord in InstructionalVerbs)
                {
                    // After a removal, i is decremented. At i = 0 it becomes -1 while the inner
                    // loop keeps running, and the guard stops UserAddedVerbs[-1] from being read.
                    // For example, with the user list ["define"] and "define" instructional, the
                    // entry is removed, i becomes -1, then 0, and the outer loop ends.
                    if (i > -1 && instructionalWord.WordText == UserAddedVerbs[i].WordText)
                    {
                        UserAddedVerbs.RemoveAt(i);
                        i--;
                    }
                }
            }

            // Create a binding where the items to populate it are the combination of the set instructional words and user added words.
            Binding verbItemsControlBinding = new Binding();
            // A fresh source is bound on every call. Replacing ItemsSource makes the tab templates
            // regenerate, so VerbTab_Loaded and tabCloseButton_Loaded see the current selection.
            verbItemsControlBinding.Mode = BindingMode.OneWay;
            CollectionViewSource verbItemsControlSource = new CollectionViewSource();
            // Union yields the instructional verbs first, then the user-added ones, and skips any
            // item equal to one already yielded. This gives the tab order.
            verbItemsControlSource.Source = (InstructionalVerbs.Union(UserAddedVerbs));
            verbItemsControlBinding.Source = verbItemsControlSource;
            verbItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, verbItemsControlBinding);

            // Only fills an empty selection, and always with the first instructional verb.
            if (selectedVerb == null && InstructionalVerbs.Count > 0)
            {
                selectedVerb = InstructionalVerbs[0];
                selectedVerbDefinitions = getAllDefinitions(selectedVerb);
            }

            // Create a binding where the items to populate it are all of the definitions of the selected verb.
            Binding VerbDefinitionsItemsControlBinding = new Binding();
            VerbDefinitionsItemsControlBinding.Mode = BindingMode.OneWay;
            CollectionViewSource VerbDefinitionsItemsControlSource = new CollectionViewSource();
            // This may be null when the selected verb has no dictionary entries, which leaves the
            // definitions list empty.
            VerbDefinitionsItemsControlSource.Source = selectedVerbDefinitions;
            VerbDefinitionsItemsControlBinding.Source = VerbDefinitionsItemsControlSource;
            VerbDefinitionsItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, VerbDefinitionsItemsControlBinding);

            // The heading text lives in the first Run of the first Paragraph. If the document
            // lacks that shape, the heading is left unchanged.
            var selectedVerbParagraph = SelectedVerbHeading.Document.Blocks.FirstBlock as Paragraph;
            if (selectedVerbParagraph != null)
            {
                var selectedVerbRun = selectedVerbParagraph.Inlines.FirstInline as Run;
                if (selectedVerbRun != null)
                {
                    if (selectedVerb != null)
                    {
                        selectedVerbRun.Text = selectedVerb.WordText;
                    }
                    else
                    {
                        selectedVerbRun.Text = "";
                    }
                }
            }
        }
        private void verbItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Both this handler and VerbDefinitionsItemsControl_Loaded call the full refresh, so
            // whichever control loads second rebinds everything again.
            updateVerbList(true);
        }

        private void VerbDefinitionsItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateVerbList(true);
        }

        private void relatedItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each related-words list is templated inside a definition, so its DataContext is the
            // Word whose RelatedWords it shows.
            Word word = (sender as ItemsControl).DataContext as Word;

            if(word == null)
            {
                return;
            }

            // A related Word will populate each of the related word blocks with the related words.
            Binding VerbItemsControlBinding = new Binding();
            VerbItemsControlBinding.Mode = BindingMode.OneWay;
            CollectionViewSource VerbItemsControlSource = new CollectionViewSource();
            VerbItemsControlSource.Source = word.RelatedWords;
            VerbItemsControlBinding.Source = VerbItemsControlSource;
            (sender as ItemsControl).SetBinding(ItemsControl.ItemsSourceProperty, VerbItemsControlBinding);
        }

        private void VerbTab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking on the tabs will change which verb is selected to the verb that corresponds with the tab.
            Word word = (sender as Border).DataContext as Word;
            // A null DataContext leaves selectedVerb null. getAllDefinitions then returns null,
            // and updateVerbList falls back to the first instructional verb.
            selectedVerb = word;
            selectedVerbDefinitions = getAllDefinitions(selectedVerb);
            updateVerbList(true);
        }

        private void VerbTab_Loaded(object sender, RoutedEventArgs e)
        {
            Word word = (sender as Border).DataContext as Word;

            if (word == null)
            {
                return;
            }

            // The tab with the currently selected verb has specific formatting.
            if (word.WordText == selectedVerb.WordText)
            {
                (sender as Border).Opacity = 1;
                (sender as Border).Margin = new Thickness(1, 1, 1, 0);
            }
            else
            {
                (sender as Border).Opacity = 0.5;
                (sender as Border).Margin = new Thickness(1);
            }
        }

        /// <summary>
        /// Scans the whole dictionary on each call. It returns null, not an empty list, when the
        /// word is null or has no entries.
        /// </summary>
        public List<Word> getAllDefinitions(Word word)
        {
            if(word == null)
            {
                return null;
            }
            // Simple function used to find all the definitions of a given word.
            List<Word> definitions = new List<Word>();
            foreach (Word dictionaryWord in Globals.VerbDictionary.Dictionary)
            {
                if (dictionaryWord.WordText == word.WordText)
                {
                    definitions.Add(dictionaryWord);
                }
            }

            if (definitions.Count == 0)
            {
                return null;
            }
            return definitions;
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Change the source textblocks colour when a user mouses over them to indicate interactiveness.
            (sender as TextBlock).Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("Red"));
        }

        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // Change the colour back again when the mouse leaves.
            (sender as TextBlock).Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#88a7db"));
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Allow users to toggle the visibility of the source block.
            TextBlock toggleTextBlock = sender as TextBlock;
            // The toggle TextBlock is assumed to sit in a StackPanel whose third child (index 2)
            // is the source RichTextBox. Reordering that template breaks this lookup.
            var sourceRichTextBox = VisualTreeHelper.GetChild(toggleTextBlock.Parent as StackPanel, 2) as RichTextBox;
            if (sourceRichTextBox.Visibility == Visibility.Collapsed)
            {
                toggleTextBlock.Text = "Hide Source.";
                sourceRichTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                toggleTextBlock.Text = "Show Source.";
                sourceRichTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            Word word = (sender as RichTextBox).DataContext as Word;

            if (word != null)
            {
                // Builds "Source (link, retrieved Month Year)". When Hyperlink is empty, the link
                // and its comma are left out, for example "S (retrieved ...)".
                string source = word.Source + " (";
                if (word.Hyperlink != "")
                {
                    source = source + word.Hyperlink + ", ";
                }
                // "MMMM yyyy" writes the full month name and a four-digit year in the current
                // culture.
                source = source + "retrieved " + word.LinkAccessDate.ToString("MMMM yyyy") + ")";

                var sourceTextParagraph = (sender as RichTextBox).Document.Blocks.FirstBlock as Paragraph;
                if (sourceTextParagraph != null)
                {
                    var sourceTextRun = sourceTextParagraph.Inlines.FirstInline as Run;
                    if (sourceTextRun != null)
                    {
                        sourceTextRun.Text = source;
                    }
                }
            }
        }

        private void CommaTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement parentTextBlock = sender as FrameworkElement;

            // Walks up the visual tree to the related-words list, whose DataContext owns the
            // RelatedWords being separated by commas.
            while (parentTextBlock != null && !parentTextBlock.Name.Contains("relatedItemsControl"))
            {
                parentTextBlock = VisualTreeHelper.GetParent(parentTextBlock) as FrameworkElement;
            }

            if (parentTextBlock != null)
            {
                Word word = parentTextBlock.DataContext as Word;

                if (word != null)
                {
                    // Hides the comma after the last related word. The test compares text, so any
                    // earlier item with the same text as the last one also loses its comma.
                    if (word.RelatedWords[word.RelatedWords.Count - 1] == (sender as FrameworkElement).DataContext.ToString())
                    {
                        (sender as FrameworkElement).Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void relatedTextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("Red"));
        }

        private void relatedTextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBlock).Foreground = (SolidColorBrush)(new BrushConverter().ConvertFromString("#88a7db"));
        }

        private void relatedTextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Every dictionary entry whose text matches the clicked related word is visited.
            // Several entries can share one spelling.
            foreach (Word word in Globals.VerbDictionary.Dictionary)
            {
                if (word.WordText == (sender as TextBlock).Text)
                {
                    Boolean wordExists = false;

                    foreach (Word userAddedWord in UserAddedVerbs)
                    {
                        // A tab for this text may already exist as a user-added verb or, in the
                        // loop below, as an instructional one.
                        if (userAddedWord.WordText == (sender as TextBlock).Text)
                        {
                            wordExists = true;
                        }
                    }

                    if (!wordExists)
                    {
                        foreach (Word instructionalWord in InstructionalVerbs)
                        {
                            if (instructionalWord.WordText == (sender as TextBlock).Text)
                            {
                                wordExists = true;
                            }
                        } 
                    }

                    if (!wordExists)
                    {
                        UserAddedVerbs.Add(word);
                        // The list is refreshed first so the new tab exists. The verb is then
                        // selected and the list refreshed again.
                        updateVerbList(true);
                        if (selectedVerb == word)
                        {
                            break;
                        }
                        selectedVerb = word;
                        selectedVerbDefinitions = getAllDefinitions(selectedVerb);
                        updateVerbList(false);
                        // Stops after the first matching entry, so only one tab per spelling is
                        // added.
                        break;
                    }
                    else
                    {
                        // For an existing tab, the selection moves to this entry. Because the loop
                        // continues, it ends on the last dictionary entry with this spelling,
                        // refreshing at each change.
                        if (selectedVerb != word)
                        {
                            selectedVerb = word;
                            selectedVerbDefinitions = getAllDefinitions(selectedVerb);
                            updateVerbList(false);
                        }
                    }
                }
            }
        }

        private void tabCloseButton_Loaded(object sender, RoutedEventArgs e)
        {
            Word word = (sender as FrameworkElement).DataContext as Word;

            // Only user-added verbs that are not also instructional get a close button.
            // Instructional tabs cannot be closed.
            if (!UserAddedVerbs.Contains(word) || InstructionalVerbs.Contains(word))
            {
                (sender as FrameworkElement).Visibility = Visibility.Collapsed;
            }
        }

        private void tabCloseButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Word closedWord = (sender as FrameworkElement).DataContext as Word;
            // Removal uses Word equality and does nothing if the word is not in the user list.
            UserAddedVerbs.Remove(closedWord);
            if (closedWord != null && selectedVerb != null && selectedVerb.WordText == closedWord.WordText)
            {
                // The first remaining tab takes the selection, as VerbTab_Loaded needs one while
                // tabs are shown; with none left, nothing is selected.
                selectedVerb = InstructionalVerbs.Union(UserAddedVerbs).FirstOrDefault();
                selectedVerbDefinitions = selectedVerb == null ? null : getAllDefinitions(selectedVerb);
            }
            // Rebinding drops the closed tab from the strip and reapplies tab styling to the new
            // selection.
            updateVerbList(true);
        }
    }
}
