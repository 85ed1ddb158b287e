/*
 * Runs the view model behind a PDF viewer pane, working through a shared static viewer control
 * that the view assigns. Keyboard, mouse and drag-drop handlers route into file handling, zoom
 * stepping, a typewriter mode that turns a click into a text field, and highlighting. A text
 * selection becomes grouped highlight annotations that are coloured by project section and
 * recorded in the current source. Every change marks the document unsaved, and SaveFile writes a
 * temporary copy, copies it over the source path and reloads the viewer. Reading aloud grows a
 * selection one character at a time until TextCompare accepts it as a sentence, speaks it, then
 * continues from the SpeakCompleted handler SpeechFinish.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Speech.Synthesis;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using Patagames.Pdf.Enums;
using GalaSoft.MvvmLight;
using PdfPage = Patagames.Pdf.Net.PdfPage;
using Point = System.Windows.Point ;
using WritingHelper.Models;
using WritingHelper.Views;
using Patagames.Pdf.Net.BasicTypes;
using Patagames.Pdf.Net.Annotations;
using Microsoft.Office.Interop.Word;
using _Document = Microsoft.Office.Interop.Word._Document;
using System.Text.RegularExpressions;
using Application = System.Windows.Application;
using Border = System.Windows.Controls.Border;
using TextBox = System.Windows.Forms.TextBox;
using Cursor = System.Windows.Forms.Cursor;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace WritingHelper.ViewModels
{
/// <summary>
/// Registers itself in Globals.PdfViewerVM at construction, so the rest of the program reaches the
/// most recently constructed instance. Most members also depend on the static MainWindow, PdfViewer
/// and sectionList fields, which must be assigned before any handler runs or it throws on a null
/// reference.
/// </summary>
public class PdfViewerViewModel : ViewModelBase
{
    #region Variables
    
    //GUI reference variables
    public static PdfViewerControl MainWindow;
    
    /// <summary>
    /// Static, so every instance shares the same viewer; nearly every method reads Document,
    /// CurrentPage or CurrentIndex from it without a null check.
    /// </summary>
    public static PdfViewer PdfViewer;

    /// <summary>
    /// The section picker whose SelectedIndex ExecuteHighlight maps onto
    /// Globals.ProjectData.Sections; OpenFile resets it to the first entry.
    /// </summary>
    public static System.Windows.Controls.ComboBox sectionList;

    /// <summary>
    /// Captured once from Globals.ProjectData in the constructor, so Sources and Sections read and
    /// write that snapshot even if Globals.ProjectData is later replaced.
    /// </summary>
    private ProjectDataModel projectData;

    // Miscellaneous variables
    public string sPath = string.Empty;
    /// <summary>
    /// Sentence reader cursor: iSelected is the end character index of the growing selection, and
    /// iCount is its start. -1 means not yet set; ResetPagePDF sets both to 0.
    /// </summary>
    public int iSelected = -1;
    /// <summary>
    /// Start character index of the sentence currently being built; SetStart and TextCompare move
    /// it.
    /// </summary>
    public int iCount = -1;
    /// <summary>
    /// Character count of the page being read; PlayTextPDF and SpeechFinish load it, and reaching
    /// it ends reading of that page.
    /// </summary>
    public int iLastCharIndex = -1;
    /// <summary>
    /// Character under the cursor from ExtractTextPosition; DisableHighlightTimer removes the
    /// one-character highlight at this index.
    /// </summary>
    public int iHighlightChar = -1;
    /// <summary>
    /// Seeds the colour dialog and, as an OLE colour value, the first custom colour slot.
    /// </summary>
    public Color textColour = Color.LightBlue;

    /// <summary>
    /// Screen coordinates of the click that created the typewriter field; ApplyTypewriter converts
    /// them to page coordinates for the annotation's first corner.
    /// </summary>
    public Point typewriterPosition;
    /// <summary>
    /// Pixel width given to the typewriter form, limited to the space from the cursor to the page
    /// or viewer edge.
    /// </summary>
    public int typewriterWidth;
    /// <summary>
    /// 12-point text scaled by the current zoom percentage, used both for the form and for
    /// measuring lines in ApplyTypewriter.
    /// </summary>
    public float typewriterFontSize;
    /// <summary>
    /// Set elsewhere when the typewriter form finishes.
    /// </summary>
    public bool typewriterComplete;
    /// <summary>
    /// When true, ApplyTypewriter first copies text and sizes out of typewriterTextbox before
    /// building the annotation.
    /// </summary>
    public bool typewriterApply;
    /// <summary>
    /// Text box of the typewriter form, read by ApplyTypewriter for its text, line list and caret
    /// position.
    /// </summary>
    public TextBox typewriterTextbox;
    /// <summary>
    /// Result of the last typewriter edit; CreateTypewriter resets it to an empty value, and
    /// ApplyTypewriter fills and consumes it.
    /// </summary>
    public STypeReturn typewriterTypeReturn;
    /// <summary>
    /// Sizes taken from the typewriter text box: the text, the box width, the client position of
    /// the last character and the pixel width of the widest line.
    /// </summary>
    public struct STypeReturn
        {
            /// <summary>
            /// Text written into the field value; an empty or null value makes ApplyTypewriter
            /// create nothing.
            /// </summary>
            public string SText { get; set; }
            /// <summary>
            /// Width of the text box; the annotation spans the smaller of this and MaxWidth.
            /// </summary>
            public int Width { get; set; }
            /// <summary>
            /// Client position of the last character, whose Y sets how far down the annotation
            /// extends.
            /// </summary>
            public System.Drawing.Point Point { get; set; }
            /// <summary>
            /// Widest measured line in pixels, in Arial at typewriterFontSize.
            /// </summary>
            public int MaxWidth { get; set; }
        }

    // The values of the text reader and automation flags
    public bool bTimerTick;
    /// <summary>
    /// Keeps SentenceAutomation looping; it is cleared once a sentence is spoken or the page end is
    /// reached.
    /// </summary>
    public bool bReader;
    /// <summary>
    /// Tells SpeechFinish to halt instead of continuing with the next sentence; StopTextPDF sets it
    /// before cancelling speech.
    /// </summary>
    public bool bStop;
    /// <summary>
    /// Arms typewriter mode: the next click in ClickPDF creates a text field and clears this flag.
    /// </summary>
    public bool bTypewriter;
    /// <summary>
    /// When true, any non-empty text selection is immediately turned into a highlight by
    /// SelectionChanged or SetHighlightStatus.
    /// </summary>
    public bool bHighlight;


    // The speech synthesiser which reads the PDF
    public SpeechSynthesizer textReader;
    /// <summary>
    /// Second synthesizer that shares volume and rate with textReader; it is cancelled whenever the
    /// reader starts or stops.
    /// </summary>
    public SpeechSynthesizer textSelect;

    // The char highlighting timer
    public System.Windows.Forms.Timer timerHighlightChar;
    
    // The zoom related lists, variables
    public List<float> zoomLevels = new List<float>() { 5f, 8.33f, 12.5f, 25f, 33.33f, 50f, 66.67f, 75f, 100f, 125f, 150f, 200f, 300f, 400f, 600f, 800f };
    /// <summary>
    /// Position in zoomLevels of the current zoom. CalculateCurrentZoom re-derives it from the
    /// viewer before each step, so a stale value is never stepped from.
    /// </summary>
    public int currentZoomIndex;

    // Colour Picker Variables
    public int[] customColour;

    // Boolean to flag whether to save or not
    public bool bSave;
    /// <summary>
    /// True when the current page has at least one text character, as worked out by
    /// DoesPDFHaveText.
    /// </summary>
    public bool bAccessiblePDF;

    // Highlight selection variables
    public List<FS_RECTF> selectedHighlightRects;
    /// <summary>
    /// Holds a PDF annotation array.
    /// </summary>
    public PdfTypeArray annots;
    /// <summary>
    /// Zero-based page of the highlight outlined by AddSelectionOutline; -1 means none is selected.
    /// </summary>
    public int selectedHighlightPage = -1;
    /// <summary>
    /// Annots index of the first annotation of the outlined highlight. DeleteHighlight removes
    /// selectedHighlightRects.Count annotations starting here, so the highlight's annotations must
    /// be contiguous.
    /// </summary>
    public int selectedHighlightIndex = -1;
    #endregion

    #region Constructor
    /// <summary>
    /// Publishes this instance globally so other view models and views can call it.
    /// </summary>
    public PdfViewerViewModel()
    {
        // Reads the shared project data once; later replacement of Globals.ProjectData is not seen
        // here.
        projectData = Globals.ProjectData;
        Globals.PdfViewerVM = this;
    }
    #endregion
    #region Properties
    /// <summary>
    /// Proxies the project's source list; assigning a new collection raises change notification so
    /// bound views rebind.
    /// </summary>
    public ObservableCollection<SourceModel> Sources
    {
        // Returns the live project collection, so adding to it changes project data directly.
        get => projectData.Sources;
        set
        {
            // Replaces the list in the project data this instance captured.
            projectData.Sources = value;
            RaisePropertyChanged("Sources");
        }
    }

    /// <summary>
    /// Proxies the project's section list, which drives highlight colours and section IDs.
    /// </summary>
    public ObservableCollection<SectionModel> Sections
    {
        get
        {
            // Writes the section count to the console on every read.
            Console.WriteLine(projectData.Sections.Count);
            return projectData.Sections;
        }
        set
        {
            projectData.Sections = value;
            RaisePropertyChanged("Sections");
        }
    }

    #endregion
    #region Event Handler

    // This function monitors the keyboard inputs
    public void KeyDownPDF(ref System.Windows.Input.KeyEventArgs e)
    {
        // Modifiers are compared by equality, so Ctrl+Shift+S never reaches the plain Ctrl+S
        // branch and the first matching branch wins. Any exception from a handler, including a
        // clipboard call with no selection, is swallowed by the catch.
        try
        {
            // Open a file
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.O) OpenFile();
            // Launch save as dialog
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == System.Windows.Input.Key.S)
                SaveFile(false);
            // Save PDF
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.S)
                SaveFile(true);
            // Load last file
            else if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift) && e.Key == System.Windows.Input.Key.T)
                LoadLastFile();
            // Close the open file
            else if (Keyboard.Modifiers == ModifierKeys.Control &&  e.Key == System.Windows.Input.Key.W)
                CloseFile();
            // Quit the application
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.Q)
                QuitPdf();
            // Play the PDF
            else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == System.Windows.Input.Key.Return) PlayTextPDF();
            // Copy selected text to clipboard
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.C || e.Key == System.Windows.Input.Key.Insert))
                CopySelectedText();
            // Remove PDF Text Selection
            else if (e.Key == System.Windows.Input.Key.Escape)
                PdfViewer.DeselectText();
            // Zoom in
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.OemPlus || e.Key == System.Windows.Input.Key.Add))
                ZoomToolPDF(true);
            // Zoom out
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Subtract))
                ZoomToolPDF(false);
            // Set zoom mode to fit to width
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad0 || e.Key == System.Windows.Input.Key.D0))
                ZoomPDF(SizeModes.FitToWidth);
            // Increase text reader volume
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad8 || e.Key == System.Windows.Input.Key.D8))
                SetReaderVolume(GetReaderVolume() + 10);
            // Decrease text reader volume
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad2 || e.Key == System.Windows.Input.Key.D2))
                SetReaderVolume(GetReaderVolume() - 10);
            // Increase text reader speed
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad6 || e.Key == System.Windows.Input.Key.D6))
                SetReaderRate(GetReaderRate() + 1);
            // Decrease text reader speed
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad4 || e.Key == System.Windows.Input.Key.D4))
                SetReaderRate(GetReaderRate() - 1);
            // Toggle speech
            else if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == System.Windows.Input.Key.NumPad5 || e.Key == System.Windows.Input.Key.D5))
                ToggleSpeech();

            else if (char.IsLetter((char)e.Key) || char.IsNumber((char)e.Key) || char.IsPunctuation((char)e.Key))
            {
                // Holding Control with a key that passes the character test above marks the
                // document unsaved through SaveToggle.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    // Only sets the dirty flag; nothing is written until SaveFile runs.
                    SaveToggle(true);
                }
                    
            }
            else if(e.Key == System.Windows.Input.Key.Delete)
            {
                // Deletes the highlight outlined by the last click; DeleteHighlight does nothing
                // when no outline is selected.
                DeleteHighlight();
            }

        }
        catch (Exception)
        {
            // ignored
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Resolves a PDF object to type T by following indirect references recursively until it
    /// reaches an object of exactly type T; a subclass does not count. It returns null when the
    /// chain ends at another type.
    /// </summary>
    public T As<T>(Patagames.Pdf.Net.BasicTypes.PdfTypeBase pdfType)
            where T : Patagames.Pdf.Net.BasicTypes.PdfTypeBase
        {
            // Exact runtime type match, so a direct object is returned without any conversion.
            if (typeof(T) == pdfType.GetType())
                return (T)pdfType;

            // An indirect reference is unwrapped to its target, and the search repeats on that
            // object.
            var pdfIndirect = pdfType as Patagames.Pdf.Net.BasicTypes.PdfTypeIndirect;
            if (pdfIndirect != null)
            {
                var pdfDirect = pdfIndirect.Direct;
                // Recursion ends at a direct object, which either matches T or falls through to
                // null.
                return As<T>(pdfDirect);
            }
            // Neither the requested type nor an indirect reference.
            return null;
        }

    // Copy the selected PDF text to the clipboard
    public void CopySelectedText()
    {
        // Copies the viewer's current selection text; KeyDownPDF's catch absorbs exceptions when
        // called from a key press.
        System.Windows.Forms.Clipboard.SetText(PdfViewer.SelectedText);
    }

    // Creates a highlight if highlighting is enabled and text is selected in the PDF
    public void SelectionChanged()
    {
        // Runs from the viewer's selection-changed event. With highlight mode on, each finished
        // non-empty selection becomes a highlight right away.
        if (bHighlight && !string.IsNullOrEmpty(PdfViewer.SelectedText) && PdfViewer.SelectedText.Length > 0)
        { ExecuteHighlight(); }
    }

    // This function monitors the mouse wheel
    public void MouseWheelPDF(ref System.Windows.Forms.MouseEventArgs e)
    {
        // Only zooms when Control alone is held. A positive delta steps in; zero or negative steps
        // out through the same zoom list as the keyboard.
        if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
        {
            // Any positive delta counts as a single zoom step, however far the wheel turned.
            if (e.Delta > 0)
            {
                ZoomToolPDF(true);
            }
            else
            {
                ZoomToolPDF(false);
            }
        }
    }

    // This function will monitor the mouse clicks
    public void ClickPDF(object sender, MouseButtonEventArgs e)
    {
        // Clicks are ignored until a file path is set. Outline boxes are cleared first, so the
        // outline only ever shows the highlight under the latest click.
        if (!string.IsNullOrEmpty(sPath))
        {
            RemoveAnnotationSelection();
            // Typewriter mode consumes exactly one click: the toolbar returns to the select
            // cursor, the field is created at the cursor and the page is marked changed.
            if (bTypewriter)
            {
                bTypewriter = false;
                MainWindow.annotationButtonToggled = false;
                MainWindow.AnnotationBtn.Background = (SolidColorBrush)Application.Current.Resources["ButtonEnabled"];
                // Gives the annotation button its raised, untoggled look to match the cleared
                // annotationButtonToggled flag.
                MainWindow.AnnotationBtn.Effect = new DropShadowEffect
                {
                    Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#000000"),
                    Direction = 270,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                MainWindow.AnnotationBtn.Margin = new Thickness(0, 0, 5, 0);
                // Makes the select cursor the active tool, both in the control's flag and in the
                // button styling below.
                MainWindow.cursorButtonToggled = true;
                MainWindow.PdfViewer.Cursor = System.Windows.Input.Cursors.Arrow;
                MainWindow.SelectCursorBtn.Background = (SolidColorBrush)Application.Current.Resources["ButtonToggledOn"];
                MainWindow.SelectCursorBtn.Effect = new DropShadowEffect
                {
                    Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Transparent"),
                    Direction = 90,
                    ShadowDepth = 3,
                    BlurRadius = 1,
                    Opacity = 0.44
                };
                MainWindow.SelectCursorBtn.Margin = new Thickness(0, 5, 5, 0);
                // Stops any character highlight before the typewriter form opens at the cursor.
                DisableHighlightTimer();
                // Uses the cursor position at this moment, so it must run while the pointer is
                // still over the click point.
                CreateTypewriter();
                // Disposes the current page and sets the dirty flag.
                UpdatePageUI(true);
            }
            else
            {
                // Outside typewriter mode, a click sets where reading aloud starts.
                ExtractTextPosition();
            }
            // Runs after both branches so a click on an existing highlight outlines it.
            AddSelectionOutline();
        }
    }

    // This function extracts the text position underneath the cursor for highlighting
    public void ExtractTextPosition()
    {
        // Moves the reading start to the character under the cursor. This only happens when
        // nothing is selected, so finishing a drag selection does not reset the reading position.
        try
        {
            // Stop the char highlight event
            DisableHighlightTimer();

            // Remove the highlight
            if (textReader != null && textReader.State != SynthesizerState.Speaking)
            {
                // Removes the reading highlight only when a reader exists and is not speaking, so
                // an ongoing readout keeps its marking.
                PdfViewer.RemoveHighlightFromText();
            }

            // With text selected, the click belongs to the selection and the reading start stays
            // where it was.
            if (PdfViewer.Document != null && string.IsNullOrEmpty(PdfViewer.SelectedText))
            {
                // The position of the mouse cursor
                System.Windows.Point p = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, PdfViewer.PointFromScreen(new System.Windows.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y)));

                // Converts the screen cursor to viewer client coordinates and then to page
                // coordinates, and searches for a character within 10 units in each direction; a
                // negative result means none was found.
                iHighlightChar = PdfViewer.CurrentPage.Text.GetCharIndexAtPos((float)p.X, (float)p.Y, 10, 10);

                // Highlight the character at the cursor position
                if (iHighlightChar > -1)
                {
                    // SetStart clears the page indices and then puts the start at this character.
                    SetStart(iHighlightChar);
                    DisableHighlightTimer();
                    if (timerHighlightChar != null)
                    {
                        // A 1 ms interval makes the timer fire almost at once and show the
                        // character under the cursor.
                        timerHighlightChar.Interval = 1;
                        timerHighlightChar.Start();
                    }
                }
            }
        }
        catch (Exception)
        {
            //ignored
        }
    }

    // Monitor the PDF to see if hovering over a highlight
    public void PdfViewer_MouseMove()
    {
        // Chooses the mouse tool from whether the pointer is over a highlight. Over one, the
        // context menu becomes visible and clickable and text selection is enabled; elsewhere the
        // menu is hidden and panning is used.
        if (!string.IsNullOrEmpty(sPath))
        {
            int annotCount = 0;
            if (PdfViewer.Document == null)
            {
                // Shown on every mouse move while a path is set but no document is loaded.
                System.Windows.Forms.MessageBox.Show("There was a problem loading the file.  Please try again");
            }
            else
            {
                // MouseModes.None means another tool owns the mouse, so neither the menu nor the
                // mode is touched.
                if (PdfViewer.MouseMode == MouseModes.None)
                {
                    return;
                }
                else
                {
                    // Hidden and made unclickable by default; only the highlight hit below
                    // restores it.
                    PdfViewer.ContextMenu.Opacity = 0;
                    PdfViewer.ContextMenu.Focusable = false;
                    PdfViewer.ContextMenu.IsHitTestVisible = false;
                    // A page without an annotation list has no highlights, so panning applies.
                    if (PdfViewer.CurrentPage.Annots == null)
                    {
                        annotCount = 0;
                        PdfViewer.MouseMode = MouseModes.PanTool;
                        return;
                    }
                    else
                    {
                        annotCount = PdfViewer.CurrentPage.Annots.Count;
                        for (int i = 0; i < annotCount; i++)
                        {
                            // Only Highlight annotations count. Every other annotation, and every
                            // highlight not under the cursor, leaves the mode at PanTool.
                            if (PdfViewer.CurrentPage.Annots[i].Dictionary.GetStringBy("Subtype") == "Highlight")
                            {
                                float rectTop = PdfViewer.CurrentPage.Annots[i].Rectangle.top;
                                float rectRight = PdfViewer.CurrentPage.Annots[i].Rectangle.right;
                                float rectBottom = PdfViewer.CurrentPage.Annots[i].Rectangle.bottom;
                                float rectLeft = PdfViewer.CurrentPage.Annots[i].Rectangle.left;
                                Point cursorPos = new Point(Cursor.Position.X, Cursor.Position.Y);
                                // The same screen to client to page conversion used for clicks, so
                                // hit tests share one coordinate system.
                                Point pdfPos = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, ((System.Windows.Media.Visual)PdfViewer).PointFromScreen(cursorPos));
                                // Page coordinates grow upward, so the point is inside when Y lies
                                // below top and above bottom.
                                if (pdfPos.Y < rectTop && pdfPos.Y > rectBottom && pdfPos.X > rectLeft && pdfPos.X < rectRight)
                                {
                                    // The first matching highlight wins and returns right away,
                                    // leaving later annotations unchecked.
                                    PdfViewer.ContextMenu.Opacity = 1;
                                    PdfViewer.ContextMenu.IsHitTestVisible = true;
                                    PdfViewer.ContextMenu.Focusable = true;
                                    PdfViewer.MouseMode = MouseModes.SelectTextTool;
                                    return;
                                }
                                PdfViewer.MouseMode = MouseModes.PanTool;
                            }
                            else
                            {
                                PdfViewer.MouseMode = MouseModes.PanTool;
                            }
                        }
                    }
                }
            }
        }
    }

    // Outlines the highlight underneath the cursor
    public void AddSelectionOutline()
    {
        // Outlines the whole highlight under the cursor by adding a teal box over each of its line
        // annotations and records where that highlight starts. A multi-line highlight is a first
        // annotation followed by grouped line annotations that carry an IRT key, and this method
        // assumes they sit next to each other in Annots.
        if (PdfViewer.Document == null)
        { return; }
        // Pages with no annotation list have nothing to outline.
        if (PdfViewer.CurrentPage.Annots != null)
        {
            for (int i = 0; i < PdfViewer.CurrentPage.Annots.Count; i++)
            {
                if (PdfViewer.CurrentPage.Annots[i].Dictionary.GetStringBy("Subtype") == "Highlight")
                {
                    // Clears earlier outline boxes at each highlight visited, so at most one
                    // highlight is outlined at a time.
                    RemoveAnnotationSelection();
                    float rectTop = PdfViewer.CurrentPage.Annots[i].Rectangle.top;
                    float rectRight = PdfViewer.CurrentPage.Annots[i].Rectangle.right;
                    float rectBottom = PdfViewer.CurrentPage.Annots[i].Rectangle.bottom;
                    float rectLeft = PdfViewer.CurrentPage.Annots[i].Rectangle.left;
                    Point cursorPos = new System.Windows.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                    Point pdfPos = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, ((System.Windows.Media.Visual)PdfViewer).PointFromScreen(cursorPos));
                    Console.WriteLine(pdfPos);
                    // Same inside test as in PdfViewer_MouseMove: Y between bottom and top, X
                    // between left and right.
                    if (pdfPos.Y < rectTop && pdfPos.Y > rectBottom && pdfPos.X > rectLeft && pdfPos.X < rectRight)
                    {
                        List<FS_RECTF> rects = new List<FS_RECTF>();
                        bool found = false;
                        int offset = 0;
                        int firstIndex = i;
                        // Find the first annotation of a highlight spanning several lines
                        if (PdfViewer.CurrentPage.Annots[i].Dictionary.ContainsKey("IRT"))
                        {
                            while (!found)
                            {
                                // Running past index 0 stops the walk with firstIndex still at the
                                // clicked index and no rectangle added yet.
                                if (i - offset < 0)
                                {
                                    break;
                                }
                                if (PdfViewer.CurrentPage.Annots[i - offset].Dictionary.ContainsKey("IRT"))
                                {
                                    offset++;
                                }
                                else
                                {
                                    firstIndex = i - offset;
                                    found = true;
                                    rects.Add(PdfViewer.CurrentPage.Annots[firstIndex].Rectangle);
                                }
                            }
                        }
                        else
                        {
                            rects.Add(PdfViewer.CurrentPage.Annots[i].Rectangle);
                        }
                        // Recorded for DeleteHighlight and getSelectedAnnotationName; both use the
                        // first annotation of the chain.
                        selectedHighlightPage = PdfViewer.CurrentIndex;
                        selectedHighlightIndex = firstIndex;

                        // Collect the rectangles of the following lines of the highlight
                        offset = 1;
                        found = false;
                        while (!found)
                        {
                            // Stops at the end of the list as well as at the first annotation
                            // without IRT.
                            if (firstIndex + offset > PdfViewer.CurrentPage.Annots.Count - 1)
                            {
                                found = true;
                            }
                            else if (PdfViewer.CurrentPage.Annots[firstIndex + offset].Dictionary.ContainsKey("IRT"))
                            {
                                rects.Add(PdfViewer.CurrentPage.Annots[firstIndex + offset].Rectangle);
                                offset++;
                            }
                            else
                            {
                                found = true;
                            }
                        }
                        selectedHighlightRects = rects;

                        foreach (FS_RECTF rect in rects)
                        {
                            // Teal outline with a transparent interior, tagged with a custom
                            // Selection entry. RemoveAnnotationSelection strips every annotation
                            // with that tag, including before each save, so outlines are never
                            // written to the file.
                            PdfSquareAnnotation selectionBox = new PdfSquareAnnotation(PdfViewer.CurrentPage, rect, FS_COLOR.Teal, FS_COLOR.Transparent);
                            selectionBox.Dictionary["Selection"] = PdfTypeName.Create("AnnotationSelection");
                            // Appended after all existing annotations, so the chain indices
                            // recorded above stay valid for DeleteHighlight.
                            PdfViewer.CurrentPage.Annots.Add(selectionBox);
                        }
                        // Disposes the page without marking the document unsaved, since an outline
                        // is not a change.
                        UpdatePageUI(false);
                        return;
                    }
                }
                else if (PdfViewer.CurrentPage.Annots[i].Dictionary.GetStringBy("Subtype") == "Widget")
                {
                    float rectTop = PdfViewer.CurrentPage.Annots[i].Rectangle.top;
                    float rectRight = PdfViewer.CurrentPage.Annots[i].Rectangle.right;
                    float rectBottom = PdfViewer.CurrentPage.Annots[i].Rectangle.bottom;
                    float rectLeft = PdfViewer.CurrentPage.Annots[i].Rectangle.left;
                    Point cursorPos = new System.Windows.Point(System.Windows.Forms.Cursor.Position.X, System.Windows.Forms.Cursor.Position.Y);
                    Point pdfPos = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, PdfViewer.PointFromScreen(cursorPos));
                    if (pdfPos.Y < rectTop && pdfPos.Y > rectBottom && pdfPos.X > rectLeft && pdfPos.X < rectRight)
                    {
                        UpdatePageUI(true);
                    }
                } 
                else
                {
                    // Runs for each annotation that is neither a highlight nor a widget, so the
                    // selection indices also depend on which annotations come later in the list.
                    selectedHighlightIndex = -1;
                    selectedHighlightPage = -1;
                }
            }
        }
    }

    /// <summary>
    /// Works out where the typewriter form opens, how wide it is and its font size, then stores
    /// these for ApplyTypewriter. Font size is 12 scaled by zoom: at 150 percent, 150/100*12 = 18.
    /// </summary>
    public void CreateTypewriter()
    {
        try
        {
            if(PdfViewer.Document != null)
            {
                // A fresh empty result replaces any earlier typewriter text, so ApplyTypewriter
                // never reuses a previous field.
                STypeReturn typewriterTypeReturn = new STypeReturn();
                var pos = System.Windows.Forms.Cursor.Position;
                // GetCurrentZoom returns a percentage, so dividing by 100 gives the scale factor.
                float pdfFontSize = GetCurrentZoom()/100f * 12;
                var pdfrect = PdfViewer.CalcActualRect(PdfViewer.CurrentIndex);
                var point = new System.Windows.Point(Cursor.Position.X, Cursor.Position.Y);
                // Space from the cursor to the page's right edge in control coordinates. Example:
                // page rectangle Left 100 and Width 600, cursor at control X 400, gives 600 - (400
                // - 100) = 300.
                double width = pdfrect.Width - (MainWindow.PointFromScreen(point).X - pdfrect.Left); 
                // If that width would pass the viewer's width measured from the cursor's screen X,
                // it is cut to the remaining width minus a vertical scroll bar.
                if(pos.X + width > MainWindow.PdfViewer.Width)
                {
                    width = MainWindow.PdfViewer.Width - pos.X - System.Windows.Forms.SystemInformation.VerticalScrollBarWidth;
                }
                this.typewriterTypeReturn = typewriterTypeReturn;
                this.typewriterPosition = new System.Windows.Point(pos.X, pos.Y);
                this.typewriterWidth = (int)width;
                this.typewriterFontSize = pdfFontSize;
                Typewriter typewriterForm = new Typewriter();
                // The form is created at the screen cursor position with the computed width and
                // font size.
                typewriterForm.Create(pos, typewriterWidth, pdfFontSize);
            }
        }
        catch(Exception)
        {
            //ignore
        }
    }

    /// <summary>
    /// Turns the finished typewriter text into a text-field widget annotation on the current page.
    /// Its first corner is the click point and its opposite corner is derived from the measured
    /// text size; both corners are converted to page coordinates and clamped onto the page.
    /// </summary>
    public void ApplyTypewriter()
    {
        // Copies the text box state into typewriterTypeReturn only when the form asked for it to
        // be applied.
        if(typewriterApply)
        {
            typewriterTypeReturn.SText = typewriterTextbox.Text;
            // Client position of the last character, whose Y later sets the annotation's bottom
            // edge.
            typewriterTypeReturn.Point = typewriterTextbox.GetPositionFromCharIndex(typewriterTextbox.Text.Length-1);
            typewriterTypeReturn.Width = typewriterTextbox.Width;
            // A newline is appended after the text has been captured, so it affects only the line
            // measurement below.
            typewriterTextbox.Text += Environment.NewLine;
            List<int> maxwidth = new List<int>();
            foreach(string s in typewriterTextbox.Lines)
            {
                // Measures each line in Arial at the typewriter font size; the widest line becomes
                // MaxWidth.
                maxwidth.Add(TextRenderer.MeasureText(s, new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), typewriterFontSize)).Width);
            }
            typewriterTypeReturn.MaxWidth = maxwidth.Max();
            Console.WriteLine("Applied and Closed");
        }
        // Empty text creates no annotation, so a cancelled or blank typewriter leaves the page
        // unchanged.
        if(!string.IsNullOrEmpty(typewriterTypeReturn.SText))
        {
            // One line height is the rendered height of "T" plus 10 pixels, added below the last
            // character's Y.
            int height = TextRenderer.MeasureText("T", new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), typewriterFontSize)).Height + 10;
            // Opposite corner in screen coordinates. Example: Width 300 and MaxWidth 180 give X =
            // position.X + 180 + 20; the narrower of the two measures plus 20 pixels is used.
            Point pdfPoint2 = new System.Windows.Point
                {
                    X = typewriterTypeReturn.MaxWidth > typewriterTypeReturn.Width ? typewriterTypeReturn.Width + typewriterPosition.X + 20 : typewriterTypeReturn.MaxWidth + typewriterPosition.X + 20,
                    Y = typewriterTypeReturn.Point.Y + typewriterPosition.Y + height
                };
            // Both corners go through the viewer's screen to client to page conversion, the same
            // one used by the hit tests.
            Point point = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, PdfViewer.PointFromScreen(typewriterPosition));
            System.Drawing.PointF pdfPoint = new PointF((float)point.X, (float)point.Y);
            Point point2 = PdfViewer.ClientToPage(PdfViewer.CurrentIndex, PdfViewer.PointFromScreen(pdfPoint2));
            System.Drawing.PointF pdfPoint2f = new PointF((float)point2.X, (float)point2.Y);
            float width = PdfViewer.CurrentPage.Width;
            float height2 = PdfViewer.CurrentPage.Height;
            // Clamps both corners into 0..width and 0..height of the page, so text typed near an
            // edge still yields a rectangle on the page.
            if(pdfPoint.X < 0) pdfPoint.X = 0;
            if (pdfPoint.X > width) pdfPoint.X = width;
            if(pdfPoint.Y < 0) pdfPoint.Y = 0;
            if (pdfPoint.Y > height2) pdfPoint.Y = height2;
            if (pdfPoint2f.X < 0) pdfPoint2f.X = 0;
            if (pdfPoint2f.X > width) pdfPoint2f.X = width;
            if (pdfPoint2f.Y < 0) pdfPoint2f.Y = 0;
            if (pdfPoint2f.Y > height2) pdfPoint2f.Y = height2;
            int pgindex = PdfViewer.CurrentIndex;
            string key = "Annots";
            // A page without an Annots entry gets an empty array first, so the new annotation has
            // a list to join.
            if(!PdfViewer.Document.Pages[pgindex].Dictionary.ContainsKey(key))
            {
                PdfViewer.Document.Pages[pgindex].Dictionary[key] = PdfTypeArray.Create();
            }
            PdfTypeArray annots = PdfViewer.Document.Pages[pgindex].Dictionary[key].As<PdfTypeArray>(true);
            PdfTypeDictionary typewriterAnnot = PdfTypeDictionary.Create();
            // The dictionary is registered as an indirect object of the document, and Annots
            // stores a reference to it rather than an inline copy.
            PdfIndirectList list = PdfIndirectList.FromPdfDocument(PdfViewer.Document);
            list.Add(typewriterAnnot);
            annots.AddIndirect(list, typewriterAnnot);
            PdfTypeArray array = PdfTypeArray.Create();
            array.Add(PdfTypeNumber.Create(pdfPoint.X));
            array.Add(PdfTypeNumber.Create(pdfPoint.Y));
            array.Add(PdfTypeNumber.Create(pdfPoint2f.X));
            array.Add(PdfTypeNumber.Create(pdfPoint2f.Y));
            // Rect holds the two clamped corners in page coordinates, written as x1, y1, x2, y2.
            typewriterAnnot["Rect"] = array;
            // Widget subtype is what AddSelectionOutline checks to treat a click here as an edit
            // of a typewriter field.
            typewriterAnnot["Subtype"] = PdfTypeName.Create("Widget");
            typewriterAnnot["IT"] = PdfTypeName.Create("FreeText");
            typewriterAnnot["SrcPg"] = PdfTypeNumber.Create(pgindex + 1);
            typewriterAnnot["F"] = PdfTypeNumber.Create(4);
            // The field name is taken after the add, so with 2 existing annotations the list holds
            // 3 and the name is "4".
            typewriterAnnot["T"] = PdfTypeString.Create((annots.Count+1).ToString(), false, false);
            typewriterAnnot["Ff"] = PdfTypeNumber.Create(4096);
            typewriterAnnot["FT"] = PdfTypeName.Create("Tx");
            typewriterAnnot["Type"] = PdfTypeName.Create("Annot");
            // The typed text becomes the field's value.
            typewriterAnnot["V"] = PdfTypeString.Create(typewriterTypeReturn.SText, false, false);  
            // Disposes the page and marks the document unsaved; the annotation is written on the
            // next SaveFile.
            UpdatePageUI(true);
        }
    }

    /// <summary>
    /// Cycles highlight mode through three toolbar buttons, where C is the highlight button. With
    /// mode on and A or B checked, only C stays checked. With mode on and only C checked,
    /// everything is unchecked and mode turns off. With mode off and nothing checked, C is checked
    /// and mode turns on; other combinations are left as they are.
    /// </summary>
    public void SetHighlightStatus(object btnA, object btnB, object btnC)
    {
        try
        {
            // Arguments that are not all tool strip buttons skip the toggling but still reach the
            // highlight check below.
            if (btnA is System.Windows.Forms.ToolStripButton && btnB is System.Windows.Forms.ToolStripButton && btnC is System.Windows.Forms.ToolStripButton)
            {
                ToolStripButton buttonA = (System.Windows.Forms.ToolStripButton)btnA;
                ToolStripButton buttonB = (System.Windows.Forms.ToolStripButton)btnB;
                ToolStripButton buttonC = (System.Windows.Forms.ToolStripButton)btnC;
                if (bHighlight)
                {
                    if (buttonA.CheckState == System.Windows.Forms.CheckState.Checked || buttonB.CheckState == System.Windows.Forms.CheckState.Checked)
                    {
                        buttonA.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        buttonB.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        buttonC.CheckState = System.Windows.Forms.CheckState.Checked;
                    }
                    else if (buttonC.CheckState == System.Windows.Forms.CheckState.Checked && buttonA.CheckState == System.Windows.Forms.CheckState.Unchecked && buttonB.CheckState == System.Windows.Forms.CheckState.Unchecked)
                    {
                        buttonA.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        buttonB.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        buttonC.CheckState = System.Windows.Forms.CheckState.Unchecked;
                        bHighlight = false;
                    }

                }
                else if (!bHighlight)
                {
                    if (buttonC.CheckState == System.Windows.Forms.CheckState.Unchecked && buttonA.CheckState == System.Windows.Forms.CheckState.Unchecked && buttonB.CheckState == System.Windows.Forms.CheckState.Unchecked)
                    {
                        buttonC.CheckState = System.Windows.Forms.CheckState.Checked;
                        bHighlight = true;
                    }
                }
            }
            // Turning the mode on while text is already selected highlights that text at once.
            if (bHighlight && !string.IsNullOrEmpty(PdfViewer.SelectedText) && PdfViewer.SelectedText.Length > 0)
            { ExecuteHighlight(); }
        }
        catch (Exception)
        {
            //ignore
        }
    }

    /// <summary>
    /// Maps the picker index onto Sections. Index 0 stays 0 and any index of 1 or more is raised by
    /// one; for example picker index 2 selects Sections[3].
    /// </summary>
    public void ExecuteHighlight()
    {
            int selectedSection = sectionList.SelectedIndex;
            if (selectedSection >= 1)
            {
                selectedSection++;
            }
            CreateHighlightAnnotation(selectedSection);
    }

    // Set the text colour from the preset list
    public void SetColourPDF()
    {
        try
        {
            using (ColorDialog colourDialog = new ColorDialog())
            {
                colourDialog.Color = textColour;
                if (customColour == null || customColour.Length == 0)
                {
                    // Only seeded when no custom colours exist yet, so colours from earlier
                    // dialogs are kept.
                    customColour = new int[] { ColorTranslator.ToOle(textColour) };
                }
                colourDialog.CustomColors = customColour;
                customColour = colourDialog.CustomColors;
            }
        }
        catch (Exception)
        {
            // ignore
        }
    }

    // Removes characters which are not allowed in XML
    private string ConvertToValidXml(string input)
    {
        // Keeps only characters XmlConvert accepts one char at a time; surrogate halves fail that
        // test, so characters outside the basic plane are removed. Highlight text stored in the
        // model goes through this.
        return new string(input.Where(x => System.Xml.XmlConvert.IsXmlChar(x)).ToArray());
    }

    /// <summary>
    /// Turns the viewer's current selection into a highlight for the given section. It splits the
    /// selected text into per-page portions and each portion into lines, finds each line on its
    /// page, and adds one highlight annotation per line. The first annotation stands alone and the
    /// rest are grouped to it, all named with the highlight's ID. The model records text, pages and
    /// per-line rectangles and is added to the current source, and then the file is saved.
    /// </summary>
    public void CreateHighlightAnnotation(int selectedSection)
            {
                HighlightModel highlight = new HighlightModel();

                // The colour string is read at fixed positions: characters 3-4 red, 5-6 green, 7-8
                // blue. For example "#FF336699" gives 51, 102, 153, so the string must be at least
                // 9 characters long.
                string hexString = Globals.ProjectData.Sections[selectedSection].Colour;
                int red = int.Parse(hexString.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int green = int.Parse(hexString.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int blue = int.Parse(hexString.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                // Creates the annotation list when the page has none. If it is still missing
                // afterwards, nothing is highlighted.
                if (PdfViewer.CurrentPage.Annots == null)
                {
                    PdfViewer.CurrentPage.CreateAnnotations();
                }
                if (PdfViewer.CurrentPage.Annots == null)
                {
                    return;
                }
                
                // Start character of the selection on its start page, also stored so
                // updateHighlightRect can rebuild from the same position.
                var index = PdfViewer.SelectInfo.StartIndex;
                    highlight.StartIndex = index;
                    // Checking if text is complete and auto selecting the next page if not
                    PdfHighlightAnnotation[] annots = new PdfHighlightAnnotation[2];
                    FS_POINTF[] highlightArea = new FS_POINTF[4];
                    FS_COLOR highlightColors = new FS_COLOR(red, green, blue);
                    PdfPage page = PdfViewer.CurrentPage;
                    PdfTextInfo textInformation = null;
                    FS_RECTF[] pdfBoundingBox = new FS_RECTF[3];
                    float pdfHeight = 0;
                    string pdfTextBoundText = string.Empty;
                    string content = string.Empty;
                    // The raw selection, stripped of characters XML cannot hold, is kept as
                    // SourceContent; updateHighlightRect redoes the line split from it.
                    highlight.SourceContent = ConvertToValidXml(PdfViewer.SelectedText);
                    // A selection start outside the document's pages ends the method before
                    // anything is changed.
                    if (PdfViewer.SelectInfo.StartPage < 0 || PdfViewer.SelectInfo.StartPage > PdfViewer.Document.Pages.Count-1)  { return; }
                    bool done = false;
                    PdfPage postPage = PdfViewer.Document.Pages[PdfViewer.SelectInfo.StartPage];
                    content = PdfViewer.SelectedText;
                    List<(PdfPage Page, int Index, string Content)> pages = new List<(PdfPage Page, int Index, string Content)>();
                    // Splits the selection across pages. Example: the start page has 100
                    // characters, index 90 and 25 selected characters; that page gets Substring(0,
                    // 10), and the remaining 15 characters continue on the next page from index 0.
                    // Text on the last page, or text that fits, goes to the final page entry.
                    while (!done)
                    {
                        if (index+content.Length > postPage.Text.CountChars && postPage.PageIndex + 1 <= PdfViewer.Document.Pages.Count - 1)
                        {
                            // A page with no text characters gets an empty portion and passes all
                            // of the remaining text on to the next page.
                            if (postPage.Text.CountChars > 0)
                            { 
                            pages.Add((postPage, index, content.Substring(0, postPage.Text.CountChars - index)));
                            content = content.Substring(postPage.Text.CountChars-index);
                            postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                            index = 0;
                        }
                        else
                        {
                            pages.Add((postPage, index, ""));
                            postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                            index = 0;
                        }
                        }
                        else
                        {
                            pages.Add((postPage, index, content));
                        done = true;
                        }
                    }
                    // Every page that will receive line annotations gets an annotation list before
                    // the drawing loop adds to it.
                    foreach (var (Page, Index, Content) in pages)
                    {
                        if (Page.Annots == null)
                        {
                            Page.CreateAnnotations();
                        }
                    }

                    for (int pageIndex = 0; pageIndex < pages.Count; pageIndex++)
                    {
                        var (Page, Index, Content) = pages[pageIndex];
                        var lines = new List<(string Line, int Index)>();
                        string[] overlineWords = Regex.Split(Content, @"(?<=[\r\n\uFFFE])");
                        int lineIndex = Index;
                        int charactersToStrip = Index + Content.Length;
                        foreach (string line in overlineWords)
                        {
                            string newLine = "";
                            // Drops the last character of each piece longer than one, normally its
                            // line break. A piece that is only a break stays whole and is then
                            // filtered out below, because it still contains the break.
                            if (line.Length > 1)
                            { newLine = line.Substring(0, line.Length - 1); }
                            else { newLine = line; }
                            if (!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE"))
                            {
                                lines.Add((newLine, lineIndex));
                            }
                            // On the first page every piece advances the position. On later pages
                            // a bare break at position 0 does not, so leading breaks on a
                            // continuation page don't shift the first line.
                            if (pageIndex > 0)
                            {
                                if ((!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE")) || lineIndex > 0)

                                {
                                    lineIndex += line.Length;
                                }
                            }
                            else
                            {
                                // Worked example with Index 10 and "ab\r\ncd": "ab" is placed at
                                // 10 and the position becomes 13; "\n" is skipped and the position
                                // becomes 14; "c" is placed at 14 and the position becomes 16.
                                lineIndex += line.Length;
                            }
                        }
                        // If the page text at the computed position differs from the line, the
                        // line is moved to its first occurrence anywhere on the page. A line that
                        // appears more than once therefore snaps to the earliest copy.
                        for (int i = 0; i < lines.Count; i++)
                        {
                            if (Page.Text.GetText(lines[i].Index, lines[i].Line.Length) != lines[i].Line)
                            {
                                if (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line) != -1)
                                {
                                    lines[i] = (lines[i].Line, (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line)));
                                }
                            }
                        }
                        if (lines.Count > 0)
                        {
                            // Pads the last line with spaces to the end of the portion, since its
                            // last character was dropped by the split. In the example the portion
                            // ends at 10 + 6 = 16 and "c" ends at 15, so it becomes "c " and
                            // covers two characters.
                            if ((lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length) < charactersToStrip)
                            {
                                lines[lines.Count - 1] = (lines[lines.Count - 1].Line + new string(' ', charactersToStrip - (lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length)), lines[lines.Count - 1].Index);
                            }

                        }

                        PdfAnnotation highlightAnnot = null;
                        List<PdfAnnotation> buildAnnot = new List<PdfAnnotation>();
                        for (int i = 0; i < lines.Count; i++)
                        {
                            // Skips empty lines. Index grows by each line's length plus 2 below,
                            // so later lines are skipped once it passes the page's character
                            // count.
                            if (!string.IsNullOrEmpty(lines[i].Line) && Index <= Page.Text.CountChars)
                            {
                                // One rectangle per run of text for this line's characters; a line
                                // with no rectangles gets no annotation.
                                textInformation = Page.Text.GetTextInfo(lines[i].Index, lines[i].Line.Length);
                                if (textInformation.Rects.Count != 0)
                                {
                                    // Each line's trimmed text is joined with a space to form the
                                    // highlight's content.
                                    pdfTextBoundText += textInformation.Text.Trim() + " ";
                                    // Slot 0 is the first rectangle (left edge), slot 2 the last
                                    // (right edge) and slot 1 the one with the highest top
                                    // (vertical extent).
                                    pdfBoundingBox[0] = textInformation.Rects[0];
                                    pdfBoundingBox[2] = textInformation.Rects[textInformation.Rects.Count - 1];
                                    pdfBoundingBox[1] = textInformation.Rects[0];
                                    for (int i3 = 0; i3 <= textInformation.Rects.Count - 1; i3++)
                                    {
                                        if (textInformation.Rects[i3].top > pdfBoundingBox[1].top)
                                        {
                                            pdfBoundingBox[1] = textInformation.Rects[i3];
                                        }
                                    }
                                    // The band's height is the height of the tallest rectangle, so
                                    // a line with mixed font sizes is covered at the largest size.
                                    pdfHeight = pdfBoundingBox[1].top - pdfBoundingBox[1].bottom;
                                    Console.WriteLine(pdfHeight);
                                    var temp = new ObservableCollection<FS_RECTF>();
                                    foreach (var i3 in pdfBoundingBox)
                                    {
                                           temp.Add(i3);
                                    }
                                    // All three rectangles are stored for each line, in line
                                    // order, so updateHighlightRect can redraw without looking up
                                    // text positions again.
                                    highlight.AnnotationBoundingBox.Add(temp);
                                    // Quad corners: top-left, top-right, bottom-right,
                                    // bottom-left. Inset one unit at the left and right ends,
                                    // spanning from the highest top down by the band height.
                                    highlightArea[0] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top);
                                    highlightArea[1] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top);
                                    highlightArea[2] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top - pdfHeight);
                                    highlightArea[3] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top - pdfHeight);
                                    Index += lines[i].Line.Length + 2;
                                    // The first line of the whole highlight stands alone and every
                                    // later line is grouped to it, which gives it the IRT entry
                                    // AddSelectionOutline follows.
                                    if (annots[0] == null)
                                    {
                                        annots[0] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors);
                                        if (i == lines.Count - 1)
                                        {
                                            // Custom EndTag marks whether this line ends the
                                            // highlight.
                                            annots[0].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                                        }
                                        else
                                        {
                                            annots[0].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                                        }
                                    }
                                    else
                                    {
                                        annots[1] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors)
                                        {
                                            Relationship = RelationTypes.Group,
                                            RelationshipAnnotation = annots[0]
                                        };
                                        if (i == lines.Count - 1)
                                        {
                                            annots[1].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                                        }
                                        else
                                        {
                                            annots[1].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                                        }
                                    }
                                    highlightAnnot = annots[1] ?? annots[0];
                                    // Every line's annotation is named with the highlight's ID;
                                    // removeHighlight finds and deletes all of them by this name
                                    // on each page.
                                    highlightAnnot.Name = highlight.HightlightID.ToString();
                                    Page.Annots.Add(highlightAnnot);
                                    buildAnnot.Add(highlightAnnot);
                                }
                            }
                        }
                        List<char> endingCharacter = new List<char>
                        { '.', '!', '?'};
                        // When a portion that is not the last ends with . ! or ?, a paragraph
                        // break is added to the content before the next page's text.
                        if (!(pageIndex == pages.Count - 1) && Content.Length > 0 && endingCharacter.Contains(Content[Content.Length - 1]))
                        {
                            pdfTextBoundText += "\n\n";
                        }
                    }
                    // Content comes from the text actually found on the pages, while SourceContent
                    // keeps the selection as it was.
                    highlight.Content = ConvertToValidXml(pdfTextBoundText.Trim());
                    // Page numbers in the model are 1-based; EndPage counts every page portion,
                    // including empty ones.
                    highlight.StartPage = PdfViewer.SelectInfo.StartPage + 1;
                    highlight.EndPage = highlight.StartPage + pages.Count - 1;
                    // First position of the whole selected text within the start page's text, or
                    // -1 when it is not found there.
                    highlight.PosCharOnPage = page.Text.GetText(0, page.Text.CountChars).IndexOf(PdfViewer.SelectedText);
                    highlight.SectionID = Globals.ProjectData.Sections[selectedSection].SectionID;
                    // The model joins the current source and the highlights panel is pointed at
                    // it, refreshed, scrolled to the newest entry and brought to the front.
                    Globals.CurrentSource.Highlights.Add(highlight);
                    ((PdfViewerControl)Globals.MainWindow.currentContent).
                        highlightsControl.Source = Globals.CurrentSource;
                    ((PdfViewerControl)Globals.MainWindow.currentContent).
                        highlightsControl.updateSource();
                    ((PdfViewerControl)Globals.MainWindow.currentContent).
                        highlightsControl.scrollViewer.ScrollToBottom();
                    ((PdfViewerControl)Globals.MainWindow.currentContent).
                        switchToHighlightsTab();
                    // Saves and reloads the document, so the annotations added above are re-read
                    // from the file.
                    SaveFile(true);
            }
      
    // Create annotation for highlights that have already been selected
        public void CreateHighlightAnnotation(Keyword keyword, SourceModel Source)
            {               
                // Finds the keyword's section in the project list; that position indexes the
                // colour and the section ID.
                int index = Globals.ProjectData.Sections.IndexOf(keyword.Section);

                // Builds a highlight for text located by a keyword's page and character index
                // rather than by the viewer's selection, so it works without any user selection.
                // Unlike the selection version, content is joined without trimming or paragraph
                // breaks, a snippet is created for the section, and the highlights tab is not
                // brought forward.
                HighlightModel highlight = new HighlightModel();

                // Same fixed-position colour parse as the selection overload: characters 3-4, 5-6
                // and 7-8 are red, green and blue.
                string hexString = Globals.ProjectData.Sections[index].Colour;
                int red = int.Parse(hexString.Substring(3, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int green = int.Parse(hexString.Substring(5, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                int blue = int.Parse(hexString.Substring(7, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                
                if (PdfViewer.Document.Pages[keyword.PageIndex].Annots == null)
                {
                    PdfViewer.Document.Pages[keyword.PageIndex].CreateAnnotations();
                }

                if (PdfViewer.Document.Pages[keyword.PageIndex].Annots == null)
                {
                    return;
                }
                var index2 = keyword.CharIndex;
                highlight.StartIndex = index2;
                // Checking if text is complete and auto selecting the next page if not
                PdfHighlightAnnotation[] annots = new PdfHighlightAnnotation[2];
                FS_POINTF[] highlightArea = new FS_POINTF[4];
                FS_COLOR highlightColors = new FS_COLOR(red, green, blue);
                PdfPage page = PdfViewer.Document.Pages[keyword.PageIndex];
                PdfTextInfo textInformation = null;
                FS_RECTF[] pdfBoundingBox = new FS_RECTF[3];
                float pdfHeight = 0;
                string pdfTextBoundText = string.Empty;
                string content = string.Empty;
                // The keyword text, not viewer text, is both the SourceContent and the text split
                // across pages.
                highlight.SourceContent = (keyword.Text);
                bool done = false;
                PdfPage postPage = PdfViewer.Document.Pages[keyword.PageIndex];
                content = keyword.Text;
                List<(PdfPage Page, int Index, string Content)> pages = new List<(PdfPage Page, int Index, string Content)>();
                // Same page-splitting loop as the selection overload, starting from the keyword's
                // page and character index.
                while (!done)
                {
                    if (index2 + content.Length > postPage.Text.CountChars && postPage.PageIndex + 1 <= PdfViewer.Document.Pages.Count - 1)
                    {
                        if (postPage.Text.CountChars > 0)
                        {
                            pages.Add((postPage, index2, content.Substring(0, postPage.Text.CountChars - index2 - 1)));
                            content = content.Substring(postPage.Text.CountChars - index2);
                            postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                            index2 = 0;
                        }
                        else
                        {
                            pages.Add((postPage, index2, ""));
                            postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                            index2 = 0;
                        }
                    }
                    else
                    {
                        pages.Add((postPage, index2, content));
                        done = true;
                    }
                }
                foreach (var (Page, Index, Content) in pages)
                {
                    if (Page.Annots == null)
                    {
                        Page.CreateAnnotations();
                    }
                }
                for (int pageIndex = 0; pageIndex < pages.Count; pageIndex++)
                {
                    var (Page, Index, Content) = pages[pageIndex];
                    var lines = new List<(string Line, int Index)>();
                    string[] overlineWords = Regex.Split(Content, @"(?<=[\r\n\uFFFE])");
                    int lineIndex = Index;
                    int charactersToStrip = Index + Content.Length;
                    foreach (string line in overlineWords)
                    {
                        string newLine = "";
                        if (line.Length > 1)
                        { newLine = line.Substring(0, line.Length - 1); }
                        else { newLine = line; }
                        if (!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE"))
                        {
                            lines.Add((newLine, lineIndex));
                        }
                        if (pageIndex > 0)
                        {
                            if ((!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE")) || lineIndex > 0)

                            {
                                lineIndex += line.Length;
                            }
                        }
                        else
                        {
                            lineIndex += line.Length;
                        }
                    }
                    // Lines that don't match at their computed position are moved to their first
                    // occurrence on the page.
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (Page.Text.GetText(lines[i].Index, lines[i].Line.Length) != lines[i].Line)
                        {
                            if (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line) != -1)
                            {
                                lines[i] = (lines[i].Line, (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line)));
                            }
                        }
                    }
                    if (lines.Count > 0)
                    {
                        if ((lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length) < charactersToStrip)
                        {
                            lines[lines.Count - 1] = (lines[lines.Count - 1].Line + new string(' ', charactersToStrip - (lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length)), lines[lines.Count - 1].Index);
                        }
                    }
                    PdfAnnotation highlightAnnot = null;
                    List<PdfAnnotation> buildAnnot = new List<PdfAnnotation>();
                    for (int i = 0; i < lines.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(lines[i].Line) && Index <= Page.Text.CountChars)
                        {
                            textInformation = Page.Text.GetTextInfo(lines[i].Index, lines[i].Line.Length);
                            if (textInformation.Rects.Count != 0)
                            {
                                // Raw line text is joined without separators.
                                pdfTextBoundText += textInformation.Text;
                                pdfBoundingBox[0] = textInformation.Rects[0];
                                pdfBoundingBox[2] = textInformation.Rects[textInformation.Rects.Count - 1];
                                pdfBoundingBox[1] = textInformation.Rects[0];
                                for (int i3 = 0; i3 <= textInformation.Rects.Count - 1; i3++)
                                {
                                    if (textInformation.Rects[i3].top > pdfBoundingBox[1].top)
                                    {
                                        pdfBoundingBox[1] = textInformation.Rects[i3];
                                    }
                                }
                                pdfHeight = pdfBoundingBox[1].top - pdfBoundingBox[1].bottom;
                                Console.WriteLine(pdfHeight);
                                var temp = new ObservableCollection<FS_RECTF>();
                                foreach (var i3 in pdfBoundingBox)
                                {
                                    temp.Add(i3);
                                }
                                highlight.AnnotationBoundingBox.Add(temp);
                                highlightArea[0] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top);
                                highlightArea[1] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top);
                                highlightArea[2] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top - pdfHeight);
                                highlightArea[3] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top - pdfHeight);
                                Index += lines[i].Line.Length + 2;
                                if (annots[0] == null)
                                {
                                    // First line stands alone; later lines are grouped to it and
                                    // tagged with EndTag as in the selection overload.
                                    annots[0] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors);
                                    if (i == lines.Count - 1)
                                    {
                                        annots[0].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                                    }
                                    else
                                    {
                                        annots[0].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                                    }
                                }
                                else
                                {
                                    annots[1] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors)
                                    {
                                        Relationship = RelationTypes.Group,
                                        RelationshipAnnotation = annots[0]
                                    };
                                    if (i == lines.Count - 1)
                                    {
                                        annots[1].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                                    }
                                    else
                                    {
                                        annots[1].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                                    }
                                }
                                highlightAnnot = annots[1] ?? annots[0];
                                // Named with the highlight ID so removeHighlight can find every
                                // line's annotation.
                                highlightAnnot.Name = highlight.HightlightID.ToString();
                                Page.Annots.Add(highlightAnnot);
                                buildAnnot.Add(highlightAnnot);
                            }
                        }
                    }
                }
                highlight.Content = (pdfTextBoundText);
                // StartPage is taken directly from the keyword.
                highlight.StartPage = keyword.Page;
                highlight.EndPage = highlight.StartPage + pages.Count - 1;
                // First position of the keyword text in the start page's text, or -1.
                highlight.PosCharOnPage = page.Text.GetText(0, page.Text.CountChars).IndexOf(keyword.Text);
                highlight.SectionID = Globals.ProjectData.Sections[index].SectionID;
                if(highlight != null)
                {
                    // The snippet starts as uncustomised and not reworded, and points at its
                    // highlight by ID; the highlight lists the snippet's ID in return, so each can
                    // reach the other.
                    SnippetModel snip = new SnippetModel
                    {
                        IsCustom = false,
                        Content = highlight.Content,
                        SourcePage = Math.Min(highlight.StartPage, highlight.EndPage).ToString(),
                        SourceID = Source.ID,
                        HasBeenReworded = false,
                        HighlightID = highlight.HightlightID
                    };
                    snip.updateMetaDataComplete();
                    // The snippet goes into the section that the highlight's getSection resolves
                    // to.
                    highlight.getSection().Snippets.Add(snip);
                    highlight.AssociatedSnippetGuids.Add(snip.SnippetID);
                }
                // Added to the current source rather than the Source argument, which only supplies
                // the snippet's source ID.
                Globals.CurrentSource.Highlights.Add(highlight);
                ((PdfViewerControl)Globals.MainWindow.currentContent).highlightsControl.Source = Globals.CurrentSource;
                ((PdfViewerControl)Globals.MainWindow.currentContent).highlightsControl.updateSource();
                // Saves and reloads so the new annotations come back from the file.
                SaveFile(true);
        }

        /// <summary>
        /// Redraws a highlight from its stored rectangles. Its annotations are removed without a
        /// refresh, redrawn, and then only its pages are refreshed and marked unsaved; pages are
        /// converted from 1-based model numbers to 0-based indices.
        /// </summary>
        public void updateHighlight(HighlightModel highlight)
        {
            removeHighlight(highlight, false, false);
            updateHighlightRect(highlight);
            UpdatePageUI(true, highlight.StartPage-1, highlight.EndPage-1);
        }

        /// <summary>
        /// Rebuilds a highlight's annotations from the rectangles stored in AnnotationBoundingBox
        /// and the model's own colour, using the same page and line split of SourceContent as at
        /// creation. Boxes are used in order, one per non-empty line across all pages, so the split
        /// must yield lines in the same order they were stored.
        /// </summary>
        public void updateHighlightRect(HighlightModel highlight)
        {
            if(highlight == null)
            {
                return;
            }
            // Model pages are 1-based, so page i lives at Pages[i - 1].
            for (int i = highlight.StartPage; i <= highlight.EndPage; i++)
            {
                if (PdfViewer.Document.Pages[i - 1].Annots == null)
                {
                    PdfViewer.Document.Pages[i - 1].CreateAnnotations();
                }
            }
            // If any page in the range still has no annotation list, nothing is redrawn.
            for (int i = highlight.StartPage; i <= highlight.EndPage; i++)
            {

                if (PdfViewer.Document.Pages[i - 1].Annots == null)
                {
                    return;
                }
            }


            int index2 = highlight.StartIndex;

            PdfHighlightAnnotation[] annots = new PdfHighlightAnnotation[2];
            FS_POINTF[] highlightArea = new FS_POINTF[4];
            // Colour comes from the model, so a changed section colour shows up on redraw.
            FS_COLOR highlightColors = highlight.getPDFHighlightColour();
            FS_RECTF[] pdfBoundingBox = new FS_RECTF[3];
            float pdfHeight = 0;

            bool done = false;
            PdfPage postPage = PdfViewer.Document.Pages[highlight.StartPage - 1];
            string content = highlight.SourceContent;
            List<(PdfPage Page, int Index, string Content)> pages = new List<(PdfPage Page, int Index, string Content)>();
            while (!done)
            {
                if (index2 + content.Length > postPage.Text.CountChars && postPage.PageIndex + 1 <= PdfViewer.Document.Pages.Count - 1)
                {
                    if (postPage.Text.CountChars > 0)
                    {
                        pages.Add((postPage, index2, content.Substring(0, postPage.Text.CountChars - index2 - 1)));
                        content = content.Substring(postPage.Text.CountChars - index2);
                        postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                        index2 = 0;
                    }
                    else
                    {
                        pages.Add((postPage, index2, ""));
                        postPage = PdfViewer.Document.Pages[postPage.PageIndex + 1];
                        index2 = 0;
                    }
                }
                else
                {
                    pages.Add((postPage, index2, content));
                    done = true;
                }
            }
            foreach (var (Page, Index, Content) in pages)
            {
                if (Page.Annots == null)
                {
                    Page.CreateAnnotations();
                }
            }
            // Runs across all pages, not per page, so the second page continues with the box after
            // the last one used on the first.
            int boundingBoxIndex = 0;
            for (int pageIndex = 0; pageIndex < pages.Count; pageIndex++)
            {
                var (Page, Index, Content) = pages[pageIndex];
                var lines = new List<(string Line, int Index)>();
                string[] overlineWords = Regex.Split(Content, @"(?<=[\r\n\uFFFE])");
                int lineIndex = Index;
                int charactersToStrip = Index + Content.Length;
                foreach (string line in overlineWords)
                {
                    string newLine = "";
                    if (line.Length > 1)
                    { newLine = line.Substring(0, line.Length - 1); }
                    else { newLine = line; }
                    if (!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE"))
                    {
                        lines.Add((newLine, lineIndex));
                    }
                    if (pageIndex > 0)
                    {
                        if ((!newLine.Contains("\r") && !newLine.Contains("\n") && !newLine.Contains("\uFFFE")) || lineIndex > 0)

                        {
                            lineIndex += line.Length;
                        }
                    }
                    else
                    {
                        lineIndex += line.Length;
                    }
                }
                for (int i = 0; i < lines.Count; i++)
                {
                    if (Page.Text.GetText(lines[i].Index, lines[i].Line.Length) != lines[i].Line)
                    {
                        if (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line) != -1)
                        {
                            lines[i] = (lines[i].Line, (Page.Text.GetText(0, Page.Text.CountChars).IndexOf(lines[i].Line)));
                        }
                    }
                }
                if (lines.Count > 0)
                {
                    if ((lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length) < charactersToStrip)
                    {
                        lines[lines.Count - 1] = (lines[lines.Count - 1].Line + new string(' ', charactersToStrip - (lines[lines.Count - 1].Index + lines[lines.Count - 1].Line.Length)), lines[lines.Count - 1].Index);
                    }
                }
                PdfAnnotation highlightAnnot = null;
                for (int i = 0; i < lines.Count; i++)
                {
                    // Drawing stops once the stored boxes are used up, even if the split produced
                    // more lines.
                    if (!string.IsNullOrEmpty(lines[i].Line) && boundingBoxIndex < highlight.AnnotationBoundingBox.Count)
                    {
                        // The stored boxes play the same roles as at creation: first (left), last
                        // (right), and the one with the highest top.
                        pdfBoundingBox[0] = highlight.AnnotationBoundingBox[boundingBoxIndex][0];
                        pdfBoundingBox[2] = highlight.AnnotationBoundingBox[boundingBoxIndex][highlight.AnnotationBoundingBox[boundingBoxIndex].Count - 1];
                        pdfBoundingBox[1] = highlight.AnnotationBoundingBox[boundingBoxIndex][0];
                        for (int i3 = 0; i3 <= highlight.AnnotationBoundingBox[boundingBoxIndex].Count - 1; i3++)
                        {
                            if (highlight.AnnotationBoundingBox[boundingBoxIndex][i3].top > pdfBoundingBox[1].top)
                            {
                                pdfBoundingBox[1] = highlight.AnnotationBoundingBox[boundingBoxIndex][i3];
                            }
                        }
                        pdfHeight = pdfBoundingBox[1].top - pdfBoundingBox[1].bottom;
                        Console.WriteLine(pdfHeight);
                        highlightArea[0] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top);
                        highlightArea[1] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top);
                        highlightArea[2] = new FS_POINTF(pdfBoundingBox[2].right - 1, pdfBoundingBox[1].top - pdfHeight);
                        highlightArea[3] = new FS_POINTF(pdfBoundingBox[0].left + 1, pdfBoundingBox[1].top - pdfHeight);
                        Index += lines[i].Line.Length + 2;
                        if (annots[0] == null)
                        {
                            annots[0] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors);
                            if (i == lines.Count - 1)
                            {
                                annots[0].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                            }
                            else
                            {
                                annots[0].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                            }
                        }
                        else
                        {
                            annots[1] = new PdfHighlightAnnotation(Page, highlightArea[0], highlightArea[1], highlightArea[2], highlightArea[3], highlightColors)
                            {
                                Relationship = RelationTypes.Group,
                                RelationshipAnnotation = annots[0]
                            };
                            if (i == lines.Count - 1)
                            {
                                annots[1].Dictionary["EndTag"] = PdfTypeName.Create("EndAnnotation");
                            }
                            else
                            {
                                annots[1].Dictionary["EndTag"] = PdfTypeName.Create("NotEndAnnotation");
                            }
                        }
                        highlightAnnot = annots[1] ?? annots[0];
                        // Same ID name as at creation, so a later removeHighlight finds the
                        // redrawn annotations.
                        highlightAnnot.Name = highlight.HightlightID.ToString();
                        Page.Annots.Add(highlightAnnot);
                        // Moves to the next stored box only after a line is drawn.
                        boundingBoxIndex++;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every annotation named with the highlight's ID on each page between its start
        /// and end page, in either order. The save argument is not read here, and the refresh only
        /// runs when updatePageUI is true.
        /// </summary>
        public void removeHighlight(HighlightModel highlight, bool save, bool updatePageUI)
            {
                if(highlight == null || PdfViewer.Document == null)
                {
                    return;
                }
                // Remove the highlight's annotations from each of its pages
                for (int pageIndex = Math.Min(highlight.StartPage, highlight.EndPage) - 1; pageIndex <= Math.Max(highlight.StartPage, highlight.EndPage)-1; pageIndex++)
                {
                    // Pages without an annotation list have nothing of this highlight to remove.
                    if (PdfViewer.Document.Pages[pageIndex].Annots != null)
                    {
                        // Matches are collected into a separate list first, so removing them does
                        // not change the collection being enumerated.
                        List<PdfAnnotation> annotationsToRemove = PdfViewer.Document.Pages[pageIndex].Annots
                            .Where(annot => annot.Name == highlight.HightlightID.ToString())
                            .ToList();

                        foreach (PdfAnnotation annot in annotationsToRemove)
                        {
                            PdfViewer.Document.Pages[pageIndex].Annots.Remove(annot);
                        }
                    }
                }
                if (updatePageUI)
                {
                    // Refreshes only the highlight's pages, converted to 0-based indices, and
                    // marks the document unsaved.
                    UpdatePageUI(true, highlight.StartPage-1, highlight.EndPage-1);
                }         
            }

        /// <summary>
        /// Returns an empty string instead of throwing when no viewer has been assigned yet.
        /// </summary>
        public string getSelectedText()
        {
            if(PdfViewer != null)
            {
                return PdfViewer.SelectedText;
            }
            else
            {
                return "";
            }
        }
        public void deselectText()
        {
            PdfViewer.DeselectText();
        }

        /// <summary>
        /// Name of the outlined highlight's first annotation, which for highlights made here is the
        /// HighlightModel ID. Out-of-range indices, including the -1 used for no selection, give an
        /// empty string.
        /// </summary>
        public string getSelectedAnnotationName()
        {
            if(selectedHighlightPage >= 0 && selectedHighlightPage < PdfViewer.Document.Pages.Count && 
                selectedHighlightIndex >= 0 && selectedHighlightIndex < PdfViewer.Document.Pages[selectedHighlightPage].Annots.Count)
            {
                return PdfViewer.Document.Pages[selectedHighlightPage].Annots[selectedHighlightIndex].Name;
            }
            else
            {
                return "";
            }
        }

        // Removes any Highlights with AnnotationSelection Flag
        public void RemoveAnnotationSelection()
        {
            // Walks all pages, so an outline left on another page is removed too; a document must
            // be loaded.
            for(int ctr = 0; ctr < PdfViewer.Document.Pages.Count; ctr++)
            {
                if(PdfViewer.Document.Pages[ctr].Annots != null)
                {
                    for (int ctr2 = PdfViewer.Document.Pages[ctr].Annots.Count-1; ctr2 >= 0; ctr2--)
                    {
                        if (PdfViewer.Document.Pages[ctr].Annots[ctr2].Dictionary.GetStringBy("Selection") == "AnnotationSelection")
                        {
                            PdfViewer.Document.Pages[ctr].Annots.RemoveAt(ctr2);
                            // Disposes the current page once for each box removed, without marking
                            // the document unsaved.
                            UpdatePageUI(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the outlined highlight's contiguous block of line annotations, then clears the
        /// selection, strips the outline boxes and saves. It only runs when AddSelectionOutline
        /// recorded a first index.
        /// </summary>
        public void DeleteHighlight()
        {
            Console.WriteLine("Starting Delete");
            if(selectedHighlightIndex > -1)
            {
                Console.WriteLine("Starting loop");
                // Removes from the last annotation back to the first so earlier indices stay
                // valid. Example: first index 4 with 3 rectangles removes 6, 5 and then 4.
                for (int ctr = selectedHighlightIndex + selectedHighlightRects.Count - 1; ctr >= selectedHighlightIndex; ctr--)
                {
                    Console.WriteLine("Deleteing Highlight");
                    PdfViewer.Document.Pages[selectedHighlightPage].Annots.RemoveAt(ctr);
                }
                Console.WriteLine("Reset Data");
                selectedHighlightIndex = -1;
                selectedHighlightPage = -1;
                // The outline boxes sit after the highlight in Annots, so they are removed here by
                // tag rather than by index.
                RemoveAnnotationSelection();
                // Writes the deletion to the file and reloads it.
                SaveFile(true);
            }
        }

        // This function updates the PDF UI after a change
        public void UpdatePageUI(bool updateSaveIcon)
        {
            // Disposes the current page object and clears the selection. When requested it also
            // marks the document unsaved, and any exception shows the could-not-save message.
            try
            {
                // Only the current page is disposed; use the range overload when the changed pages
                // may be elsewhere.
                PdfViewer.CurrentPage.Dispose();
                PdfViewer.DeselectText();
                if (updateSaveIcon)
                {
                    // Toggle the save icon
                    SaveToggle(true);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("The document could not be saved. It could be opened by another program or user. Please close the document or use Save As.", "TalsatecPDF",  MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
        }

        // This function updates the PDF UI after a change with option to select page ranges
        public void UpdatePageUI(bool updateSaveIcon, int startIndex, int endIndex)
        {
            // Disposes every page between the two indices in either order. Example: start 5 and
            // end 3 disposes pages 3, 4 and 5.
            try
            {
                if (startIndex <= endIndex)
                {
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        PdfViewer.Document.Pages[i].Dispose();
                    }
                }
                else
                {
                    for (int i = endIndex; i <= startIndex; i++)
                    {
                        PdfViewer.Document.Pages[i].Dispose();
                    }
                }
                PdfViewer.DeselectText();
                if (updateSaveIcon)
                {
                    // Toggle the save icon
                    SaveToggle(true);
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("The document could not be saved. It could be opened by another program or user. Please close the document or use Save As.", "TalsatecPDF", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
        }

        // This function saves the PDF and Annotations to file
        public void SaveFile(bool bSilent)
        {
            // Exit function if no file is loaded
            if (PdfViewer.Document == null) { return; }
            // Outline boxes are stripped first so they are never written to the file.
            RemoveAnnotationSelection();
            // The target is always the global current source path, which also overwrites sPath.
            sPath = Globals.CurrentSourcePath;
            string sWindowsPath = sPath;

            // Save as if silent save is disabled
            if (!bSilent)
            {
                // If the Save As dialog is cancelled or returns no name, the save still goes ahead
                // to the current path.
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
                {
                    Filter = @"PDF Files (*.pdf)|*.pdf|All (*.*)|*.*",
                    Title = @"Save PDF File",
                    FileName = System.IO.Path.GetFileNameWithoutExtension(sWindowsPath)
                };
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                    {
                        sWindowsPath = saveFileDialog.FileName;
                    }
                }
            }

            int pgIndex = 0;
            System.Windows.Point pt;

            // Duplicate to temp folder to prevent file being locked after saving
            var tempFilePath = "";

            // Save to file
            try
            {
                if (!string.IsNullOrEmpty(sWindowsPath))
                {
                    // Saves to a file with the same name in the temp folder, closes the viewer,
                    // copies the file over the destination and reloads from there. This keeps the
                    // destination from being written while the viewer has it open.
                    tempFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(sWindowsPath));

                    // Saves the PDF
                    PdfViewer.Document.Save(tempFilePath, SaveFlags.NoIncremental, 0);
                    //Store the current page index and position
                    pgIndex = PdfViewer.CurrentIndex;
                    // Remembers which page point sits at the viewer's top-left corner so the view
                    // returns to the same spot after reloading.
                    pt = PdfViewer.ClientToPage(pgIndex, new System.Windows.Point(0, 0));

                    // Close the file
                    PdfViewer.CloseDocument();

                    //Move the PDF to the destination
                    File.Copy(tempFilePath, sWindowsPath, true);

                    //Reload the document
                    PdfViewer.LoadDocument(sWindowsPath);

                    //Restore previous page selection and location
                    PdfViewer.CurrentIndex = pgIndex;
                    // Restores page and scroll position on the freshly loaded document.
                    PdfViewer.ScrollToPoint(PdfViewer.CurrentIndex, pt);

                    //Cleanup file
                    File.Delete(tempFilePath);

                    // Toggle the save icon off
                    SaveToggle(false);
                }
            }
            catch (Exception)
            {
                // On failure the viewer loads the temp copy, so the document stays on screen with
                // its changes while the destination is left untouched.
                PdfViewer.LoadDocument(tempFilePath);
                System.Windows.Forms.MessageBox.Show("The document could not be saved. It could be opened by another program or user. Please close the document or use Save As.", "TalsatecPDF", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (PdfViewer.Document != null)
                {
                    PdfViewer.CurrentIndex = pgIndex;
                }
                return;
            }
        }

        // This function toggles the save state
        public void SaveToggle(bool b)
        {
            bSave = b;
        }

        // This function determines if a file is being dragged over the control
        public void DragEnterPDF(ref System.Windows.Forms.DragEventArgs e)
        {
            // Only the first dropped file is checked, and its extension must be exactly ".pdf" in
            // lower case. Drags that carry no files leave Effect unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
               string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
               if (System.IO.Path.GetExtension(files.GetValue(0).ToString()) == ".pdf")
               {
                   // Allow the dragged content to be dropped onto the control
                   e.Effect = DragDropEffects.Copy;
               }
               else
               {
                   // Prevent the dragged content from being dropped onto the control
                   e.Effect = DragDropEffects.None;
               }
            }
        }

        // This function fires when a file is dragged and dropped into the control
        public void DragDropPDF(ref System.Windows.Forms.DragEventArgs e)
        {
            // Opens the first dropped file if it ends in ".pdf"; OpenFile saves any open document
            // first, and failures are ignored.
            try
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                var path = files.GetValue(0).ToString();
                if (System.IO.Path.GetExtension(path) == ".pdf")
                {
                    // Open the drag and drop file
                    OpenFile(path, true);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function changes the PDF ViewMode
        public void ViewPDF(Patagames.Pdf.Net.Controls.Wpf.ViewModes x)
        {
            try
            {
                PdfViewer.ViewMode = x;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function updates the zoom levels
        public void updateZoomLevels()
        {
            // Rebuilds the zoom list and inserts the two fit zooms at their sorted places.
            // Example: ActualHeight 1000 gives 0.00083*1000*100 = 83, inserted before 100. A value
            // above 800 finds no larger entry and is not inserted, so the list has 16 to 18
            // entries.
            float zoomHeight = (float)(0.00083 * PdfViewer.ActualHeight) * 100;
            float zoomWidth = (float)(0.00123 * PdfViewer.ActualWidth) * 100;
            zoomLevels = new List<float> { 5f, 8.33f, 12.5f, 25f, 33.33f, 50f, 66.67f, 75f, 100f, 125f, 150f, 200f, 300f, 400f, 600f, 800f };
            for(int i = 0; i < zoomLevels.Count; i++)
            {
                if(zoomLevels[i] > zoomHeight)
                {
                    zoomLevels.Insert(i, zoomHeight);
                    break;
                }   
            }
            for (int i = 0; i < zoomLevels.Count; i++)
            {
                if (zoomLevels[i] > zoomWidth)
                {
                    zoomLevels.Insert(i, zoomWidth);
                    break;
                }
            }
        }

        // This function changes the PDF zoom level
        public void ZoomToolPDF(bool x)
        {
            // Steps zoom up or down one entry in zoomLevels and switches to plain zoom mode only
            // when the step moved. At either end of the list the current size mode stays as it is.
            try
            {
                MainWindow.DisabledViewModeButtons(new Border());
                // The index is re-derived from the viewer's real zoom before stepping, so zoom set
                // by other means is stepped from correctly.
                CalculateCurrentZoom();
                float zoomHeight = (float)(0.00083 * PdfViewer.ActualHeight) * 100;
                float zoomWidth = (float)(0.00123 * PdfViewer.ActualWidth) * 100;
                // In a fit mode, the fit value is recomputed with the same expression used by
                // updateZoomLevels. If it is exactly in the list, stepping starts from it rather
                // than from the nearest level.
                if (PdfViewer.SizeMode == SizeModes.FitToHeight && zoomLevels.IndexOf(zoomHeight) != -1)
                {
                    currentZoomIndex = zoomLevels.IndexOf(zoomHeight);
                }
                else if(PdfViewer.SizeMode == SizeModes.FitToWidth && zoomLevels.IndexOf(zoomWidth) != -1)
                {
                    currentZoomIndex = zoomLevels.IndexOf(zoomWidth);
                }
                int oldZoomIndex = currentZoomIndex;
                int maxZoomIndex = zoomLevels.Count - 1;
                if (x == true)
                {
                    if (currentZoomIndex < maxZoomIndex)
                    {
                        currentZoomIndex += 1;
                    }
                }
                else
                {
                    if (currentZoomIndex > 0)
                    {
                        currentZoomIndex -= 1;
                    }
                }
                if (oldZoomIndex != currentZoomIndex)
                {
                    PdfViewer.SizeMode = Patagames.Pdf.Net.Controls.Wpf.SizeModes.Zoom;
                    // List entries are percentages and the viewer takes a factor, so 125 becomes
                    // 1.25.
                    PdfViewer.Zoom = zoomLevels[currentZoomIndex] / 100;
                }
            }
            catch (Exception)
            {
                //ignore
            }
        }

        /// <summary>
        /// Sets currentZoomIndex to the list entry nearest the viewer's zoom. Ties go to the lower
        /// entry because only a strictly smaller difference replaces the best. Example: zoom 110
        /// compares 100 (difference 10) with 125 (difference 15) and picks 100; with no document
        /// the index is left alone.
        /// </summary>
        public void CalculateCurrentZoom()
        {
            float zoomLevel = GetCurrentZoom();
            if(zoomLevel != -1)
            {
                float zoomVariance = float.MaxValue;
                currentZoomIndex = 0;
                for (int i = 0; i < zoomLevels.Count; i++)
                {
                    var variance = zoomLevels[i] - zoomLevel;
                    if (variance < 0)
                    {
                        variance = -variance;
                    }
                    if (zoomVariance > variance)
                    {
                        zoomVariance = variance;
                        currentZoomIndex = i;
                    }
                }
            }
        }
		

        // This function changes the zoom mode
        public void ZoomPDF(Patagames.Pdf.Net.Controls.Wpf.SizeModes x)
        {
            try
            {
                PdfViewer.SizeMode = x;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public void ManualOpen()
        {
            try
            {
                // Opens the help address with the shell's default handler; any failure is ignored.
                Process.Start(@"https://www.vendor.example/help/pdf-desktop-help-manual");
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Plays the PDF in text reader mode
        public void PlayTextPDF()
        {
            // Starts or stops reading aloud with one command. When the reader is ready, it
            // restarts from the page top if the last run reached the page end, clears highlights
            // and modes, and begins building the first sentence. While speaking it stops; any
            // other synthesizer state does nothing.
            try
            {
                if (textReader != null)
                {
                    // If the text is in a ready state ie not speaking, determine which char index to use,
                    // and enable automation
                    if (textReader.State == SynthesizerState.Ready)
                    {
                        // Loads the current page's character count as the end limit for sentence
                        // building.
                        iLastCharIndex = PdfViewer.Document.Pages[PdfViewer.CurrentIndex].Text.CountChars; ;
                        // A previous run that ended exactly at the page end restarts from
                        // character 0.
                        if (iSelected == iLastCharIndex)
                        { ResetPagePDF(); }
                        PdfViewer.RemoveHighlightFromText();
                        ResetFlagsAndToggleButtons();
                        DisableHighlightTimer();
                        bReader = true;
                        // The selection starts empty at the reading start and grows one character
                        // at a time in SentenceAutomation.
                        iSelected = iCount;

                        // If required cancel the text select readout since the text reader and text select share the same resource
                        if ((textSelect != null) && textSelect.State == System.Speech.Synthesis.SynthesizerState.Speaking)
                        { textSelect.SpeakAsyncCancelAll(); }

                        // Reads the PDF page
                        SentenceAutomation();
                    }
                    // If the text reader is speaking
                    else if (textReader.State == SynthesizerState.Speaking)
                    {
                        StopTextPDF();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Stops the PDF text reader
        public void StopTextPDF()
        {
            // If the reader is speaking, bStop is set before cancelling so SpeechFinish sees it
            // and halts rather than continuing. A reader that is not speaking and not stopping has
            // its page indices reset to 0 instead.
            try
            {
                // Stops the text reader readout
                if (textReader != null && textReader.State == System.Speech.Synthesis.SynthesizerState.Speaking)
                {
                    bStop = true;
                    textReader.SpeakAsyncCancelAll();
                }
                //If the reader hasn't started reset the start index to zero
                else if (bStop == false)
                {
                    ResetPagePDF();
                }

                if ((textSelect != null) && textSelect.State == System.Speech.Synthesis.SynthesizerState.Speaking)
                {
                    textSelect.SpeakAsyncCancelAll();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function goes through one sentence at a time, stopping at punctuation and line brakes
        public void SentenceAutomation()
        {
            // Grows the selection from iCount one character at a time until TextCompare accepts a
            // sentence, then speaks it with line breaks removed and moves the start to its end.
            // Only one sentence is spoken per call; SpeechFinish calls again when speech
            // completes.
            try
            {
                while (bReader)
                {
                    // When the next sentence index exceeds the number of characters on the page go to next page
                    if (iCount >= iLastCharIndex)
                    {
                        // A start at or past the page's last character moves the viewer to the
                        // next page and restarts the indices at 0.
                        PdfViewer.CurrentIndex += 1;
                        ResetPagePDF();
                    }

                    // Select the next section of text
                    PdfViewer.SelectText(PdfViewer.CurrentIndex, iCount, PdfViewer.CurrentIndex, iSelected);

                    // Check to see if the selected text is a valid sentence
                    if (TextCompare())
                    {
                        // Assign the added text to the string for readout
                        string newtext = PdfViewer.SelectedText;

                        // Stop the text highlighting timer
                        DisableHighlightTimer();

                        // Remove the highlight between the new sentence
                        PdfViewer.RemoveHighlightFromText(PdfViewer.CurrentIndex, 0, iSelected);
                        // The selection is only the means to read the text; it is cleared before
                        // speaking.
                        PdfViewer.DeselectText();

                        // Move the start char index to the end of the previous sentence
                        iCount = iSelected;

                        // Stop the next sentence event loop
                        bReader = false;

                        // Readout the new sentence
                        if (textReader != null)
                        {
                            // Line breaks are removed and the text trimmed so a sentence that
                            // wraps is spoken as one.
                            textReader.SpeakAsync(newtext.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Trim());
                        }
                    }

                    // If this is the last char of the page cease the loop
                    if (iSelected == iLastCharIndex)
                    {
                        bReader = false;
                        bStop = true;
                    }
                    else
                    {
                        iSelected++;
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function checks to see if the selected text is a valid sentence
        public bool TextCompare()
        {
            // Decides whether the selection now ends a sentence by looking at its last five
            // characters, with ce[0] the last. "e.g." and "i.e." are not treated as ends, and an
            // ellipsis moves the start forward. ? ! and a single full stop end a sentence, and a
            // line break ends one before an uppercase letter or at the page end. Any exception
            // stops the reader and returns false.
            bool isValid = false;
            try
            {
                // Unfilled slots stay spaces, so selections shorter than five characters compare
                // safely.
                char[] ce = new char[]{ ' ', ' ', ' ', ' ', ' ' };

                // Get the latest 5 chars selected, this section optimises the speed of the readout by not checking the full
                // string which would slow down accordingly if readout lasted for a long time
                if (PdfViewer.SelectedText.Length > 0)
                {
                    // Each Substring yields exactly one character, which Convert.ToChar requires.
                    ce[0] = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 1, 1), CultureInfo.InvariantCulture);
                }
                if (PdfViewer.SelectedText.Length > 1)
                {
                    ce[1] = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 2, 1), CultureInfo.InvariantCulture);
                }
                if (PdfViewer.SelectedText.Length > 2)
                {
                    ce[2] = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 3, 1), CultureInfo.InvariantCulture);
                }
                if (PdfViewer.SelectedText.Length > 3)
                {
                    ce[3] = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 4, 1), CultureInfo.InvariantCulture);
                }
                if (PdfViewer.SelectedText.Length > 4)
                {
                    ce[4] = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 5, 1), CultureInfo.InvariantCulture);
                }

                // The sentence must end in a punctuation mark to be considered valid
                if (ce[0] == '.' && ce[1] == 'g' && ce[2] == '.' && ce[3] == 'e')
                {
                    // The full stop in e.g. should be not be treated as end of sentence
                    isValid = false;
                }
                else if ((ce[0] == '.' && ce[1] == 'i' || (ce[0] == '.' && ce[1] == 'e')))
                {
                    // The full stop in i.e. should be not be treated as end of sentence
                    PdfViewer.SelectText(PdfViewer.CurrentIndex, iCount, PdfViewer.CurrentIndex, iSelected + 2);
                    if (!string.IsNullOrEmpty(PdfViewer.SelectedText) && PdfViewer.SelectedText.Length > 2)
                    {
                        var test1 = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 1, 1), CultureInfo.InvariantCulture);
                        var test2 = Convert.ToChar(PdfViewer.SelectedText.Substring(PdfViewer.SelectedText.Length - 2, 1), CultureInfo.InvariantCulture);
                        if ((ce[1] == 'i' && ce[0] == '.' && test2 == 'e' && test1 == '.') || (ce[1] == 'e' && ce[0] == '.' && test2 == 'g' && test1 == '.'))
                        {
                            isValid = false;
                            // Skips the three characters of the abbreviation so the search goes on
                            // after it.
                            iSelected += 3;
                        }
                        else
                        {
                            if (ce[0] == '.')
                            {
                                isValid = true;
                            }
                            // Not an abbreviation, so the selection is put back to its original
                            // end before returning.
                            PdfViewer.SelectText(PdfViewer.CurrentIndex, iCount, PdfViewer.CurrentIndex, iSelected);
                        }
                    }
                }
                else if (ce[0] == '?' || ce[0] == '!')
                {
                    // Questions and exclamation marks always indicate the end of a sentence
                    isValid = true;
                }
                else if (ce[0] == '.' && ce[1] == '.')
                {
                    // Do not select ellipsis as end of sentence
                    isValid = false;
                    // For an ellipsis, the start moves forward one character while the end keeps
                    // growing.
                    iCount++;
                }
                else if (ce[0] == '.')
                {
                    // Since previous conditions have been eliminated, a full stop is always an end of sentence
                    isValid = true;
                }
                else if (PdfViewer.SelectedText.Length > 2)
                {
                    // A line break counts when it is "\r\n" before an uppercase letter or " \r\n",
                    // or when the page end is reached.
                    if (ce[2] == '\r' && ce[1]== '\n' && char.IsUpper(ce[0]) || (ce[2] == ' ' && ce[1] == '\r' && ce[0] == '\n') || (iSelected == iLastCharIndex))
                    {
                        char nextSentenceChar = ' ';
                        if (iSelected != iLastCharIndex)
                        {
                            // Reads the two characters after the selection and takes the first
                            // after trimming. If both are whitespace, Substring throws and the
                            // catch stops the reader.
                            nextSentenceChar = Convert.ToChar(PdfViewer.CurrentPage.Text.GetText(iSelected + 1, 2).Trim().Substring(0, 1), CultureInfo.InvariantCulture);
                        }

                        // A hard line return is always an end of sentence, only exception is multple breaks without content, or lines starting with lower case
                        if (char.IsUpper(nextSentenceChar) || char.IsUpper(ce[0]) || iSelected == iLastCharIndex)
                        {
                            isValid = true;

                            // Roll the index back one character so as not to start the next sentence on a line return
                            iSelected--;
                            PdfViewer.SelectText(PdfViewer.CurrentIndex, iCount, PdfViewer.CurrentIndex, iSelected);
                        }
                        else if (char.IsLower(nextSentenceChar))
                        {
                            isValid = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                isValid = false;
                StopTextPDF();
            }

            return isValid;
        }

        // This function determines when the text reader has finished speaking a sentence and applies the behaviour when no further PDF text exists on a page
        public void SpeechFinish(object sender, SpeakCompletedEventArgs e)
        {
            if (bStop)
            {
                // When user stops the reader cease all actions
                bReader = false;
                bStop = false;
                PdfViewer.DeselectText();
                PdfViewer.RemoveHighlightFromText();
            }
            else if (iSelected != iLastCharIndex)
            {
                // Automatically continue the reader if more text exists on the page and the user has not ordered the reader to stop
                bReader = true;
                bStop = false;
                SentenceAutomation();
            }
            else if ((iSelected >= iLastCharIndex) && PdfViewer.Document.Pages.Count >= PdfViewer.CurrentIndex + 2)
            {
                // Go to the next page if the read out has reached the end of the page and the document is more than one page long
                PdfViewer.CurrentIndex += 1;
                iLastCharIndex = PdfViewer.Document.Pages[PdfViewer.CurrentIndex].Text.CountChars;
                ResetPagePDF();
                bReader = true;
                bStop = false;
                SentenceAutomation();
            }
            else if (iSelected >= iLastCharIndex)
            {
                // Deselect the PDF text when the read out reaches the end of the document
                PdfViewer.DeselectText();
                PdfViewer.RemoveHighlightFromText();
            }
        }
            
        // This function moves the reader to a new start index
        public void SetStart(int x)
        {
            // Clears the indices and stop flag, then puts the start at the given character;
            // PlayTextPDF then starts the selection there.
            try
            {
                 ResetPagePDF();
                 bStop = false;
                 iCount = x;
             }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function resets and stops the reader when the page is changed
        public void ChangePagePDF()
        {
            // Resets indices, stops speech and refreshes the accessibility flag for the new page,
            // in that order.
            try
            {
                ResetPagePDF();
                StopTextPDF();
                DoesPDFHaveText();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Resets the start and end char indexes page range for the sentence automation
        public void ResetPagePDF()
        {
            // Resets the indices to the page start and clears the stop request and any timer
            // highlight.
            iSelected = 0;
            iCount = 0;
            bStop = false;
            DisableHighlightTimer();
        }

        // This function moves the reader to the start of the page
        public void SetStart()
        {
            // Starts reading at the start of the viewer's current selection.
            try
            {
                ResetPagePDF();
                bStop = false;
                iCount = PdfViewer.SelectInfo.StartIndex;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Open a file
        public void OpenFile()
        {
            // Asks about unsaved changes before showing the open dialog. Yes saves first, No goes
            // straight to the dialog, Cancel does nothing, and no prompt appears without changes
            // or without a path. The overload that does the opening saves any open document
            // anyway.
            try
            {
                if (bSave && !string.IsNullOrEmpty(sPath))
                {
                    DialogResult saveFile =  System.Windows.Forms.MessageBox.Show("There are unsaved changes.  Would you like to save?", "Unsaved Changes", MessageBoxButtons.YesNoCancel);
                    if(saveFile.Equals(System.Windows.Forms.DialogResult.Yes))
                    {
                        SaveFile(true);
                        var openFile = new System.Windows.Forms.OpenFileDialog();
                        openFile.DefaultExt = ".pdf";
                        openFile.Filter = "PDF Files (*.pdf)|*.pdf";
                        if(openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            OpenFile(openFile.FileName, true);
                        }
                    }
                    else if (saveFile.Equals(System.Windows.Forms.DialogResult.No))
                    {
                        var openFile = new System.Windows.Forms.OpenFileDialog();
                        openFile.DefaultExt = ".pdf";
                        openFile.Filter = "PDF Files (*.pdf)|*.pdf";
                        if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            OpenFile(openFile.FileName, true);
                        }
                    }
                    else if(saveFile.Equals(System.Windows.Forms.DialogResult.Cancel)) { }
                    else
                    {
                        var openFile = new System.Windows.Forms.OpenFileDialog();
                        openFile.DefaultExt = ".pdf";
                        openFile.Filter = "PDF Files (*.pdf)|*.pdf";
                        if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            OpenFile(openFile.FileName, true);
                        }
                    }
                }
                else
                {
                    var openFile = new System.Windows.Forms.OpenFileDialog();
                    openFile.DefaultExt = ".pdf";
                    openFile.Filter = "PDF Files (*.pdf)|*.pdf";
                    if (openFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        OpenFile(openFile.FileName, true);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

        }

        // This function opens a file
        public void OpenFile(string p_sPath, bool p_bSave, bool hideNewSourceWindow = false)
        {
            // Any open document is saved before switching.
            if (PdfViewer.Document != null)
            {
                SaveFile(true);
            }
            try
            {
                // Reading is reset and stopped before the document changes; a missing file leaves
                // everything else as it was.
                ResetPagePDF();
                StopTextPDF();
                if (File.Exists(p_sPath))
                {
                    // Every file opens fitted to width with default render flags.
                    PdfViewer.SizeMode = SizeModes.FitToWidth;
                    PdfViewer.RenderFlags = RenderFlags.None;
                    PdfViewer.CloseDocument();
                    StopTextPDF();
                    PdfViewer.LoadDocument(p_sPath);
                    sPath = p_sPath;
                    ToggleToolbarButtons(true);
                    DoesPDFHaveText();
                    DoesPDFHavePages();
                    ResetFlagsAndToggleButtons();
                    SaveToggle(false);
                    // The global path is what SaveFile writes back to.
                    Globals.CurrentSourcePath = p_sPath;
                    // Selects the first section entry.
                    sectionList.SelectedIndex = 0;                  
                    PdfViewerControl t = Globals.MainWindow.currentContent as PdfViewerControl;
                    // Unless suppressed, the new source window asks for the book or journal this
                    // file is; a book comes back in its Tag, a journal adds itself.
                    Views.SourceCreation.LocalSourceCreationWindow sourceWindow = null;
                    // Unless suppressed, a modal window asks which source this file is; a
                    // SourceModel in its Tag is added to the project.
                    if (!hideNewSourceWindow)
                    {
                        sourceWindow = new Views.SourceCreation.LocalSourceCreationWindow { Owner = Globals.MainWindow };
                        sourceWindow.WindowFrame.Navigate(new Views.SourceCreation.TypeSelectionPage());
                        sourceWindow.ShowDialog();
                        if (sourceWindow.Tag is SourceModel) SourceDataCreationViewModel.AddSourceToProject((SourceModel)sourceWindow.Tag);
                    }
                    // If the window produced no source, a placeholder with empty title, author and
                    // editor, Unspecified type, this file's path and the current access time
                    // becomes the current source. When the window is suppressed, the current
                    // source is left unchanged.
                    if (!hideNewSourceWindow && sourceWindow.Tag == null && !sourceWindow.sourceCreated)
                    {
                        SourceModel source = new SourceModel();
                        source.ID = System.Guid.NewGuid();
                        source.Title = "";
                        source.Authors.Add("");
                        source.Editors.Add("");
                        source.Type = SourceType.Unspecified;
                        source.SourceLocation = Globals.CurrentSourcePath;
                        source.AccessDate = DateTime.Now;
                        Globals.CurrentSource = source;
                        // Assigned back through the Sources setter so bound views get the change
                        // notification.
                        ObservableCollection<SourceModel> temp = Sources;
                        temp.Add(source);
                        Sources = temp;
                    }
                    // Resets the pane's buttons so the select cursor is active and the close
                    // button is enabled, whatever state the last document left them in.
                    if (t != null)
                    {
                        t.DisabledViewModeButtons(new Border());
                        t.DeselectButtons(new Border());
                        t.CloseBtn.IsEnabled = true;
                        t.CloseBtn.Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryBase_Background"];
                        t.CloseBtn.Effect = new DropShadowEffect
                        {
                            Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#6F6F6F"),
                            Direction = 270,
                            ShadowDepth = 3,
                            BlurRadius = 1,
                            Opacity = 0.44
                        };
                        t.CloseBtn.Margin = new Thickness(0, 0, 5, 0);
                        t.cursorButtonToggled = true;
                        t.PdfViewer.Cursor = System.Windows.Input.Cursors.Arrow;
                        t.SelectCursorBtn.Background = (SolidColorBrush)Application.Current.Resources["ButtonSecondaryClick_Background"];
                        t.SelectCursorBtn.Effect = new DropShadowEffect
                        {
                            Color = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("Transparent"),
                            Direction = 90,
                            ShadowDepth = 3,
                            BlurRadius = 1,
                            Opacity = 0.44
                        };
                        t.SelectCursorBtn.Margin = new Thickness(0, 5, 5, 0);
                        t.HandCursorBtn.Margin = new Thickness(0, 0, 5, 0);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function closes an open file
        public void CloseFile(FormClosingEventArgs e = null)
        {
            // Saves unsaved changes and then, if a document is open, closes it. It clears the path
            // and current source, resets modes, disables the toolbar and cancels any speech.
            try
            {
                if (bSave)
                {
                    SaveFile(true);
                }

                if (PdfViewer.Document != null)
                {
                    PdfViewer.CloseDocument();
                    sPath = string.Empty;

                    Globals.CurrentSource = null;
                    Globals.CurrentSourcePath = string.Empty;
                    ResetFlagsAndToggleButtons();
                    ToggleToolbarButtons(false);

                    if (textReader != null && textReader.State == SynthesizerState.Speaking)
                    {
                        textReader.SpeakAsyncCancelAll();
                    }

                    if ((textSelect != null) && textSelect.State == System.Speech.Synthesis.SynthesizerState.Speaking)
                    {
                        textSelect.SpeakAsyncCancelAll();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Launches the last file opened by the user
        public void LoadLastFile()
        {
            try
            {

            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Close the application
        public void QuitPdf()
        {
            // CloseFile runs first, so unsaved changes are written before the application exits.
            CloseFile();
            System.Windows.Forms.Application.Exit();
        }

        // Gets the current PDF page index
        public int GetCurrentPageIndex()
        {
            // Returns a 1-based page number, or -1 on error.
            try
            {
                return PdfViewer.CurrentIndex + 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // Sets the current PDF page index
        public void SetCurrentPageIndex(int x)
        {
            // Takes a 0-based index, unlike GetCurrentPageIndex, which returns a 1-based number.
            try
            {
                PdfViewer.CurrentIndex = x;
            }
            catch (Exception)
            {
                // ignored
            }
        }
		
        // Set the reader volume
        public void SetReaderVolume(int x)
        {
            // Clamps to 1..100 and applies the value to both synthesizers. Example: 95 + 10 from
            // the keyboard becomes 100, and with no reader the -1 from GetReaderVolume minus 10
            // becomes 1.
            try
            {
                if (x < 1)
                {
                    x = 1;
                }
                else if (x > 100)
                {
                    x = 100;
                }

                if (textReader != null)
                {
                    textReader.Volume = x;
                }

                if (textSelect != null)
                {
                    textSelect.Volume = x;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // Get the reader volume
        public int GetReaderVolume()
        {
            // Returns -1 when there is no reader.
            try
            {
                if (textReader != null)
                {
                    return textReader.Volume;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // Get the reader speed
        public int GetReaderRate()
        {
            // Returns -1 when there is no reader.
            try
            {
                if (textReader != null)
                {
                    return textReader.Rate;
                }
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        // Set the reader speed
        public void SetReaderRate(int x)
        {
            // Clamps the rate to -10..10, and textSelect copies the reader's rate. Example: 10 + 1
            // from the keyboard stays 10.
            try
            {
                if (textReader != null)
                {
                    textReader.Rate = (x < -10) ? -10 : ((x > 10) ? 10 : x);
                }

                if (textSelect != null)
                {
                    textSelect.Rate = textReader.Rate;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function returns the current PDF zoom level
        public float GetCurrentZoom()
        {
            // Returns zoom as a percentage, so a factor of 1.25 gives 125. With no viewer, no
            // document or no pages it returns -1, which CalculateCurrentZoom treats as no zoom.
            try
            {
                if (PdfViewer == null || PdfViewer.Document == null || PdfViewer.Document.Pages.Count == 0)
                { return -1.0f; }
                else
                {
                    return (PdfViewer.Zoom)*100;
                }
            }
            catch (Exception)
            {
                return -1.0f;
            }
        }

        // Disables the char highlighting timer
        public void DisableHighlightTimer()
        {
            try
            {
                // Only acts on a running timer; it removes the highlight from the single character
                // at iHighlightChar.
                if (timerHighlightChar != null && timerHighlightChar.Enabled)
                {
                    timerHighlightChar.Stop();
                    PdfViewer.RemoveHighlightFromText(PdfViewer.CurrentIndex, iHighlightChar, 1);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // This function resets the bool states
        public void ResetFlagsAndToggleButtons()
        {
            // Turns off both highlight and typewriter modes.
            bHighlight = false;
            bTypewriter = false;
        }

        // Toggle speech on and off
        public void ToggleSpeech()
        {
            // Speaking stops, ready starts, and any other state is ignored.
            if (textReader != null)
            {
                // Speak the PDF
                if (textReader.State == SynthesizerState.Speaking)
                {
                    StopTextPDF();
                }
                else if (textReader.State == SynthesizerState.Ready)
                {
                    PlayTextPDF();
                }
            }
        }

        // Toggle toolbar buttons on and off
        public void ToggleToolbarButtons(bool toggle)
        {
            // When disabling, also asks the current pane to disable its own buttons, then sets the
            // listed toolbar controls on the static MainWindow.
            if(!toggle)
            {
                PdfViewerControl t = Globals.MainWindow.currentContent as PdfViewerControl;
                if (t != null)
                {
                    t.DisableButtons();
                }
            }

            MainWindow.SelectCursorBtn.IsEnabled = toggle;
            MainWindow.HandCursorBtn.IsEnabled = toggle;
            MainWindow.AnnotationBtn.IsEnabled = toggle;
            MainWindow.sectionComboBox.IsEnabled = toggle;
            MainWindow.HighlightBtn.IsEnabled = toggle;
            MainWindow.ZoomInBtn.IsEnabled = toggle;
            MainWindow.ZoomOutBtn.IsEnabled = toggle;
            MainWindow.FitToHeightBtn.IsEnabled = toggle;
            MainWindow.FitToWidthBtn.IsEnabled = toggle;
            MainWindow.CloseBtn.IsEnabled = toggle;
        }

        // Determines if the PDF has any pages
        public void DoesPDFHavePages()
        {
            int pageCount = 0;
            if (PdfViewer.Document != null && !string.IsNullOrEmpty(sPath))
            {
                pageCount = PdfViewer.Document.Pages.Count;
            }
        }

        // Determines if the PDF has any text
        public void DoesPDFHaveText()
        {
            // Checks only the current page: 0 or -1 characters marks the document as not
            // accessible, and anything else marks it accessible.
            int TextCount = 0;
            if (PdfViewer.Document != null && !string.IsNullOrEmpty(sPath))
            {
                TextCount = PdfViewer.CurrentPage.Text.CountChars;
                if ((TextCount == 0) || (TextCount == -1))
                {
                    bAccessiblePDF = false;
                }
                else
                {
                    bAccessiblePDF = true;
                }
            }
        }
		
        /// <summary>
        /// Converts a document to PDF through Word automation and returns the new file's path. It
        /// opens the file, exports it to the source save folder under an escaped unique name,
        /// closes it and quits Word. A wait cursor is shown while it runs.
        /// </summary>
        public string ConvertToPDF(string filePath)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            Microsoft.Office.Interop.Word._Application word_app = new Microsoft.Office.Interop.Word.Application();
            Microsoft.Office.Interop.Word.Documents docs = word_app.Documents;
            object path = filePath;
            object missing = Type.Missing;
            _Document word_doc = docs.Open(ref path, ref missing, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

            // The output name comes from escapetitle, so every conversion produces a new file
            // name.
            string path2 = Globals.SourceSavePath + escapetitle(Path.GetFileNameWithoutExtension(filePath)) + ".pdf";
            word_doc.ExportAsFixedFormat(path2, WdExportFormat.wdExportFormatPDF, false, WdExportOptimizeFor.wdExportOptimizeForPrint,
                WdExportRange.wdExportAllDocument, 1, 1, WdExportItem.wdExportDocumentContent, false, true, WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false, ref missing);
            
            ((_Document)word_doc).Close();
            ((_Application)word_app).Quit();

            System.Windows.Input.Mouse.OverrideCursor = null;
            return path2;
        }
        /// <summary>
        /// Makes a file name from a title. It trims the title, cuts it to 49 characters when the
        /// untrimmed input is 50 or more, appends " - " and a new GUID, and strips the listed
        /// characters. Example: "My.Notes: v2" becomes "MyNotes v2 - " followed by the GUID, since
        /// the dot and the colon are removed.
        /// </summary>
        private string escapetitle(string input)
        {
            string titletrim = input.Trim();
            // Length is measured on the untrimmed input, but the cut is trimmed again.
            if (input.Length >= 50)
            {
                titletrim = input.Substring(0, 49).Trim();
            }
            string oldfilename = titletrim + " - " + Guid.NewGuid().ToString();
            //replace invalid character
            string[] invalidCharactor = { "*", ".", "\"", "/", "\\", "[", "]", ":", ";", "|", ",", "<", ">", "?" };
            foreach (string i in invalidCharactor)
            {
                oldfilename = oldfilename.Replace(i, "");
            }

            return oldfilename.Trim();
        }

    #endregion
}
}
