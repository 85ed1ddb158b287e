// Stand-in for the maker's ReferenceManagerDll library, which can't be had: the reference search.
// It asks the Crossref REST API (a public search service for scholarly works) for the query.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ReferenceManager.UserControls;

namespace ReferenceManagerDll
{
    public static class ReferenceManager
    {
        /// <summary>
        /// Results asked for per call; the program moves its offset on by this many for each
        /// further page.
        /// </summary>
        private const int PageSize = 10;

        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Address of the works search of the Crossref REST API. The environment variable
        /// REFERENCE_MANAGER_SERVICE_ADDRESS, when set, replaces the public address.
        /// </summary>
        public static string ServiceAddress { get; set; } =
            Environment.GetEnvironmentVariable("REFERENCE_MANAGER_SERVICE_ADDRESS") ?? "https://api.crossref.org/works";

        /// <summary>
        /// Searches for sources matching the query and returns one page of them, starting at
        /// offset, as rows for the results list. Returns null when nothing is found, including
        /// when the service turns the request down. appId is the caller's application id; the
        /// service needs none, so it is not sent.
        /// </summary>
        public static async Task<List<SourceItem>> GetReferenceData(string appId, string query, int offset)
        {
            string address = ServiceAddress + "?query.bibliographic=" + Uri.EscapeDataString(query ?? "")
                + "&rows=" + PageSize + "&offset=" + offset;

            // No ConfigureAwait(false): the rows are controls, so they are built back on the
            // caller's thread.
            HttpResponseMessage response = await Client.GetAsync(address);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            JObject json = JObject.Parse(await response.Content.ReadAsStringAsync());
            JArray works = json["message"]?["items"] as JArray;
            if (works == null || works.Count == 0)
            {
                return null;
            }

            List<SourceItem> sourceItems = new List<SourceItem>();
            foreach (JToken work in works)
            {
                sourceItems.Add(new SourceItem(ReadSource(work)));
            }
            return sourceItems;
        }

        /// <summary>
        /// Maps one work of the service's answer into the library's fields.
        /// </summary>
        private static SourceData ReadSource(JToken work)
        {
            SourceData source = new SourceData();
            string workType = (string)work["type"];
            source.Type = ReadType(workType);

            source.Title = First(work["title"]);
            source.Subtitle = First(work["subtitle"]);
            string containerTitle = First(work["container-title"]);
            if (source.Type == SourceType.Journal)
            {
                source.JournalName = containerTitle;
            }
            source.ConferenceName = (string)work["event"]?["name"];
            if (source.ConferenceName == null && source.Type == SourceType.ConferenceProceedingsArticle)
            {
                source.ConferenceName = containerTitle;
            }
            source.ConferenceLocation = (string)work["event"]?["location"];

            source.Publisher = (string)work["publisher"];
            source.CityPublished = (string)work["publisher-location"];
            source.DOI = (string)work["DOI"];
            source.URL = (string)work["URL"];
            source.Edition = (string)work["edition-number"];
            source.Issue = (string)work["issue"];
            source.Volume = (string)work["volume"];
            source.PagesUsed = (string)work["page"];
            source.University = (string)(work["institution"] as JArray)?.FirstOrDefault()?["name"];
            source.Level = First(work["degree"]);
            source.PublishedDate = ReadDate(work["issued"]);

            source.Authors = ReadPeople(work["author"]);
            source.Editors = ReadPeople(work["editor"]);
            return source;
        }

        /// <summary>
        /// Journal articles count as Journal, so a search narrowed to journals finds them.
        /// </summary>
        private static SourceType ReadType(string workType)
        {
            switch (workType)
            {
                case null:
                    return SourceType.Unspecified;
                case "book":
                case "monograph":
                case "edited-book":
                case "reference-book":
                    return SourceType.Book;
                case "journal-article":
                    return SourceType.Journal;
                case "proceedings-article":
                    return SourceType.ConferenceProceedingsArticle;
                default:
                    return SourceType.Miscellaneous;
            }
        }

        /// <summary>
        /// The service gives titles and the like as lists; the first entry is the one used.
        /// </summary>
        private static string First(JToken list)
        {
            return (string)(list as JArray)?.FirstOrDefault();
        }

        /// <summary>
        /// The date the work was issued; a missing month or day counts as the first.
        /// </summary>
        private static DateTime? ReadDate(JToken issued)
        {
            JArray parts = issued?["date-parts"]?.FirstOrDefault() as JArray;
            if (parts == null || parts.Count == 0 || parts[0].Type != JTokenType.Integer)
            {
                return null;
            }
            int year = (int)parts[0];
            int month = parts.Count > 1 && parts[1].Type == JTokenType.Integer ? (int)parts[1] : 1;
            int day = parts.Count > 2 && parts[2].Type == JTokenType.Integer ? (int)parts[2] : 1;
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// People as "Family, Given"; a body with only a name is given by that name.
        /// </summary>
        private static ObservableCollection<string> ReadPeople(JToken people)
        {
            ObservableCollection<string> names = new ObservableCollection<string>();
            if (people == null)
            {
                return names;
            }
            foreach (JToken person in people)
            {
                string family = (string)person["family"];
                string given = (string)person["given"];
                if (family != null)
                {
                    names.Add(given != null ? family + ", " + given : family);
                }
                else if ((string)person["name"] != null)
                {
                    names.Add((string)person["name"]);
                }
            }
            return names;
        }
    }
}
