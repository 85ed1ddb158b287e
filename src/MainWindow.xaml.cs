using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using WritingHelper.Views;

namespace WritingHelper
{
    /// <summary>
    /// The program's window: the File menu, the navigation and the screens. Every screen sits in
    /// ContentGrid, named as the code asks for it (Welcome, ProjectInfo, ...), and only
    /// currentContent is visible.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The screens in the order they sit in ContentGrid.
        /// </summary>
        private static readonly string[] ContentNames = { "Welcome", "ProjectInfo", "QuestionReview", "Structure", "Sources", "Snippets", "Review", "Publish" };

        public UserControl currentContent;

        public PdfViewerControl Sources;

        public PublishTabControl Publish;

        private bool closingChecked = false;

        public MainWindow()
        {
            // The view model makes Globals.ProjectData, which the screens capture when built.
            DataContext = new MainViewModel();
            Globals.MainWindow = this;
            Globals.ProjectInfoVM = new ProjectInfoViewModel();
            Globals.SourceBrowserVM = new SourceBrowserViewModel();

            InitializeComponent();

            foreach (string name in ContentNames)
            {
                ContentGrid.Children.Add(createContent(name));
            }
        }

        /// <summary>
        /// Builds the screen of that name, collapsed.
        /// </summary>
        private UserControl createContent(string name)
        {
            UserControl content;
            switch (name)
            {
                case "Welcome":
                    content = new WelcomeControl();
                    break;
                case "ProjectInfo":
                    Grid grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(320) });
                    ProjectInfoControl projectInfoControl = new ProjectInfoControl() { DataContext = Globals.ProjectData };
                    ProjectInfoNavControl projectInfoNavControl = new ProjectInfoNavControl();
                    Grid.SetColumn(projectInfoNavControl, 1);
                    grid.Children.Add(projectInfoControl);
                    grid.Children.Add(projectInfoNavControl);
                    content = new UserControl() { Content = grid };
                    break;
                case "QuestionReview":
                    content = new QuestionReviewControl();
                    break;
                case "Structure":
                    content = new StructureTabControl();
                    break;
                case "Sources":
                    Sources = new PdfViewerControl();
                    content = Sources;
                    break;
                case "Snippets":
                    content = new SnippetsTabControl();
                    break;
                case "Review":
                    content = new ReviewTabControl();
                    break;
                case "Publish":
                    Publish = new PublishTabControl();
                    content = Publish;
                    break;
                default:
                    throw new ArgumentException("No screen named " + name);
            }
            content.Name = name;
            content.Visibility = Visibility.Collapsed;
            return content;
        }

        public UserControl getContentByName(string name)
        {
            foreach (UIElement child in ContentGrid.Children)
            {
                if (child is UserControl && (child as UserControl).Name == name)
                {
                    return child as UserControl;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the screen again in its place, so it takes the current project and theme; a
        /// screen on show stays on show.
        /// </summary>
        public void refreshContentControl(string name)
        {
            UserControl oldContent = getContentByName(name);
            // The old viewer saves and lets go of its PDF, which the new viewer may open again.
            if (oldContent == Sources)
            {
                Sources.pdfViewModel.CloseFile(null);
            }
            int index = ContentGrid.Children.IndexOf(oldContent);
            UserControl newContent = createContent(name);
            newContent.Visibility = oldContent.Visibility;
            ContentGrid.Children.RemoveAt(index);
            ContentGrid.Children.Insert(index, newContent);
            if (currentContent == oldContent)
            {
                currentContent = newContent;
            }
        }

        /// <summary>
        /// Hides every screen; with clearNavigation the navigation shows no screen as chosen.
        /// </summary>
        public void collapseAll(bool clearNavigation)
        {
            foreach (UIElement child in ContentGrid.Children)
            {
                child.Visibility = Visibility.Collapsed;
            }
            if (clearNavigation)
            {
                foreach (UIElement child in NavigationPanel.Children)
                {
                    (child as Button).ClearValue(Control.BackgroundProperty);
                }
            }
        }

        /// <summary>
        /// Clicks the navigation button of that name (e.g. "StructureButton").
        /// </summary>
        public void triggerNavButton(string buttonName)
        {
            (FindName(buttonName) as Button).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void NavButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            collapseAll(true);
            button.SetResourceReference(Control.BackgroundProperty, "NavPanelSelectedTabBackground");

            currentContent = getContentByName((string)button.Tag);
            currentContent.Visibility = Visibility.Visible;

            switch (currentContent.Name)
            {
                case "ProjectInfo":
                    Grid grid = currentContent.Content as Grid;
                    (grid.Children[0] as ProjectInfoControl).InitialTabActions();
                    (grid.Children[1] as ProjectInfoNavControl).refreshWordCount();
                    break;
                case "QuestionReview":
                    (currentContent as QuestionReviewControl).checkProjectTitle();
                    (currentContent as QuestionReviewControl).updateTitleWords(true);
                    break;
                case "Publish":
                    Publish.LoadReferenceStyleSelector();
                    Publish.updateHealthChecks();
                    break;
            }
        }

        /// <summary>
        /// A click on the locked navigation shows which required project details are missing.
        /// </summary>
        private void NavContainerHitBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserControl projectInfo = getContentByName("ProjectInfo");
            ((projectInfo.Content as Grid).Children[0] as ProjectInfoControl).checkRequiredFields();
        }

        public void createPopup(string message)
        {
            ChoiceDialog popup = new ChoiceDialog("Writing Helper", message, new List<string> { "OK" });
            popup.Owner = this;
            popup.ShowDialog();
        }

        /// <summary>
        /// Rebuilds every project screen, for a project just made or opened.
        /// </summary>
        private void refreshProjectContent()
        {
            Globals.CurrentSource = null;
            Globals.CurrentSourcePath = null;
            refreshContentControl("ProjectInfo");
            refreshContentControl("QuestionReview");
            refreshContentControl("Structure");
            refreshContentControl("Sources");
            refreshContentControl("Snippets");
            refreshContentControl("Review");
            refreshContentControl("Publish");
        }

        private void showWelcome()
        {
            collapseAll(true);
            Globals.ProjectPath = "";
            currentContent = getContentByName("Welcome");
            currentContent.Visibility = Visibility.Visible;
        }

        private void NewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MainViewModel.New())
            {
                refreshProjectContent();
                triggerNavButton("ProjectInfoButton");
            }
        }

        private void SaveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainViewModel.Save();
        }

        private void ExportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The archive is made from the saved project file.
            MainViewModel.Save();
            MainViewModel.Export("");
        }

        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (MainViewModel.Open())
            {
                refreshProjectContent();
            }
            else if (currentContent.Visibility != Visibility.Visible)
            {
                // Open hid the screens before it failed; a cancelled dialog leaves the project on show.
                showWelcome();
            }
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Window settingsWindow = new Window()
            {
                Title = "Settings",
                Owner = this,
                Icon = Icon,
                Width = 800,
                Height = 550,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new SettingsMenu()
            };
            settingsWindow.ShowDialog();
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// F11 switches between full screen and the normal window (SettingsMenu sends it too).
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F11)
            {
                if (Style == (Style)FindResource("MainWindowStyle"))
                {
                    // Normal first, so the borderless window covers the taskbar once maximized.
                    WindowState = WindowState.Normal;
                    Style = FindResource("FullScreenWindowStyle") as Style;
                    WindowState = WindowState.Maximized;
                }
                else
                {
                    Style = FindResource("MainWindowStyle") as Style;
                    WindowState = WindowState.Maximized;
                }
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            (DataContext as MainViewModel).FinishedRender();
        }

        /// <summary>
        /// MainViewModel.Close saves, checks the saved file and then closes the window itself,
        /// which comes back here and is let through.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (closingChecked)
            {
                return;
            }
            e.Cancel = true;
            // A window cannot be closed from inside its own Closing event.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                closingChecked = true;
                MainViewModel.Close();
                closingChecked = false;
            }));
        }
    }
}
