using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Office.Interop.Word;
using WritingHelper.Models;

namespace WritingHelper
{
    public class ExportToWord
    {
        #region Word document

        /// <summary>
        /// Where published documents are saved, so the user finds them also when Word is not opened
        /// after publishing.
        /// </summary>
        public string DocumentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        // The marker the snippet editor's citation button puts into a rewording.
        private const string CitationMarker = "<CITATION>";

        private static readonly XNamespace b = "http://schemas.openxmlformats.org/officeDocument/2006/bibliography";

        /// <summary>
        /// Writes the open project into a new Word document and saves it in DocumentDirectory under
        /// the project's title: the title, "By" and the author, then each section after Unsorted
        /// and Bin (index 0 and 1, as the word counts skip them) with its snippets and its tasks'
        /// snippets, and one level of child sections the same way. The project's sources go into
        /// the document's bibliography, where Word formats citations and the closing bibliography
        /// in ProjectData.ReferenceStyle. Word stays open with the document when Settings.OpenWord
        /// is on, and quits otherwise. Returns the document's path, or "" when Word fails.
        /// </summary>
        public string exportProjectToWordStatic()
        {
            Application wordApp = null;

            try
            {
                ProjectDataModel project = Globals.ProjectData;

                wordApp = new Application();
                Globals.WordVersion = wordApp.Version;

                Document document = wordApp.Documents.Add();
                Selection selection = wordApp.Selection;

                // Sources are added before any citation, so each citation field finds its source
                // when it is inserted.
                List<SourceModel> bibliographySources = getBibliographySources();
                document.Bibliography.BibliographyStyle = project.ReferenceStyle;
                foreach (SourceModel source in bibliographySources)
                {
                    document.Bibliography.Sources.Add(getSourceXml(source));
                }

                if (!string.IsNullOrEmpty(project.ProjectTitle))
                {
                    addParagraph(selection, WdBuiltinStyle.wdStyleTitle, project.ProjectTitle);
                }
                if (!string.IsNullOrEmpty(project.AuthorName))
                {
                    addParagraph(selection, WdBuiltinStyle.wdStyleSubtitle, "By " + project.AuthorName);
                }

                foreach (SectionModel section in getEssaySections())
                {
                    addSection(selection, section, WdBuiltinStyle.wdStyleHeading1);

                    foreach (SectionModel childSection in section.ChildSections)
                    {
                        addSection(selection, childSection, WdBuiltinStyle.wdStyleHeading2);
                    }
                }

                if (bibliographySources.Count > 0)
                {
                    addParagraph(selection, WdBuiltinStyle.wdStyleHeading1, "Bibliography");
                    setStyle(selection, WdBuiltinStyle.wdStyleNormal);
                    object fieldType = WdFieldType.wdFieldBibliography;
                    object fieldText = "";
                    selection.Fields.Add(selection.Range, ref fieldType, ref fieldText);
                }

                object fileName = getDocumentPath();
                document.SaveAs2(ref fileName);

                if (Globals.Settings.OpenWord)
                {
                    wordApp.Visible = true;
                }
                else
                {
                    document.Close();
                    wordApp.Quit();
                }

                return (string)fileName;
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError(ex);

                // A Word left running unseen would keep the half-written document.
                if (wordApp != null)
                {
                    try
                    {
                        wordApp.Quit();
                    }
                    catch
                    {
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// The section's name as a heading when it has one, then a paragraph per snippet: first
        /// the section's own snippets, then those of its tasks.
        /// </summary>
        private void addSection(Selection selection, SectionModel section, WdBuiltinStyle headingStyle)
        {
            if (!string.IsNullOrEmpty(section.Name))
            {
                addParagraph(selection, headingStyle, section.Name);
            }

            foreach (SnippetModel snippet in getSectionSnippets(section))
            {
                addSnippet(selection, snippet);
            }
        }

        /// <summary>
        /// A quote goes in quotation marks in Word's Quote style. The snippet's source is cited at
        /// each citation marker in the text, or after the text when there is no marker; markers
        /// are dropped when the snippet cites no source.
        /// </summary>
        private void addSnippet(Selection selection, SnippetModel snippet)
        {
            string text = getSnippetText(snippet);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            SourceModel source = getCitedSource(snippet);

            if (snippet.IsQuote)
            {
                setStyle(selection, WdBuiltinStyle.wdStyleQuote);
                text = "\u201C" + text + "\u201D";
            }
            else
            {
                setStyle(selection, WdBuiltinStyle.wdStyleNormal);
            }

            string[] parts = text.Split(new string[] { CitationMarker }, StringSplitOptions.None);
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] != "")
                {
                    selection.TypeText(parts[i]);
                }
                if (source != null && i < parts.Length - 1)
                {
                    addCitation(selection, snippet, source);
                }
            }
            if (source != null && parts.Length == 1)
            {
                selection.TypeText(" ");
                addCitation(selection, snippet, source);
            }

            selection.TypeParagraph();
        }

        /// <summary>
        /// A CITATION field with the source's tag, and the snippet's page when it has one.
        /// </summary>
        private void addCitation(Selection selection, SnippetModel snippet, SourceModel source)
        {
            string citation = getSourceTag(source);
            if (!string.IsNullOrWhiteSpace(snippet.SourcePage))
            {
                citation += " \\p \"" + snippet.SourcePage.Trim() + "\"";
            }

            object fieldType = WdFieldType.wdFieldCitation;
            object fieldText = citation;
            selection.Fields.Add(selection.Range, ref fieldType, ref fieldText);
        }

        private void addParagraph(Selection selection, WdBuiltinStyle style, string text)
        {
            setStyle(selection, style);
            selection.TypeText(text);
            selection.TypeParagraph();
        }

        private void setStyle(Selection selection, WdBuiltinStyle style)
        {
            object styleValue = style;
            selection.set_Style(ref styleValue);
        }

        #endregion

        #region Bibliography

        /// <summary>
        /// The sources the essay cites, in the project's order, or every source when
        /// Settings.UseUncitedSources is on. Custom sources stand for the user's own snippets and
        /// are never listed.
        /// </summary>
        private List<SourceModel> getBibliographySources()
        {
            List<Guid> citedSourceIds = new List<Guid>();
            foreach (SectionModel section in getEssaySections())
            {
                List<SectionModel> sections = new List<SectionModel> { section };
                sections.AddRange(section.ChildSections);

                foreach (SectionModel currentSection in sections)
                {
                    foreach (SnippetModel snippet in getSectionSnippets(currentSection))
                    {
                        SourceModel source = getCitedSource(snippet);
                        if (source != null && !string.IsNullOrEmpty(getSnippetText(snippet)))
                        {
                            citedSourceIds.Add(source.ID);
                        }
                    }
                }
            }

            List<SourceModel> sources = new List<SourceModel>();
            foreach (SourceModel source in Globals.ProjectData.Sources)
            {
                if (source.Type != SourceType.Custom && (Globals.Settings.UseUncitedSources || citedSourceIds.Contains(source.ID)))
                {
                    sources.Add(source);
                }
            }
            return sources;
        }

        /// <summary>
        /// The source in Word's bibliography XML. Word has no subtitle field, so a book's subtitle
        /// follows its title after a colon. Blank fields are left out.
        /// </summary>
        private string getSourceXml(SourceModel source)
        {
            string sourceType = "Misc";
            switch (source.Type)
            {
                case SourceType.Book:
                    sourceType = "Book";
                    break;
                case SourceType.Journal:
                    sourceType = "JournalArticle";
                    break;
                case SourceType.Website:
                    sourceType = "InternetSite";
                    break;
            }

            XElement sourceXml = new XElement(b + "Source", new XAttribute(XNamespace.Xmlns + "b", b.NamespaceName),
                new XElement(b + "Tag", getSourceTag(source)),
                new XElement(b + "SourceType", sourceType));

            XElement contributors = new XElement(b + "Author");
            addNameList(contributors, "Author", source.Authors);
            addNameList(contributors, "Editor", source.Editors);
            if (contributors.HasElements)
            {
                sourceXml.Add(contributors);
            }

            string title = source.Title;
            if (!string.IsNullOrWhiteSpace(source.BookSubtitle))
            {
                title = title + ": " + source.BookSubtitle.Trim();
            }
            addElement(sourceXml, "Title", title);

            if (source.PublishDate != null)
            {
                addElement(sourceXml, "Year", source.PublishDate.Value.Year.ToString());
                addElement(sourceXml, "Month", source.PublishDate.Value.ToString("MMMM", CultureInfo.InvariantCulture));
                addElement(sourceXml, "Day", source.PublishDate.Value.Day.ToString());
            }
            addElement(sourceXml, "Publisher", source.Publisher);
            addElement(sourceXml, "City", source.PublishLocation);
            addElement(sourceXml, "Edition", source.BookEdition);
            addElement(sourceXml, "JournalName", source.JournalName);
            addElement(sourceXml, "Volume", source.JournalVolume);
            addElement(sourceXml, "Issue", source.JournalIssue);
            addElement(sourceXml, "InternetSiteTitle", source.WebsiteName);
            addElement(sourceXml, "URL", source.WebsiteUrl);

            // An access date never set holds DateTime.MinValue.
            if (source.AccessDate != DateTime.MinValue)
            {
                addElement(sourceXml, "YearAccessed", source.AccessDate.Year.ToString());
                addElement(sourceXml, "MonthAccessed", source.AccessDate.ToString("MMMM", CultureInfo.InvariantCulture));
                addElement(sourceXml, "DayAccessed", source.AccessDate.Day.ToString());
            }

            return sourceXml.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Names are split into last and first name: "Doe, Jane" at the comma, "Jane Doe" at the
        /// last space. Blank names are skipped.
        /// </summary>
        private void addNameList(XElement contributors, string role, IEnumerable<string> names)
        {
            XElement nameList = new XElement(b + "NameList");

            foreach (string name in names)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }

                string last = name.Trim();
                string first = "";
                int comma = last.IndexOf(',');
                int space = last.LastIndexOf(' ');
                if (comma >= 0)
                {
                    first = last.Substring(comma + 1).Trim();
                    last = last.Substring(0, comma).Trim();
                }
                else if (space > 0)
                {
                    first = last.Substring(0, space).Trim();
                    last = last.Substring(space + 1);
                }

                XElement person = new XElement(b + "Person", new XElement(b + "Last", last));
                if (first != "")
                {
                    person.Add(new XElement(b + "First", first));
                }
                nameList.Add(person);
            }

            if (nameList.HasElements)
            {
                contributors.Add(new XElement(b + role, nameList));
            }
        }

