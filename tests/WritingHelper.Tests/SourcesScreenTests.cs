/*
 * Tests two parts of the sources screen: Keyword.FindAll over page text, and the OCR decision made
 * by PageNeedsOcr. The keyword test builds a two-page PDF with PdfPig and writes it to a temp
 * file. It then reads each page's text back through PdfDocument, the same way the keywords list
 * reads the open document, and collects the matches with each zero-based page index. The file is
 * deleted in finally. The OCR test switches Globals.Settings between combinations of the local and
 * server options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Patagames.Pdf.Net;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using WritingHelper.Models;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// The sources screen's keyword search over the open PDF and its choice of pages for text recognition.
    /// </summary>
    [Collection("Globals")]
    public class SourcesScreenTests
    {
        [Fact]
        public void KeywordsAreFoundAsWholeWordsInAnyCaseInPageOrder()
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // On page one, "Art", "arts" and "ART" start at character offsets 0, 9 and 18.
            builder.AddPage(PageSize.A4).AddText("Art, the arts and ART.", 12, new PdfPoint(40, 700), font);
            // On page two, "art" starts at offset 7, after "Modern ".
            builder.AddPage(PageSize.A4).AddText("Modern art", 12, new PdfPoint(40, 700), font);
            string path = Path.Combine(Path.GetTempPath(), "wh-tests-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, builder.Build());
            List<Keyword> found = new List<Keyword>();
            try
            {
                // As the keywords list reads the open document.
                using (PdfDocument document = PdfDocument.Load(path))
                {
                    for (int i = 0; i < document.Pages.Count; i++)
                    {
                        PdfText text = document.Pages[i].Text;
                        // The expected matches show that the padded " ART " is trimmed and matches
                        // whole words in any case, that "ART" does not match inside "arts", and
                        // that the blank keyword finds nothing.
                        found.AddRange(Keyword.FindAll(text.GetText(0, text.CountChars), i, new[] { "arts", " ART ", "  " }));
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }

            // Page is one-based while PageIndex keeps the zero-based index passed in. Text is the
            // word as it appears on the page, and matches on a page come in order of position.
            Assert.Equal(new[] { "1:0:Art", "1:9:arts", "1:18:ART", "2:7:art" }, found.Select(k => k.Page + ":" + k.CharIndex + ":" + k.Text));
            Assert.Equal(new[] { 0, 0, 0, 1 }, found.Select(k => k.PageIndex));
        }

        [Fact]
        public void OnlyBlankPagesNotYetTriedGoToRecognitionWhenTheSettingsAllow()
        {
            SourceModel source = new SourceModel();
            source.OcrPages.Add(1);
            Globals.Settings = new Settings { UseLocalOcr = false, ConnectToOcrServer = false };

            // Page 0 with a third argument of 0 is blank and has not been tried yet, but it is not
            // sent while both OCR options are off.
            Assert.False(Globals.OCR.PageNeedsOcr(source, 0, 0));
            Globals.Settings.ConnectToOcrServer = true;
            // Enabling the server option alone is enough to send the page.
            Assert.True(Globals.OCR.PageNeedsOcr(source, 0, 0));
            Globals.Settings = new Settings { UseLocalOcr = true, ConnectToOcrServer = false };
            // Enabling local OCR alone is also enough.
            Assert.True(Globals.OCR.PageNeedsOcr(source, 0, 0));
            // A nonzero third argument such as 15 marks the page as not blank, so the page is not
            // sent.
            Assert.False(Globals.OCR.PageNeedsOcr(source, 0, 15));
            // Page 1 is already in OcrPages, so it is not tried again.
            Assert.False(Globals.OCR.PageNeedsOcr(source, 1, 0));
            // A null source returns false instead of throwing.
            Assert.False(Globals.OCR.PageNeedsOcr(null, 0, 0));
        }
    }
}
