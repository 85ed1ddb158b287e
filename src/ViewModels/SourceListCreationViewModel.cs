using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using Newtonsoft.Json.Linq;
using WritingHelper.Views.SourceCreation;

namespace WritingHelper.ViewModels
{
    /// <summary>
    /// Searches online for books and journal articles by title and builds the result pages.
    /// Each search answer is turned into {"items": [ … ]}, one object per result in the service's
    /// order, which is the data the list pages hand to SourceDataCreationViewModel.
    /// </summary>
    public static class SourceListCreationViewModel
    {
        /// <summary>
        /// Google Books volumes search. The environment variable WRITINGHELPER_BOOK_SEARCH_ADDRESS
        /// replaces it, so a run can point it at another server.
        /// </summary>
        public static string BookSearchAddress { get; set; } =
            Environment.GetEnvironmentVariable("WRITINGHELPER_BOOK_SEARCH_ADDRESS") ?? "https://www.googleapis.com/books/v1/volumes";

        /// <summary>
        /// Crossref works search. The environment variable WRITINGHELPER_JOURNAL_SEARCH_ADDRESS
        /// replaces it.
        /// </summary>
        public static string JournalSearchAddress { get; set; } =
            Environment.GetEnvironmentVariable("WRITINGHELPER_JOURNAL_SEARCH_ADDRESS") ?? "https://api.crossref.org/works";

        /// <summary>
        /// Returns null, leaving the lookup page in place, when the title is blank, the search
        /// fails or nothing is found.
        /// </summary>
        public static BookListPage BookList(string title)
        {
            JObject data = Found(() => SearchBooks(title), "books");
            if (data == null)
            {
                return null;
            }
            BookListPage page = new BookListPage();
            page.CreateBookContainers(data, BookRows(data));
            return page;
        }

        public static JournalListPage JournalList(string title)
        {
            JObject data = Found(() => SearchJournals(title), "journal articles");
            if (data == null)
            {
                return null;
            }
            JournalListPage page = new JournalListPage();
            page.CreateBookContainers(data, JournalRows(data));
            return page;
        }

        /// <summary>
        /// Asks the book search at BookSearchAddress for the title; null for a blank title. A
        /// failed request throws (WebException).
        /// </summary>
        public static JObject SearchBooks(string title)
        {
            if (string.IsNullOrWhiteSpace(title)) return null;
            return ParseBookAnswer(Download(BookSearchAddress + "?q=intitle:" + Uri.EscapeDataString(title.Trim()) + "&maxResults=20"));
        }

        /// <summary>
        /// Asks the works search at JournalSearchAddress for the title; null for a blank title.
        /// </summary>
        public static JObject SearchJournals(string title)
        {
            if (string.IsNullOrWhiteSpace(title)) return null;
            return ParseJournalAnswer(Download(JournalSearchAddress + "?query.bibliographic=" + Uri.EscapeDataString(title.Trim()) + "&rows=20"));
        }

        private static string Download(string url)
        {
            WebClient wc = new WebClient();
            wc.Encoding = Encoding.UTF8;
            wc.Headers.Add("User-Agent", "WritingHelper");
            return wc.DownloadString(url);
        }

        /// <summary>
        /// Runs the search and tells the user when it failed or found nothing.
        /// </summary>
        private static JObject Found(Func<JObject> search, string what)
        {
            JObject data;
            try
            {
                data = search();
            }
            catch
            {
                MessageBox.Show("Unable to search for " + what + ".\n\nAn internet connection is required to search.");
                return null;
            }
            if (data != null && ((JArray)data["items"]).Count == 0)
            {
                MessageBox.Show("No " + what + " were found with that title.");
                return null;
            }
            return data;
        }

