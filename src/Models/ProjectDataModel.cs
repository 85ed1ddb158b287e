/*
 * Holds one writing project's metadata and its tree of sections, list of sources and keywords, and
 * raises change notifications through the ObservableObject Set helper on every property. Beyond
 * the data, it chooses a colour for a new top-level section from a fixed palette. It packs the
 * project file and its stored source files into a zip archive through a temporary staging folder.
 * It also tracks internet availability in a flag shared through Globals. When that flag says
 * offline, a 30-second timer keeps running a background ping until one succeeds, and then the
 * timer stops itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;
using GalaSoft.MvvmLight;
using System.Windows.Media;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.IO.Packaging;
using System.Linq;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using System.Net.NetworkInformation;
using System.IO.Compression;

namespace WritingHelper.Models
{
    [Serializable()]
    public class ProjectDataModel : ObservableObject
    {
        /// <summary>
        /// Keys the per-project folder of source files that createArchiveFile copies into the
        /// archive.
        /// </summary>
        Guid userSpecifiedGuid;
        public Guid UserSpecifiedGuid { get { return userSpecifiedGuid; } set { Set(() => UserSpecifiedGuid, ref userSpecifiedGuid, value); } }
        /// <summary>
        /// Creates the three collections up front, so getNewColour and the section and snippet
        /// searches can enumerate them on a fresh project without null checks. DateStarted takes
        /// the local time of construction.
        /// </summary>
        public ProjectDataModel()
        {
            this.DateStarted = System.DateTime.Now;
            this.sections = new ObservableCollection<Models.SectionModel>();
            this.sources = new ObservableCollection<Models.SourceModel>();
            this.keywords = new ObservableCollection<string>();
        }
        // these items are in order they apear in the metainformation window
        #region //Constructors and Metainformation variables
        // the heading for the metainformation window
        string projectTitle;
        public string ProjectTitle { get { return projectTitle; } set { Set(() => ProjectTitle, ref projectTitle, value); } }
        // the subtitle for the metainformation window. Used to name projects (sort of)
        string projectShortTitle;
        public string ProjectShortTitle { get { return projectShortTitle; } set { Set(() => ProjectShortTitle, ref projectShortTitle, value); } }

        /// <summary>
        /// createArchiveFile does not read this property, because it takes its own path argument of
        /// the same name, which shadows it.
        /// </summary>
        string archivePath;
        public string ArchivePath { get { return archivePath; } set { Set(() => ArchivePath, ref archivePath, value); } }

        // the number of words the person has set as their goal for their essay
        int wordCount;
        public int WordCount { get { return wordCount; } set { Set(() => WordCount, ref wordCount, value); } }
        // the number of words they've increased, calculated from when they started working on their essay
        int writtenWordCount;
        public int WrittenWordCount { get { return writtenWordCount; } set { Set(() => WrittenWordCount, ref writtenWordCount, value); } }
        // the name of the author, printed in the title page and the footer
        string authorName;
        public string AuthorName { get { return authorName; } set { Set(() => AuthorName, ref authorName, value); } }
        // the date the essay was started
        DateTime dateStarted;
        public DateTime DateStarted { get { return dateStarted; } set { Set(() => DateStarted, ref dateStarted, value); } }
        // the date the essay is due
        DateTime dateDue;
        public DateTime DateDue { get { return dateDue; } set { Set(() => DateDue, ref dateDue, value); } }
        // the referencing style selected (in-text referencing)
        string referenceStyle;
        public string ReferenceStyle { get { return referenceStyle; } set { Set(() => ReferenceStyle, ref referenceStyle, value); } }
        // every section in the main body of the project
        ObservableCollection<SectionModel> sections;
        public ObservableCollection<SectionModel> Sections { get { return sections; } set { Set(() => Sections, ref sections, value); } }
        // all the journals and magazines and online articles used
        ObservableCollection<SourceModel> sources;
        public ObservableCollection<SourceModel> Sources { get { return sources; } set { Set(() => Sources, ref sources, value); } }
       ObservableCollection<string> keywords;
        public ObservableCollection<string> Keywords { get { return keywords; } set { Set(() => Keywords, ref keywords, value); } }

        bool isTemplate;
        public bool IsTemplate { get { return isTemplate; } set { Set(() => IsTemplate, ref isTemplate, value); } }

        #endregion


        #region //required setters, getters, and manipulators
        // used to paint the colours
        public Color getNewColour()
        {
            // Gathers the colour strings of top-level sections only; nested sections are not
            // consulted.
            List<String> existingColours = new List<String>();
            foreach (SectionModel s in Sections)
            {
                existingColours.Add(s.Colour);
            }
            // A fixed palette of 14 colours in #AARRGGBB form, which is the form WPF
            // Color.ToString produces, so colours stored with ToString compare equal to these
            // entries. The first entry not already in use wins. For example, if two sections
            // already hold the first two entries, the third is returned.
            string[] colourList = new string[] { "#FF7D94FA", "#FF3FFA61", "#FF7BB45A", "#FFEFC8FA", "#FFE67373", "#FFFCDEDE", "#FFC796C8",
                "#FF80FFB4", "#FFFAC27D", "#FF6EBFDC", "#FFE6F078", "#FFBF8FAA", "#FFFFFF99", "#FFABABAB" };
            foreach (string colour in colourList)
            {
                if (!existingColours.Contains(colour))
                {
                    return (Color)(ColorConverter.ConvertFromString(colour));
                }
            }
            //if it gets to here, the all the colours have been used once. not itterated again.
            Random random = new Random();
            Color candi = Color.FromArgb(255,(byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            while (existingColours.Contains(candi.ToString()))
            {
                candi = Color.FromArgb(255, (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            }
            return candi;
        }

        /// <summary>
        /// Zips the current project into ArchivePath and returns true on success. It returns false
        /// for a null or empty path, or when any step throws, after showing the exception message.
        /// The archive holds the project file from Globals.ProjectPath at its root and a Sources
        /// folder with the top-level files of this project's source folder.
        /// </summary>
        public bool createArchiveFile(string ArchivePath)
        {
            
            if (String.IsNullOrEmpty(ArchivePath))
            {
                return false;
            }
            
            // The archive's own name, without extension or surrounding spaces, becomes the name of
            // the staging folder.
            string filename = Path.GetFileNameWithoutExtension(ArchivePath).Trim();
            
            //ensure that the total length is 50 or less
            if (filename.Length >= 50) filename = filename.Substring(0, 49).Trim();

            string[] wordsToRemove = new string[] { "*", "\u002e", "\u0022", "\u002f", "\u005C", "\u005B", "\u005D", "\u003a", "\u003b", "\u007c", "\u002c", "\u003c", "\u003e", "\u003f" };
            foreach (string word in wordsToRemove) {  filename = filename.Replace(word, ""); }
            
            // The staging folder sits under the roaming application data folder; it is rebuilt on
            // every call and removed afterwards.
            string TempFolderPath = (System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Archive\" + filename);
 
            try
            {
                // Leftovers from an earlier run are wiped first. Attributes are reset beforehand
                // because Directory.Delete refuses to remove read-only files.
                if (System.IO.Directory.Exists(TempFolderPath))
                {
                    DirectoryInfo directory = new DirectoryInfo(TempFolderPath);
                    SetDirectoryFileAttributesNormal(directory);
                    System.IO.Directory.Delete(TempFolderPath, true);
                }

                System.IO.Directory.CreateDirectory(TempFolderPath);
                System.IO.Directory.CreateDirectory(TempFolderPath + @"\Sources");
                string projectLocationInTempFolder = TempFolderPath + @"\" + Path.GetFileName(Globals.ProjectPath);
                // File.Copy without overwrite cannot collide with an existing file here, because
                // the staging folder was just recreated empty.
                File.Copy(Globals.ProjectPath, projectLocationInTempFolder);

                string sourcepath = (System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + UserSpecifiedGuid.ToString() + "\\");
                // A project with no stored sources simply gets an empty Sources folder in the
                // archive.
                if (System.IO.Directory.Exists(sourcepath))
                {
                    foreach (string filePath in Directory.GetFiles(sourcepath, "*", SearchOption.TopDirectoryOnly))
                    {
                        var newPath = TempFolderPath + @"\Sources\" + Path.GetFileName(filePath);
                        File.Copy(filePath, newPath);
                    }
                    DirectoryInfo directory = new DirectoryInfo(TempFolderPath);
                    SetDirectoryFileAttributesNormal(directory);
                }

                // ZipFile.CreateFromDirectory throws if the destination exists, so an earlier
                // archive at the same path is deleted first.
                if (File.Exists(ArchivePath)) File.Delete(ArchivePath);
                ZipFile.CreateFromDirectory(TempFolderPath, ArchivePath);

                System.IO.Directory.Delete(TempFolderPath, true);
                return true;
            }
            catch (Exception e)
            {
                // On failure the message is shown to the user and the staging folder is cleared
                // before returning false.
                System.Windows.MessageBox.Show(e.Message);
                DirectoryInfo directory = new DirectoryInfo(TempFolderPath);
                SetDirectoryFileAttributesNormal(directory);
                System.IO.Directory.Delete(TempFolderPath, true);
                return false;
            }



        }

        /// <summary>
        /// Recursively resets the attributes of a folder, its subfolders and their files to Normal,
        /// clearing flags such as read-only so a recursive delete can proceed.
        /// </summary>
        void SetDirectoryFileAttributesNormal(DirectoryInfo directory)
        {
            directory.Attributes = FileAttributes.Normal;

            // Each SubDirectory inside the passed directory folder.
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
                SetDirectoryFileAttributesNormal(subDirectory);

            // Each File inside the passed directory folder.
            foreach (FileInfo file in directory.GetFiles())
                file.Attributes = FileAttributes.Normal;
        }






        /// <summary>
        /// Returns the cached state in Globals.InternetConnectionAvailable when it is known. True
        /// returns at once; false also returns at once but first makes sure background polling is
        /// running. Only when the flag is neither does it ping the configured check address
        /// synchronously, waiting up to 5000 ms, and store the result. A failed reply or any
        /// exception counts as offline and starts polling.
        /// </summary>
        public bool HasInternetConnection()
        {
            if (Globals.InternetConnectionAvailable == true) return true;
            if (Globals.InternetConnectionAvailable == false)
            {
                StartOfflineInternetCheckBackgroundWorker();
                return false;
            }
            else {
                try
                {
                    Ping myPing = new Ping();
                    String host = Globals.Settings.ConnectionCheckAddress;
                    int timeout = 5000;
                    PingReply reply = myPing.Send(host, timeout);

                    if (reply == null || reply.Status != IPStatus.Success)
                    {
                        Globals.InternetConnectionAvailable = false;
                        StartOfflineInternetCheckBackgroundWorker();
                        return false;
                    }
                    else
                    {
                        Globals.InternetConnectionAvailable = true;
                        return true;
                    }
                }
                catch (Exception)
                {
                    Globals.InternetConnectionAvailable = false;
                    StartOfflineInternetCheckBackgroundWorker();
                    return false;
                }
            }

        }
        /// <summary>
        /// Polling pair for the offline case: the timer fires every 30 s and each tick runs the
        /// worker, which pings once.
        /// </summary>
        System.ComponentModel.BackgroundWorker offlineConnectionCheck;
        System.Timers.Timer offlineConnectionTimer;
        void StartOfflineInternetCheckBackgroundWorker()
        {
            // A new timer and worker are created only when none exists or the previous timer has
            // stopped, so repeated offline calls do not stack extra polling loops.
            if (offlineConnectionTimer == null || offlineConnectionTimer.Enabled == false)
            {

                offlineConnectionCheck = new System.ComponentModel.BackgroundWorker();
                offlineConnectionCheck.DoWork += WaitForInternetConnection;
                offlineConnectionTimer = new System.Timers.Timer(30000);
                offlineConnectionTimer.Elapsed += RunOfflineConnectionCheck;
                offlineConnectionTimer.Start();

            }
        }
        /// <summary>
        /// Runs on a timer thread. The IsBusy check skips a tick while an earlier ping, which can
        /// take up to 5 s, is still in progress.
        /// </summary>
        void RunOfflineConnectionCheck(Object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!offlineConnectionCheck.IsBusy) offlineConnectionCheck.RunWorkerAsync();
        }
        /// <summary>
        /// Sends one ping to the check address. Success sets the shared flag to true and stops the
        /// timer, which ends polling. Failures and exceptions leave the timer running for the next
        /// 30 s tick.
        /// </summary>
        void WaitForInternetConnection(Object sender, DoWorkEventArgs e)
        {
            try
            {
                Ping myPing = new Ping();
                String host = Globals.Settings.ConnectionCheckAddress;
                int timeout = 5000;
                PingReply reply = myPing.Send(host, timeout);
                if (reply == null || reply.Status != IPStatus.Success)
                {
                    Globals.InternetConnectionAvailable = false;
                }
                else
                {
                    Globals.InternetConnectionAvailable = true;
                    offlineConnectionTimer.Stop();
                }
            }
            catch { }
        }
        #endregion


    }
}
