/*
 * Turns a typed web address into a saved PDF source. It normalises the URL, checks connectivity,
 * downloads the HTML to read its title, then has wkhtmltopdf render the page into a PDF named from
 * that title. On success it opens the PDF, records the site as a new project source and, when the
 * main window shows a PDF viewer, points that viewer's panels at the source. A failed download or
 * conversion flashes the address box red and leaves the window open. The control must be hosted by
 * a WebSourceCreationWindow, whose dialog result it sets on success and on any other close.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WritingHelper.Models;
using WritingHelper.ViewModels;

namespace WritingHelper.Views.SourceCreation
{
    /// <summary>
    /// Interaction logic for WebAddressInputControl.xaml
    /// </summary>
    public partial class WebAddressInputControl : UserControl
    {
        public WebAddressInputControl()
        {
            InitializeComponent();
        }

        private void BtnGetWebPage_Click(object sender, RoutedEventArgs e)
        {
            // The finally block below clears this override, so every return path restores the
            // normal cursor.
            Mouse.OverrideCursor = Cursors.Wait;

            string title, url, HtmlToConvert;

            var currentWindow = (WebSourceCreationWindow)Window.GetWindow(this);

            try
            {
                // These bracketed tokens are wkhtmltopdf header and footer placeholders, passed
                // through unchanged.
                var HeaderLeft = "[title]";
                var HeaderRight = "[date] [time]";
                var FooterCenter = "Page [page] of [topage]";

                Globals.SourceSavePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + Globals.ProjectData.UserSpecifiedGuid + @"\";

                url = WebUrlTextBox.Text;

                var headerProtocol = "";

                var HeaderProtocolSecure = "";

                if (WebUrlTextBox.Text.Length >= 7) headerProtocol = WebUrlTextBox.Text.Substring(0, 7);

                if (WebUrlTextBox.Text.Length >= 8) HeaderProtocolSecure = WebUrlTextBox.Text.Substring(0, 8);

                if (headerProtocol.ToUpper() != "HTTP://" && HeaderProtocolSecure.ToUpper() != "HTTPS://")
                {
                    url = "https://" + url.Trim();
                }

                // Without RegexOptions.Singleline the dot does not cross newlines, so a title
                // split over lines does not match, and the group's value is then an empty string.
                String regexTitle = @"<title>(.*)?<\/title>";
                 
                WebClient wc = new WebClient();

                wc.UseDefaultCredentials = true;

                wc.Encoding = Encoding.UTF8;

                wc.Headers.Add("Accept-Language", " en-GB");
                wc.Headers.Add("Accept-Language", " en-US");
                wc.Headers.Add("Accept", " text/html, application/xhtml+xml, */*");
                wc.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)");

                currentWindow.Title = "Checking internet connection...";

                Globals.InternetConnectionAvailable = null;

                if (!Globals.ProjectData.HasInternetConnection())
                {
                    currentWindow.Title = "Writing Helper";

                    MessageBox.Show("Unable to connect to the internet.\n\nAn internet connection is required to download a web page.");

                    // Returning inside the try still runs the finally block, and the code after
                    // the try is skipped.
                    return;
                }
                else
                {
                    try
                    {
                        currentWindow.Title = "Downloading Web Page...";

                        HtmlToConvert = wc.DownloadString(url);
                    }
                    catch
                    {
                        currentWindow.Title = "Writing Helper";

                        ColorAnimation colorAnimation = new ColorAnimation();
                        colorAnimation.From = Colors.Red;
                        colorAnimation.To = Colors.White;
                        colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));

                        // The animation is started on a newly assigned brush.
                        WebUrlTextBox.Background = new SolidColorBrush(Colors.White);
                        WebUrlTextBox.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                        // The window stays open so the user can correct the address and try again.
                        return;
                    }

                    Regex titleRegex = new Regex(regexTitle, RegexOptions.IgnoreCase);

                    title = titleRegex.Match(HtmlToConvert).Groups[1].Value.Trim();

                    // A title that is empty because nothing matched still yields a usable file
                    // name, made of the separator and a GUID.
                    title = escapetitle(title.Trim());

                    // CreateDirectory does nothing when the folder already exists, so repeated
                    // downloads into one project are fine.
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + Globals.ProjectData.UserSpecifiedGuid + @"\");

                    Globals.SourceSavePath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + Globals.ProjectData.UserSpecifiedGuid + @"\");

                    try
                    {
                        currentWindow.Title = "Creating PDF...";

                        // wkhtmltopdf.exe is expected beside the application's executable.
                        PdfConvert.Environment.WkHtmlToPdfPath =  AppDomain.CurrentDomain.BaseDirectory + "wkhtmltopdf.exe";

                        // The converter is given the URL, not the downloaded HTML, so the page is
                        // fetched a second time for the PDF; the downloaded HTML serves only the
                        // title and the source record.
                        PdfConvert.ConvertHtmlToPdf(new PdfDocument
                        {
                            Url = url,
                            HeaderLeft = HeaderLeft, 
                            HeaderRight = HeaderRight,
                            FooterCenter = FooterCenter
                        }, 
                        new PdfOutput
                        {
                            OutputFilePath = Globals.SourceSavePath + title + ".pdf"
                        });                        
                    }
                    catch
                    {
                        currentWindow.Title = "Writing Helper";

                        ColorAnimation colorAnimation = new ColorAnimation();
                        colorAnimation.From = Colors.Red;
                        colorAnimation.To = Colors.White;
                        colorAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));

                        WebUrlTextBox.Background = new SolidColorBrush(Colors.White);
                        WebUrlTextBox.Background.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                        return;
                    }
                }
            }
            finally
            {
                currentWindow.Title = "Writing Helper";

                Mouse.OverrideCursor = null;
            }

            // This point is reached only on success, because every failure path returns first, so
            // title and HtmlToConvert are assigned here.
            var path = (Globals.SourceSavePath + title + ".pdf");

            Globals.PdfViewerVM.OpenFile(path, false, true);

            SourceDataCreationViewModel.Website(url, HtmlToConvert);

            // The current source is taken to be the last entry in the project's source list.
            Globals.CurrentSource = Globals.ProjectData.Sources[Globals.ProjectData.Sources.Count - 1];

            // The viewer is detected from the text of the current content's ToString, and its
            // selection, metadata, highlight and keyword panels are then refreshed for the new
            // source.
            if (Globals.MainWindow.currentContent.ToString().Contains("PdfViewerControl"))
            {
                ((PdfViewerControl)Globals.MainWindow.currentContent).updateSelectedSource(Globals.CurrentSource);

                ((PdfViewerControl)Globals.MainWindow.currentContent).updateMetadataSource(Globals.CurrentSource);

                ((PdfViewerControl)Globals.MainWindow.currentContent).highlightsControl.Source = Globals.CurrentSource;
                ((PdfViewerControl)Globals.MainWindow.currentContent).highlightsControl.updateSource();

                ((PdfViewerControl)Globals.MainWindow.currentContent).keywordsControl.Keywords.Clear();
                ((PdfViewerControl)Globals.MainWindow.currentContent).keywordsControl.Source = Globals.CurrentSource;
                ((PdfViewerControl)Globals.MainWindow.currentContent).keywordsControl.updateSource();
            }

            // A true result tells Window_Closing to leave it unchanged.
            currentWindow.DialogResult = true;

            currentWindow.Close();
        }

        /// <summary>
        /// Cuts the title to its first 49 characters when it has 50 or more, then appends " - " and
        /// a new GUID so equal titles never share a file name. It then strips characters that are
        /// not allowed or are awkward in file names. For example, "Home: News" becomes "Home News -
        /// " followed by the GUID. The GUID's hyphens are kept, and because "." is removed, the
        /// ".pdf" added later is the name's only dot.
        /// </summary>
        private string escapetitle(string input)
        
        {
            var title = input.Trim();

            if (input.Length >= 50) title = input.Substring(0, 49).Trim();

            var output = title + " - " + Guid.NewGuid().ToString();

            string[] excludedCharacters = { @"*", @".", @"""", @"/", @"\", @"[", @"]", @":", @";", @"|", @",", @"<", @">", @"?" };

            foreach (string excludedCharacter in excludedCharacters)
            {
                output = output.Replace(excludedCharacter, "");
            }

            return output.Trim();
        }

        /// <summary>
        /// Any close that did not come from a successful download, such as the close button or the
        /// title bar, reports false.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            var chk = (WebSourceCreationWindow)Window.GetWindow(this);
            
            if (chk.DialogResult != true)
            {
                chk.DialogResult = false;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            var currentWindow = (WebSourceCreationWindow)Window.GetWindow(this);

            currentWindow.Close();
        }

        /// <summary>
        /// Enter runs the same handler as the button, but only while the button is enabled; the
        /// sender and arguments passed are placeholders that the handler never reads.
        /// </summary>
        private void WebUrlTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (BtnGetWebPage.IsEnabled)
                {
                    BtnGetWebPage_Click(new Button(), new RoutedEventArgs());
                }
            }
        }

        private void WebUrlTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var txtbox = sender as TextBox;

            txtbox.Focus();

            // The control has no Closing event of its own; it follows its window's.
            Window.GetWindow(this).Closing += Window_Closing;
        }
    }
}
