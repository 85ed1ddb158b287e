// Stand-in for the Pdfium.Net SDK, which is not served here: the text of a page with a box for
// each character. The letters and their boxes are read by PdfPig; this file only puts them in
// reading order the way the program expects: a generated space between words that have a gap
// but no space glyph, and a generated "\r\n" where a new line starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UglyToad.PdfPig.Content;

namespace Patagames.Pdf.Net
{
    public class PdfText
    {
        private readonly string text;
        // One entry per character of text: its box, or null for a space or a generated character.
        private readonly FS_RECTF?[] boxes;
        // One entry per character of text: the line it is on, counted from 0.
        private readonly int[] lines;

        internal PdfText(Page page)
        {
            var builder = new StringBuilder();
            var boxList = new List<FS_RECTF?>();
            var lineList = new List<int>();
            int line = 0;
            Letter previous = null;
            foreach (Letter letter in page.Letters)
            {
                if (previous != null)
                {
                    double size = Math.Max(Math.Max(previous.PointSize, letter.PointSize), 1);
                    if (Math.Abs(letter.StartBaseLine.Y - previous.StartBaseLine.Y) > size / 2)
                    {
                        // A baseline that moves by more than half the font size starts a new line.
                        builder.Append("\r\n");
                        boxList.Add(null);
                        boxList.Add(null);
                        lineList.Add(line);
                        lineList.Add(line);
                        line++;
                    }
                    else if (letter.StartBaseLine.X - previous.EndBaseLine.X > size / 5
                        && !string.IsNullOrWhiteSpace(letter.Value) && !string.IsNullOrWhiteSpace(previous.Value))
                    {
                        // A gap of more than a fifth of the font size with no space glyph in it
                        // separates two words.
                        builder.Append(' ');
                        boxList.Add(null);
                        lineList.Add(line);
                    }
                }
                FS_RECTF? box = null;
                if (!string.IsNullOrWhiteSpace(letter.Value))
                {
                    var r = letter.BoundingBox;
                    double[] xs = { r.TopLeft.X, r.TopRight.X, r.BottomLeft.X, r.BottomRight.X };
                    double[] ys = { r.TopLeft.Y, r.TopRight.Y, r.BottomLeft.Y, r.BottomRight.Y };
                    box = new FS_RECTF((float)xs.Min(), (float)ys.Max(), (float)xs.Max(), (float)ys.Min());
                }
                // A ligature such as "fi" is one letter of two characters that share its box.
                foreach (char c in letter.Value)
                {
                    builder.Append(c);
                    boxList.Add(box);
                    lineList.Add(line);
                }
                previous = letter;
            }
            text = builder.ToString();
            boxes = boxList.ToArray();
            lines = lineList.ToArray();
        }

        public int CountChars => text.Length;

        /// <summary>The characters from index on, at most count of them (fewer at the end of the page).</summary>
        public string GetText(int index, int count)
        {
            int start = Math.Max(0, Math.Min(index, text.Length));
            return text.Substring(start, Math.Max(0, Math.Min(count, text.Length - start)));
        }

        /// <summary>
        /// The characters from index on, at most count of them, and their area: one rectangle for
        /// each run of boxed characters on one line. Spaces and generated characters have no box.
        /// </summary>
        public PdfTextInfo GetTextInfo(int index, int count)
        {
            var rects = new List<FS_RECTF>();
            int start = Math.Max(0, Math.Min(index, text.Length));
            int end = Math.Max(start, Math.Min(start + count, text.Length));
            int rectLine = -1;
            for (int i = start; i < end; i++)
            {
                if (boxes[i] == null)
                {
                    continue;
                }
                FS_RECTF box = boxes[i].Value;
                if (rects.Count == 0 || lines[i] != rectLine)
                {
                    rects.Add(box);
                    rectLine = lines[i];
                }
                else
                {
                    FS_RECTF last = rects[rects.Count - 1];
                    rects[rects.Count - 1] = new FS_RECTF(Math.Min(last.left, box.left), Math.Max(last.top, box.top), Math.Max(last.right, box.right), Math.Min(last.bottom, box.bottom));
                }
            }
            return new PdfTextInfo(text.Substring(start, end - start), rects);
        }

        /// <summary>
        /// The index of the character at a point in page space, or of the nearest one within the
        /// tolerances; -1 when no character is that near.
        /// </summary>
        public int GetCharIndexAtPos(float x, float y, float xTolerance, float yTolerance)
        {
            int found = -1;
            double nearest = double.MaxValue;
            for (int i = 0; i < boxes.Length; i++)
            {
                if (boxes[i] == null)
                {
                    continue;
                }
                FS_RECTF box = boxes[i].Value;
                double dx = Math.Max(0, Math.Max(box.left - x, x - box.right));
                double dy = Math.Max(0, Math.Max(box.bottom - y, y - box.top));
                if (dx <= xTolerance && dy <= yTolerance && dx * dx + dy * dy < nearest)
                {
                    nearest = dx * dx + dy * dy;
                    found = i;
                }
            }
            return found;
        }
    }

    /// <summary>A piece of a page's text and the rectangles it covers.</summary>
    public class PdfTextInfo
    {
        internal PdfTextInfo(string text, IList<FS_RECTF> rects)
        {
            Text = text;
            Rects = rects;
        }

        public string Text { get; }

        public IList<FS_RECTF> Rects { get; }
    }
}