        /// <summary>
        /// Google Books answer → {"items": [{title, subtitle, authors: [..], publisher, publishDate,
        /// bookCover}]}. Missing values become "" (publishDate as the service gives it, e.g.
        /// "2004", "2004-06" or "2004-06-01").
        /// </summary>
        public static JObject ParseBookAnswer(string json)
        {
            JArray items = new JArray();
            JToken results = JObject.Parse(json)["items"];
            if (results != null)
            {
                foreach (JToken result in results)
                {
                    JToken info = result["volumeInfo"] ?? new JObject();
                    items.Add(new JObject
                    {
                        ["title"] = Text(info["title"]),
                        ["subtitle"] = Text(info["subtitle"]),
                        ["authors"] = new JArray((info["authors"] ?? new JArray()).Select(a => Text(a))),
                        ["publisher"] = Text(info["publisher"]),
                        ["publishDate"] = Text(info["publishedDate"]),
                        ["bookCover"] = Text(info["imageLinks"]?["thumbnail"])
                    });
                }
            }
            return new JObject { ["items"] = items };
        }

        /// <summary>
        /// Crossref answer → {"items": [{title, authors: [..], journal, volume, issue, publisher,
        /// publishDate, url}]}. Authors are "Given Family" (or an organisation's name); the date
        /// is the "issued" date as "yyyy", "yyyy-MM" or "yyyy-MM-dd".
        /// </summary>
        public static JObject ParseJournalAnswer(string json)
        {
            JArray items = new JArray();
            JToken results = JObject.Parse(json)["message"]?["items"];
            if (results != null)
            {
                foreach (JToken result in results)
                {
                    List<string> authors = new List<string>();
                    foreach (JToken author in result["author"] ?? new JArray())
                    {
                        string name = (Text(author["given"]) + " " + Text(author["family"])).Trim();
                        authors.Add(name != "" ? name : Text(author["name"]));
                    }
                    List<string> dateParts = new List<string>();
                    JToken parts = result["issued"]?["date-parts"]?.FirstOrDefault();
                    if (parts != null)
                    {
                        foreach (JToken part in parts)
                        {
                            if (part.Type != JTokenType.Integer) break;
                            dateParts.Add(dateParts.Count == 0 ? ((int)part).ToString("0000") : ((int)part).ToString("00"));
                        }
                    }
                    items.Add(new JObject
                    {
                        ["title"] = Text(result["title"]?.FirstOrDefault()),
                        ["authors"] = new JArray(authors),
                        ["journal"] = Text(result["container-title"]?.FirstOrDefault()),
                        ["volume"] = Text(result["volume"]),
                        ["issue"] = Text(result["issue"]),
                        ["publisher"] = Text(result["publisher"]),
                        ["publishDate"] = string.Join("-", dateParts),
                        ["url"] = Text(result["URL"])
                    });
                }
            }
            return new JObject { ["items"] = items };
        }

        /// <summary>
        /// One row per item with the keys BookListPage reads: title, authors (joined with ", "),
        /// publisher, publishDate and bookCover.
        /// </summary>
        public static List<Dictionary<string, string>> BookRows(JObject data)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            foreach (JToken item in data["items"])
            {
                rows.Add(new Dictionary<string, string>
                {
                    ["title"] = Text(item["title"]),
                    ["authors"] = string.Join(", ", item["authors"].Select(a => Text(a))),
                    ["publisher"] = Text(item["publisher"]),
                    ["publishDate"] = Text(item["publishDate"]),
                    ["bookCover"] = Text(item["bookCover"])
                });
            }
            return rows;
        }

        /// <summary>
        /// One row per item with the keys JournalListPage reads: title, authors, volume (the
        /// journal with its volume and issue, e.g. "Nature, Volume 5, Issue 2") and publisher.
        /// </summary>
        public static List<Dictionary<string, string>> JournalRows(JObject data)
        {
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            foreach (JToken item in data["items"])
            {
                List<string> publication = new List<string>();
                if (Text(item["journal"]) != "") publication.Add(Text(item["journal"]));
                if (Text(item["volume"]) != "") publication.Add("Volume " + Text(item["volume"]));
                if (Text(item["issue"]) != "") publication.Add("Issue " + Text(item["issue"]));
                rows.Add(new Dictionary<string, string>
                {
                    ["title"] = Text(item["title"]),
                    ["authors"] = string.Join(", ", item["authors"].Select(a => Text(a))),
                    ["volume"] = string.Join(", ", publication),
                    ["publisher"] = Text(item["publisher"])
                });
            }
            return rows;
        }

        private static string Text(JToken token)
        {
            return token == null || token.Type == JTokenType.Null ? "" : token.ToString().Trim();
        }
    }
}
