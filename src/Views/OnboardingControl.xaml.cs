/*
 * Pages through an onboarding walkthrough. Each page shows one media clip plus a heading and body
 * text, read at the same index from parallel lists. Back and Next mouse-ups and the arrow keys
 * move CurrentTabIndex and then call SetButtons and SetContent, in that order. When a new media
 * source is set, a spinner is pushed onto ImageContainer, and it is popped once the media opens.
 * Escape or the close element shuts the main window's first owned window.
 */
using FontAwesome.WPF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WritingHelper.Views
{
    public partial class OnboardingControl : UserControl
    {
        /// <summary>
        /// This is the zero-based page index that every navigation handler shares. It indexes all
        /// four lists.
        /// </summary>
        private int CurrentTabIndex = 0;
        public List<string> MediaPathList = new List<string>();
        public List<string> HeadingTextList = new List<string>();
        public List<string> ContentTextList = new List<string>();
        public List<Boolean> LoopMediaList = new List<Boolean>();
              

        /// <summary>
        /// The lists are kept by reference, not copied. MediaPathList.Count sets the number of
        /// pages.
        /// </summary>
        public OnboardingControl(List<string> mediaList, List<string> headingList, List<string> contentList, List<Boolean> loopMediaList)
        { 
            MediaPathList = mediaList;
            HeadingTextList = headingList;
            ContentTextList = contentList;
            LoopMediaList = loopMediaList;


            InitializeComponent();
            // Asks for keyboard focus, which the preview key handler below depends on.
            this.Focus();
        }

        public void SetContent()
        {
            // Clearing first stops the indicator dots from piling up on each navigation.
            ImageSelectionIndicators.Children.Clear();
            for (int i = 0; i < MediaPathList.Count; i++)
            {
                // For example, with three pages at index 1 the dots read hollow, filled, hollow.
                if (i == CurrentTabIndex)
                {
                    var highlightedEllipse = new Ellipse()
                    {
                        Width = 15,
                        Height = 15,
                        Stroke = (SolidColorBrush)Application.Current.Resources["MainText"],
                        Fill = (SolidColorBrush)Application.Current.Resources["MainText"],
                        StrokeThickness = 2,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                    ImageSelectionIndicators.Children.Add(highlightedEllipse);
                }
                else
                {
                    var unhighlightedEllipse = new Ellipse()
                    {
                        Width = 15,
                        Height = 15,
                        Stroke = (SolidColorBrush)Application.Current.Resources["MainText"],
                        Fill = (SolidColorBrush)Application.Current.Resources["TextBoxBackground"],
                        StrokeThickness = 2,
                        Margin = new Thickness(0, 0, 5, 0)
                    };
                    ImageSelectionIndicators.Children.Add(unhighlightedEllipse);
                }
            }

            try
            {
                var check = false;
                // Media loading is skipped entirely when every path is null or empty.
                foreach (var mediaPath in MediaPathList) // check incase nothing got added to the list
                {
                    if (!String.IsNullOrEmpty(mediaPath))
                    {
                        check = true;
                        break;
                    }
                }

                if (check)
                {
                    // The source is reset only when the page's URI differs. Repeat calls for the
                    // same page therefore neither restart playback nor show the spinner.
                    if (this.CurrentMedia.Source == null || this.CurrentMedia.Source != new Uri(MediaPathList[CurrentTabIndex], UriKind.Relative)) // only if the source is different (prevents loading the icon when it stops)
                    {
                        var loadingIcon = new ImageAwesome()                        
                            {
                                Name = "LoadingIcon",
                                Icon = FontAwesomeIcon.Spinner,
                                Spin = true, 
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                SpinDuration = 2,
                                Height = 48,
                                Width = 48
                            };

                        // A spinner is added only when the last child is not already one, so fast
                        // paging does not stack spinners.
                        if (!(ImageContainer.Children[ImageContainer.Children.Count - 1] is FrameworkElement) || (ImageContainer.Children[ImageContainer.Children.Count - 1] as FrameworkElement).Name != "LoadingIcon")
                        {
                            ImageContainer.Children.Add(loadingIcon);
                        }

                        // Assigning Source starts loading. CurrentMedia_OnMediaOpened then removes
                        // the spinner.
                        this.CurrentMedia.Source = new Uri(MediaPathList[CurrentTabIndex], UriKind.Relative);
                    }
                }
            }
            catch(Exception e)
            {
                // Media errors are only written to the console. The heading and text below are
                // still updated.
                Console.WriteLine(e.Message);
            }

            // The text lists use the same index as the media list, so each must have at least as
            // many entries as there are pages.
            HeadingText.Text = HeadingTextList[CurrentTabIndex];
            ContentText.Text = ContentTextList[CurrentTabIndex];
        }

        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // This closes the main window's first owned window, the one that hosts this control
            // when OnboardingWindow opens it.
            if (Models.Globals.MainWindow.OwnedWindows[0] != null)
            {
                Models.Globals.MainWindow.OwnedWindows[0].Close();
            }
        }

        private void BackButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The index is not bounds-checked here. SetButtons disables Back on the first page.
            this.CurrentTabIndex--;
            this.SetButtons();
            this.SetContent();
        }

        private void NextButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The index is not bounds-checked here. SetButtons disables Next on the last page.
            this.CurrentTabIndex++;
            this.SetButtons();
            this.SetContent();
        }

        private void NextButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            // This renders the first page once the Next button has loaded.
            this.SetButtons();
            this.SetContent();
        }

        private void SetButtons()
        {
            // With three pages: index 0 enables only Next, index 1 enables both, and index 2
            // enables only Back. With no pages, both buttons are disabled.
            if (CurrentTabIndex == 0)
            {
                if (this.MediaPathList.Count == 0)
                {
                    NextButton.IsEnabled = false;
                    BackButton.IsEnabled = false;
                }
                else
                {
                    NextButton.IsEnabled = this.MediaPathList.Count > 1;
                    BackButton.IsEnabled = false;
                }
            }

            if (CurrentTabIndex > 0)
            {
                if (CurrentTabIndex == this.MediaPathList.Count - 1)
                {
                    NextButton.IsEnabled = false;
                    BackButton.IsEnabled = true;
                }
                else
                {
                    NextButton.IsEnabled = true;
                    BackButton.IsEnabled = true;
                }
            }
        }

        // Keyboard
        private void OnboardingControl_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (Models.Globals.MainWindow.OwnedWindows[0] != null)
                {
                    Models.Globals.MainWindow.OwnedWindows[0].Close();
                }
            }

            if (e.Key == Key.Left)
            {
                // Arrow keys check the page bounds themselves, so they cannot go past the first or
                // last page.
                if (CurrentTabIndex > 0)
                {
                    CurrentTabIndex--;
                    SetButtons();
                    SetContent();
                }
            }

            if (e.Key == Key.Right)
            {
                if (CurrentTabIndex < MediaPathList.Count - 1)
                {
                    CurrentTabIndex++;
                    SetButtons();
                    SetContent();
                }
            }
        }

        // Loop video from start
        private void CurrentMedia_OnMediaEnded(object sender, RoutedEventArgs e)
        {

            // guard to check for no videos to replay, or the current video is selected to play
            if (LoopMediaList.Count == 0 || this.LoopMediaList[CurrentTabIndex] == true)
            {
                // Seeking to 1 ms and calling Play loops the clip. An empty loop list means every
                // clip loops.
                CurrentMedia.Position = TimeSpan.FromMilliseconds(1);
                CurrentMedia.Play();
            }
        }

        // Plays the video as soon as it is loaded
        private void CurrentMedia_OnLoaded(object sender, RoutedEventArgs e)
        {
            // guard to check for no videos to play

            var check = false;
            // This is the same all-empty check as in SetContent. Without it no spinner is shown
            // and nothing plays.
            foreach (var mediaPath in MediaPathList) // check incase nothing got added to the list
            {
                if (!String.IsNullOrEmpty(mediaPath))
                {
                    check = true;
                    break;
                }
            }

            if (check)
            {
                var loadingIcon = new ImageAwesome()
                {
                    Name = "LoadingIcon",
                    Icon = FontAwesomeIcon.Spinner,
                    Spin = true,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    SpinDuration = 2,
                    Height = 48,
                    Width = 48
                };

                // This spinner stays until CurrentMedia_OnMediaOpened removes it.
                ImageContainer.Children.Add(loadingIcon);

                CurrentMedia.Play();
            }


        }

        private void CurrentMedia_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            // Every trailing LoadingIcon child is removed, and the loop stops at the first child
            // that is not one.
            while (ImageContainer.Children[ImageContainer.Children.Count - 1] is FrameworkElement && (ImageContainer.Children[ImageContainer.Children.Count - 1] as FrameworkElement).Name == "LoadingIcon")
            {
                ImageContainer.Children.RemoveAt(ImageContainer.Children.Count - 1);
            }
        }
    }


}