        private void addElement(XElement parent, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                parent.Add(new XElement(b + name, value.Trim()));
            }
        }

        /// <summary>
        /// Word's tag for the source, which its citations refer to.
        /// </summary>
        private string getSourceTag(SourceModel source)
        {
            return source.ID.ToString("N");
        }

        #endregion

        #region Word version

        /// <summary>
        /// Word's bibliography styles, as the project info screen names them, when the installed
        /// Word has bibliographies (Word 2007, version 12.0, and later); none otherwise.
        /// </summary>
        public List<string> getDefaultStyles()
        {
            List<string> styles = new List<string>();

            double version;
            if (double.TryParse(getWordVersion(), NumberStyles.Float, CultureInfo.InvariantCulture, out version) && version >= 12)
            {
                styles.AddRange(Enum.GetNames(typeof(Common.ReferenceStyle)));
            }

            return styles;
        }

        /// <summary>
        /// The installed Word's version, e.g. "16.0", or "" when Word can't be started. It is also
        /// kept in Globals.WordVersion for the publish button's analytics.
        /// </summary>
        public string getWordVersion()
        {
            string version = "";

            try
            {
                Application wordApp = new Application();
                version = wordApp.Version;
                wordApp.Quit();
            }
            catch
            {
                version = "";
            }

            Globals.WordVersion = version;
            return version;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The essay's sections: the root sections after Unsorted and Bin.
        /// </summary>
        private List<SectionModel> getEssaySections()
        {
            List<SectionModel> sections = new List<SectionModel>();
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                if (Globals.ProjectData.Sections.IndexOf(section) > 1)
                {
                    sections.Add(section);
                }
            }
            return sections;
        }

