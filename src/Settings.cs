/*
 * Keeps the program's user settings, persists them as XML in the user's application-data folder,
 * and builds the list of recently opened projects. SaveSettings copies any existing file to a
 * "_backup" file before rewriting it and deletes that copy only after a successful write. ReadXML
 * falls back to that backup when the main file will not deserialize, and LoadSettings copies
 * whatever ReadXML returns into the current instance. getRecentProjects reads each stored project
 * path and caches the results, newest first, in Globals.recentProjects.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Patagames.Pdf;
using System.Collections.Generic;
using System.Xml;
using WritingHelper.Models;
using System.Collections.ObjectModel;

namespace WritingHelper {

    [Serializable]
    public class Settings {

        /// <summary>
        /// This is a public field, so XmlSerializer writes it into the file as well, but
        /// LoadSettings never copies it back from the loaded object.
        /// </summary>
        public string settingsFileLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\settings.xml";

        /// <summary>
        /// These defaults are what a fresh install gets, and they also stand for any element
        /// missing from an older settings file, because XmlSerializer runs this constructor before
        /// it fills in the elements it finds.
        /// </summary>
        public Settings () {
            LicenceKey = "";
            ConnectToOcrServer = true;
            UseLocalOcr = true;
            OpenWord = true;
            PromptWebVersion = true;
            MoveHighlightsIntoSubsections = false;
            UseUncitedSources = true;
            UsersName = "";
            MindMapFormat = "TalsatecIdeas PC";
            PresetTheme = "Light Mode";
            InspirationPath = @"C:\Program Files (x86)\Inspiration 10 IE\Insp10IE.exe";
            MindViewPath = @"C:\Program Files\MatchWare\MindView 8.0\MindView.exe";
            ConnectionCheckAddress = "8.8.8.8";
            AnalyticsAddress = "https://ssl.google-analytics.com/collect";
            recentProjectLocations = new List<string>();
            ApplicationTheme = new AppThemes();
            OA_AnalyticsId = "";
            OA_SessionDurationMinutes = new List<int>();
            OA_MindMapButtonClicks = 0;
            OA_PublishButtonClicks = 0;
        }

        public string LicenceKey { get; set; }

        public bool ConnectToOcrServer { get; set; }

        public bool UseLocalOcr { get; set; }

        public bool OpenWord { get; set; }

        public bool PromptWebVersion { get; set; }

        public bool MoveHighlightsIntoSubsections { get; set; }

        public bool UseUncitedSources { get; set; }

        public string UsersName { get; set; }

        public string MindMapFormat { get; set; }

        public string PresetTheme { get; set; }

        public string InspirationPath { get; set; }

        public string MindViewPath { get; set; }

        /// <summary>
        /// The host that ProjectDataModel.HasInternetConnection pings to tell whether the program
        /// is online.
        /// </summary>
        public string ConnectionCheckAddress { get; set; }

        /// <summary>
        /// The address Analytics posts its hits to.
        /// </summary>
        public string AnalyticsAddress { get; set; }

        public AppThemes ApplicationTheme { get; set; }

        public List<string> recentProjectLocations { get; set; }

        public string OA_AnalyticsId { get; set; }

        public List<int> OA_SessionDurationMinutes { get; set; }

        public int OA_MindMapButtonClicks { get; set; }

        public int OA_PublishButtonClicks { get; set; }

        /// <summary>
        /// Only changes the in-memory list; nothing reaches disk until SaveSettings runs. The check
        /// is an exact, case-sensitive string comparison, so the same file written with different
        /// casing or separators is stored twice. Returns false when the path is already present and
        /// true when it was appended.
        /// </summary>
        public bool addToProjectLocations(string newLocation) {
            foreach(string location in recentProjectLocations) {
                if (location == newLocation) {
                    return false;
                } 
            }

            recentProjectLocations.Add(newLocation);

            return true;
        }

        /// <summary>
        /// After the first call that finds any project, the cached collection is returned as is, so
        /// paths added later do not appear until Globals.recentProjects is cleared. Returns null,
        /// not an empty collection, when no listed project could be read.
        /// </summary>
        public ObservableCollection<RecentProject> getRecentProjects() {
            if (Globals.recentProjects.Count > 0) {
                return Globals.recentProjects;
            }

            foreach (string location in recentProjectLocations) {
                // Paths whose files no longer exist are skipped silently but stay in
                // recentProjectLocations.
                if (File.Exists(location)) {
                    try {
                        RecentProject recentProject = new RecentProject();
                        recentProject.Path = location;
                        XmlDocument doc = new XmlDocument();
                        using (FileStream FS = new FileStream(location, FileMode.Open, FileAccess.Read)) {
                            doc.Load(FS);
                        }

                        // get project Id
                        XmlNodeList data = doc.GetElementsByTagName("UserSpecifiedGuid");
                        // A file without this element is taken as unreadable and left out of the
                        // list entirely.
                        if (data.Count == 0) {
                            Console.WriteLine("Unable to read file at location: " + location);
                            continue;
                        }
                        // An element whose text is just its own tag name is a placeholder, so the
                        // project gets the all-zero Guid string as its id instead.
                        if (data[0].InnerText != "UserSpecifiedGuid") {
                            recentProject.ProjectId = data[0].InnerText;
                        } else {
                            recentProject.ProjectId = Guid.Empty.ToString();
                        }

                                                // get project title
                        data = doc.GetElementsByTagName("ProjectTitle");
                        // The title element is required as well; without it the project is
                        // skipped.
                        if (data.Count == 0) {
                            Console.WriteLine("Unable to read file at location: " + location);
                            continue;
                        }
                        if (data[0].InnerText != "") {
                            recentProject.ProjectTitle = data[0].InnerText;
                        } else {
                            recentProject.ProjectTitle = "un-named project";
                        }

                        // get written word count
                        data = doc.GetElementsByTagName("WrittenWordCount");
                        // The word count is optional: a missing element shows "?" and an empty one
                        // shows "0", so the project is still listed.
                        if (data.Count == 0) {
                            recentProject.WrittenWordCount = "?";
                        }else if(data[0].InnerText != "") {
                            recentProject.WrittenWordCount = data[0].InnerText;
                        } else {
                            recentProject.WrittenWordCount = "0";
                        }
                        

                        // get dates
                        recentProject.CreatedDateTime = File.GetCreationTime(location);
                        recentProject.ModifiedDateTime = File.GetLastWriteTime(location);
                        recentProject.CreatedDate = File.GetCreationTime(location).ToString("dd/MM/yyyy");
                        recentProject.ModifiedDate = File.GetLastWriteTime(location).ToString("dd/MM/yyyy");
                        // Produces the long time pattern of the current culture, then " - ", then
                        // the day/month/year date.
                        recentProject.CreatedDateTime_string = File.GetCreationTime(location).ToString("T") + " - " + File.GetCreationTime(location).ToString("dd/MM/yyyy");
                        recentProject.ModifiedDateTime_string = File.GetLastWriteTime(location).ToString("T") + " - " + File.GetLastWriteTime(location).ToString("dd/MM/yyyy");

                        Globals.recentProjects.Add(recentProject);
                    }
                    catch{
                        Console.WriteLine("Unable to read file at location: " + location);
                        continue;
                    }
                }
            }

            if(Globals.recentProjects.Count > 0) {
                // Replaces the global collection with a new, sorted instance rather than
                // reordering the existing one.
                Globals.recentProjects = sortRecentProjects(Globals.recentProjects);
                return Globals.recentProjects;
            }

            return null;
        }

        /// <summary>
        /// An insertion sort into descending ModifiedDateTime order, newest first. Each project
        /// goes in front of the first entry that is strictly older, so equal times keep their input
        /// order. For modified times 3, 5, 4: [3], then 5 goes before 3 giving [5, 3], then 4
        /// passes 5 and goes before 3 giving [5, 4, 3].
        /// </summary>
        private ObservableCollection<RecentProject> sortRecentProjects(ObservableCollection<RecentProject> projects) {
            ObservableCollection<RecentProject> sortedProjects = new ObservableCollection<RecentProject>();
            List<RecentProject> sorting = new List<RecentProject>();

            foreach (RecentProject currentRecentProject in projects) {
                bool didInsert = false;
                for (int i = 0; i < sorting.Count; i++) {
                    if (sorting[i].ModifiedDateTime < currentRecentProject.ModifiedDateTime) {
                        sorting.Insert(i, currentRecentProject);
                        didInsert = true;
                        break;
                    }
                }
                if (!didInsert) {
                    sorting.Add(currentRecentProject);
                }
            }

            foreach (RecentProject currentRecentProject in sorting) {
                sortedProjects.Add(currentRecentProject);
            }

            return sortedProjects;
        }

        /// <summary>
        /// Both lists are copied item by item, so changes to the copy's lists do not affect this
        /// object. ApplicationTheme is assigned by reference, so both objects share one AppThemes
        /// instance.
        /// </summary>
        public Settings clone() {
            Settings newSettings = new Settings();
            newSettings.LicenceKey = LicenceKey;
            newSettings.ConnectToOcrServer = ConnectToOcrServer;
            newSettings.UseLocalOcr = UseLocalOcr;
            newSettings.MindMapFormat = MindMapFormat;
            newSettings.PresetTheme = PresetTheme;
            newSettings.OpenWord = OpenWord;
            newSettings.PromptWebVersion = PromptWebVersion;
            newSettings.MoveHighlightsIntoSubsections = MoveHighlightsIntoSubsections;
            newSettings.UseUncitedSources = UseUncitedSources;
            newSettings.UsersName = UsersName;
            newSettings.InspirationPath = InspirationPath;
            newSettings.MindViewPath = MindViewPath;
            newSettings.ConnectionCheckAddress = ConnectionCheckAddress;
            newSettings.AnalyticsAddress = AnalyticsAddress;
            newSettings.OA_AnalyticsId = OA_AnalyticsId;
            newSettings.OA_MindMapButtonClicks = OA_MindMapButtonClicks;
            newSettings.OA_PublishButtonClicks = OA_PublishButtonClicks;
            foreach (string location in recentProjectLocations) {
                newSettings.recentProjectLocations.Add(location);
            }
            foreach (int time in OA_SessionDurationMinutes) {
                newSettings.OA_SessionDurationMinutes.Add(time);
            }
            newSettings.ApplicationTheme = ApplicationTheme;

            return newSettings;
        }

        /////////////////////////////////////////////////////////
        ///                   Save Settings                   ///
        /////////////////////////////////////////////////////////
        public bool SaveSettings () {

            // Any exception, from creating the folder through to deleting the backup, is logged
            // and reported as false rather than thrown.
            try {
                // make directory if it doesnt exist
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper")) {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper");
                }

                // Create XmlSerializer
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                string backupSettingsLocation = "";

                // make backup if new setting file already exists
                if (File.Exists(settingsFileLocation)) {
                    // Path.ChangeExtension with null strips the extension, so "...\settings.xml"
                    // becomes "...\settings_backup.xml". ReadXML builds the same name, and the two
                    // must agree for recovery to work.
                    backupSettingsLocation = Path.ChangeExtension(settingsFileLocation, null) + "_backup" + Path.GetExtension(settingsFileLocation);
                    File.Copy(settingsFileLocation, backupSettingsLocation, true);
                }

                // write settings
                FileStream stream = File.Create(settingsFileLocation);
                serializer.Serialize(stream, this);
                stream.Close();

                // delete backup
                if(backupSettingsLocation != "") File.Delete(backupSettingsLocation);


                Console.WriteLine("Settings Saved.");
                return true;
            }
            catch (Exception e) {
                Console.WriteLine("Failed to save settings.\n\n" + e.GetType().ToString() + "\n" + e.Message);
                return false;
            }
        }

        /////////////////////////////////////////////////////////
        ///                   Load Settings                   ///
        /////////////////////////////////////////////////////////
        public bool LoadSettings() {
            try {
                // ReadXML already handles a missing file and a corrupt main file, so a null result
                // here means neither the file nor its backup could be loaded.
                Settings result = ReadXML(settingsFileLocation);
                if (result != null) {
                    LicenceKey = result.LicenceKey;
                    ConnectToOcrServer = result.ConnectToOcrServer;
                    UseLocalOcr = result.UseLocalOcr;
                    MindMapFormat = result.MindMapFormat;
                    PresetTheme = result.PresetTheme;
                    OpenWord = result.OpenWord;
                    PromptWebVersion = result.PromptWebVersion;
                    MoveHighlightsIntoSubsections = result.MoveHighlightsIntoSubsections;
                    UseUncitedSources = result.UseUncitedSources;
                    InspirationPath = result.InspirationPath;
                    MindViewPath = result.MindViewPath;
                    ConnectionCheckAddress = result.ConnectionCheckAddress;
                    AnalyticsAddress = result.AnalyticsAddress;
                    // The lists are taken over by reference from the freshly deserialized object,
                    // which is not used anywhere else afterwards.
                    recentProjectLocations = result.recentProjectLocations;
                    UsersName = result.UsersName;
                    ApplicationTheme = result.ApplicationTheme;
                    OA_AnalyticsId = result.OA_AnalyticsId;
                    OA_SessionDurationMinutes = result.OA_SessionDurationMinutes;
                    OA_MindMapButtonClicks = result.OA_MindMapButtonClicks;
                    OA_PublishButtonClicks = result.OA_PublishButtonClicks;

                    return true;
                }
                // On false, the instance keeps its constructor defaults or whatever values it held
                // before the call.
                return false;
            } 
            catch (Exception e) {
                Console.WriteLine("Failed to load settings.\n\n" + e.GetType().ToString() + "\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or when neither it nor a backup deserializes. The
        /// caller gets a new object and nothing is applied to existing settings here.
        /// </summary>
        public static Settings ReadXML(string filePath) {
            // check file exists
            if (!File.Exists(filePath)) {
                Console.WriteLine("Failed to load settings file. File could not be found: " + filePath);
                return null;
            }

            Settings settings = new Settings();
            StreamReader reader = new StreamReader(filePath);

            try {
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                // The reader is opened before the try block, so an exception while opening the
                // file is not caught here and goes to the caller.
                settings = (Settings)serializer.Deserialize(reader);
                reader.Close();
                Console.WriteLine("Settings Loaded.");
            }
            catch {
                Console.WriteLine("Failed to Load Settings.");
                reader.Close();

                // try to read in backup
                Console.WriteLine("Attempting to load backup settings.");
                // Uses the same naming rule as SaveSettings. The recursive call applies this rule
                // again to the backup's own name, so recovery stops at the first backup that is
                // missing or loads.
                string backupSettingsLocation = Path.ChangeExtension(filePath, null) + "_backup" + Path.GetExtension(filePath);
                if (File.Exists(backupSettingsLocation)) {
                    Settings backupSettingsLoaded = ReadXML(backupSettingsLocation);
                    if (backupSettingsLoaded != null) {
                        // The backup is removed once it has been read successfully. The corrupt
                        // main file is not rewritten here; it is replaced only by the next
                        // SaveSettings.
                        File.Delete(backupSettingsLocation);
                        return backupSettingsLoaded;
                    }
                    return null;
                }

                Console.WriteLine("No settings backup found.");
                return null;
            }
            return settings;
        }
    }

    /// <summary>
    /// One entry in the recent-projects list that getRecentProjects fills in from a project file
    /// and that file's timestamps.
    /// </summary>
    public class RecentProject {

        /// <summary>
        /// The two *_string properties and both DateTime properties are not set here, so they stay
        /// null or DateTime.MinValue until getRecentProjects assigns them.
        /// </summary>
        public RecentProject() {
            ProjectId = "";
            ProjectTitle = "";
            CreatedDate = "";
            ModifiedDate = "";
            Path = "";
            WrittenWordCount = "";
        }

        public string ProjectId { get; set; }

        public string ProjectTitle { get; set; }

        public string CreatedDate { get; set; }

        public string ModifiedDate { get; set; }

        public string CreatedDateTime_string { get; set; }

        public string ModifiedDateTime_string { get; set; }

        /// <summary>
        /// Kept as text because getRecentProjects may store "?" when the count is unknown.
        /// </summary>
        public string WrittenWordCount { get; set; }

        public string Path { get; set; }

        public DateTime CreatedDateTime { get; set; }

        /// <summary>
        /// The only field used for ordering: sortRecentProjects puts the most recently modified
        /// project first.
        /// </summary>
        public DateTime ModifiedDateTime { get; set; }

    }
}
