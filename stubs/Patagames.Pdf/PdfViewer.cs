// Stand-in for the Pdfium.Net SDK's WPF viewer, which is not served here. PdfViewer is a plain
// WPF control that renders no page content: it holds the loaded document (read and written by
// PdfPig and PDFsharp, see PdfDocument.cs) and the viewer state the program sets and reads:
// current page, text selection, zoom and modes. Its page layout is a single-page view: the current
// page at the top left corner of the control, Zoom * 96/72 device-independent pixels to the point,
// drawn as a plain white rectangle so that it takes the mouse. With the select tool, a left-button
// drag selects the text from the character under the press to the one under the pointer, and a
// click without a drag deselects; the wheel and PageUp/PageDown turn the pages. Loading a
// document always raises CurrentPageChanged.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Patagames.Pdf.Enums;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public enum MouseModes
    {
        /// <summary>The mouse does nothing on the page.</summary>
        None,
        SelectTextTool,
        PanTool
    }

    public enum SizeModes
    {
        /// <summary>The page is as wide as the control; Zoom follows from that.</summary>
        FitToWidth,
        /// <summary>The page is as high as the control; Zoom follows from that.</summary>
        FitToHeight,
        /// <summary>The page is drawn at Zoom.</summary>
        Zoom
    }

    public enum ViewModes
    {
        /// <summary>One page at a time, the only layout the stand-in has.</summary>
        SinglePage
    }

    /// <summary>Where a text selection starts and ends: page indexes and character indexes, the end excluded. -1 for none.</summary>
    public struct SelectInfo
    {
        public int StartPage;
        public int StartIndex;
        public int EndPage;
        public int EndIndex;

        internal static SelectInfo None => new SelectInfo { StartPage = -1, StartIndex = -1, EndPage = -1, EndIndex = -1 };
    }

    public class PdfViewer : Control
    {
        private const double PixelsPerPoint = 96.0 / 72.0;
        private int currentIndex;
        private float zoom = 1;
        private SizeModes sizeMode = SizeModes.FitToWidth;
        // The character under the left-button press, -1 when none; and whether a drag selected.
        private int pressedChar = -1;
        private bool dragSelected;

        /// <summary>Raised when SelectText or DeselectText changes the selection.</summary>
        public event EventHandler SelectionChanged;

        /// <summary>Raised when CurrentIndex changes.</summary>
        public event EventHandler CurrentPageChanged;

        public PdfDocument Document { get; private set; }

        public int CurrentIndex
        {
            get => currentIndex;
            set
            {
                if (currentIndex != value)
                {
                    currentIndex = value;
                    CurrentPageChanged?.Invoke(this, EventArgs.Empty);
                    InvalidateVisual();
                }
            }
        }

        public PdfPage CurrentPage => Document?.Pages[CurrentIndex];

        public string SelectedText { get; private set; } = "";

        public SelectInfo SelectInfo { get; private set; } = SelectInfo.None;

        public MouseModes MouseMode { get; set; } = MouseModes.SelectTextTool;

        public SizeModes SizeMode
        {
            get => sizeMode;
            set { sizeMode = value; InvalidateVisual(); }
        }

        public ViewModes ViewMode { get; set; }

        public RenderFlags RenderFlags { get; set; }

        /// <summary>
        /// The zoom factor (1 is 100%). In the fit modes it is the factor that fits the current
        /// page to the control, once the control has a size.
        /// </summary>
        public float Zoom
        {
            get
            {
                if (CurrentPage != null && SizeMode == SizeModes.FitToWidth && ActualWidth > 0)
                {
                    return (float)(ActualWidth / (CurrentPage.Width * PixelsPerPoint));
                }
                if (CurrentPage != null && SizeMode == SizeModes.FitToHeight && ActualHeight > 0)
                {
                    return (float)(ActualHeight / (CurrentPage.Height * PixelsPerPoint));
                }
                return zoom;
            }
            set { zoom = value; InvalidateVisual(); }
        }

        public void LoadDocument(string path)
        {
            Document = PdfDocument.Load(path);
            currentIndex = 0;
            CurrentPageChanged?.Invoke(this, EventArgs.Empty);
            DeselectText();
            InvalidateVisual();
        }

        public void CloseDocument()
        {
            Document?.Dispose();
            Document = null;
            DeselectText();
            InvalidateVisual();
        }

        /// <summary>
        /// Selects the text from startIndex on startPage up to, not including, endIndex on endPage.
        /// The selected text is each page's part, joined with nothing between them.
        /// </summary>
        public void SelectText(int startPage, int startIndex, int endPage, int endIndex)
        {
            string text = "";
            for (int page = startPage; page <= endPage; page++)
            {
                PdfText pageText = Document.Pages[page].Text;
                int from = page == startPage ? startIndex : 0;
                int to = page == endPage ? endIndex : pageText.CountChars;
                text += pageText.GetText(from, to - from);
            }
            SelectedText = text;
            SelectInfo = new SelectInfo { StartPage = startPage, StartIndex = startIndex, EndPage = endPage, EndIndex = endIndex };
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void DeselectText()
        {
            if (SelectInfo.StartPage != -1)
            {
                SelectedText = "";
                SelectInfo = SelectInfo.None;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Removes text highlighting. The stand-in draws none, so there is nothing to remove.</summary>
        public void RemoveHighlightFromText()
        {
        }

        /// <summary>Removes text highlighting from count characters of a page. The stand-in draws none.</summary>
        public void RemoveHighlightFromText(int pageIndex, int charIndex, int count)
        {
        }

        /// <summary>Shows the page. The point is at the page's top left corner or below it, as the single page is shown whole.</summary>
        public void ScrollToPoint(int pageIndex, Point pagePoint)
        {
            CurrentIndex = pageIndex;
        }

        public void ScrollToPage(int pageIndex)
        {
            CurrentIndex = pageIndex;
        }

        /// <summary>Shows the page of the character, the current page; it is shown whole, so nothing moves.</summary>
        public void ScrollToChar(int charIndex)
        {
        }

        /// <summary>The page's rectangle in the control when it is shown.</summary>
        public Rect CalcActualRect(int pageIndex)
        {
            PdfPage page = Document.Pages[pageIndex];
            double scale = Zoom * PixelsPerPoint;
            return new Rect(0, 0, page.Width * scale, page.Height * scale);
        }

        /// <summary>A point of the control in the page's space (points, y growing upward).</summary>
        public Point ClientToPage(int pageIndex, Point clientPoint)
        {
            Rect rect = CalcActualRect(pageIndex);
            double scale = Zoom * PixelsPerPoint;
            return new Point((clientPoint.X - rect.Left) / scale, Document.Pages[pageIndex].Height - (clientPoint.Y - rect.Top) / scale);
        }

        /// <summary>A point of the page's space in the control.</summary>
        public Point PageToClient(int pageIndex, Point pagePoint)
        {
            Rect rect = CalcActualRect(pageIndex);
            double scale = Zoom * PixelsPerPoint;
            return new Point(rect.Left + pagePoint.X * scale, rect.Top + (Document.Pages[pageIndex].Height - pagePoint.Y) * scale);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Document != null)
            {
                drawingContext.DrawRectangle(Brushes.White, null, CalcActualRect(CurrentIndex));
            }
        }

        /// <summary>The current page's character at a point of the control, -1 for none.</summary>
        private int charIndexAt(Point clientPoint)
        {
            Point pagePoint = ClientToPage(CurrentIndex, clientPoint);
            return CurrentPage.Text.GetCharIndexAtPos((float)pagePoint.X, (float)pagePoint.Y, 10, 10);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (Document != null && MouseMode == MouseModes.SelectTextTool)
            {
                pressedChar = charIndexAt(e.GetPosition(this));
                dragSelected = false;
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed && pressedChar > -1)
            {
                int pointerChar = charIndexAt(e.GetPosition(this));
                if (pointerChar > -1 && (pointerChar != pressedChar || dragSelected))
                {
                    SelectText(CurrentIndex, Math.Min(pressedChar, pointerChar), CurrentIndex, Math.Max(pressedChar, pointerChar) + 1);
                    dragSelected = true;
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                if (!dragSelected)
                {
                    DeselectText();
                }
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (Document != null)
            {
                turnPage(e.Delta > 0 ? -1 : 1);
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (Document != null && (e.Key == Key.PageUp || e.Key == Key.PageDown))
            {
                turnPage(e.Key == Key.PageUp ? -1 : 1);
                e.Handled = true;
            }
        }

        private void turnPage(int step)
        {
            CurrentIndex = Math.Max(0, Math.Min(Document.Pages.Count - 1, CurrentIndex + step));
        }
    }
}
