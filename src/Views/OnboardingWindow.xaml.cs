/*
 * Builds the onboarding window from an XML file. The text of each "string" element under
 * mediaList, headingList and contentList becomes one page's media path, heading and body, in
 * document order. The window is borderless, transparent and owned by the main window, and it hosts
 * an OnboardingControl. Showing the window reveals the main window's Overlay and closing it hides
 * the overlay again. If loading or setup throws, the error is only printed to the console and the
 * window keeps whatever setup was already done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace WritingHelper.Views
{
    public partial class OnboardingWindow : Window
    {
        public OnboardingWindow(string path, List<bool> loopMediaList)
        {
            try
            {
                // Load the xml and populate the lists
                XElement missionPages = XElement.Load(path);

                List<string> mediaPathList = new List<string>();
                List<string> contentHeadingList = new List<string>();
                List<string> contentTextList = new List<string>();

                // Descendants matches at any depth. For example, three "string" elements under
                // mediaList give three media paths and therefore three pages.
                foreach (XElement childNode in missionPages.Descendants("mediaList").Descendants("string"))
                {
                    mediaPathList.Add(childNode.Value);
                }
                foreach (XElement childNode in missionPages.Descendants("headingList").Descendants("string"))
                {
                    contentHeadingList.Add(childNode.Value);
                }
                foreach (XElement childNode in missionPages.Descendants("contentList").Descendants("string"))
                {
                    contentTextList.Add(childNode.Value);
                }

                this.Title = "Writing Helper";
                this.Width = 854;
                this.Height = 692;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Owning the window lets CenterOwner place it, and it also puts the window in
                // MainWindow.OwnedWindows, where OnboardingControl closes it.
                this.Owner = Models.Globals.MainWindow;
                this.ResizeMode = ResizeMode.NoResize;
                // WPF requires WindowStyle.None before AllowsTransparency can be true, so this
                // order is needed.
                this.WindowStyle = WindowStyle.None;
                this.Icon = Models.Globals.MainWindow.Icon;
                this.AllowsTransparency = true;

                BrushConverter brushConverter = new BrushConverter();
                SolidColorBrush sc = (SolidColorBrush)brushConverter.ConvertFromString("transparent");

                // The transparent background lets the hosted control's own shapes show over the
                // main window's overlay.
                this.Background = sc; // works for background colours only

                // These handlers toggle the main window's Overlay for the lifetime of this window.
                Loaded += OnboardingWindow_Loaded;
                Closing += OnboardingWindow_Closing;

                // The loop flags are passed through unchanged and are indexed by page like the
                // three lists read from the XML.
                var nextRound = new OnboardingControl(mediaPathList, contentHeadingList, contentTextList, loopMediaList);
                this.Content = nextRound;            
            }
            catch (Exception E)
            {
                // A bad path or malformed XML lands here, and no content is created.
                Console.WriteLine(E.Message);
            }
        }

        void OnboardingWindow_Closing(object sender, CancelEventArgs e)
        {
            Models.Globals.MainWindow.Overlay.Visibility = Visibility.Hidden;
        }

        void OnboardingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Models.Globals.MainWindow.Overlay.Visibility = Visibility.Visible;
        }
    }
}
