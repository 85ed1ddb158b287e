// Stand-in for Microsoft.Office.Interop.Word, the COM interop of Microsoft Word, which is not
// served here. Word is a host program, so this is a plain stand-in: it keeps what the program
// writes into a document (paragraphs with their styles, text, field codes, the bibliography
// style and sources) and saves that as a plain text file instead of a Word file. It formats
// nothing: fields keep their codes and no citation or bibliography text is produced. Only the
// members the program calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public enum WdExportFormat { wdExportFormatPDF = 17 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }
    public enum WdFieldType { wdFieldCitation = 96, wdFieldBibliography = 97 }
    public enum WdBuiltinStyle { wdStyleNormal = -1, wdStyleHeading1 = -2, wdStyleHeading2 = -3, wdStyleTitle = -63, wdStyleSubtitle = -75, wdStyleQuote = -181 }

    public interface _Application
    {
        Documents Documents { get; }
        void Quit();
    }

    /// <summary>
    /// One running Word. The stand-in shows nothing; Visible only records whether the program
    /// asked for Word to be shown. Version is the Word version this stand-in takes the place of.
    /// </summary>
    public class Application : _Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public Documents Documents { get; }

        public string Version { get { return "16.0"; } }

        public bool Visible { get; set; }

        internal Document ActiveDocument { get; set; }

        /// <summary>
        /// The insertion point, at the end of the document added or opened last.
        /// </summary>
        public Selection Selection { get { return new Selection(ActiveDocument); } }

        public void Quit()
        {
            Documents.closeAll();
            Visible = false;
        }
    }

    public class Documents
    {
        private readonly Application application;
        private readonly List<Document> documents = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        public Document Add()
        {
            Document document = new Document(this);
            documents.Add(document);
            application.ActiveDocument = document;
            return document;
        }

        /// <summary>
        /// Reads nothing from the file: the stand-in can't read Word files, so the opened document
        /// is empty.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            return Add();
        }

        internal void remove(Document document)
        {
            documents.Remove(document);
            if (application.ActiveDocument == document)
            {
                application.ActiveDocument = documents.Count > 0 ? documents[documents.Count - 1] : null;
            }
        }

        internal void closeAll()
        {
            foreach (Document document in documents.ToArray())
            {
                document.Close();
            }
        }
    }

    public interface _Document
    {
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor,
            WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM,
            WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr);
        void Close();
    }

    /// <summary>
    /// A document as a list of paragraphs, each a style and its text; a field sits in the text as
    /// its code in braces, e.g. {CITATION Tag}. A new document holds one empty Normal paragraph.
    /// </summary>
    public class Document : _Document
    {
        private readonly Documents documents;
        internal readonly List<object> paragraphStyles = new List<object>();
        internal readonly List<StringBuilder> paragraphTexts = new List<StringBuilder>();

        internal Document(Documents documents)
        {
            this.documents = documents;
            Bibliography = new Bibliography();
            paragraphStyles.Add(WdBuiltinStyle.wdStyleNormal);
            paragraphTexts.Add(new StringBuilder());
        }

        public Bibliography Bibliography { get; }

        /// <summary>
        /// Writes the kept content as plain text: one line per paragraph, "[style] text", then a
        /// "BibliographyStyle: name" line and one "Source: xml" line per source.
        /// </summary>
        public void SaveAs2(ref object FileName)
        {
            write((string)FileName);
        }

        /// <summary>
        /// Writes the same plain text as SaveAs2 to the output file; nothing is laid out.
        /// </summary>
        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport, WdExportOptimizeFor OptimizeFor,
            WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps, bool KeepIRM,
            WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts, bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            write(OutputFileName);
        }

        public void Close()
        {
            documents.remove(this);
        }

        internal void addParagraph()
        {
            paragraphStyles.Add(paragraphStyles[paragraphStyles.Count - 1]);
            paragraphTexts.Add(new StringBuilder());
        }

        private void write(string path)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < paragraphTexts.Count; i++)
            {
                lines.Add("[" + paragraphStyles[i] + "] " + paragraphTexts[i]);
            }
            lines.Add("BibliographyStyle: " + Bibliography.BibliographyStyle);
            foreach (Source source in Bibliography.Sources)
            {
                lines.Add("Source: " + source.XML);
            }
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }
    }

    /// <summary>
    /// The insertion point at the end of a document: typing and fields go into its last
    /// paragraph.
    /// </summary>
    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        public Range Range { get { return new Range(document); } }

        public Fields Fields { get { return new Fields(document); } }

        public void set_Style(ref object style)
        {
            document.paragraphStyles[document.paragraphStyles.Count - 1] = style;
        }

        /// <summary>
        /// A line break in the text starts a new paragraph, as a paragraph mark does in Word.
        /// </summary>
        public void TypeText(string Text)
        {
            string[] lines = Text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    document.addParagraph();
                }
                document.paragraphTexts[document.paragraphTexts.Count - 1].Append(lines[i]);
            }
        }

        /// <summary>
        /// The new paragraph keeps the style of the one before it.
        /// </summary>
        public void TypeParagraph()
        {
            document.addParagraph();
        }
    }

    /// <summary>
    /// A place in a document; in the stand-in always its end, where the selection is.
    /// </summary>
    public class Range
    {
        internal readonly Document document;

        internal Range(Document document)
        {
            this.document = document;
        }
    }

    public class Fields
    {
        private readonly Document document;

        internal Fields(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Puts the field's code, its type word and Text, in braces at the range.
        /// </summary>
        public Field Add(Range Range, ref object Type, ref object Text)
        {
            string code = "";
            switch ((WdFieldType)Type)
            {
                case WdFieldType.wdFieldCitation:
                    code = "CITATION";
                    break;
                case WdFieldType.wdFieldBibliography:
                    code = "BIBLIOGRAPHY";
                    break;
            }
            if (Text is string && (string)Text != "")
            {
                code += " " + (string)Text;
            }
            Range.document.paragraphTexts[Range.document.paragraphTexts.Count - 1].Append("{" + code + "}");
            return new Field();
        }
    }

    public class Field
    {
    }

    public class Bibliography
    {
        public Bibliography()
        {
            Sources = new Sources();
        }

        public string BibliographyStyle { get; set; }

        public Sources Sources { get; }
    }

    public class Sources : IEnumerable
    {
        private readonly List<Source> sources = new List<Source>();

        /// <summary>
        /// Keeps the source's XML as given; Word would read the b:Source element from it.
        /// </summary>
        public void Add(string Data)
        {
            sources.Add(new Source(Data));
        }

        public IEnumerator GetEnumerator()
        {
            return sources.GetEnumerator();
        }
    }

    public class Source
    {
        internal Source(string xml)
        {
            XML = xml;
        }

        internal string XML { get; }
    }
}
