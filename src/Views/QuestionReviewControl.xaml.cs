/*
 * Splits the project title into word fragments, marks the fragments that match entries of the verb
 * dictionary, and lets the user click or drag across adjacent words to build concept groups, which
 * are listed and exported to a mind-map program. updateTitleWords fills TitleWords, and the
 * fragment templates' Loaded, MouseDown, MouseMove and MouseUp handlers read it. Those handlers
 * grow currentConceptGroup and then commit it into groupedConcepts or delete groups from it, and
 * each path ends in updateTitleWords(true). That call rebinds the title and concept lists, so the
 * fragment templates reload and restyle themselves. groupedConcepts, currentConceptGroup and
 * mouseOverFragment are state shared by all the handlers. highlightedOpenConcepts, which
 * updateConceptList derives from groupedConcepts, is the text that the export sends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views
{
    public partial class QuestionReviewControl : UserControl
    {
        /// <summary>
        /// Dependency property for control that represents whether or not the parent scrollviewer's
        /// scrollbar is visible. If the scrollbar is not visible, then the MouseMove method needs to be
        /// handled by the UserControl instead of the scrollbar.
        /// </summary>
        public static readonly DependencyProperty scrollBarVisible = DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(QuestionReviewControl));

        /// <summary>
        /// CLR wrapper over the registered property; VerticalScrollBarIsChanged is the only code
        /// here that writes it.
        /// </summary>
        public bool ScrollBarVisible
        {
            get => (bool)GetValue(scrollBarVisible);
            set => SetValue(scrollBarVisible, value);
        }

        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The computed visibility is watched through a property descriptor listener, so
            // ScrollBarVisible follows the scrollbar whenever the viewer's content grows or
            // shrinks.
            var dpd = DependencyPropertyDescriptor
                .FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));

            dpd.AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            // Only Visible maps to true; Hidden and Collapsed both map to false.
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                ScrollBarVisible = true;
            else
                ScrollBarVisible = false;
        }

        public QuestionReviewViewModel questionReviewViewModel = new QuestionReviewViewModel();
        /// <summary>
        /// Title pieces in title order. Each StartIndex is the summed length of the earlier pieces,
        /// so it indexes straight into ProjectTitle.
        /// </summary>
        public List<TitleFragment> TitleWords = new List<TitleFragment>();
        /// <summary>
        /// Compared with the words of neighbouring fragments in getAdjacentFragments.
        /// </summary>
        List<string> OpenConcepts = new List<string>();
        /// <summary>
        /// Verbs found in the title, one entry per distinct associated Word. updateVerbList(true)
        /// replaces the list with the deduplicated dictionary when it is empty, and
        /// InVerbBtn_MouseDown hands this list to the verb window.
        /// </summary>
        List<Word> InstructionalVerbs = new List<Word>();
        /// <summary>
        /// Entries whose text matches an instructional verb are pruned by updateVerbList.
        /// </summary>
        List<Word> UserAddedVerbs = new List<Word>();
        /// <summary>
        /// Lowercase, space-joined text of each committed group, ordered by the group's first
        /// StartIndex, with each text kept once. This list feeds the concept list and the mind-map
        /// export.
        /// </summary>
        public List<string> highlightedOpenConcepts { get; set; } = new List<string>();
        /// <summary>
        /// Committed concept groups. Fragments are matched with isEqual rather than by reference,
        /// because updateTitleWords creates new fragment objects on every call.
        /// </summary>
        public List<List<TitleFragment>> groupedConcepts = new List<List<TitleFragment>>();
        /// <summary>
        /// Group being built during the current press. It is committed and replaced by a new list
        /// on mouse up, on leaving the grid, or on a move with the button released.
        /// </summary>
        public List<TitleFragment> currentConceptGroup = new List<TitleFragment>();
        /// <summary>
        /// Title as of the last check. checkProjectTitle compares against it to decide whether the
        /// groups must be discarded.
        /// </summary>
        private string currentTitle = Globals.ProjectData.ProjectTitle;
        private WebviewSession webViewSession = new WebviewSession();

        /// <summary>
        /// Look of a button to restore when the pointer leaves it. These two fields are shared by
        /// every button that uses the hover handlers.
        /// </summary>
        private Brush prevColour;
        private Effect prevEffect;

        public QuestionReviewControl()
        {
            InitializeComponent();
            currentTitle = Globals.ProjectData.ProjectTitle;
        }

        /// <summary>
        /// Updates the TitleWords List by splitting the ProjectTitle.
        /// </summary>
        public void updateTitleWords(bool updateBindings)
        {
            // With no title, TitleWords, the verb list and the bindings keep their previous state.
            if (Globals.ProjectData.ProjectTitle == null)
            {
                return;
            }
            // The lookbehind split keeps each whitespace character at the end of the piece before
            // it. For example, "Compare  the" with two spaces splits into "Compare ", " " and
            // "the".
            string[] words = Regex.Split(Globals.ProjectData.ProjectTitle, @"(?<=[\s])");
            List<string> badWords = words.ToList();
            // Whitespace-only pieces are folded into a neighbour and replaced by the same number
            // of spaces, so the total length is unchanged and StartIndex stays aligned with the
            // title. "Compare ", " ", "the" becomes "Compare  ", "the". A leading " " is prepended
            // to the next piece instead. The empty trailing piece produced when the title ends in
            // whitespace has length zero and simply disappears.
            for (int i = 0; i < badWords.Count; i++)
            {
                if (i > 0 && badWords[i].Trim() == "")
                {
                    badWords[i - 1] += new string(' ', badWords[i].Length);
                    badWords.RemoveAt(i);
                    i--;
                }
                if (i == 0 && badWords.Count > 1 && badWords[i].Trim() == "")
                {
                    badWords[i + 1] = new string(' ', badWords[i].Length) + badWords[i + 1];
                    badWords.RemoveAt(i);
                    i--;
                }
            }
            words = badWords.ToArray();

            this.TitleWords.Clear();
            this.InstructionalVerbs.Clear();
            // StartIndex is the sum of the lengths of all earlier pieces. For "Compare  " and
            // "the", the starts are 0 and 9.
            for (int i = 0; i < words.Length; i++)
            {
                int startIndex = 0;
                for (int j = 0; j < i; j++)
                {
                    startIndex += words[j].Length;
                }
                // A new fragment object is made on each call, so any earlier references held in
                // groupedConcepts are now different objects and must be compared with isEqual.
                TitleFragment fragment = new TitleFragment(words[i], startIndex);

                this.TitleWords.Add(fragment);
            }

            // Each fragment is tried against every dictionary verb by comparing the title
            // substring that starts at the fragment, ignoring case. A verb of several words can
            // therefore match across several fragments.
            foreach (TitleFragment titleWord in TitleWords)
            {
                foreach (Word word2 in Globals.VerbDictionary.Dictionary)
                {
                    // Skips verbs that would run past the end of the title, which would otherwise
                    // make Substring throw.
                    if (Globals.ProjectData.ProjectTitle.Length < titleWord.StartIndex + word2.WordText.Length)
                    {
                        continue;
                    }

                    string titleWordsTxt = Globals.ProjectData.ProjectTitle.Substring(titleWord.StartIndex, word2.WordText.Length);
                    if (titleWordsTxt.ToLower() == word2.WordText.ToLower())
                    {
                        int titleWordIndex = TitleWords.IndexOf(titleWord);
                        // Only fragments from the matched one onward can lie inside the matched
                        // span.
                        List<TitleFragment> remainingTitleWords = TitleWords.GetRange(titleWordIndex, TitleWords.Count - titleWordIndex);
                        foreach (TitleFragment fragment in remainingTitleWords)
                        {
                            List<string> verbWords = word2.WordText.ToLower().Split(' ').ToList(); //Verb could be 2+ words long
                            // Keeps the fragments that start inside the matched span. A word that
                            // only begins with the verb's letters passes the substring test, but
                            // it is marked only if its Word equals one of the verb's words.
                            if (fragment.StartIndex < titleWord.StartIndex + word2.WordText.Length && fragment.StartIndex >= titleWord.StartIndex)
                            {
                                if (verbWords.Contains(fragment.Word.ToLower()))
                                {
                                    fragment.IsInstructionalVerb = true;
                                    // If a later dictionary entry also matches, it overwrites the
                                    // associated verb.
                                    fragment.AssociatedVerb = word2;
                                }
                            }
                        }
                    }
                }
                // Collects each associated verb once, in the order its first marked fragment
                // appears.
                if (titleWord.IsInstructionalVerb && !InstructionalVerbs.Contains(titleWord.AssociatedVerb))
                {
                    InstructionalVerbs.Add(titleWord.AssociatedVerb);
                }
            }

            // Binding to a new CollectionViewSource makes the ItemsControl regenerate its item
            // containers. That raises titleFragment_Loaded again for every word, so colours and
            // concept highlights are recomputed from the current state.
            if (updateBindings == true)
            {
                Binding binding = new Binding();
                CollectionViewSource willThisWork = new CollectionViewSource();
                willThisWork.Source = TitleWords;
                binding.Source = willThisWork;
                titleItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, binding);

                // The concept list and the verb list are refreshed only alongside the title
                // binding.
                updateConceptList();
                updateVerbList(true);
            }
        }

        /// <summary>
        /// Drops groups that no longer fit the title, rebuilds highlightedOpenConcepts from the
        /// rest, and rebinds the concept ItemsControl.
        /// </summary>
        public void updateConceptList()
        {
            //Remove any old concepts that no longer exist
            for (int i = 0; i < groupedConcepts.Count; i++)
            {
                List<TitleFragment> concept = groupedConcepts[i];
                // A group survives only if every one of its fragments still has an isEqual match
                // in TitleWords. A title edit that moves or removes any of its words therefore
                // removes the whole group.
                bool allWordsExist = true;
                foreach (TitleFragment fragment in concept)
                {
                    bool containsWord = false;
                    foreach (TitleFragment titleFragment in TitleWords)
                    {
                        if (titleFragment.isEqual(fragment))
                        {
                            containsWord = true;
                            break;
                        }
                    }
                    if (!containsWord)
                    {
                        allWordsExist = false;
                        break;
                    }
                }
                if (!allWordsExist)
                {
                    groupedConcepts.RemoveAt(i);
                    // Steps back so the group that shifted into slot i is checked next.
                    i--;
                }
            }

            //combine groupedConcepts into conceptStrings
            highlightedOpenConcepts.Clear();
            // Insertion sort on each group's first StartIndex, which assumes no group is empty.
            // The insert position is the number of already-sorted groups that start earlier. For
            // starts 12, 0 and 5, the list goes [12], then [0,12], then [0,5,12].
            List <List<TitleFragment>> sortedGroupConcepts = new List<List<TitleFragment>>();
            foreach (List<TitleFragment> groupedConcept in groupedConcepts)
            {
                int index = 0;
                foreach (List<TitleFragment> sortedGroupConcept in sortedGroupConcepts)
                {
                    if (sortedGroupConcept[0].StartIndex < groupedConcept[0].StartIndex)
                    {
                        index++;
                    }
                }
                sortedGroupConcepts.Insert(index, groupedConcept);
            }
            foreach (List<TitleFragment> list in sortedGroupConcepts)
            {
                string output = "";
                foreach (TitleFragment fragment in list)
                {
                    // The words are joined with spaces and then trimmed and lowercased, so the
                    // same words grouped twice give one entry.
                    output += fragment.Word + " ";
                }
                output = output.Trim().ToLower();
                if (!highlightedOpenConcepts.Contains(output))
                {
                    highlightedOpenConcepts.Add(output);
                }
            }

            // A fresh source forces the list to redraw, because the same List instance is cleared
            // and refilled in place.
            Binding binding = new Binding();
            CollectionViewSource willThisWork = new CollectionViewSource();
            willThisWork.Source = highlightedOpenConcepts;
            binding.Source = willThisWork;
            conceptItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, binding);
        }

        /// <summary>
        /// When checkForNoVerbs is set and the title has no verbs, the instructional list becomes
        /// the whole dictionary, keeping the first entry for each WordText.
        /// </summary>
        public void updateVerbList(bool checkForNoVerbs)
        {
            //If no Verbs are found in the project title, default to the whole verb dictionary
            if (checkForNoVerbs && InstructionalVerbs.Count == 0)
            {
                List<Word> wordsNoDup = new List<Word>();
                foreach(Word word in Globals.VerbDictionary.Dictionary)
                {
                    bool wordExists = false;
                    foreach(Word cmpWord in wordsNoDup)
                    {
                        if(cmpWord.WordText == word.WordText)
                        {
                            wordExists = true;
                            break;
                        }
                    }
                    if(!wordExists)
                    {
                        wordsNoDup.Add(word);
                    }
                }
                // This replaces the list object rather than filling it, so windows opened later
                // receive the new list.
                InstructionalVerbs = wordsNoDup;
            }

            //Remove any manually added verbs if they already exist in InstructionVerbs
            for (int i = 0; i < UserAddedVerbs.Count; i++)
            {
                foreach (Word word in InstructionalVerbs)
                {
                    // After RemoveAt(0) sets i to -1, the inner loop keeps running over
                    // InstructionalVerbs. This guard stops UserAddedVerbs[-1] from being read
                    // until the outer loop moves i back to 0.
                    if(i <= -1)
                    {
                        continue;
                    }
                    if (word.WordText == UserAddedVerbs[i].WordText)
                    {
                        UserAddedVerbs.RemoveAt(i);
                        i--;
                    }
                }
            }

            Binding verbs = new Binding();
            verbs.Mode = BindingMode.OneWay;
            CollectionViewSource willThisWork = new CollectionViewSource();
            willThisWork.Source = InstructionalVerbs.Union(UserAddedVerbs); //Union removes duplicates
            verbs.Source = willThisWork;

        }

        private void conceptItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the concept list when its ItemsControl loads.
            updateConceptList();
        }

        private void titleItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds and binds the title fragments when their ItemsControl loads.
            updateTitleWords(true);
        }

        /// <summary>
        /// Gets both fragments that are adjacent to the passed fragment.
        /// </summary>
        (TitleFragment, TitleFragment, bool, bool) getAdjacentFragments(TitleFragment fragment)
        {
            // The null case returns no neighbours and no matches.
            if (fragment == null)
            {
                return (null, null, false, false);
            }
            // Callers pass DataContext objects, which are the same instances held in TitleWords,
            // so the reference lookup finds them.
            var index = TitleWords.IndexOf(fragment);
            TitleFragment prev = null;
            TitleFragment post = null;

            // The first word has no previous neighbour and the last word has no next one; both
            // stay null.
            if (index > 0)
            {
                prev = TitleWords[index - 1];
            }

            if (index < TitleWords.Count - 1)
            {
                post = TitleWords[index + 1];
            }

            bool prevMatch = false;
            bool postMatch = false;

            // A match means the neighbour's Word is exactly equal to an entry of OpenConcepts.
            if (prev != null)
            {
                foreach (string concept in OpenConcepts)
                {
                    if (concept == prev.Word)
                    {
                        prevMatch = true;
                    }
                }
            }

            if (post != null)
            {
                foreach (string concept in OpenConcepts)
                {
                    if (concept == post.Word)
                    {
                        postMatch = true;
                    }
                }
            }

            return (prev, post, prevMatch, postMatch);
        }


        /// <summary>
        /// Applies styling to the fragment. Either highlights its concept with the concept highlight colour or returns the styling to normal.
        /// </summary>
        /// <param name="border"></param>
        /// <param name="applyStyle"></param>
        private void styleFragment(Border border, bool applyStyle)
        {
            // The template is expected to be a StackPanel whose child 0 is the connector before
            // the word, child 1 the word border, and child 2 the connector after it.
            if (border == null)
            {
                return;
            }
            TitleFragment fragment = border.DataContext as TitleFragment;
            if (fragment == null)
            {
                return;
            }
            StackPanel parentContainer = VisualTreeHelper.GetParent(border) as StackPanel;
            Border prevBorder = VisualTreeHelper.GetChild(parentContainer, 0) as Border;
            // Connector borders sit between words. Colouring them joins the highlights of
            // neighbouring words in the same group.
            Border postBorder = VisualTreeHelper.GetChild(parentContainer, 2) as Border;

            if (applyStyle)
            {
                var (prev, post, prevMatch, postMatch) = getAdjacentFragments(fragment);

                bool prevInRange = false;
                bool postInRange = false;

                //Find concepts groups that the current fragment belongs to
                List<TitleFragment> currentGroup = null;
                // Uses the first committed group that contains the fragment according to isEqual.
                foreach (List<TitleFragment> group in groupedConcepts)
                {
                    if (currentGroup != null)
                    {
                        break;
                    }
                    foreach (TitleFragment fragmentInGroup in group)
                    {
                        if (fragment.isEqual(fragmentInGroup))
                        {
                            currentGroup = group;
                            break;
                        }
                    }
                }
                //If the word isn't part of a concept, stop styling logic
                if (currentGroup == null)
                {
                    // A word outside every group is reset to a transparent background, no margin
                    // and transparent connectors.
                    border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                    border.Margin = new Thickness(0);

                    prevBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                    postBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                    return;
                }

                //Check to make sure adjacent words are available to add to a concept group
                if (prev != null)
                {
                    foreach (TitleFragment fragInRange in currentGroup)
                    {
                        if (prev.isEqual(fragInRange))
                        {
                            prevInRange = true;
                            break;
                        }
                    }
                }
                if (post != null)
                {
                    foreach (TitleFragment fragInRange in currentGroup)
                    {
                        if (post.isEqual(fragInRange))
                        {
                            postInRange = true;
                            break;
                        }
                    }
                }

                //If at least a word in a concept group is adjacent to the current word, apply a highlight to the concept
                if (prevInRange)
                {
                    // Each side's connector is coloured only when the neighbour on that side is in
                    // the same group, so a multi-word concept reads as one band.
                    prevBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                }
                if (postInRange)
                {
                    postBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                }
                border.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];

                //Add a margin if neither the previous nor the next word is part of the concept
                if (!prevInRange && !postInRange)
                {
                    // A one-word group gets 2-unit side margins so its highlight stands apart from
                    // the words beside it. When a neighbour is in range, the margin is left as it
                    // was.
                    border.Margin = new Thickness(2, 0, 2, 0);
                    return;
                }

            }
            else
            {
                // Clearing resets the word and both of its connectors.
                border.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                border.Margin = new Thickness(0);

                prevBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
                postBorder.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("Transparent");
            }


        }

        /// <summary>
        /// Last fragment handled during the current press. Repeated move events over the same word
        /// return early instead of adding that word again.
        /// </summary>
        TitleFragment mouseOverFragment;

        /// <summary>
        /// Handles the word mouse down event. Performs logic for developing concepts.
        /// </summary>
        private void titleFragment_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // A press on a word that already belongs to a committed group adds nothing. That
            // leaves currentConceptGroup empty, so the matching mouse up deletes that group.
            TitleFragment fragment = (sender as FrameworkElement).DataContext as TitleFragment;
            if (fragment == null)
            {
                return;
            }
            // Skips the case where the press lands on the word already handled during this press.
            if (mouseOverFragment == fragment)
            {
                return;
            }

            mouseOverFragment = fragment;

            var (prev, post, prevMatch, postMatch) = getAdjacentFragments(fragment);

            bool isPartOfConcept = false;

            foreach (List<TitleFragment> conceptGroup in groupedConcepts)
            {
                if (isPartOfConcept)
                {
                    break;
                }
                foreach (TitleFragment conceptHasFrag in conceptGroup)
                {
                    if (isPartOfConcept)
                    {
                        break;
                    }
                    if (fragment.isEqual(conceptHasFrag))
                    {
                        isPartOfConcept = true;
                    }
                }
            }

            if (isPartOfConcept == false)
            {
                // A word joins the pending group if the group is empty, or if the word is new and
                // one of its neighbours is already in the group. Pressing word 3 and dragging to
                // word 4 gives [3,4]. Jumping straight to word 6 is ignored because neither 5 nor
                // 7 is in the group.
                if (currentConceptGroup.Count == 0 || (!currentConceptGroup.Contains(fragment) && (currentConceptGroup.Contains(prev) || currentConceptGroup.Contains(post))))
                {
                    currentConceptGroup.Add(fragment);
                    Border mainBorder = sender as Border;
                    StackPanel parentContainer = VisualTreeHelper.GetParent(sender as Border) as StackPanel;
                    Border prevBorder = VisualTreeHelper.GetChild(parentContainer, 0) as Border;
                    Border postBorder = VisualTreeHelper.GetChild(parentContainer, 2) as Border;

                    // Highlights are applied right away for feedback. The full styling is redone
                    // once the group is committed and the list rebinds.
                    prevBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                    postBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                    mainBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                }
            }
        }

        private void titleFragment_MouseMove(object sender, MouseEventArgs e)
        {
            TitleFragment fragment = (sender as FrameworkElement).DataContext as TitleFragment;
            if (fragment == null)
            {
                return;
            }

            // Only a drag with the left button held extends the group. The rules are the same as
            // in titleFragment_MouseDown.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (mouseOverFragment == fragment)
                {
                    return;
                }

                mouseOverFragment = fragment;

                var (prev, post, prevMatch, postMatch) = getAdjacentFragments(fragment);

                //Check if concept was already made
                bool isPartOfConcept = false;

                foreach (List<TitleFragment> conceptGroup in groupedConcepts)
                {
                    if (isPartOfConcept)
                    {
                        break;
                    }
                    foreach (TitleFragment conceptHasFrag in conceptGroup)
                    {
                        if (isPartOfConcept)
                        {
                            break;
                        }
                        if (fragment.isEqual(conceptHasFrag))
                        {
                            isPartOfConcept = true;
                        }
                    }
                }

                if (isPartOfConcept == false)
                {
                    if (currentConceptGroup.Count == 0 || (!currentConceptGroup.Contains(fragment) && (currentConceptGroup.Contains(prev) || currentConceptGroup.Contains(post))))
                    {
                        currentConceptGroup.Add(fragment);
                        Border mainBorder = sender as Border;
                        StackPanel parentContainer = VisualTreeHelper.GetParent(sender as Border) as StackPanel;
                        Border prevBorder = VisualTreeHelper.GetChild(parentContainer, 0) as Border;
                        Border postBorder = VisualTreeHelper.GetChild(parentContainer, 2) as Border;

                        prevBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                        postBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                        mainBorder.Background = (SolidColorBrush)Application.Current.Resources["QuestionConceptHighlight"];
                    }
                }
            }
        }

        /// <summary>
        /// Either begins or continues concept development logic.
        /// </summary>
        private void titleFragmentPrePost_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A release over a connector is forwarded to the word border at child 1, so it behaves
            // like a release over the word.
            StackPanel parentContainer = (sender as Border).Parent as StackPanel;

            if (parentContainer == null)
            {
                return;
            }
            Border mainBorder = VisualTreeHelper.GetChild(parentContainer, 1) as Border;

            if (mainBorder != null)
            {
                titleFragment_MouseUp(mainBorder, e);
            }
        }

        private void titleFragment_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing this first lets the next press start over, even if the sender has no
            // fragment.
            mouseOverFragment = null;

            TitleFragment fragment = (sender as FrameworkElement).DataContext as TitleFragment;
            if (fragment == null)
            {
                return;
            }

            // A pending group is committed only if none of its fragments is already in a committed
            // group. Groups may therefore never overlap.
            if (currentConceptGroup.Count > 0)
            {
                // Check to make sure the user-made concept isn't already contained in groupedConcepts
                var conceptMatch = false;
                foreach (List<TitleFragment> frag in groupedConcepts)
                {
                    if (conceptMatch == true)
                    {
                        continue;
                    }
                    foreach (var item in frag)
                    {
                        if (conceptMatch == true)
                        {
                            continue;
                        }
                        foreach (TitleFragment element in currentConceptGroup)
                        {
                            if (element.isEqual(item) == true)
                            {
                                conceptMatch = true;
                            }
                        }
                    }
                }
                if (conceptMatch == false)
                {
                   // A drag from right to left adds words in descending order. Reversing puts the
                   // lowest StartIndex first, which is the index updateConceptList sorts groups
                   // by.
                   if(currentConceptGroup.Count > 1 && currentConceptGroup[0].StartIndex > currentConceptGroup[1].StartIndex)
                    {
                        currentConceptGroup.Reverse();
                    }
                    groupedConcepts.Add(currentConceptGroup);
                }
            }
            else
            {
                // A plain click on a grouped word builds no pending group, so it removes every
                // committed group containing that word.
                for (int i = 0; i < groupedConcepts.Count; i++)
                {
                    List<TitleFragment> concept = groupedConcepts[i];
                    bool isPartOfConcept = false;
                    for (int j = 0; j < concept.Count; j++)
                    {
                        if (isPartOfConcept)
                        {
                            break;
                        }
                        TitleFragment item = concept[j];
                        if (fragment.isEqual(item))
                        {
                            isPartOfConcept = true;
                            break;
                        }
                    }
                    if (isPartOfConcept)
                    {
                        groupedConcepts.RemoveAt(i);
                        i--;
                    }
                }
            }

            // A new list is assigned, not a cleared one, because the committed group keeps a
            // reference to the old list.
            currentConceptGroup = new List<TitleFragment>();

            // Rebuilds the fragments and rebinds the lists, so every word restyles from the new
            // groupedConcepts.
            updateTitleWords(true);
        }

        /// <summary>
        /// Commits a pending group when the pointer leaves the grid in the middle of a drag, using
        /// the same overlap rule. Unlike titleFragment_MouseUp, the group is not reversed here. The
        /// title is rebuilt even when nothing was pending.
        /// </summary>
        private void parentGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseOverFragment = null;

            if (currentConceptGroup.Count > 0)
            {


                // Check to make sure the user-made concept isn't already contained in groupedConcepts
                var conceptMatch = false;
                foreach (List<TitleFragment> frag in groupedConcepts)
                {
                    if (conceptMatch == true)
                    {
                        continue;
                    }
                    foreach (var item in frag)
                    {
                        if (conceptMatch == true)
                        {
                            continue;
                        }
                        foreach (TitleFragment element in currentConceptGroup)
                        {
                            if (element.isEqual(item) == true)
                            {
                                conceptMatch = true;
                            }
                        }
                    }
                }
                if (conceptMatch == false)
                {
                    groupedConcepts.Add(currentConceptGroup);
                }
            }

            currentConceptGroup = new List<TitleFragment>();

            updateTitleWords(true);
        }

        private void parentGrid_MouseMove(object sender, MouseEventArgs e)
        {

            // A release outside any word border raises no fragment mouse up. It shows up here as a
            // move with the button released while a group is pending, and that group is committed
            // in the same way.
            if(e.LeftButton == MouseButtonState.Released && currentConceptGroup.Count > 0)
            {
                mouseOverFragment = null;

                if (currentConceptGroup.Count > 0)
                {


                    // Check to make sure the user-made concept isn't already contained in groupedConcepts
                    var conceptMatch = false;
                    foreach (List<TitleFragment> frag in groupedConcepts)
                    {
                        if (conceptMatch == true)
                        {
                            continue;
                        }
                        foreach (var item in frag)
                        {
                            if (conceptMatch == true)
                            {
                                continue;
                            }
                            foreach (TitleFragment element in currentConceptGroup)
                            {
                                if (element.isEqual(item) == true)
                                {
                                    conceptMatch = true;
                                }
                            }
                        }
                    }
                    if (conceptMatch == false)
                    {
                        groupedConcepts.Add(currentConceptGroup);
                    }
                }

                currentConceptGroup = new List<TitleFragment>();

                updateTitleWords(true);
            }

            // Leaves the event unhandled so it keeps routing to other listeners.
            e.Handled = false;
        }

        /// <summary>
        /// Called when a title fragment is being loaded into the UI. Sets all verbs to a blue colour.
        /// </summary>
        private void titleFragment_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs for each regenerated word container, so this is where state-dependent styling
            // is applied after each rebind.
            TitleFragment fragment = (sender as FrameworkElement).DataContext as TitleFragment;
            if (fragment == null)
            {
                return;
            }

            if (fragment.IsInstructionalVerb == true)
            {
                // Assumes the word border's child is the TextBlock that shows the word.
                TextBlock txtBlock = (sender as Border).Child as TextBlock;
                txtBlock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#3D72CC");
                txtBlock.FontWeight = FontWeights.Bold;
            }

            bool fragmentInGroup = false;

            foreach (List<TitleFragment> conceptGroup in groupedConcepts)
            {
                if (fragmentInGroup)
                {
                    break;
                }

                foreach (TitleFragment fragmentInConceptGroup in conceptGroup)
                {
                    if (fragment.isEqual(fragmentInConceptGroup))
                    {
                        fragmentInGroup = true;
                        break;
                    }
                }
            }

            // Styling depends on whether the word is in any committed group; styleFragment then
            // works out the connectors and margin.
            if (fragmentInGroup)
            {
                styleFragment(sender as Border, true);
            }
            else
            {
                styleFragment(sender as Border, false);
            }
        }

        private void projectTitleTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The two-way binding to the title is created in code when the text box loads.
            Binding binding = new Binding("ProjectTitle");
            binding.Mode = BindingMode.TwoWay;
            binding.Source = Globals.ProjectData;
            (sender as TextBox).SetBinding(TextBox.TextProperty, binding);
        }

        private void projectTitleTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindingExpression bindingExpr = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            // Pushes the text to ProjectTitle on every change instead of waiting for the box to
            // lose focus, then refreshes the box from the source.
            bindingExpr.UpdateSource();
            bindingExpr.UpdateTarget();
        }
        private void QuestionTabHelp1_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens a non-modal help window owned by the main window, loaded from the given
            // onboarding file. This first help passes two false flags; the other help buttons pass
            // none.
            OnboardingWindow onboardingWindow = new OnboardingWindow("Resources/Onboarding/Question/QuestionHelp1.xml", new List<bool>() { false, false }); // Set the arguments to false if dependent on slider values
            onboardingWindow.Owner = Globals.MainWindow;
            onboardingWindow.Show();
        }

        private void QuestionTabHelp2_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Same as the first help button, but with a different onboarding file and an empty
            // flag list.
            OnboardingWindow onboardingWindow = new OnboardingWindow("Resources/Onboarding/Question/QuestionHelp2.xml", new List<bool>()); // Set the arguments to false if dependent on slider values
            onboardingWindow.Owner = Globals.MainWindow;
            onboardingWindow.Show();
        }

        private void QuestionTabHelp3_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnboardingWindow onboardingWindow = new OnboardingWindow("Resources/Onboarding/Question/QuestionHelp3.xml", new List<bool>()); // Set the arguments to false if dependent on slider values
            onboardingWindow.Owner = Globals.MainWindow;
            onboardingWindow.Show();
        }

        private void QuestionTabHelp4_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnboardingWindow onboardingWindow = new OnboardingWindow("Resources/Onboarding/Question/QuestionHelp4.xml", new List<bool>()); // Set the arguments to false if dependent on slider values
            onboardingWindow.Owner = Globals.MainWindow;
            onboardingWindow.Show();
        }

        private void InVerbBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The dialog is modal and receives the current list object, which after the fallback
            // in updateVerbList is the whole dictionary.
            InVerbWindow inVerbWindow = new InVerbWindow(this.InstructionalVerbs);
            inVerbWindow.Owner = Globals.MainWindow;
            inVerbWindow.ShowDialog();
        }

        private void MindMapBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks made while offline are counted in the settings.
            if(Globals.ProjectData.HasInternetConnection() == false)
            {
                Globals.Settings.OA_MindMapButtonClicks += 1;
            }

            // The map title falls back from the short title to the full title, and then to
            // "Concepts" when both are null or empty.
            string shortTitle = "Concepts";
            if(!string.IsNullOrEmpty(Globals.ProjectData.ProjectShortTitle))
            {
                shortTitle = Globals.ProjectData.ProjectShortTitle;
            }
            else if(!string.IsNullOrEmpty(Globals.ProjectData.ProjectTitle))
            {
                shortTitle = Globals.ProjectData.ProjectTitle;
            }

            ExportToMindMap exportedMindMap = new ExportToMindMap();

            // The branch is chosen by the exact format string. Any other value does nothing.
            string mindMapFormat = Globals.Settings.MindMapFormat;
            if (mindMapFormat == "TalsatecIdeas PC")
            {
                string claroIdeasPath = "";
                // Both fixed install paths are checked. When both exist, the second one wins.
                string programFilesX86Path = "C:\\Program Files (x86)\\Claro Software\\ClaroIdeas\\ClaroIdeas.exe";
                string programFilesPath = "C:\\Program Files\\Claro Software\\ClaroIdeas\\ClaroIdeas.exe";
                claroIdeasPath = "";
                if (System.IO.File.Exists(programFilesX86Path))
                {
                    claroIdeasPath = programFilesX86Path;
                }
                if (System.IO.File.Exists(programFilesPath))
                {
                    claroIdeasPath = programFilesPath;
                }
                // This flag is set only when neither install path exists, and it selects which
                // failure message is shown.
                bool hasClaroPaths = false;
                if (claroIdeasPath != "")
                {
                    // A "Cancel" result from the file creation aborts the export without a
                    // message.
                    string claroFilePath = exportedMindMap.CreateCidfile(shortTitle, highlightedOpenConcepts);
                    if(claroFilePath == "Cancel")
                    {
                        return;
                    }
                    // Analytics are sent only on a successful launch while online. A failed launch
                    // falls through to the web fallback below.
                    if (exportedMindMap.OpenWithCmd(claroFilePath, claroIdeasPath))
                    {
                        if (Globals.ProjectData.HasInternetConnection())
                        {
                            Analytics.SendEvent("Create Mind Map", Globals.Settings.MindMapFormat, highlightedOpenConcepts.Count);
                        }
                        return;
                    }
                }
                else
                {
                    hasClaroPaths = true;
                }

                Globals.InternetConnectionAvailable = null;
                // When online, the fallback opens a web address through the shell. If that throws,
                // the message depends on whether the desktop program was found.
                if (Globals.ProjectData.HasInternetConnection())
                {
                    String claroIdeasWebPath = "https://www.clarosoftware.com/login/claroideas/#";
                    try
                    {
                        System.Diagnostics.Process.Start(claroIdeasWebPath);
                        if (Globals.ProjectData.HasInternetConnection())
                        {
                            Analytics.SendEvent("Create Mind Map", "ClaroIdeas Web", highlightedOpenConcepts.Count);
                        }
                    }
                    catch
                    {
                        if (hasClaroPaths)
                        {
                            MessageBox.Show("Unable to locate ClaroIdeas.");
                        }
                        else
                        {
                            Globals.MainWindow.createPopup("Unable to start ClaroIdeas PC.");
                        }
                    }
                    return;
                }
                // When offline, the user gets a message box if the program is missing, or a popup
                // if it was found but failed to start.
                if (hasClaroPaths)
                {
                    MessageBox.Show("Unable to locate ClaroIdeas.");
                    return;
                }
                Globals.MainWindow.createPopup("Unable to start ClaroIdeas PC.");
                return;
            }
            else if (mindMapFormat == "MindView")
            {
                // For this format, analytics are sent before the path is checked, so they are sent
                // even when the export fails.
                if (Globals.ProjectData.HasInternetConnection())
                {
                    Analytics.SendEvent("Create Mind Map", Globals.Settings.MindMapFormat, highlightedOpenConcepts.Count);
                }

                string mindViewPath = Globals.Settings.MindViewPath;

                string temp = "";
                // The program path comes from settings and must exist on disk; otherwise the user
                // is told to set it.
                if (System.IO.File.Exists(mindViewPath))
                {
                    temp = mindViewPath;
                }

                if(temp != "")
                {
                    // "Cancel" aborts. Otherwise the created file is opened with the configured
                    // program, and a popup is shown if that fails.
                    string mindViewFile = exportedMindMap.CreateMindViewfile(shortTitle, highlightedOpenConcepts);
                    if(mindViewFile == "Cancel")
                    {
                        return;
                    }
                    if (exportedMindMap.OpenWithCmd(mindViewFile, mindViewPath))
                    {
                        return;
                    }
                    else
                    {
                        Globals.MainWindow.createPopup("Unable to start MindView.");
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Unable to locate MindView, please select the MindView path in the Settings menu");
                }
            }
            else if (mindMapFormat == "Inspiration")
            {
                // Works like the previous branch, except that the launch call is given an empty
                // file argument instead of the created file's path.
                if (Globals.ProjectData.HasInternetConnection())
                {
                    Analytics.SendEvent("Create Mind Map", Globals.Settings.MindMapFormat, highlightedOpenConcepts.Count);
                }

                string inspirationPath = Globals.Settings.InspirationPath;

                string temp = "";
                if (System.IO.File.Exists(inspirationPath))
                {
                    temp = inspirationPath;
                }

                if (temp != "")
                {
                    if (exportedMindMap.CreateInspirationfile(shortTitle, highlightedOpenConcepts) == "Cancel")
                    {
                        return;
                    }
                    if (exportedMindMap.OpenWithCmd("", inspirationPath))
                    {
                        return;
                    }
                    else
                    {
                        Globals.MainWindow.createPopup("Unable to start Inspiration.");
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Unable to locate Inspiration, please select the Inspiration path in the Settings menu");
                }
            }
        }

        public void checkProjectTitle()
        {
            // When the title changed since the last check, all committed and pending groups are
            // discarded and the concept list is rebound empty. Then the new title is recorded.
            if (Globals.ProjectData.ProjectTitle != currentTitle)
            {
                groupedConcepts = new List<List<TitleFragment>>();
                currentConceptGroup = new List<TitleFragment>();
                updateConceptList();
                currentTitle = Globals.ProjectData.ProjectTitle;
            }
        }

        private void EditBtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The button toggles between the word view and the editable text box.
            if(titleItemsControl.Visibility == Visibility.Visible)
            {
                // Records the title before editing, so the later checkProjectTitle sees any change
                // made in the box.
                currentTitle = Globals.ProjectData.ProjectTitle;
                titleItemsControl.Visibility = Visibility.Collapsed;
                projectTitleTextBox.Visibility = Visibility.Visible;

                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonPrimaryClick_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color)ColorConverter.ConvertFromString("Transparent"),
                    Direction = 90,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 0, 0);

                // Stores the pressed look so that button_MouseLeave restores it instead of the
                // colour seen before the hover.
                prevColour = (sender as Border).Background;
                prevEffect = (sender as Border).Effect;

                projectTitleTextBox.Focus();
                Keyboard.Focus(projectTitleTextBox);
                // Puts the caret at the end of the text.
                projectTitleTextBox.CaretIndex = projectTitleTextBox.Text.Length;
            }
            else
            {
                // The groups must be cleared before updateTitleWords rebuilds the fragments, or
                // stale groups would be styled against the new words.
                checkProjectTitle();
                (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonPrimaryBase_Background"];
                (sender as Border).Effect = new DropShadowEffect()
                {
                    Color = (Color)ColorConverter.ConvertFromString("#000000"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                (sender as Border).Margin = new Thickness(0, 5, 0, 5);

                // Saves the restored base look for the hover handlers, as on entering edit mode.
                prevColour = (sender as Border).Background;
                prevEffect = (sender as Border).Effect;

                updateTitleWords(true);
                titleItemsControl.Visibility = Visibility.Visible;
                projectTitleTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Saves the current look before applying the hover brush, so MouseLeave can put it
            // back.
            prevColour = (sender as Border).Background;
            prevEffect = (sender as Border).Effect;
            (sender as Border).Background = (SolidColorBrush)Application.Current.Resources["ButtonPrimaryHover_Background"];
        }

        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Disabled buttons, and values never saved, are left untouched.
            if ((sender as UIElement).IsEnabled)
            {
                if (prevColour != null)
                {
                    (sender as Border).Background = prevColour;
                }
                if (prevEffect != null)
                {
                    (sender as Border).Effect = prevEffect;
                }
            }
        }

        private void TemplateSizeBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Expects the element's parent StackPanel to hold a TextBox at child 1. The element
            // takes that box's measured width plus 6, and then the box is collapsed.
            var border = VisualTreeHelper.GetParent(sender as FrameworkElement) as StackPanel;
            var mainBorder = VisualTreeHelper.GetChild(border, 1) as TextBox;
            (sender as FrameworkElement).Width = mainBorder.ActualWidth + 6;
            mainBorder.Visibility = Visibility.Collapsed;
        }
    }
}
