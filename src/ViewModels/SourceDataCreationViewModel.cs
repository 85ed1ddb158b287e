using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using WritingHelper.Models;
using WritingHelper.Views;
using WritingHelper.Views.SourceCreation;

namespace WritingHelper.ViewModels
{
    /// <summary>
    /// Makes the new source for a chosen search result or a downloaded web page and shows its
    /// details page. The sources are filled by BookSource, JournalSource and WebsiteSource, which
    /// need no window; the file location is the PDF the viewer has open (Globals.CurrentSourcePath).
    /// </summary>
    public static class SourceDataCreationViewModel
    {
        /// <param name="data">The list's data, {"items": [ … ]} as SourceListCreationViewModel makes it.</param>
        /// <param name="index">Zero-based position of the chosen result.</param>
        public static BookDataPage Book(JObject data, int index)
        {
            SourceModel source = BookSource(data, index, DateTime.Now);
            source.SourceLocation = Globals.CurrentSourcePath;
            return new BookDataPage(source);
        }

        public static JournalDataPage Journal(JObject data, int index)
        {
            SourceModel source = JournalSource(data, index, DateTime.Now);
            source.SourceLocation = Globals.CurrentSourcePath;
            return new JournalDataPage(source);
        }

        /// <summary>
        /// Makes a Website source for the page just saved as a PDF and shows its details in a new
        /// WebSourceCreationWindow. WebsiteDataControl adds the source to the project, so it is
        /// the last source once the window is closed.
        /// </summary>
        public static void Website(string url, string html)
        {
            SourceModel source = WebsiteSource(url, html, DateTime.Now);
            source.SourceLocation = Globals.CurrentSourcePath;
            WebSourceCreationWindow window = new WebSourceCreationWindow();
            window.Owner = Globals.MainWindow;
            window.WebSourceControl.Content = new WebsiteDataControl(source);
            window.ShowDialog();
            // The caller takes the last source as the new one, but Save sorts the source list,
            // which may have moved it.
            Globals.ProjectData.Sources.Move(Globals.ProjectData.Sources.IndexOf(source), Globals.ProjectData.Sources.Count - 1);
        }

        /// <summary>
        /// Adds the source to the project, makes it the current source and shows it in the source
        /// list when the PDF viewer is on screen (the window part is kept apart, so this runs
        /// without a main window).
        /// </summary>
        public static void AddSourceToProject(SourceModel source)
        {
            Globals.ProjectData.Sources.Add(source);
            Globals.CurrentSource = source;
            if (Globals.MainWindow != null)
            {
                showInViewer(source);
            }
        }

        private static void showInViewer(SourceModel source)
        {
            if (Globals.MainWindow.currentContent is PdfViewerControl)
            {
                (Globals.MainWindow.currentContent as PdfViewerControl).updateSelectedSource(source);
                (Globals.MainWindow.currentContent as PdfViewerControl).updateMetadataSource(source);
            }
        }

        public static SourceModel BookSource(JObject data, int index, DateTime accessDate)
        {
            JToken item = data["items"][index];
            SourceModel source = new SourceModel
            {
                Type = SourceType.Book,
                Title = (string)item["title"],
                BookSubtitle = (string)item["subtitle"],
                Authors = new ObservableCollection<string>(item["authors"].Select(a => (string)a)),
                Publisher = (string)item["publisher"],
                PublishDate = ParseDate((string)item["publishDate"]),
                AccessDate = accessDate
            };
            source.updateMetaDataComplete();
            return source;
        }

        public static SourceModel JournalSource(JObject data, int index, DateTime accessDate)
        {
            JToken item = data["items"][index];
            SourceModel source = new SourceModel
            {
                Type = SourceType.Journal,
                Title = (string)item["title"],
                Authors = new ObservableCollection<string>(item["authors"].Select(a => (string)a)),
                JournalName = (string)item["journal"],
                JournalVolume = (string)item["volume"],
                JournalIssue = (string)item["issue"],
                Publisher = (string)item["publisher"],
                PublishDate = ParseDate((string)item["publishDate"]),
                WebsiteUrl = (string)item["url"],
                AccessDate = accessDate
            };
            source.updateMetaDataComplete();
            return source;
        }

        /// <summary>
        /// A Website source for a downloaded page: its title (the text of the title element), the
        /// site's host as the website name, the address and the access date.
        /// </summary>
        public static SourceModel WebsiteSource(string url, string html, DateTime accessDate)
        {
            SourceModel source = new SourceModel
            {
                Type = SourceType.Website,
                Title = PageTitle(html),
                WebsiteUrl = url,
                AccessDate = accessDate
            };
            Uri address;
            if (Uri.TryCreate(url, UriKind.Absolute, out address))
            {
                source.WebsiteName = address.Host;
            }
            source.updateMetaDataComplete();
            return source;
        }

        /// <summary>
        /// The decoded text of the page's first title element, whitespace collapsed; "" if none.
        /// </summary>
        public static string PageTitle(string html)
        {
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html ?? "");
            HtmlNode title = document.DocumentNode.SelectSingleNode("//title");
            if (title == null)
            {
                return "";
            }
            return string.Join(" ", HtmlEntity.DeEntitize(title.InnerText).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// "2004", "2004-06" and "2004-06-01" become that day (the first of the month or year);
        /// anything else is null.
        /// </summary>
        public static DateTime? ParseDate(string date)
        {
            DateTime result;
            if (DateTime.TryParseExact(date, new[] { "yyyy-MM-dd", "yyyy-MM", "yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }
    }
}
