/*
 * Tests of publishing a project to Word. Each test fills the shared Globals project with sections,
 * snippets and sources, runs ExportToWord into a private temp folder, and compares the lines of
 * the file it writes: one line per paragraph with its style in brackets, then the bibliography
 * style and one "Source: " line of bibliography XML per listed source. The constructor replaces
 * Globals.Settings and Globals.ProjectData for every test, so nothing carries over from an earlier
 * test. Dispose deletes the folder and every file the exports wrote.
 */
using System;
using System.IO;
using System.Linq;
using WritingHelper.Models;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Publishing the project to Word, read back from the text file the Word stand-in saves.
    /// </summary>
    [Collection("Globals")]
    public class ExportToWordTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per test instance keeps each test's published files apart, so the file-name
        /// check in the second test sees only its own two documents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wh-tests-" + Guid.NewGuid().ToString("N"));

        public ExportToWordTests()
        {
            Directory.CreateDirectory(folder);
            // Settings are rebuilt for each test, so UseUncitedSources switched on by one test is
            // back to its default in the next.
            Globals.Settings = new Settings { OpenWord = false };
            Globals.ProjectData = new ProjectDataModel { ProjectTitle = "On Rivers", AuthorName = "Ada", ReferenceStyle = "APA" };
            // Unsorted and Bin go first, because the tests treat Sections[0] as the unsorted area.
            // The expected output holds neither section nor the snippet placed in Unsorted.
            Globals.ProjectData.Sections.Add(new SectionModel { Name = "Unsorted" });
            Globals.ProjectData.Sections.Add(new SectionModel { Name = "Bin" });
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string[] Publish()
        {
            // An empty path is the failed-export result, so it is checked before the file is read.
            string path = new ExportToWord { DocumentDirectory = folder }.exportProjectToWordStatic();
            Assert.NotEqual("", path);
            return File.ReadAllLines(path);
        }

        [Fact]
        public void PublishedDocumentHoldsTheEssayInOrderWithCitationsAndBibliography()
        {
            // Traced in the expected XML: title and subtitle join as "Rivers: A History", and
            // 2004-06-01 gives Year 2004, Month June, Day 1. "Doe, Jane" splits at the comma into
            // Last Doe, First Jane. "John Smith" has no comma and splits at the space into Last
            // Smith, First John.
            SourceModel book = new SourceModel { Type = SourceType.Book, Title = "Rivers", BookSubtitle = "A History", Publisher = "Penguin", PublishDate = new DateTime(2004, 6, 1) };
            book.Authors.Add("Doe, Jane");
            book.Authors.Add("John Smith");
            Globals.ProjectData.Sources.Add(book);
            // The tag in the citation fields and the bibliography is the source's ID as 32 hex
            // digits with no hyphens.
            string tag = book.ID.ToString("N");

            Globals.ProjectData.Sections[0].Snippets.Add(new SnippetModel { Content = "Not sorted yet" });
            SectionModel intro = new SectionModel { Name = "Introduction" };
            // The reworded text is used, and the citation takes the place of the <CITATION>
            // marker. The page " 12 " is trimmed and written as \p "12".
            intro.Snippets.Add(new SnippetModel { Content = "The original words", HasBeenReworded = true, RewordedContent = "Rivers shape towns<CITATION> over time.", SourceID = book.ID, SourcePage = " 12 " });
            // A quote snippet gets the Quote style and is wrapped in curly double quotes.
            intro.Snippets.Add(new SnippetModel { Content = "Water finds a way", IsQuote = true });
            SectionModel background = new SectionModel { Name = "Background" };
            // A task's snippets are published as Normal paragraphs under the heading of the
            // section that holds the task. With no marker in the text, the citation is added at
            // the end after a space, and it has no page switch.
            TaskModel task = new TaskModel { Content = "Read more" };
            // A rewording not in use is left out.
            task.Snippets.Add(new SnippetModel { Content = "Floods are common", RewordedContent = "An unused draft", HasBeenReworded = false, SourceID = book.ID });
            background.Tasks.Add(task);
            intro.ChildSections.Add(background);
            Globals.ProjectData.Sections.Add(intro);
            // Conclusion has no content, yet it still gets its Heading1 line.
            Globals.ProjectData.Sections.Add(new SectionModel { Name = "Conclusion" });

            string[] lines = Publish();

            // Top-level sections take Heading1 and child sections Heading2. The Bibliography
            // heading and its field always come last.
            Assert.Equal(new[]
            {
                "[wdStyleTitle] On Rivers",
                "[wdStyleSubtitle] By Ada",
                "[wdStyleHeading1] Introduction",
                "[wdStyleNormal] Rivers shape towns{CITATION " + tag + " \\p \"12\"} over time.",
                "[wdStyleQuote] \u201CWater finds a way\u201D",
                "[wdStyleHeading2] Background",
                "[wdStyleNormal] Floods are common {CITATION " + tag + "}",
                "[wdStyleHeading1] Conclusion",
                "[wdStyleHeading1] Bibliography",
                "[wdStyleNormal] {BIBLIOGRAPHY}",
                "BibliographyStyle: APA",
                "Source: <b:Source xmlns:b=\"http://schemas.openxmlformats.org/officeDocument/2006/bibliography\"><b:Tag>" + tag + "</b:Tag>"
                    + "<b:SourceType>Book</b:SourceType><b:Author><b:Author><b:NameList>"
                    + "<b:Person><b:Last>Doe</b:Last><b:First>Jane</b:First></b:Person>"
                    + "<b:Person><b:Last>Smith</b:Last><b:First>John</b:First></b:Person>"
                    + "</b:NameList></b:Author></b:Author><b:Title>Rivers: A History</b:Title>"
                    + "<b:Year>2004</b:Year><b:Month>June</b:Month><b:Day>1</b:Day><b:Publisher>Penguin</b:Publisher></b:Source>"
            }, lines);
        }

        [Fact]
        public void UncitedSourcesAreListedOnlyWhenTheSettingIsOnAndCustomSourcesNever()
        {
            SourceModel cited = new SourceModel { Type = SourceType.Book, Title = "Cited" };
            SourceModel citedOnlyFromUnsorted = new SourceModel { Type = SourceType.Website, Title = "Unsorted" };
            SourceModel custom = new SourceModel { Type = SourceType.Custom, Title = "My notes" };
            Globals.ProjectData.Sources.Add(cited);
            Globals.ProjectData.Sources.Add(citedOnlyFromUnsorted);
            Globals.ProjectData.Sources.Add(custom);
            // This source is cited only by a snippet in Unsorted. It is expected in the
            // bibliography only when uncited sources are turned on.
            Globals.ProjectData.Sections[0].Snippets.Add(new SnippetModel { Content = "Left aside", SourceID = citedOnlyFromUnsorted.ID });
            SectionModel body = new SectionModel { Name = "Body" };
            body.Snippets.Add(new SnippetModel { Content = "Cited text", SourceID = cited.ID });
            body.Snippets.Add(new SnippetModel { Content = "My own words", SourceID = custom.ID });
            Globals.ProjectData.Sections.Add(body);

            // Both exports run on the same project and differ only in this setting.
            Globals.Settings.UseUncitedSources = false;
            string[] citedOnly = Publish();
            Globals.Settings.UseUncitedSources = true;
            string[] all = Publish();

            // Returns the titles of the project's sources whose tag appears on a "Source: " line,
            // in the order the project lists them.
            Func<string[], string[]> listed = lines => Globals.ProjectData.Sources.Where(s => lines.Any(l => l.StartsWith("Source: ") && l.Contains(s.ID.ToString("N")))).Select(s => s.Title).ToArray();
            Assert.Equal(new[] { "Cited" }, listed(citedOnly));
            Assert.Equal(new[] { "Cited", "Unsorted" }, listed(all));
            // A custom source is never listed, but the text of a snippet citing it is still
            // published.
            Assert.Contains("[wdStyleNormal] My own words", all);
            // The second publish did not overwrite the first.
            Assert.Equal(new[] { "On Rivers [1].docx", "On Rivers.docx" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }
    }
}
