/*
 * Tests the static helpers that turn search-service answers and downloaded web pages into
 * SourceModel objects, plus the step that adds a source to the project. A book or journal answer
 * is parsed into a JObject. That object feeds both the result rows and, together with a chosen
 * result index and an access date, the BookSource or JournalSource builder. The fixed Today value
 * is passed as the access date so it can be compared exactly. The search test runs an HttpListener
 * on a free port and puts the static BookSearchAddress back in a finally block.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// New sources from a book or journal search result or a downloaded web page.
    /// </summary>
    [Collection("Globals")]
    public class SourceCreationTests
    {
        // Google Books volumes shape: the first result lacks everything but its title.
        private const string BookAnswer = @"{""kind"":""books#volumes"",""items"":[
            {""volumeInfo"":{""title"":""Lakes""}},
            {""volumeInfo"":{""title"":""Rivers"",""subtitle"":""A History"",""authors"":[""Jane Doe"",""John Smith""],""publisher"":""Penguin"",
                ""publishedDate"":""2004-06"",""imageLinks"":{""thumbnail"":""http://books.example/cover.jpg""}}}]}";

        /// <summary>
        /// A fixed date is used so that AccessDate can be asserted to equal it.
        /// </summary>
        private static readonly DateTime Today = new DateTime(2024, 3, 5);

        [Fact]
        public void ChosenBookResultBecomesACompleteBookSource()
        {
            // The same parsed object is used for both the row list and the source builder.
            JObject data = SourceListCreationViewModel.ParseBookAnswer(BookAnswer);

            var rows = SourceListCreationViewModel.BookRows(data);
            // Index 1 selects the complete second result, while index 0 is the result that has
            // only a title.
            SourceModel source = SourceDataCreationViewModel.BookSource(data, 1, Today);

            // A result with no authors gets an empty authors cell instead of causing an error, and
            // several authors are joined with a comma and a space.
            Assert.Equal(new[] { "", "Jane Doe, John Smith" }, rows.Select(r => r["authors"]));
            Assert.Equal("http://books.example/cover.jpg", rows[1]["bookCover"]);
            Assert.Equal(SourceType.Book, source.Type);
            Assert.Equal("Rivers", source.Title);
            Assert.Equal("A History", source.BookSubtitle);
            Assert.Equal(new[] { "Jane Doe", "John Smith" }, source.Authors);
            Assert.Equal("Penguin", source.Publisher);
            // The publishedDate "2004-06" becomes 1 June 2004, because a missing day defaults to
            // the first.
            Assert.Equal(new DateTime(2004, 6, 1), source.PublishDate);
            Assert.Equal(Today, source.AccessDate);
            Assert.True(source.MetaDataComplete);
        }

        [Fact]
        public void ChosenJournalResultBecomesACompleteJournalSource()
        {
            // One author has given and family names and the other has only a name. The expected
            // authors show that both forms are read, as "Jane Doe" and "River Society".
            string answer = @"{""status"":""ok"",""message"":{""items"":[{""title"":[""Flow of rivers""],
                ""author"":[{""given"":""Jane"",""family"":""Doe""},{""name"":""River Society""}],""container-title"":[""Nature""],
                ""volume"":""5"",""issue"":""2"",""publisher"":""Springer"",""issued"":{""date-parts"":[[2019,3]]},""URL"":""https://doi.org/10.1/x""}]}}";

            JObject data = SourceListCreationViewModel.ParseJournalAnswer(answer);

            // The volume cell joins the container title, volume and issue into "Nature, Volume 5,
            // Issue 2".
            Assert.Equal("Nature, Volume 5, Issue 2", SourceListCreationViewModel.JournalRows(data)[0]["volume"]);
            SourceModel source = SourceDataCreationViewModel.JournalSource(data, 0, Today);
            Assert.Equal(SourceType.Journal, source.Type);
            Assert.Equal("Flow of rivers", source.Title);
            Assert.Equal(new[] { "Jane Doe", "River Society" }, source.Authors);
            Assert.Equal("Nature", source.JournalName);
            Assert.Equal("5", source.JournalVolume);
            Assert.Equal("2", source.JournalIssue);
            Assert.Equal("Springer", source.Publisher);
            // The date-parts value [[2019,3]] gives 1 March 2019, with the day again defaulting to
            // the first.
            Assert.Equal(new DateTime(2019, 3, 1), source.PublishDate);
            Assert.Equal("https://doi.org/10.1/x", source.WebsiteUrl);
            Assert.True(source.MetaDataComplete);
        }

        [Fact]
        public void PublishDatesAreReadInEachFormTheServicesGiveAndOtherwiseLeftEmpty()
        {
            // A year alone becomes 1 January, and a full ISO date is kept as given. A date in
            // words or an empty string gives null instead of throwing.
            Assert.Equal(new DateTime(2004, 1, 1), SourceDataCreationViewModel.ParseDate("2004"));
            Assert.Equal(new DateTime(2004, 6, 9), SourceDataCreationViewModel.ParseDate("2004-06-09"));
            Assert.Null(SourceDataCreationViewModel.ParseDate("June 2004"));
            Assert.Null(SourceDataCreationViewModel.ParseDate(""));
        }

        [Fact]
        public void BookSearchAsksTheSearchAddressForTheTitle()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The OS chooses a free port for the temporary listener. The port is read and released
            // before the address is built, so the HttpListener can use it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string address = "http://127.0.0.1:" + port + "/";
            // BookSearchAddress is static, so it is saved here and restored in finally so that
            // later tests see the original.
            string saved = SourceListCreationViewModel.BookSearchAddress;
            HttpListener listener = new HttpListener();
            try
            {
                // The volumes path falls under the prefix that the listener registers later.
                SourceListCreationViewModel.BookSearchAddress = address + "volumes";
                // Asked before anything listens there, so a request for it fails at once.
                Assert.Null(SourceListCreationViewModel.SearchBooks("  "));

                // The prefix is registered only after the blank search, so that search found no
                // listener.
                listener.Prefixes.Add(address);
                listener.Start();
                // Serves one request; closing the listener below ends the wait if none comes.
                Task<string> served = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(BookAnswer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    // The decoded q parameter is returned so the test can check exactly what the
                    // search asked for.
                    return context.Request.QueryString["q"];
                });

                // The title is expected to arrive trimmed as "intitle:Rivers & Lakes". Because the
                // decoded q still contains the &, SearchBooks must have encoded it, or the query
                // would have been cut off at the &.
                JObject data = SourceListCreationViewModel.SearchBooks(" Rivers & Lakes ");

                // Wait returns false after 10 seconds, so the test fails instead of blocking.
                Assert.True(served.Wait(10000));
                Assert.Equal("intitle:Rivers & Lakes", served.Result);
                // In the returned object, items[1] has title at its top level rather than under
                // volumeInfo as in BookAnswer, so SearchBooks reshapes the answer before returning
                // it.
                Assert.Equal("Rivers", (string)data["items"][1]["title"]);
            }
            finally
            {
                SourceListCreationViewModel.BookSearchAddress = saved;
                listener.Close();
            }
        }

        [Fact]
        public void WebPageBecomesAWebsiteSourceNamedByItsTitle()
        {
            // The title in the head runs over several lines with extra spaces and an entity, and a
            // second title in the body must be ignored.
            string html = "<html><head><title>\n  Rivers &amp; Lakes\n  of Europe </title></head><body><title>Other</title></body></html>";

            SourceModel source = SourceDataCreationViewModel.WebsiteSource("https://www.example.org/rivers?id=3", html, Today);

            Assert.Equal(SourceType.Website, source.Type);
            // Runs of whitespace become single spaces, both ends are trimmed and &amp; is decoded.
            // Only the first title is used.
            Assert.Equal("Rivers & Lakes of Europe", source.Title);
            // WebsiteName is the URL's host with its www prefix kept, and the path and query are
            // dropped.
            Assert.Equal("www.example.org", source.WebsiteName);
            Assert.Equal("https://www.example.org/rivers?id=3", source.WebsiteUrl);
            Assert.Equal(Today, source.AccessDate);
            Assert.True(source.MetaDataComplete);
            // A page without a title gets an empty string as its title, not null.
            Assert.Equal("", SourceDataCreationViewModel.WebsiteSource("https://example.org/", "<p>No title</p>", Today).Title);
        }

        [Fact]
        public void AddedSourceJoinsTheProjectAndBecomesCurrent()
        {
            Globals.ProjectData = new ProjectDataModel();
            // MainWindow is cleared so that no window left by an earlier test is used, and adding
            // a source must still work without a window.
            Globals.MainWindow = null;
            SourceModel source = new SourceModel { Type = SourceType.Book, Title = "Rivers" };

            SourceDataCreationViewModel.AddSourceToProject(source);

            Assert.Same(source, Globals.ProjectData.Sources.Single());
            Assert.Same(source, Globals.CurrentSource);
        }
    }
}
