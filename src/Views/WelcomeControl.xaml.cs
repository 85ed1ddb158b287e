/*
 * Code-behind for the welcome screen that lists recent projects and lets the user create, open,
 * browse for or delete a project. Selection lives in one field, selectedProject, which mouse
 * clicks, keyboard arrows and the first item's Loaded event all set; highlightSelectedProject then
 * restyles every row to match it. Every successful create or open clears the current source in
 * Models.Globals and refreshes the same seven content views, while a failed open hides all content
 * and shows the Welcome view again. When the grid is first sized, the main window's navigation and
 * three menu entries are disabled and a deferred call opens any project passed on the command line
 * and may offer the web version, once per run.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WritingHelper.Views
{
    public partial class WelcomeControl
    {
        /// <summary>
        /// The recent project currently picked in the list, or null when none is picked. Open and
        /// Delete do nothing while it is null.
        /// </summary>
        private RecentProject selectedProject;

        /// <summary>
        /// Mirrors whether the scroll viewer is showing its vertical scroll bar; being a dependency
        /// property, it can be used by XAML bindings and triggers.
        /// </summary>
        public bool ScrollBarVisible
        {
            get
            {
                return (bool)GetValue(scrollBarVisible);
            }
            set
            {
                SetValue(scrollBarVisible, value);
            }
        }

        public static readonly DependencyProperty scrollBarVisible =
            DependencyProperty.Register("ScrollBarVisible", typeof(bool), typeof(WelcomeControl));

        /// <summary>
        /// Hooks a value-changed listener onto the scroll viewer's computed vertical scroll bar
        /// visibility, because that read-only property raises no ordinary event the code could
        /// subscribe to.
        /// </summary>
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            var descriptor = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ScrollViewer.ComputedVerticalScrollBarVisibilityProperty, typeof(ScrollViewer));

            descriptor.AddValueChanged(scrollViewer, VerticalScrollBarIsChanged);
        }

        /// <summary>
        /// Visible maps to true; both Hidden and Collapsed map to false.
        /// </summary>
        private void VerticalScrollBarIsChanged(object sender, EventArgs e)
        {
            if (scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                ScrollBarVisible = true;
            }
            else
            {
                ScrollBarVisible = false;
            }
        }

        public WelcomeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new project. On success the current source is cleared before the seven views
        /// are refreshed so none of them shows data from the previous project, and the Project Info
        /// page is opened.
        /// </summary>
        private void newProjectButton_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (ViewModels.MainViewModel.New())
            {
                Models.Globals.CurrentSource = null;
                Models.Globals.CurrentSourcePath = null;
                Models.Globals.MainWindow.refreshContentControl("ProjectInfo");
                Models.Globals.MainWindow.refreshContentControl("QuestionReview");
                Models.Globals.MainWindow.refreshContentControl("Structure");
                Models.Globals.MainWindow.refreshContentControl("Sources");
                Models.Globals.MainWindow.refreshContentControl("Snippets");
                Models.Globals.MainWindow.refreshContentControl("Review");
                Models.Globals.MainWindow.refreshContentControl("Publish");
                Models.Globals.MainWindow.triggerNavButton("ProjectInfoButton");
            }
        }

        private void OpenProjectButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedProject();
        }

        /// <summary>
        /// Opens the project held in selectedProject, either from the Open button or from the
        /// Return key. Invoke on the dispatcher runs the work on the UI thread and waits for it to
        /// finish.
        /// </summary>
        private void OpenSelectedProject()
        {
            if (selectedProject != null)
            {
                App.Current.Dispatcher.Invoke((Action)delegate
                {
                    // Success refreshes the seven views in the same order as a new project, but no
                    // navigation button is triggered.
                    if (ViewModels.MainViewModel.Open(selectedProject.Path))
                    {
                        Models.Globals.CurrentSource = null;
                        Models.Globals.CurrentSourcePath = null;
                        Models.Globals.MainWindow.refreshContentControl("ProjectInfo");
                        Models.Globals.MainWindow.refreshContentControl("QuestionReview");
                        Models.Globals.MainWindow.refreshContentControl("Structure");
                        Models.Globals.MainWindow.refreshContentControl("Sources");
                        Models.Globals.MainWindow.refreshContentControl("Snippets");
                        Models.Globals.MainWindow.refreshContentControl("Review");
                        Models.Globals.MainWindow.refreshContentControl("Publish");
                    }
                    else
                    {
                        // Failure returns the window to its empty state: all content hidden, the
                        // project path emptied and the Welcome view made current and visible
                        // again.
                        Models.Globals.MainWindow.collapseAll(true);
                        Models.Globals.ProjectPath = "";
                        Models.Globals.MainWindow.currentContent = Models.Globals.MainWindow.getContentByName("Welcome");
                        Models.Globals.MainWindow.currentContent.Visibility = Visibility.Visible;
                    }
                });
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting. Any dialog result other than "No" or "Cancel"
        /// counts as consent, so only those two strings stop the deletion.
        /// </summary>
        private void DeleteProjectButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (selectedProject != null)
            {
                var w = new ChoiceDialog("Warning", "Are you sure you want to delete this project?\n\nAll Sources in the project will be deleted.\nThis action cannot be undone.",
                    new List<string> { "Yes", "No" });
                w.ShowDialog();
                if (w.DialogResult == "No" || w.DialogResult == "Cancel")
                {
                    return;
                }

                if (ViewModels.MainViewModel.DeleteProject(selectedProject.Path))
                {
                    // After a successful delete nothing is selected, so the Open and Delete
                    // controls are disabled until the user picks another row.
                    selectedProject = null;
                    OpenProjectGrid.IsEnabled = false;
                    DeleteProjectGrid.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Opens a project through the parameterless Open call; success and failure are handled as
        /// in OpenSelectedProject, but directly on the current thread.
        /// </summary>
        private void BrowseProjectButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModels.MainViewModel.Open())
            {
                Models.Globals.CurrentSource = null;
                Models.Globals.CurrentSourcePath = null;
                Models.Globals.MainWindow.refreshContentControl("ProjectInfo");
                Models.Globals.MainWindow.refreshContentControl("QuestionReview");
                Models.Globals.MainWindow.refreshContentControl("Structure");
                Models.Globals.MainWindow.refreshContentControl("Sources");
                Models.Globals.MainWindow.refreshContentControl("Snippets");
                Models.Globals.MainWindow.refreshContentControl("Review");
                Models.Globals.MainWindow.refreshContentControl("Publish");
            }
            else
            {
                Models.Globals.MainWindow.collapseAll(true);
                Models.Globals.ProjectPath = "";
                Models.Globals.MainWindow.currentContent = Models.Globals.MainWindow.getContentByName("Welcome");
                Models.Globals.MainWindow.currentContent.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// While the welcome screen is shown, the navigation panel stops taking clicks and items 1
        /// to 3 of the first program menu are disabled. The casts assume the first menu item and
        /// its children at those indexes are MenuItems.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Models.Globals.MainWindow.NavigationPanel.IsHitTestVisible = false;
            (((Models.Globals.MainWindow.ProgramMenu.Items[0] as System.Windows.Controls.MenuItem).Items[1] as System.Windows.Controls.MenuItem) as System.Windows.Controls.MenuItem).IsEnabled = false;
            (((Models.Globals.MainWindow.ProgramMenu.Items[0] as System.Windows.Controls.MenuItem).Items[2] as System.Windows.Controls.MenuItem) as System.Windows.Controls.MenuItem).IsEnabled = false;
            (((Models.Globals.MainWindow.ProgramMenu.Items[0] as System.Windows.Controls.MenuItem).Items[3] as System.Windows.Controls.MenuItem) as System.Windows.Controls.MenuItem).IsEnabled = false;

            // ContextIdle priority defers loadWithArgs until the dispatcher has finished its
            // higher-priority work such as layout and rendering, so the window is drawn before a
            // project opens or a dialog appears. Every size change queues another call;
            // loadWithArgs guards its work with initialLoadCompleted.
            this.Dispatcher.BeginInvoke(new Action(() => loadWithArgs()), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        private void RecentProjectsItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            updateProjectList();
        }

        /// <summary>
        /// Binds the items control one way to the list getRecentProjects returns at this moment;
        /// calling it again rebinds to a freshly read list.
        /// </summary>
        public void updateProjectList()
        {
            System.Windows.Data.Binding projectSource = new System.Windows.Data.Binding();
            projectSource.Mode = System.Windows.Data.BindingMode.OneWay;
            projectSource.Source = Models.Globals.Settings.getRecentProjects();
            RecentProjectsItemControl.SetBinding(ItemsControl.ItemsSourceProperty, projectSource);
            // getRecentProjects gives null when no recent project could be read.
            noRecentProjectsContainer.Visibility = projectSource.Source == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs as each row loads and auto-selects the row whose path equals the first project in
        /// the recent list. Paths are compared rather than references because the list is read
        /// again here and need not hold the same objects as the row's data context.
        /// </summary>
        private void RecentProject_Loaded(object sender, RoutedEventArgs e)
        {
            var projects = Models.Globals.Settings.getRecentProjects();
            var proj = (sender as FrameworkElement).DataContext as RecentProject;

            if (projects != null && projects.Count > 0 && proj != null && projects[0].Path == proj.Path)
            {
                selectedProject = proj;
                highlightSelectedProject();
                OpenProjectGrid.IsEnabled = true;
                DeleteProjectGrid.IsEnabled = true;
            }
        }

        /// <summary>
        /// Selecting a row by clicking its border enables the Open and Delete controls.
        /// </summary>
        private void RecentProject_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            selectedProject = (sender as FrameworkElement).DataContext as RecentProject;
            highlightSelectedProject();
            OpenProjectGrid.IsEnabled = true;
            DeleteProjectGrid.IsEnabled = true;
        }

        /// <summary>
        /// Assumes each row is a Border whose first child is a StackPanel holding four
        /// RichTextBoxes in this order: title, word count, created on, last edited. The hover look
        /// matches the selected look.
        /// </summary>
        private void RecentProject_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var rootBorder = sender as System.Windows.Controls.Border;
            System.Windows.Controls.StackPanel panel = System.Windows.Media.VisualTreeHelper.GetChild(rootBorder, 0) as System.Windows.Controls.StackPanel;
            System.Windows.Controls.RichTextBox title = System.Windows.Media.VisualTreeHelper.GetChild(panel, 0) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox wordCount = System.Windows.Media.VisualTreeHelper.GetChild(panel, 1) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox createdOn = System.Windows.Media.VisualTreeHelper.GetChild(panel, 2) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox lastEdited = System.Windows.Media.VisualTreeHelper.GetChild(panel, 3) as System.Windows.Controls.RichTextBox;

            // Vertical padding drops from 5 to 4 to offset the 1-pixel border on top and bottom,
            // so the row keeps its height.
            rootBorder.BorderThickness = new System.Windows.Thickness(1);
            rootBorder.Padding = new System.Windows.Thickness(5, 4, 5, 4);
            title.FontWeight = System.Windows.FontWeights.Bold;
            wordCount.FontWeight = System.Windows.FontWeights.Bold;
            createdOn.FontWeight = System.Windows.FontWeights.Bold;
            lastEdited.FontWeight = System.Windows.FontWeights.Bold;
        }

        private void RecentProject_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var rootBorder = sender as System.Windows.Controls.Border;
            System.Windows.Controls.StackPanel panel = System.Windows.Media.VisualTreeHelper.GetChild(rootBorder, 0) as System.Windows.Controls.StackPanel;
            System.Windows.Controls.RichTextBox title = System.Windows.Media.VisualTreeHelper.GetChild(panel, 0) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox wordCount = System.Windows.Media.VisualTreeHelper.GetChild(panel, 1) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox createdOn = System.Windows.Media.VisualTreeHelper.GetChild(panel, 2) as System.Windows.Controls.RichTextBox;
            System.Windows.Controls.RichTextBox lastEdited = System.Windows.Media.VisualTreeHelper.GetChild(panel, 3) as System.Windows.Controls.RichTextBox;

            // Reference comparison: the selected row keeps its highlight when the pointer leaves,
            // any other row goes back to normal.
            if ((rootBorder.DataContext as RecentProject) != selectedProject)
            {
                rootBorder.BorderThickness = new System.Windows.Thickness(0);
                rootBorder.Padding = new System.Windows.Thickness(5);
                title.FontWeight = System.Windows.FontWeights.Normal;
                wordCount.FontWeight = System.Windows.FontWeights.Normal;
                createdOn.FontWeight = System.Windows.FontWeights.Normal;
                lastEdited.FontWeight = System.Windows.FontWeights.Normal;
            }
        }

        /// <summary>
        /// Restyles every row so only the one whose data context is selectedProject appears
        /// highlighted, using the same border, padding and weight values as the hover handlers.
        /// Each row's container comes from the item container generator and its first visual child
        /// is taken as the row's Border.
        /// </summary>
        public void highlightSelectedProject()
        {
            foreach (var item in RecentProjectsItemControl.Items)
            {
                System.Windows.Controls.Border rootBorder = System.Windows.Media.VisualTreeHelper.GetChild(RecentProjectsItemControl.ItemContainerGenerator.ContainerFromItem(item), 0) as System.Windows.Controls.Border;
                if (rootBorder != null)
                {
                    // Rows are made focusable and given logical focus so the key-up handler for
                    // the rows can receive Up, Down and Return.
                    rootBorder.Focusable = true;
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(rootBorder), rootBorder);
                }
                System.Windows.Controls.StackPanel panel = System.Windows.Media.VisualTreeHelper.GetChild(rootBorder, 0) as System.Windows.Controls.StackPanel;
                System.Windows.Controls.RichTextBox title = System.Windows.Media.VisualTreeHelper.GetChild(panel, 0) as System.Windows.Controls.RichTextBox;
                System.Windows.Controls.RichTextBox wordCount = System.Windows.Media.VisualTreeHelper.GetChild(panel, 1) as System.Windows.Controls.RichTextBox;
                System.Windows.Controls.RichTextBox createdOn = System.Windows.Media.VisualTreeHelper.GetChild(panel, 2) as System.Windows.Controls.RichTextBox;
                System.Windows.Controls.RichTextBox lastEdited = System.Windows.Media.VisualTreeHelper.GetChild(panel, 3) as System.Windows.Controls.RichTextBox;

                if ((rootBorder.DataContext as RecentProject) == selectedProject)
                {
                    rootBorder.BorderThickness = new System.Windows.Thickness(1);
                    rootBorder.Padding = new System.Windows.Thickness(5, 4, 5, 4);
                    title.FontWeight = System.Windows.FontWeights.Bold;
                    wordCount.FontWeight = System.Windows.FontWeights.Bold;
                    createdOn.FontWeight = System.Windows.FontWeights.Bold;
                    lastEdited.FontWeight = System.Windows.FontWeights.Bold;
                }
                else
                {
                    rootBorder.BorderThickness = new System.Windows.Thickness(0);
                    rootBorder.Padding = new System.Windows.Thickness(5);
                    title.FontWeight = System.Windows.FontWeights.Normal;
                    wordCount.FontWeight = System.Windows.FontWeights.Normal;
                    createdOn.FontWeight = System.Windows.FontWeights.Normal;
                    lastEdited.FontWeight = System.Windows.FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Preview (tunnelling) mouse-down fires before the RichTextBox inside the row can handle
        /// the click, so clicking the text still selects the row.
        /// </summary>
        private void TextBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            selectedProject = (sender as FrameworkElement).DataContext as RecentProject;
            highlightSelectedProject();
            OpenProjectGrid.IsEnabled = true;
            DeleteProjectGrid.IsEnabled = true;
        }

        /// <summary>
        /// Opens the project named by the first command-line argument, only on the first run of
        /// this method and only when arguments exist. The window is reset to the Welcome view
        /// before trying, so a failed open leaves the same empty state.
        /// </summary>
        private void loadWithArgs()
        {
            if (Models.Globals.ApplicationArgs.Length != 0 && !Models.Globals.initialLoadCompleted)
            {
                App.Current.Dispatcher.Invoke((Action)delegate
                {
                    Models.Globals.MainWindow.collapseAll(true);
                    Models.Globals.ProjectPath = "";
                    Models.Globals.MainWindow.currentContent = Models.Globals.MainWindow.getContentByName("Welcome");
                    Models.Globals.MainWindow.currentContent.Visibility = Visibility.Visible;

                    if (ViewModels.MainViewModel.Open(Models.Globals.ApplicationArgs[0]))
                    {
                        Models.Globals.CurrentSource = null;
                        Models.Globals.CurrentSourcePath = null;
                        Models.Globals.MainWindow.refreshContentControl("ProjectInfo");
                        Models.Globals.MainWindow.refreshContentControl("QuestionReview");
                        Models.Globals.MainWindow.refreshContentControl("Structure");
                        Models.Globals.MainWindow.refreshContentControl("Sources");
                        Models.Globals.MainWindow.refreshContentControl("Snippets");
                        Models.Globals.MainWindow.refreshContentControl("Review");
                        Models.Globals.MainWindow.refreshContentControl("Publish");
                    }
                    else
                    {
                        Models.Globals.MainWindow.collapseAll(true);
                        Models.Globals.ProjectPath = "";
                        Models.Globals.MainWindow.currentContent = Models.Globals.MainWindow.getContentByName("Welcome");
                        Models.Globals.MainWindow.currentContent.Visibility = Visibility.Visible;
                    }
                });
            }

            // This call must precede setting initialLoadCompleted, because displayWebVersionPrompt
            // only shows its dialog while the flag is still false. Setting the flag makes later
            // size-change calls skip both the argument load and the prompt.
            displayWebVersionPrompt();

            Models.Globals.initialLoadCompleted = true;
        }

        /// <summary>
        /// Offers the web version once per run when the PromptWebVersion setting is on. Settings
        /// are saved after the dialog closes whichever button was chosen; only the exact "Yes, use
        /// the new version" result launches the web version.
        /// </summary>
        private void displayWebVersionPrompt()
        {
            if (!Models.Globals.initialLoadCompleted && Models.Globals.Settings.PromptWebVersion)
            {
                // Give user opportunity to use new web version
                var w = new ChoiceCheckDialog("Writing Helper", "A new version of Writing Helper is now available!\n\nWould you like to use the new version, or stick with this version for now?", "Show this screen on startup", "PromptWebVersion",
                        new List<string> { "No, use this version", "Yes, use the new version" });
                w.ShowDialog();
                Models.Globals.Settings.SaveSettings();

                if (w.DialogResult == "Yes, use the new version")
                {
                    WritingHelperWeb web = new WritingHelperWeb();
                    web.LaunchWritingHelperWeb();
                }
            }
        }

        /// <summary>
        /// Keyboard navigation over Models.Globals.recentProjects. Example with three projects and
        /// the second selected (index 1): Up selects index 0, Down selects index 2; at index 0 Up
        /// and at the last index Down leave the selection unchanged. Return opens the selection.
        /// </summary>
        private void RecentProjectRow_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (selectedProject == null)
            {
                return;
            }

            var projIndex = Models.Globals.recentProjects.IndexOf(selectedProject);

            switch (e.Key)
            {
                case Key.Up:
                    if (projIndex != 0)
                    {
                        selectedProject = Models.Globals.recentProjects[projIndex - 1];
                        highlightSelectedProject();
                    }

                    return;

                case Key.Down:
                    if (projIndex != Models.Globals.recentProjects.Count - 1)
                    {
                        selectedProject = Models.Globals.recentProjects[projIndex + 1];
                        highlightSelectedProject();
                    }

                    return;

                case Key.Return:
                    OpenSelectedProject();
                    return;

            }
        }

        /// <summary>
        /// Picks the logo matching the preset theme: "Light Mode" uses the light logo, and both
        /// dark presets share the dark logo. Any other theme name leaves the Source as set in XAML.
        /// </summary>
        private void WritingHelperIcon_OnLoaded(object sender, RoutedEventArgs e)
        {
            switch (Models.Globals.Settings.PresetTheme)
            {
                case "Light Mode":
                    WritingHelperIcon.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/Writing_Helper_Logo_Stacked_Light.xaml");
                    break;

                case "Dark Mode 1":
                    WritingHelperIcon.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/Writing_Helper_Logo_Stacked_Dark.xaml");
                    break;

                case "Dark Mode 2":
                    WritingHelperIcon.Source = new Uri(@"pack://application:,,,/WritingHelper;component/Resources/Frames/Padding/Writing_Helper_Logo_Stacked_Dark.xaml");
                    break;
            }
        }
    }
}
