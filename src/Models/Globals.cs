/*
 * Holds the application's shared state as static properties, so models, view models and the main
 * window read and write the same loaded project, current source, settings, recent-project list and
 * view-model instances without passing them around. Services such as speech, OCR and the verb
 * dictionary are created once, when the class is first used. The project path and project data
 * have no default and stay null until something assigns them, so the section lookups in the models
 * depend on a project being loaded first.
 */
using System.Collections.ObjectModel;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using WPD = Patagames.Pdf.Net;


namespace WritingHelper.Models
{
    public class Globals
    {
        public static bool initialLoadCompleted { get; set; } = false;
        public static bool loadingProjectFromNewInstance { get; set; } = false;
        public static string FileExtension { get; } = ".cwp";
        public static string ArchiveFileExtension { get; } = ".cwh";
        public static int ProjectInfoIndex { get; } = 2;
        public static string DefaultFileName { get; } = "Writing Helper project";
        public static TextToSpeech TextToSpeech { get; } = new TextToSpeech("");
        public static OCR OCR { get; } = new OCR();
        public static Settings Settings { get; set; } = new Settings();
        public static VerbDictionary VerbDictionary { get; set; } = new VerbDictionary();
        public static WPD.PdfSearch pdfSearch { get; set; } = null;
        public static string[] ApplicationArgs { get; set; }
        public static MainWindow MainWindow { get; set; }
        public static ProjectDataModel ProjectData { get; set; }
        public static ObservableCollection<RecentProject> recentProjects { get; set; } = new ObservableCollection<RecentProject>();
        public static string ProjectPath { get; set; }
        public static SourceModel CurrentSource { get; set; }
        public static string CurrentSourcePath { get; set; }
        public static string SourceSavePath { get; set; }
        public static string WordVersion { get; set; } = "";
        /// <summary>
        /// Backing field for InternetConnectionAvailable; it starts as null, which stays distinct
        /// from false until a value is assigned.
        /// </summary>
        private static bool? cp = null;
        public static bool? InternetConnectionAvailable { get => cp; set => cp = value; }
        public static ProjectInfoViewModel ProjectInfoVM { get; set; }
        public static SourceBrowserViewModel SourceBrowserVM { get; set; }
        public static PdfViewerViewModel PdfViewerVM { get; set; }
        public static QuestionReviewViewModel QuestionReviewVM { get; set; }
    }
}