        private List<SnippetModel> getSectionSnippets(SectionModel section)
        {
            List<SnippetModel> snippets = new List<SnippetModel>(section.Snippets);
            foreach (TaskModel task in section.Tasks)
            {
                snippets.AddRange(task.Snippets);
            }
            return snippets;
        }

        /// <summary>
        /// The text the word counts take: a quote's Content, a rewording when there is one, and
        /// Content otherwise.
        /// </summary>
        private string getSnippetText(SnippetModel snippet)
        {
            if (!snippet.IsQuote && snippet.HasBeenReworded == true && !string.IsNullOrEmpty(snippet.RewordedContent))
            {
                return snippet.RewordedContent;
            }
            return snippet.Content;
        }

        /// <summary>
        /// The snippet's source, or null when it has none or only the Custom source of a snippet
        /// the user wrote.
        /// </summary>
        private SourceModel getCitedSource(SnippetModel snippet)
        {
            SourceModel source = snippet.GetSource();
            if (source != null && source.Type != SourceType.Custom)
            {
                return source;
            }
            return null;
        }

        /// <summary>
        /// The project's short title, else its title, without the characters a file name can't
        /// hold. An existing file is not overwritten: " [1]", " [2]", ... is added to the name.
        /// </summary>
        private string getDocumentPath()
        {
            string title = Globals.ProjectData.ProjectShortTitle;
            if (string.IsNullOrWhiteSpace(title))
            {
                title = Globals.ProjectData.ProjectTitle;
            }
            if (string.IsNullOrWhiteSpace(title))
            {
                title = Globals.DefaultFileName;
            }

            string[] invalids = new[] { "*", ".", "\"", "/", "\\", "[", "]", ":", ";", "|", ",", "<", ">", "?" };
            foreach (string invalid in invalids)
            {
                title = title.Replace(invalid, "");
            }
            title = title.Trim();
            if (title == "")
            {
                title = Globals.DefaultFileName;
            }

            string path = Path.Combine(DocumentDirectory, title + ".docx");
            int c = 1;
            while (File.Exists(path))
            {
                path = Path.Combine(DocumentDirectory, title + " [" + c + "].docx");
                c++;
            }
            return path;
        }

        #endregion
    }
}
