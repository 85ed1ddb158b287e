/*
 * Drives the publish tab: a button handler exports the project to Word through ExportToWord, and
 * four health-check panels show progress for tasks, sources, snippets and written words. Every
 * count is recomputed on each refresh by walking Globals.ProjectData through its sections, their
 * tasks and one level of child sections, and nothing is cached between calls. Each panel refreshes
 * on its own Loaded event, and updateHealthChecks or updateWordsHealthCheck can be called to
 * refresh them again. The reference-style combo box and the uncited-sources checkbox write
 * straight into the project data and the global settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WritingHelper.Models;


namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for PublishTabControl.xaml
    /// </summary>
    public partial class PublishTabControl : UserControl
    {
        public PublishTabControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles a mouse press on the publish button. Analytics are sent only when a connection
        /// is reported; when offline, a click counter in the settings is incremented instead. The
        /// export itself runs in both cases.
        /// </summary>
        private void publishToWord(object sender, MouseButtonEventArgs e)
        {
            if (!Globals.ProjectData.HasInternetConnection())
            {
                Globals.Settings.OA_PublishButtonClicks += 1;
            }
            else
            {
                /* Google Analytics doesn't allow "." as part of the event label */
                string externalEventValue = "Not Found";
                // Maps the Word version string to a label for the analytics event. For example,
                // "15.0" becomes "Office 2013". Any value not listed, null included, leaves "Not
                // Found".
                switch (Globals.WordVersion)
                {
                    case "7.0":
                        externalEventValue = "Office 97";
                        break;
                    case "8.0":
                        externalEventValue = "Office 98";
                        break;
                    case "9.0":
                        externalEventValue = "Office 2000";
                        break;
                    case "10.0":
                        externalEventValue = "Office XP";
                        break;
                    case "11.0":
                        externalEventValue = "Office 2003";
                        break;
                    case "12.0":
                        externalEventValue = "Office 2007";
                        break;
                    case "14.0":
                        externalEventValue = "Office 2010";
                        break;
                    case "15.0":
                        externalEventValue = "Office 2013";
                        break;
                    case "16.0":
                        externalEventValue = "Office 365/2019/2016";
                        break;
                }

                // The third argument is the OpenWord setting converted to an integer.
                Analytics.SendEvent("Publish to Word", externalEventValue, Convert.ToInt32(Globals.Settings.OpenWord));
            }

            // The exporter is created before the dispatcher calls so that the idle-priority
            // delegate can capture it.
            ExportToWord export =  new ExportToWord();

            // Each Invoke blocks until its delegate has run. Because the export is queued at
            // ApplicationIdle, the pending layout and render work from this text change is
            // processed first, so the label reads "Publishing..." while the export runs.
            Application.Current.Dispatcher.Invoke(new Action(() => {PublishButtonText.Text = "Publishing...";}), DispatcherPriority.Render);
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The wait cursor overrides every element's cursor during the export, and setting
                // it back to null hands cursor control back to the elements.
                Mouse.OverrideCursor = Cursors.Wait;
                export.exportProjectToWordStatic();
                Mouse.OverrideCursor = null;
            }), DispatcherPriority.ApplicationIdle);
            // Restores the label only after the export call has returned.
            Application.Current.Dispatcher.Invoke(new Action(() => {PublishButtonText.Text = "Publish to Word";}), DispatcherPriority.Render);
        }

        /// <summary>
        /// Refreshes all four panels in turn. Each panel reads ProjectData afresh, so the order
        /// does not change the results.
        /// </summary>
        public void updateHealthChecks()
        {
            updateTaskHealthCheck();
            updateSourceHealthCheck();
            updateSnippetHealthCheck();
            updateWordsHealthCheck();
        }

        /// <summary>
        /// Value is set to the completed tasks and maxValue to all tasks, both before updateBar,
        /// because that method reads them together. With 10 tasks of which 4 are completed, the
        /// total shows 10 and the remaining count shows 6.
        /// </summary>
        private void updateTaskHealthCheck()
        {
            /* Review -> Tasks */
            completedTasksBar.minValue = 0;
            completedTasksBar.Value = getCompleteTaskCount();
            completedTasksBar.maxValue = getTaskCount();
            completedTasksBar.updateBar();
            TaskTotal.Text = completedTasksBar.maxValue.ToString();
            RemainingTasks.Text = (completedTasksBar.maxValue - completedTasksBar.Value).ToString();
        }

        /// <summary>
        /// Custom sources are left out here just as getIncompleteSources leaves them out, which
        /// keeps Value between 0 and maxValue. With 5 sources, 1 of them Custom and 1 other
        /// incomplete, maxValue is 4, Value is 3 and 1 is shown as remaining.
        /// </summary>
        private void updateSourceHealthCheck()
        {
            /* Review -> Sources */
            int sourceCountExManual = 0;
            foreach (SourceModel source in Globals.ProjectData.Sources)
            {
                if (source.Type != SourceType.Custom)
                {
                    sourceCountExManual++;
                }
            }
            completedSourcesBar.minValue = 0;
            completedSourcesBar.Value = sourceCountExManual - getIncompleteSources();
            completedSourcesBar.maxValue = sourceCountExManual;
            completedSourcesBar.updateBar();
            SourceTotal.Text = completedSourcesBar.maxValue.ToString();
            RemainingSources.Text = (completedSourcesBar.maxValue - completedSourcesBar.Value).ToString();
        }

        /// <summary>
        /// Both counts walk the same sections and a complete snippet is always among those counted,
        /// so the remaining figure is never negative.
        /// </summary>
        private void updateSnippetHealthCheck()
        {
            completedSnippetsBar.minValue = 0;
            completedSnippetsBar.Value = getCompleteSnippetCount();
            completedSnippetsBar.maxValue = getSnippetCount();
            completedSnippetsBar.updateBar();
            SnippetTotal.Text = completedSnippetsBar.maxValue.ToString();
            RemainingSnippets.Text = (completedSnippetsBar.maxValue - completedSnippetsBar.Value).ToString();
        }

        /// <summary>
        /// Unlike the other panels, this one sets no StatBar fields. WordsTotal shows the project's
        /// WordCount value, WrittenWords shows the count computed by getWrittenWordCount, and
        /// wordCountBar redraws through its own Update.
        /// </summary>
        public void updateWordsHealthCheck()
        {
            WordsTotal.Text = Globals.ProjectData.WordCount.ToString();
            WrittenWords.Text = getWrittenWordCount().ToString();
            wordCountBar.Update();
        }

        /// <summary>
        /// Adds up the words in the title, in the author line and in the names and snippets of
        /// sections from index 2 on, together with their tasks' snippets and one level of child
        /// sections and their tasks. Text is split on spaces, carriage returns and line feeds with
        /// empty entries dropped, so "a  b\r\nc" gives 3, while a tab does not separate words.
        /// </summary>
        private int getWrittenWordCount()
        {
            int writtenWords = 0;
            char[] delimiterChars = { ' ', '\r', '\n' };
            if (!string.IsNullOrEmpty(Globals.ProjectData.ProjectTitle))
            {
                // Each text is checked with IsNullOrEmpty before Split, since calling Split on a
                // null string would throw.
                writtenWords += Globals.ProjectData.ProjectTitle.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
            }

            /* Don't forget to count "By" before author name */
            if (!string.IsNullOrEmpty(Globals.ProjectData.AuthorName))
            {
                // An author name of two words adds 3 to the count.
                writtenWords += Globals.ProjectData.AuthorName.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length + 1;
            }
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                // Only sections at index 2 and later are counted here, while the snippet counts
                // start at index 1. IndexOf returns the first match, so a section object listed
                // twice is judged by its first position.
                if (Globals.ProjectData.Sections.IndexOf(section) > 1)
                {
                    if (!string.IsNullOrEmpty(section.Name))
                    {
                        writtenWords += section.Name.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                    }
                    foreach (SnippetModel snippet in section.Snippets)
                    {
                        // Exactly one text is counted per snippet. A quote with content counts its
                        // original Content; otherwise RewordedContent is used when HasBeenReworded
                        // is true and it is not empty, falling back to Content. A quote with empty
                        // Content therefore drops into the reworded branch. The same rule is
                        // repeated below for task snippets, child-section snippets and child-task
                        // snippets.
                        if (snippet.IsQuote && !string.IsNullOrEmpty(snippet.Content))
                        {
                            writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        else
                        {
                            if (snippet.HasBeenReworded == true && !string.IsNullOrEmpty(snippet.RewordedContent))
                            {
                                writtenWords += snippet.RewordedContent.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(snippet.Content))
                                {
                                    writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                            }
                        }
                    }
                    // Snippets attached to the section's tasks are counted with the same rule.
                    foreach (Models.TaskModel task in section.Tasks)
                    {
                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            if (snippet.IsQuote && !string.IsNullOrEmpty(snippet.Content))
                            {
                                writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else
                            {
                                if (snippet.HasBeenReworded == true && !string.IsNullOrEmpty(snippet.RewordedContent))
                                {
                                    writtenWords += snippet.RewordedContent.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(snippet.Content))
                                    {
                                        writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                    }
                                }
                            }
                        }
                    }
                    // Only one level of child sections is walked; the child sections of a child
                    // are not counted.
                    foreach (SectionModel childSection in section.ChildSections)
                    {
                        if (!string.IsNullOrEmpty(childSection.Name))
                        {
                            writtenWords += childSection.Name.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        foreach (SnippetModel snippet in childSection.Snippets)
                        {
                            if (snippet.IsQuote && !string.IsNullOrEmpty(snippet.Content))
                            {
                                writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                            }
                            else
                            {
                                if (snippet.HasBeenReworded == true && !string.IsNullOrEmpty(snippet.RewordedContent))
                                {
                                    writtenWords += snippet.RewordedContent.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(snippet.Content))
                                    {
                                        writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                    }
                                }
                            }
                        }
                        foreach (Models.TaskModel task in childSection.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                if (snippet.IsQuote && !string.IsNullOrEmpty(snippet.Content))
                                {
                                    writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                }
                                else
                                {
                                    if (snippet.HasBeenReworded == true && !string.IsNullOrEmpty(snippet.RewordedContent))
                                    {
                                        writtenWords += snippet.RewordedContent.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(snippet.Content))
                                        {
                                            writtenWords += snippet.Content.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries).Length;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return writtenWords;
        }

        /// <summary>
        /// Counts every snippet in sections from index 1 on, including their tasks and one level of
        /// child sections with their tasks. The section at index 0 is left out.
        /// </summary>
        private int getSnippetCount()
        {
            int snippetCount = 0;
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                if (Globals.ProjectData.Sections.IndexOf(section) > 0)
                {
                    snippetCount += section.Snippets.Count;
                    foreach (Models.TaskModel task in section.Tasks)
                    {
                        snippetCount += task.Snippets.Count;
                    }
                    foreach (SectionModel childSection in section.ChildSections)
                    {
                        snippetCount += childSection.Snippets.Count;
                        foreach (Models.TaskModel task in childSection.Tasks)
                        {
                            snippetCount += task.Snippets.Count;
                        }
                    }
                }
            }
            return snippetCount;
        }

        /// <summary>
        /// Walks the same places as getSnippetCount. A snippet counts as complete only when
        /// MetaDataComplete is set and it is either a quote or reworded, so a reworded snippet with
        /// incomplete metadata is not counted.
        /// </summary>
        private int getCompleteSnippetCount()
        {
            int completeSnippetCount = 0;
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                if (Globals.ProjectData.Sections.IndexOf(section) > 0)
                {
                    foreach (SnippetModel snippet in section.Snippets)
                    {
                        if (snippet.MetaDataComplete)
                        {
                            // HasBeenReworded is compared with true, so only a true value counts.
                            if (snippet.IsQuote || snippet.HasBeenReworded == true)
                            {
                                completeSnippetCount++;
                            }
                        }
                    }
                    foreach (Models.TaskModel task in section.Tasks)
                    {
                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            if (snippet.MetaDataComplete)
                            {
                                if (snippet.IsQuote || snippet.HasBeenReworded == true)
                                {
                                    completeSnippetCount++;
                                }
                            }
                        }
                    }
                    foreach (SectionModel childSection in section.ChildSections)
                    {
                        foreach (SnippetModel snippet in childSection.Snippets)
                        {
                            if (snippet.MetaDataComplete)
                            {
                                if (snippet.IsQuote || snippet.HasBeenReworded == true)
                                {
                                    completeSnippetCount++;
                                }
                            }
                        }
                        foreach (Models.TaskModel task in childSection.Tasks)
                        {
                            foreach (SnippetModel snippet in task.Snippets)
                            {
                                if (snippet.MetaDataComplete)
                                {
                                    if (snippet.IsQuote || snippet.HasBeenReworded == true)
                                    {
                                        completeSnippetCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return completeSnippetCount;
        }

        /// <summary>
        /// Unlike the snippet counts, tasks are counted in every section, index 0 included, plus
        /// one level of child sections.
        /// </summary>
        private int getTaskCount()
        {
            int taskCount = 0;
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                taskCount += section.Tasks.Count;

                foreach (SectionModel childSection in section.ChildSections)
                {
                    taskCount += childSection.Tasks.Count;
                }
            }

            return taskCount;
        }

        /// <summary>
        /// Walks the same sections as getTaskCount, so the completed count never exceeds the total.
        /// </summary>
        private int getCompleteTaskCount()
        {
            int completedTaskCount = 0;
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                foreach (Models.TaskModel task in section.Tasks)
                {
                    if (task.Completed)
                    {
                        completedTaskCount++;
                    }
                }

                foreach (SectionModel childSection in section.ChildSections)
                {
                    foreach (Models.TaskModel task in childSection.Tasks)
                    {
                        if (task.Completed)
                        {
                            completedTaskCount++;
                        }
                    }
                }
            }

            return completedTaskCount;
        }

        /// <summary>
        /// Counts non-Custom sources whose metadata is incomplete, matching the total built in
        /// updateSourceHealthCheck.
        /// </summary>
        private int getIncompleteSources()
        {
            int incompleteSources = 0;
            foreach (SourceModel source in Globals.ProjectData.Sources)
            {
                if (!source.MetaDataComplete && source.Type != SourceType.Custom)
                {
                    incompleteSources++;
                }
            }
            return incompleteSources;
        }

        /// <summary>
        /// Each review handler asks the main window to act as if the named navigation button had
        /// been pressed; the string picks which button.
        /// </summary>
        private void reviewTasks(object sender, MouseButtonEventArgs e)
        {
            Globals.MainWindow.triggerNavButton("StructureButton");
        }

        private void reviewSources(object sender, MouseButtonEventArgs e)
        {
            Globals.MainWindow.triggerNavButton("SourcesButton");
        }

        private void reviewSnippets(object sender, MouseButtonEventArgs e)
        {
            Globals.MainWindow.triggerNavButton("SnippetsButton");
        }

        private void reviewWords(object sender, MouseButtonEventArgs e)
        {
            Globals.MainWindow.triggerNavButton("ReviewButton");
        }

        /// <summary>
        /// Each panel fills itself on its own Loaded event, independently of updateHealthChecks.
        /// </summary>
        private void TaskHealthCheck_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            updateTaskHealthCheck();
        }

        private void SourceHealthCheck_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            updateSourceHealthCheck();
        }

        private void SnippetHealthCheck_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            updateSnippetHealthCheck();
        }

        private void WordCountHealthCheck_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            updateWordsHealthCheck();
        }

        /// <summary>
        /// Fills the style list with the styles ExportToWord reports. When none are reported, a
        /// single message item is shown, and because no saved style can be found in an empty list,
        /// index 0 is selected, so ReferenceStyle takes the message text. A saved style is kept
        /// only if it appears in the list; otherwise the first style replaces it.
        /// </summary>
        public void LoadReferenceStyleSelector()
        {
            List<String> defaultStyles = new ExportToWord().getDefaultStyles();
            if (defaultStyles.Count > 0)
            {
                ReferenceSelector.ItemsSource = defaultStyles;
            }
            else
            {
                ReferenceSelector.ItemsSource = new List<String> { "Detected version of Word does not support bibliography export" };
            }

            if (!string.IsNullOrEmpty(Globals.ProjectData.ReferenceStyle) && defaultStyles.Contains(Globals.ProjectData.ReferenceStyle))
            {
                ReferenceSelector.SelectedIndex = defaultStyles.IndexOf(Globals.ProjectData.ReferenceStyle);
            }
            else
            {
                ReferenceSelector.SelectedIndex = 0;
            }
            // Setting SelectedIndex raises SelectionChanged only when the index actually changes.
            // This line writes the style again so that ReferenceStyle always matches the shown
            // selection.
            Globals.ProjectData.ReferenceStyle = (String)ReferenceSelector.SelectedItem;
        }

        private void ReferenceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores each new selection straight into the project data.
            Globals.ProjectData.ReferenceStyle = (String)(sender as ComboBox).SelectedItem;
        }

        /// <summary>
        /// Binds the checkbox to Globals.Settings in code each time it loads. TwoWay mode shows the
        /// current UseUncitedSources value and also writes a tick or untick back to it.
        /// </summary>
        private void UseUncitedSourcesCheckbox_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.CheckBox).DataContext = Globals.Settings;
            Binding myBinding = new Binding("UseUncitedSources");
            myBinding.Mode = BindingMode.TwoWay;
            (sender as System.Windows.Controls.CheckBox).SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, myBinding);
        }
    }
}
