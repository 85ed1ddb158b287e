// Stand-in for the Pdfium.Net SDK, which is not served here: the PDF object types (dictionaries,
// arrays, names, numbers, strings, indirect references) and the document's list of indirect
// objects. Each one wraps a PDFsharp object, and all reading and changing is handed on to PDFsharp,
// which writes the objects into the file on save.
using System;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace Patagames.Pdf.Net.BasicTypes
{
    /// <summary>Any PDF object; a wrapper around the PDFsharp item that holds it.</summary>
    public class PdfTypeBase
    {
        internal PdfItem Item { get; }

        internal PdfTypeBase(PdfItem item)
        {
            Item = item;
        }

        /// <summary>
        /// This object as T, following indirect references to the objects they point to. Gives
        /// null, or throws when throwException is true, if the object is of another type.
        /// </summary>
        public T As<T>(bool throwException = true) where T : PdfTypeBase
        {
            PdfTypeBase obj = this;
            while (!(obj is T) && obj is PdfTypeIndirect indirect)
            {
                obj = indirect.Direct;
            }
            if (obj is T result)
            {
                return result;
            }
            if (throwException)
            {
                throw new InvalidCastException("The PDF object is not a " + typeof(T).Name + ".");
            }
            return null;
        }

        /// <summary>The wrapper of the matching type for a PDFsharp item, or null for none.</summary>
        internal static PdfTypeBase Wrap(PdfItem item)
        {
            switch (item)
            {
                case null: return null;
                case PdfReference reference: return new PdfTypeIndirect(reference);
                case PdfDictionary dictionary: return new PdfTypeDictionary(dictionary);
                case PdfArray array: return new PdfTypeArray(array);
                case PdfName name: return new PdfTypeName(name);
                case PdfString text: return new PdfTypeString(text);
                case PdfNumber _: return new PdfTypeNumber(item);
                default: return new PdfTypeBase(item);
            }
        }

        /// <summary>The item itself, or the object it refers to.</summary>
        internal static PdfItem Resolve(PdfItem item)
        {
            return item is PdfReference reference ? reference.Value : item;
        }

        /// <summary>A key as the program writes it ("Annots") in PDFsharp's form ("/Annots").</summary>
        internal static string Key(string key)
        {
            return key.StartsWith("/") ? key : "/" + key;
        }
    }

    /// <summary>A reference to an indirect object.</summary>
    public class PdfTypeIndirect : PdfTypeBase
    {
        internal PdfTypeIndirect(PdfReference reference) : base(reference) { }

        /// <summary>The object the reference points to.</summary>
        public PdfTypeBase Direct => Wrap(((PdfReference)Item).Value);
    }

    public class PdfTypeDictionary : PdfTypeBase
    {
        internal PdfTypeDictionary(PdfDictionary dictionary) : base(dictionary) { }

        internal PdfDictionary Dictionary => (PdfDictionary)Item;

        /// <summary>A new, empty dictionary that belongs to no document yet.</summary>
        public static PdfTypeDictionary Create()
        {
            return new PdfTypeDictionary(new PdfDictionary());
        }

        /// <summary>The value under a key (written without the slash), or null when it is missing.</summary>
        public PdfTypeBase this[string key]
        {
            get => Wrap(Dictionary.Elements[Key(key)]);
            set => Dictionary.Elements[Key(key)] = Reference(value.Item);
        }

        public bool ContainsKey(string key)
        {
            return Dictionary.Elements.ContainsKey(Key(key));
        }

        /// <summary>
        /// The text of a name (without its slash) or string under a key, following references.
        /// An empty string when the key is missing or holds something else.
        /// </summary>
        public string GetStringBy(string key)
        {
            switch (Resolve(Dictionary.Elements[Key(key)]))
            {
                case PdfName name: return name.Value.TrimStart('/');
                case PdfString text: return text.Value;
                default: return "";
            }
        }

        /// <summary>An indirect object is stored by reference, as PDF files keep them.</summary>
        internal static PdfItem Reference(PdfItem item)
        {
            return item is PdfObject obj && obj.IsIndirect ? obj.Reference : item;
        }
    }

    public class PdfTypeArray : PdfTypeBase
    {
        internal PdfTypeArray(PdfArray array) : base(array) { }

        internal PdfArray Array => (PdfArray)Item;

        /// <summary>A new, empty array that belongs to no document yet.</summary>
        public static PdfTypeArray Create()
        {
            return new PdfTypeArray(new PdfArray());
        }

        public int Count => Array.Elements.Count;

        public void Add(PdfTypeBase value)
        {
            Array.Elements.Add(PdfTypeDictionary.Reference(value.Item));
        }

        /// <summary>Adds a reference to the object, first putting it in the list if it is not indirect yet.</summary>
        public void AddIndirect(PdfIndirectList list, PdfTypeBase value)
        {
            var obj = (PdfObject)value.Item;
            if (!obj.IsIndirect)
            {
                list.Add(value);
            }
            Array.Elements.Add(obj.Reference);
        }
    }

    public class PdfTypeName : PdfTypeBase
    {
        internal PdfTypeName(PdfName name) : base(name) { }

        /// <summary>A name, given without its slash.</summary>
        public static PdfTypeName Create(string value)
        {
            return new PdfTypeName(new PdfName(Key(value)));
        }
    }

    public class PdfTypeNumber : PdfTypeBase
    {
        internal PdfTypeNumber(PdfItem number) : base(number) { }

        public static PdfTypeNumber Create(int value)
        {
            return new PdfTypeNumber(new PdfInteger(value));
        }

        public static PdfTypeNumber Create(float value)
        {
            return new PdfTypeNumber(new PdfReal(value));
        }
    }

    public class PdfTypeString : PdfTypeBase
    {
        internal PdfTypeString(PdfString text) : base(text) { }

        /// <summary>
        /// A text string. isUnicode stores it as UTF-16, else in PDFDocEncoding. isHex is how the
        /// string would be spelled in the file; PDFsharp chooses that itself, and the text read back
        /// is the same.
        /// </summary>
        public static PdfTypeString Create(string value, bool isHex, bool isUnicode)
        {
            return new PdfTypeString(new PdfString(value, isUnicode ? PdfStringEncoding.Unicode : PdfStringEncoding.PDFDocEncoding));
        }
    }

    /// <summary>The indirect objects of one document.</summary>
    public class PdfIndirectList
    {
        private readonly PdfSharp.Pdf.PdfDocument document;

        private PdfIndirectList(PdfSharp.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        public static PdfIndirectList FromPdfDocument(Patagames.Pdf.Net.PdfDocument document)
        {
            return new PdfIndirectList(document.Document);
        }

        /// <summary>Makes the object an indirect object of the document and gives its object number.</summary>
        public int Add(PdfTypeBase value)
        {
            var obj = (PdfObject)value.Item;
            document.Internals.AddObject(obj);
            return obj.Internals.ObjectNumber;
        }
    }
}
