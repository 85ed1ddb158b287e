// Stand-in for the Pdfium.Net SDK, which is not served here: a PDF document and its pages. The
// file is opened, changed and saved by PDFsharp; the pages, their size and their text are read by
// PdfPig from the same bytes.
using System;
using System.Collections.Generic;
using System.IO;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.Annotations;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf.IO;

namespace Patagames.Pdf.Net
{
    public class PdfDocument : IDisposable
    {
        /// <summary>The PDFsharp document that holds the objects and writes the file.</summary>
        internal PdfSharp.Pdf.PdfDocument Document { get; }

        /// <summary>The PdfPig document that reads page sizes and text.</summary>
        internal UglyToad.PdfPig.PdfDocument Reader { get; }

        public PdfPageCollection Pages { get; }

        private PdfDocument(byte[] bytes)
        {
            // Both libraries read from bytes in memory, so the file is not held open and can be
            // overwritten while the document is loaded.
            Document = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            Reader = UglyToad.PdfPig.PdfDocument.Open(bytes);
            Pages = new PdfPageCollection(this);
        }

        public static PdfDocument Load(string path)
        {
            return new PdfDocument(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Writes the whole document, with its changes, to a file. A version above 0 sets the PDF
        /// version (14 for 1.4 and so on); 0 keeps the document's own.
        /// </summary>
        public void Save(string filename, SaveFlags flags, int version)
        {
            if (version > 0)
            {
                Document.Version = version;
            }
            Document.Save(filename);
        }

        public void Dispose()
        {
            Reader.Dispose();
            Document.Dispose();
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPage> pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            for (int i = 0; i < document.Document.PageCount; i++)
            {
                pages.Add(new PdfPage(document, i));
            }
        }

        public int Count => pages.Count;

        public PdfPage this[int index] => pages[index];
    }

    public class PdfPage : IDisposable
    {
        private readonly PdfDocument document;
        private PdfText text;

        internal PdfPage(PdfDocument document, int pageIndex)
        {
            this.document = document;
            PageIndex = pageIndex;
        }

        public int PageIndex { get; }

        internal PdfDocument Document => document;

        internal PdfSharp.Pdf.PdfPage Page => document.Document.Pages[PageIndex];

        /// <summary>Width in points, as PdfPig reads it.</summary>
        public float Width => (float)document.Reader.GetPage(PageIndex + 1).Width;

        /// <summary>Height in points, as PdfPig reads it.</summary>
        public float Height => (float)document.Reader.GetPage(PageIndex + 1).Height;

        /// <summary>The page's text, read by PdfPig when first asked for after a load or Dispose.</summary>
        public PdfText Text => text ?? (text = new PdfText(document.Reader.GetPage(PageIndex + 1)));

        /// <summary>The page dictionary.</summary>
        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(Page);

        /// <summary>The page's annotations, or null while the page has no Annots entry.</summary>
        public PdfAnnotationCollection Annots => Page.Elements.ContainsKey("/Annots") ? new PdfAnnotationCollection(this) : null;

        /// <summary>Gives the page an empty Annots array when it has none.</summary>
        public void CreateAnnotations()
        {
            if (!Page.Elements.ContainsKey("/Annots"))
            {
                Page.Elements["/Annots"] = new PdfSharp.Pdf.PdfArray(document.Document);
            }
        }

        /// <summary>
        /// Lets go of what was read from the page. The page stays usable and reads it again when
        /// next asked; its annotations live in the document and are kept.
        /// </summary>
        public void Dispose()
        {
            text = null;
        }
    }

    /// <summary>A text search over a document. The program only keeps a field of this type, never set.</summary>
    public class PdfSearch
    {
    }
}
