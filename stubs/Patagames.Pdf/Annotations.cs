// Stand-in for the Pdfium.Net SDK, which is not served here: a page's annotations. Each annotation
// is an indirect dictionary of the PDFsharp document, listed in the page's Annots array, so PDFsharp
// writes it into the file on save and reads it back when the file is opened again.
using System.Collections;
using System.Collections.Generic;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.BasicTypes;
using PdfSharp.Pdf;

namespace Patagames.Pdf.Net.Annotations
{
    public class PdfAnnotation
    {
        internal PdfAnnotation(PdfSharp.Pdf.PdfDictionary dictionary)
        {
            Annotation = dictionary;
        }

        /// <summary>A new annotation of a subtype, made an indirect object of the page's document.</summary>
        internal PdfAnnotation(PdfPage page, string subtype) : this(new PdfSharp.Pdf.PdfDictionary(page.Document.Document))
        {
            page.Document.Document.Internals.AddObject(Annotation);
            Annotation.Elements["/Type"] = new PdfName("/Annot");
            Annotation.Elements["/Subtype"] = new PdfName(subtype);
        }

        internal PdfSharp.Pdf.PdfDictionary Annotation { get; }

        public PdfTypeDictionary Dictionary => new PdfTypeDictionary(Annotation);

        /// <summary>The Rect entry, with left below right and bottom below top.</summary>
        public FS_RECTF Rectangle
        {
            get
            {
                var rect = (PdfArray)PdfTypeBase.Resolve(Annotation.Elements["/Rect"]);
                float x1 = (float)rect.Elements.GetReal(0), y1 = (float)rect.Elements.GetReal(1);
                float x2 = (float)rect.Elements.GetReal(2), y2 = (float)rect.Elements.GetReal(3);
                return new FS_RECTF(System.Math.Min(x1, x2), System.Math.Max(y1, y2), System.Math.Max(x1, x2), System.Math.Min(y1, y2));
            }
        }

        /// <summary>The annotation's name (its NM entry), or null when it has none.</summary>
        public string Name
        {
            get => Annotation.Elements.ContainsKey("/NM") ? Annotation.Elements.GetString("/NM") : null;
            set => Annotation.Elements["/NM"] = new PdfString(value);
        }

        internal static PdfArray Numbers(params float[] values)
        {
            var array = new PdfArray();
            foreach (float value in values)
            {
                array.Elements.Add(new PdfReal(value));
            }
            return array;
        }

        internal static PdfArray Colour(FS_COLOR colour)
        {
            return Numbers(colour.R / 255f, colour.G / 255f, colour.B / 255f);
        }
    }

    /// <summary>A highlight over one quadrilateral of text.</summary>
    public class PdfHighlightAnnotation : PdfAnnotation
    {
        /// <summary>
        /// The corners go clockwise from the top left, as the program builds them; QuadPoints lists
        /// them top left, top right, bottom left, bottom right, the order PDF viewers read.
        /// </summary>
        public PdfHighlightAnnotation(PdfPage page, FS_POINTF topLeft, FS_POINTF topRight, FS_POINTF bottomRight, FS_POINTF bottomLeft, FS_COLOR color)
            : base(page, "/Highlight")
        {
            FS_POINTF[] corners = { topLeft, topRight, bottomRight, bottomLeft };
            float left = float.MaxValue, bottom = float.MaxValue, right = float.MinValue, top = float.MinValue;
            foreach (FS_POINTF corner in corners)
            {
                left = System.Math.Min(left, corner.X);
                right = System.Math.Max(right, corner.X);
                bottom = System.Math.Min(bottom, corner.Y);
                top = System.Math.Max(top, corner.Y);
            }
            Annotation.Elements["/Rect"] = Numbers(left, bottom, right, top);
            Annotation.Elements["/QuadPoints"] = Numbers(topLeft.X, topLeft.Y, topRight.X, topRight.Y, bottomLeft.X, bottomLeft.Y, bottomRight.X, bottomRight.Y);
            Annotation.Elements["/C"] = Colour(color);
            if (color.A < 255)
            {
                Annotation.Elements["/CA"] = new PdfReal(color.A / 255f);
            }
        }

        /// <summary>The RT entry.</summary>
        public RelationTypes Relationship
        {
            get => Annotation.Elements.GetName("/RT") == "/Group" ? RelationTypes.Group : RelationTypes.Reply;
            set => Annotation.Elements["/RT"] = new PdfName(value == RelationTypes.Group ? "/Group" : "/R");
        }

        /// <summary>The annotation the IRT entry refers to, or null when it has none.</summary>
        public PdfAnnotation RelationshipAnnotation
        {
            get => PdfTypeBase.Resolve(Annotation.Elements["/IRT"]) is PdfSharp.Pdf.PdfDictionary other ? new PdfAnnotation(other) : null;
            set => Annotation.Elements["/IRT"] = value.Annotation.Reference;
        }
    }

    /// <summary>A rectangle drawn with a stroke colour and filled with another; a transparent colour draws nothing.</summary>
    public class PdfSquareAnnotation : PdfAnnotation
    {
        public PdfSquareAnnotation(PdfPage page, FS_RECTF rect, FS_COLOR strokeColor, FS_COLOR fillColor)
            : base(page, "/Square")
        {
            Annotation.Elements["/Rect"] = Numbers(rect.left, rect.bottom, rect.right, rect.top);
            if (strokeColor.A > 0)
            {
                Annotation.Elements["/C"] = Colour(strokeColor);
            }
            if (fillColor.A > 0)
            {
                Annotation.Elements["/IC"] = Colour(fillColor);
            }
        }
    }

    /// <summary>The annotations of one page: a view of the page's Annots array.</summary>
    public class PdfAnnotationCollection : IEnumerable<PdfAnnotation>
    {
        private readonly PdfPage page;

        internal PdfAnnotationCollection(PdfPage page)
        {
            this.page = page;
        }

        private PdfArray Array => (PdfArray)PdfTypeBase.Resolve(page.Page.Elements["/Annots"]);

        public int Count => Array.Elements.Count;

        public PdfAnnotation this[int index] => new PdfAnnotation((PdfSharp.Pdf.PdfDictionary)PdfTypeBase.Resolve(Array.Elements[index]));

        public void Add(PdfAnnotation annotation)
        {
            Array.Elements.Add(annotation.Annotation.Reference);
        }

        /// <summary>Takes the annotation off the page. False when it was not on it.</summary>
        public bool Remove(PdfAnnotation annotation)
        {
            for (int i = 0; i < Count; i++)
            {
                if (PdfTypeBase.Resolve(Array.Elements[i]) == annotation.Annotation)
                {
                    RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            Array.Elements.RemoveAt(index);
        }

        public IEnumerator<PdfAnnotation> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
