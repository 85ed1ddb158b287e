/*
 * Draws a horizontal word-count bar for the global project: one coloured segment for the title and
 * author, one per root section after the first two, a red segment for the words still needed to
 * reach the target, and a marker at the target's position. Counts come from splitting text on
 * spaces and line breaks, and a snippet's reworded text is used in place of its original unless
 * the snippet is a quote. Each segment's width is bound to parentGrid's ActualWidth through the
 * percentConverter resource, with a percentage passed as the converter parameter. That percentage
 * is computed against the larger of the written total and the project's target. Loaded handlers
 * size each part once as it appears, and Update recomputes every part.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for WordCountBar.xaml
    /// </summary>
    public partial class WordCountBar : UserControl
    {

        #region Properties and Variables
        #endregion

        public WordCountBar()
        {
            InitializeComponent();
        }

        #region Helpers
        /// <summary>
        /// Counts one section's name and snippets, then the name and snippets of each direct child
        /// section. Grandchildren and task snippets are not visited, so the result can be smaller
        /// than what the same section adds to getWrittenWordCount.
        /// </summary>
        private int getSectionWordCount(SectionModel section)
        {
            int wordCount = 0;

            // Splitting on these with empty entries removed makes "Hello  world\r\n" count as 2,
            // while a tab is not a delimiter, so "a\tb" counts as one word.
            char[] delimitChars = { ' ', '\r', '\n' };

            if (section.Name != null && section.Name != "")
            {
                wordCount += section.Name.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
            }
            // Each snippet contributes one text only. A quote always counts its Content even if
            // reworded text exists; otherwise RewordedContent is used when HasBeenReworded is true
            // and it is non-empty, falling back to Content.
            foreach (SnippetModel snippet in section.Snippets)
            {
                //Assume you can't reword a quote
                if (snippet.IsQuote && snippet.Content != null && snippet.Content != "")
                {
                    wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                }
                else if (snippet.HasBeenReworded == true && snippet.RewordedContent != null && snippet.RewordedContent != "")
                {
                    wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                }
                else if (snippet.Content != null && snippet.Content != "")
                {
                    wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                }
            }
            // Only one level of nesting is walked here; sections under a child section are not
            // counted.
            foreach (SectionModel subsection in section.ChildSections)
            {
                if (subsection.Name != null && subsection.Name != "")
                {
                    wordCount += subsection.Name.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                }
                foreach (SnippetModel snippet in subsection.Snippets)
                {
                    //Assume you can't reword a quote
                    if (snippet.IsQuote && snippet.Content != null && snippet.Content != "")
                    {
                        wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                    }
                    else if (snippet.HasBeenReworded == true && snippet.RewordedContent != null && snippet.RewordedContent != "")
                    {
                        wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                    }
                    else if (snippet.Content != null && snippet.Content != "")
                    {
                        wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                    }
                }
            }

            // A section with no name, snippets or children returns 0.
            return wordCount;
        }

        #region Public Helpers

        /// <summary>
        /// Totals the project's written words: the title, the author name, and for each root
        /// section from the third onward its name, snippets and task snippets, plus the same for
        /// each direct child section. This total is the denominator in both percentage methods and
        /// is subtracted from the target for the remaining segment, so a change here moves every
        /// segment.
        /// </summary>
        public int getWrittenWordCount()
        {
            int wordCount = 0;

            char[] delimitChars = { ' ', '\r', '\n' };

            if (!String.IsNullOrEmpty(Globals.ProjectData.ProjectTitle))
            {
                wordCount += Globals.ProjectData.ProjectTitle.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
            }
            if (!String.IsNullOrEmpty(Globals.ProjectData.AuthorName))
            {
                // The author name adds one word beyond its own split count, so a two-word name
                // adds 3.
                wordCount += Globals.ProjectData.AuthorName.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length + 1;
            }

            // IndexOf gives a section's position in the list, so the first two root sections
            // (positions 0 and 1) are skipped, the same rule SectionFilter and
            // getAllSectionWordCount apply. A section object listed twice is judged by its first
            // position.
            foreach (SectionModel rootSection in Globals.ProjectData.Sections)
            {
                if (Globals.ProjectData.Sections.IndexOf(rootSection) > 1)
                {
                    if (!String.IsNullOrEmpty(rootSection.Name))
                    {
                        wordCount += rootSection.Name.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                    }
                    foreach (SnippetModel snippet in rootSection.Snippets)
                    {
                        //Assume you can't reword a quote
                        if (snippet.IsQuote && !String.IsNullOrEmpty(snippet.Content))
                        {
                            wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        else if (snippet.HasBeenReworded == true && !String.IsNullOrEmpty(snippet.RewordedContent))
                        {
                            wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        else if (!String.IsNullOrEmpty(snippet.Content))
                        {
                            wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                    }
                    // Task snippets use the same quote and reword rule as section snippets.
                    foreach (TaskModel task in rootSection.Tasks)
                    {
                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            //Assume you can't reword a quote
                            if (snippet.IsQuote && !String.IsNullOrEmpty(snippet.Content))
                            {
                                wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else if (snippet.HasBeenReworded == true && !String.IsNullOrEmpty(snippet.RewordedContent))
                            {
                                wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else if (!String.IsNullOrEmpty(snippet.Content))
                            {
                                wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                        }
                    }

                    // Child sections are read one level deep; their own children are not visited.
                    foreach (SectionModel subsection in rootSection.ChildSections)
                    {
                        if (!String.IsNullOrEmpty(subsection.Name))
                        {
                            wordCount += subsection.Name.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        foreach (SnippetModel snippet in subsection.Snippets)
                        {
                            //Assume you can't reword a quote
                            if (snippet.IsQuote && !String.IsNullOrEmpty(snippet.Content))
                            {
                                wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else if (snippet.HasBeenReworded == true && !String.IsNullOrEmpty(snippet.RewordedContent))
                            {
                                wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else if (!String.IsNullOrEmpty(snippet.Content))
                            {
                                wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                        }
                        foreach (TaskModel task in subsection.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                //Assume you can't reword a quote
                                if (snippet.IsQuote && !String.IsNullOrEmpty(snippet.Content))
                                {
                                    wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                                else if (snippet.HasBeenReworded == true && !String.IsNullOrEmpty(snippet.RewordedContent))
                                {
                                    wordCount += snippet.RewordedContent.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                                else if (!String.IsNullOrEmpty(snippet.Content))
                                {
                                    wordCount += snippet.Content.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                            }
                        }
                    }
                }
            }

            return wordCount;
        }

        /// <summary>
        /// Sums getSectionWordCount over root sections from position 2 onward, so it leaves out the
        /// title, the author and the task snippets that getWrittenWordCount includes.
        /// </summary>
        public int getAllSectionWordCount()
        {
            int wordCount = 0;

            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                if (Globals.ProjectData.Sections.IndexOf(section) >= 2)
                {
                    wordCount += getSectionWordCount(section);
                }
            }

            return wordCount;
        }

        /// <summary>
        /// Returns wordCount as a percentage of the written total; for example, 50 words of 200
        /// gives 25. A zero total returns 0 instead of dividing by zero.
        /// </summary>
        public double getPercentageOfTotalWordCount(int wordCount)
        {
            int totalWordCount = this.getWrittenWordCount();

            if (totalWordCount > 0 == true)
            {
                return ((double)wordCount / totalWordCount * 100);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Scales against whichever is larger, the written total or the target, so the bar's scale
        /// grows once the target is passed. With a target of 1000 and 400 written, 100 words gives
        /// 10; with 1500 written, it gives 100 / 1500 * 100, about 6.67. When both are zero the
        /// result is 0.
        /// </summary>
        public double getPercentageOfTargetWordCount(int wordCount)
        {
            int totalWordCount = this.getWrittenWordCount();

            // This branch applies once writing has reached the target; the written total then
            // stands for 100 percent.
            if (totalWordCount >= Globals.ProjectData.WordCount == true && totalWordCount > 0)
            {
                return ((double)wordCount / totalWordCount * 100);
            }
            else if (Globals.ProjectData.WordCount > 0 == true)
            {
                return ((double)wordCount / Globals.ProjectData.WordCount * 100);
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #endregion

        #region Callbacks

        /// <summary>
        /// Rejects the first two root sections, by their position in the project's sections, and
        /// accepts every later one. This matches the IndexOf checks in the counting methods, which
        /// also leave out the first two root sections.
        /// </summary>
        private void SectionFilter(object sender, FilterEventArgs e)
        {
            // IndexOf returns -1 for an item that is not in the list or is not a SectionModel, so
            // such items are rejected too.
            if (Globals.ProjectData.Sections.IndexOf(e.Item as SectionModel) <= 1)
            {
                e.Accepted = false;
            }
            else
            {
                e.Accepted = true;
            }
        }

        /// <summary>
        /// Each Loaded handler sizes its part once when it first appears; later changes reach the
        /// bar only through Update.
        /// </summary>
        private void SectionItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateItemsControl();
        }

        /// <summary>
        /// Sets Globals.ProjectData as the sender's DataContext, so bindings beneath it that have
        /// no source of their own resolve against the project.
        /// </summary>
        private void WordCountBar_Loaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).DataContext = Globals.ProjectData;
        }

        /// <summary>
        /// Expects the sender to be a TextBlock generated for a section item, with that
        /// SectionModel as its DataContext.
        /// </summary>
        private void Section_TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            updateSectionTextBlock(sender);
        }

        private void Details_TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            updateDetailsTextBlock();
        }

        private void Remaining_TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            updateRemainingTextBlock();
        }

        private void targetOffset_Loaded(object sender, RoutedEventArgs e)
        {
            updateTargetOffset();
        }
        #endregion

        #region UI Helpers

        /// <summary>
        /// Sizes and labels one section's segment. Its width follows parentGrid's ActualWidth
        /// through percentConverter, but the percentage given as ConverterParameter is a string
        /// fixed when this call runs. The width therefore tracks grid resizes but not word-count
        /// changes until this runs again.
        /// </summary>
        private void updateSectionTextBlock(object obj)
        {
            TextBlock textBlock = obj as TextBlock; 
            SectionModel section = textBlock.DataContext as SectionModel;
            int wordCount = getSectionWordCount(section);

            //Create binding data
            Binding widthBindingData = new Binding("ActualWidth");
            widthBindingData.Mode = BindingMode.OneWay;
            widthBindingData.ElementName = "parentGrid";
            widthBindingData.Converter = this.Resources["percentConverter"] as IValueConverter;
            // The percentage is turned into text with the current culture's default double
            // formatting, and the converter receives that text.
            widthBindingData.ConverterParameter = this.getPercentageOfTargetWordCount(wordCount).ToString();

            // section.Colour is parsed as a colour string, such as a "#AARRGGBB" value or a named
            // colour, and the result is cast to SolidColorBrush.
            textBlock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(section.Colour);
            textBlock.ToolTip = section.Name + "\n" + wordCount.ToString() + " Words";
            AutomationProperties.SetName(textBlock, section.Name + "\n" + wordCount.ToString() + " Words");

            //Attach up binding data
            textBlock.SetBinding(TextBlock.WidthProperty, widthBindingData);
            // Pushes the binding's value to Width now instead of waiting for the next source
            // change.
            textBlock.GetBindingExpression(TextBlock.WidthProperty).UpdateTarget();

        }

        /// <summary>
        /// Sizes the first segment, for the title and author. It counts them as getWrittenWordCount
        /// does, extra author word included, so this segment matches their share of the written
        /// total.
        /// </summary>
        private void updateDetailsTextBlock()
        {
            TextBlock textBlock = Details_TextBlock;

            int detailsWordCount = 0;

            char[] delimitChars = { ' ', '\r', '\n' };

            if (Globals.ProjectData.ProjectTitle != null && Globals.ProjectData.ProjectTitle != "")
            {
                detailsWordCount += Globals.ProjectData.ProjectTitle.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length;
            }
            if (Globals.ProjectData.AuthorName != null && Globals.ProjectData.AuthorName != "")
            {
                detailsWordCount += Globals.ProjectData.AuthorName.Split(delimitChars, StringSplitOptions.RemoveEmptyEntries).Length + 1;
            }

            //Create binding data
            Binding widthBindingData = new Binding("ActualWidth");
            widthBindingData.Mode = BindingMode.OneWay;
            widthBindingData.ElementName = "parentGrid";
            widthBindingData.Converter = this.Resources["percentConverter"] as IValueConverter;
            widthBindingData.ConverterParameter = this.getPercentageOfTargetWordCount(detailsWordCount).ToString();

            textBlock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFF9F");
            textBlock.ToolTip = "Title and Author\n" + detailsWordCount.ToString() + " Words";
            AutomationProperties.SetName(textBlock, "Title and Author\n" + detailsWordCount.ToString() + " Words");

            //Attach up binding data
            textBlock.SetBinding(TextBlock.WidthProperty, widthBindingData);
            textBlock.GetBindingExpression(TextBlock.WidthProperty).UpdateTarget();

        }

        /// <summary>
        /// The red segment shows how many words are left to reach the target; for example, a target
        /// of 1000 with 400 written gives 600 and a width of 60 percent. Once writing reaches or
        /// passes the target, the count is clamped to 0, which gives a zero-width segment.
        /// </summary>
        private void updateRemainingTextBlock()
        {
            TextBlock textBlock = Remaining_TextBlock;

            int remainingWordCount = Globals.ProjectData.WordCount - this.getWrittenWordCount();

            if (remainingWordCount < 0)
            {
                remainingWordCount = 0;
            }

            //Create binding data
            Binding widthBindingData = new Binding("ActualWidth");
            widthBindingData.Mode = BindingMode.OneWay;
            widthBindingData.ElementName = "parentGrid";
            widthBindingData.Converter = this.Resources["percentConverter"] as IValueConverter;
            widthBindingData.ConverterParameter = this.getPercentageOfTargetWordCount(remainingWordCount).ToString();

            textBlock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF3E3E");
            textBlock.Text = remainingWordCount.ToString();
            textBlock.ToolTip = "Remaining Word Count\n" + remainingWordCount.ToString() + " Words";
            AutomationProperties.SetName(textBlock, "Remaining Word Count\n" + remainingWordCount.ToString() + " Words");

            //Attach up binding data
            textBlock.SetBinding(TextBlock.WidthProperty, widthBindingData);
            textBlock.GetBindingExpression(TextBlock.WidthProperty).UpdateTarget();

        }

        /// <summary>
        /// Places the target marker. Passing the target itself gives 100 percent while writing is
        /// at or below it, and target / written * 100 once it is exceeded, so a target of 1000 with
        /// 1250 written puts the marker at 80 percent of the width.
        /// </summary>
        private void updateTargetOffset()
        {
            StackPanel targetIndicator = targetOffset;

            //Create binding data
            Binding targetIndicatorBinding = new Binding("ActualWidth");
            targetIndicatorBinding.Mode = BindingMode.OneWay;
            targetIndicatorBinding.ElementName = "parentGrid";
            targetIndicatorBinding.Converter = this.Resources["percentConverter"] as IValueConverter;
            targetIndicatorBinding.ConverterParameter = this.getPercentageOfTargetWordCount(Globals.ProjectData.WordCount).ToString();

            //Attach up binding data
            targetIndicator.SetBinding(StackPanel.WidthProperty, targetIndicatorBinding);
            targetIndicator.GetBindingExpression(StackPanel.WidthProperty).UpdateTarget();
        }

        /// <summary>
        /// Rebinds the item list to the validSections resource, then refreshes the section segment
        /// inside each generated item container.
        /// </summary>
        private void updateItemsControl()
        {
            //Update control visuals
            Binding controlsBindingData = new Binding();
            controlsBindingData.Source = this.Resources["validSections"];
            SectionItemControl.SetBinding(ItemsControl.ItemsSourceProperty, controlsBindingData);

            foreach (Object item in SectionItemControl.Items)
            {
                // ContainerFromItem gives null for items whose containers do not exist yet. Those
                // items are skipped here and are sized by Section_TextBlock_Loaded when they load.
                DependencyObject container = SectionItemControl.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    // Descends only through each element's first child, stopping at an element
                    // whose ToString contains "TextBlock" or at a leaf, so the section TextBlock
                    // must lie on that first-child path.
                    while (container != null && container.ToString().Contains("TextBlock") == false)
                    {
                        if (VisualTreeHelper.GetChildrenCount(container as FrameworkElement) > 0)
                        {
                            container = VisualTreeHelper.GetChild(container as FrameworkElement, 0);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The as-cast discards a leaf that is not a TextBlock, so a search that ends
                    // without a match updates nothing.
                    TextBlock newTextBlock = container as TextBlock;
                    if (newTextBlock != null)
                    {
                        this.updateSectionTextBlock(newTextBlock);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every part of the bar from the current project data, and is needed after the
        /// project's text, sections or target change because the bindings carry fixed percentages.
        /// Each update method calls getWrittenWordCount, so the whole project is walked again for
        /// every segment.
        /// </summary>
        public void Update()
        {
            this.updateItemsControl();
            this.updateDetailsTextBlock();
            this.updateRemainingTextBlock();
            this.updateTargetOffset();

            // InvalidateVisual and UpdateLayout force a redraw and a synchronous layout pass, so
            // the new widths show at once.
            this.InvalidateVisual();
            this.UpdateLayout();
        }

        #endregion
    }
}
