// Stand-in for the text recognition (OCR) engine on this computer and the OCR server, to which
// the program's OCR class hands a PDF page that holds only a picture of text. The program names
// neither, so this is a plain stand-in that lets the program run: it recognises no text, writes
// no file and answers false, so the page stays as it is.
namespace OcrEngine
{
    /// <summary>
    /// The recognition engine on this computer.
    /// </summary>
    public class LocalOcrEngine
    {
        /// <summary>
        /// Recognises the text on one page (0-based index) of a PDF file and writes the file, with
        /// the text found laid under the page's picture, to outputPath. Returns whether it wrote
        /// that file; the stand-in never does.
        /// </summary>
        public bool RecognisePage(string pdfPath, int pageIndex, string outputPath)
        {
            return false;
        }
    }

    /// <summary>
    /// The recognition server, reached over the internet.
    /// </summary>
    public class OcrServerClient
    {
        /// <summary>
        /// Sends one page (0-based index) of a PDF file to the server, and writes the file it sends
        /// back, with the text found, to outputPath. Returns whether it wrote that file; the
        /// stand-in never does.
        /// </summary>
        public bool RecognisePage(string pdfPath, int pageIndex, string outputPath)
        {
            return false;
        }
    }
}
