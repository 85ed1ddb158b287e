using WritingHelper.Models;

namespace WritingHelper
{
    /// <summary>
    /// Finds the text on PDF pages that hold only a picture of text (scanned pages), through the
    /// local recognition engine or the recognition server, as the settings allow.
    /// </summary>
    public class OCR
    {
        /// <summary>
        /// Whether a page goes to recognition: the settings allow a local engine or a server, the
        /// page shows no text, and the source has not had the page (0-based index) tried yet.
        /// </summary>
        public bool PageNeedsOcr(SourceModel source, int pageIndex, int charCount)
        {
            if (source == null || charCount > 0 || source.OcrPages.Contains(pageIndex))
            {
                return false;
            }
            return Globals.Settings.UseLocalOcr || Globals.Settings.ConnectToOcrServer;
        }

        /// <summary>
        /// Recognises the text of one page of a PDF file, by the local engine first and then by the
        /// server, each only when the settings allow it, and the server not when the internet is
        /// known to be out of reach. Returns true when outputPath holds the file with the text.
        /// </summary>
        public bool RecognisePage(string pdfPath, int pageIndex, string outputPath)
        {
            if (Globals.Settings.UseLocalOcr && new OcrEngine.LocalOcrEngine().RecognisePage(pdfPath, pageIndex, outputPath))
            {
                return true;
            }
            if (Globals.Settings.ConnectToOcrServer && Globals.InternetConnectionAvailable != false)
            {
                return new OcrEngine.OcrServerClient().RecognisePage(pdfPath, pageIndex, outputPath);
            }
            return false;
        }
    }
}
