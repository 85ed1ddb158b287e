// Stand-in for the Pdfium.Net SDK, which is not served here: the option enums the program names.
// No work is handed on here; PdfDocument, the annotations and PdfViewer read them.
namespace Patagames.Pdf.Enums
{
    /// <summary>How PdfDocument.Save writes the file.</summary>
    public enum SaveFlags
    {
        /// <summary>The whole file is written anew (PDFsharp writes no incremental update).</summary>
        NoIncremental
    }

    /// <summary>Drawing options of the viewer. The stand-in draws no page, so it only keeps them.</summary>
    public enum RenderFlags
    {
        None
    }

    /// <summary>How an annotation relates to the one named in its IRT entry (the PDF's RT entry).</summary>
    public enum RelationTypes
    {
        /// <summary>A reply (RT /R), what a PDF assumes when RT is missing.</summary>
        Reply,
        /// <summary>Part of one group with the other annotation (RT /Group).</summary>
        Group
    }
}
