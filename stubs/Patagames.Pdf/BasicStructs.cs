// Stand-in for the Pdfium.Net SDK, which is not served here: the plain value types of page space
// (points, y growing upward from the bottom of the page) and colours. No work is handed on; the
// PDF work is done by PdfPig and PDFsharp in the other files.
using System;

namespace Patagames.Pdf
{
    /// <summary>A rectangle in page space. Public fields, so XmlSerializer keeps it in project files.</summary>
    [Serializable]
    public struct FS_RECTF
    {
        public float left;
        public float top;
        public float right;
        public float bottom;

        public FS_RECTF(float left, float top, float right, float bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }

    /// <summary>A point in page space.</summary>
    [Serializable]
    public struct FS_POINTF
    {
        public float X;
        public float Y;

        public FS_POINTF(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>A colour with 0..255 channels. A is 255 for an opaque colour and 0 for none.</summary>
    public struct FS_COLOR
    {
        public int A;
        public int R;
        public int G;
        public int B;

        public FS_COLOR(int r, int g, int b) : this(255, r, g, b) { }

        private FS_COLOR(int a, int r, int g, int b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static FS_COLOR Teal => new FS_COLOR(0, 128, 128);

        public static FS_COLOR Transparent => new FS_COLOR(0, 255, 255, 255);
    }
}
