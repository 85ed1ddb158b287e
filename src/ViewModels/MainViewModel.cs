/*
 * Manages the whole life of a project: creating, opening, saving, exporting, deleting and closing.
 * It does this through static methods that act on shared state in Globals. Each project is an XML
 * project file in the user's application data folder, with its sources in a folder named after the
 * project GUID. Save and Export mirror it into an archive, which LoadFromArchive unpacks as a zip
 * back into local storage. Three static flags stop operations from overlapping: Open and Save
 * refuse while either is running, Export and Save share isSavingFile, and Close only shuts down
 * when no flag is set. Once the window has rendered, FinishedRender loads settings and starts a
 * one-minute timer that calls Save whenever a project path is set.
 */
using System.Windows;
using System.Diagnostics;
using System;
using WritingHelper.Models;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using System.Linq;
using System.Windows.Controls;
using FontAwesome.WPF;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Patagames.Pdf.Net.Controls.Wpf;
using System.Windows.Ink;
using System.Security.Policy;
using System.Diagnostics.Eventing.Reader;
using System.Configuration.Internal;
using static WritingHelper.Models.Globals;
using System.ServiceModel;
using WritingHelper.Views;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.IO;
using System.IO.Compression;

namespace WritingHelper.ViewModels
{
    /// <summary>
    /// The instance members handle only start-up and the autosave timer. Every project operation is
    /// static and works purely on Globals, so it can be called without this instance.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in FinishedRender; each tick saves the open project, every 60 seconds.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// New adds this many days to today to get a new project's default due date, so 14 gives a
        /// due date two weeks out.
        /// </summary>
        public static double DaysUntilDue = 14;
        /// <summary>
        /// These are re-entrance flags. isCreatingNewFile is checked only by New and Close.
        /// isOpeningFile blocks Save, Open and DeleteProject. isSavingFile is set by Save, Export
        /// and DeleteProject and blocks each of them plus Open. Every exit of a guarded method must
        /// clear the flag it set; otherwise later calls return false without doing anything and
        /// Close refuses to shut down.
        /// </summary>
        public static bool isCreatingNewFile = false;
        public static bool isOpeningFile = false;
        public static bool isSavingFile = false;

        /// <summary>
        /// ProjectPath is restored from the stored setting here, but FinishedRender clears it once
        /// the window is shown. After rendering, no project is open and autosave stays idle until
        /// New or Open sets a path.
        /// </summary>
        public MainViewModel()
        {
            //cleans the project data model - as projects are not created when the app is opened, a temp project is created
            Globals.ProjectData = new ProjectDataModel();
            Globals.ProjectPath = Properties.Settings.Default.ProjectPath;
        }
        /// <summary>
        /// Creates a new iteration of a file
        /// </summary>
        public static bool New()
        {
            // The whole body is skipped while another creation is under way, and the method
            // returns false.
            if (isCreatingNewFile == false)
            {
                isCreatingNewFile = true;

                if (string.IsNullOrEmpty(Globals.ProjectPath) == false) //save any existing file
                {
                    // Saves the project currently open, if any, before its globals are overwritten
                    // below; Save's own guards still apply.
                    Save();
                }

                //creates a new file
                bool? result = true;

                if (result == true)
                {
                    //get save location
                    string ApplicationDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Projects";

                    //make sure the folder exists
                    if (System.IO.Directory.Exists(ApplicationDataLocation) == false)
                    {
                        System.IO.Directory.CreateDirectory(ApplicationDataLocation);
                    }

                    //create project
                    string name = ApplicationDataLocation + @"\" + Globals.DefaultFileName + " " + DateTime.Now.ToString("dd'-'MM'-'yyyy'-'HH''mm") + Globals.FileExtension;
                    // folder is the projects directory taken back out of the built name, so the
                    // check below can confirm it exists before the file is created.
                    string folder = Path.GetDirectoryName(name);

                    // The name is the default file name plus a day-month-year-hourminute stamp
                    // plus the project extension; the '' in the format is an empty literal, so
                    // hour and minute run together. If that name is taken, c appends [1], [2] and
                    // so on until one is free, so a second project made in the same minute gets
                    // [1].
                    int c = 1;
                    while (File.Exists(name)) // prevents two projects with same name
                    {
                        name = ApplicationDataLocation + @"\" + Globals.DefaultFileName + " " + DateTime.Now.ToString("dd'-'MM'-'yyyy'-'HH''mm") + @" [" + c + @"]" + Globals.FileExtension;
                        c++;
                    }

                    //if both path and directory exists (directory may not appear as files get deleted not directories)
                    if ((File.Exists(name) == false) && (Directory.Exists(folder) == true))
                    {
                        // The new path becomes the open project. File.Create makes an empty file,
                        // and Dispose releases its handle at once so later writes to the path are
                        // not blocked.
                        Globals.ProjectPath = name;

                        File.Create(Globals.ProjectPath).Dispose();
                    }
                    Globals.MainWindow.collapseAll(true);
                }
                else
                {
                    isCreatingNewFile = false;
                    return false;
                }

                //clean models (ProjectData has been cleaned in Main)
                Globals.ProjectInfoVM.ProjectTitle = "";
                // Project info is reset to a blank project; the author comes from settings and the
                // due date is today plus DaysUntilDue.
                Globals.ProjectInfoVM.ProjectShortTitle = "";
                Globals.ProjectInfoVM.AuthorName = Globals.Settings.UsersName; // grab users name from settings (if avaliable)
                Globals.ProjectInfoVM.DateStarted = DateTime.Now;
                Globals.ProjectInfoVM.DateDue = DateTime.Today.AddDays(DaysUntilDue);
                Globals.ProjectInfoVM.WordCount = 0;
                Globals.ProjectInfoVM.ReferenceStyle = "";

                // The written word count and the keywords start empty for the new project.
                Globals.ProjectData.WrittenWordCount = 0;
                Globals.ProjectData.Keywords = new ObservableCollection<string>();

                // Unsorted and Bin are created first, so they head the section list ahead of the
                // six numbered default sections added below. Colours are #AARRGGBB hex strings.
                Globals.ProjectData.Sections = new ObservableCollection<SectionModel>
                {
                    new SectionModel() {Name = "Unsorted", Colour = "#FFFFFF9F"},
                    new SectionModel() {Name = "Bin", Colour = "#FF888888"}
                };
                Globals.PdfViewerVM.Sections = Globals.ProjectData.Sections;

                Globals.SourceBrowserVM.Sources = new ObservableCollection<SourceModel>();

                SectionModel Section1 = new SectionModel() { Name = "Section - 1", Colour = "#FF7D94FA" };
                SectionModel Section2 = new SectionModel() { Name = "Section - 2", Colour = "#FF3FFA61" };
                SectionModel Section3 = new SectionModel() { Name = "Section - 3", Colour = "#FF7BB45A" };
                SectionModel Section4 = new SectionModel() { Name = "Section - 4", Colour = "#FFEFC8FA" };
                SectionModel Section5 = new SectionModel() { Name = "Section - 5", Colour = "#FFE67373" };
                SectionModel Section6 = new SectionModel() { Name = "Section - 6", Colour = "#FFFCDEDE" };

                Globals.ProjectData.Sections.Add(Section1);
                Globals.ProjectData.Sections.Add(Section2);
                Globals.ProjectData.Sections.Add(Section3);
                Globals.ProjectData.Sections.Add(Section4);
                Globals.ProjectData.Sections.Add(Section5);
                Globals.ProjectData.Sections.Add(Section6);

                // A fresh GUID names this project's sources folder under the application data
                // Sources directory, which DeleteProject and LoadFromArchive rely on. ArchivePath
                // is cleared so the next Save builds an archive path from the title.
                Globals.ProjectData.UserSpecifiedGuid = Guid.NewGuid();
                Globals.ProjectData.ArchivePath = "";


                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[1] as MenuItem)).IsEnabled = true; //save
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[2] as MenuItem)).IsEnabled = true; //export
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[3] as MenuItem)).IsEnabled = true; //open

                Globals.MainWindow.NavigationPanel.IsHitTestVisible = false; //prevent users from using navigation until details are set
                // The hit box is switched on while the navigation panel is locked. Open reverses
                // both once the loaded project has a title and author.
                Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = true;

                // Records the new file in the settings' list of project locations.
                Globals.Settings.addToProjectLocations(Globals.ProjectPath);

                Globals.MainWindow.triggerNavButton("ProjectInfoButton"); //trigger project info
                isCreatingNewFile = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens a file and parses the data to the application
        /// </summary>
        public static bool Open()
        {
            // Refuses while another open or any save is running, returning false.
            if (isOpeningFile == false && isSavingFile == false)
            {
                isOpeningFile = true;

                if (string.IsNullOrEmpty(Globals.ProjectPath) == false)
                {
                    Save();
                }

                // Closes whatever document the PDF viewer holds before the project is switched.
                Globals.MainWindow.Sources.pdfViewModel.CloseFile(null);

                //get user open location
                Microsoft.Win32.OpenFileDialog OpenDialog = new Microsoft.Win32.OpenFileDialog();
                // The dialog starts in the user's Documents folder and lists only files with the
                // archive extension.
                OpenDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenDialog.DefaultExt = Globals.ArchiveFileExtension;
                OpenDialog.Filter = string.Format("Writing Helper Projects (*{0})|*{0}", Globals.ArchiveFileExtension);

                //return result
                var result = OpenDialog.ShowDialog();
                string ErrorMessage = "";

                if (result == true)
                {
                    //load the archivePath
                    try
                    {
                        // The wait cursor covers the unpacking; the catch restores it so an
                        // exception does not leave it stuck.
                        Mouse.OverrideCursor = Cursors.Wait;
                        // LoadFromArchive returns the path of the local project file it unpacked,
                        // or an empty string when it failed or the user cancelled. Despite its
                        // name, ErrorMessage holds that path.
                        ErrorMessage = LoadFromArchive(OpenDialog.FileName);
                        Mouse.OverrideCursor = null;
                    }
                    catch
                    {
                        Mouse.OverrideCursor = null;
                        isOpeningFile = false;
                        return false;
                    }

                    if (ErrorMessage == "")
                    {
                        isOpeningFile = false;
                        return false;
                    }
                    else
                    {
                        // The unpacked local project file becomes the open project.
                        Globals.ProjectPath = ErrorMessage;
                    }
                    Globals.MainWindow.collapseAll(true);
                }
                else
                {
                    isOpeningFile = false;
                    return false;
                }

                // LoadFromXML copies the project into the shared view models; false means the file
                // was missing or could not be read.
                if (LoadFromXML(Globals.ProjectPath) == false)
                {
                    MessageBox.Show("Writing Helper was unable to load the project");
                    isOpeningFile = false;
                    return false;
                }


                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[1] as MenuItem)).IsEnabled = true;
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[2] as MenuItem)).IsEnabled = true;
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[3] as MenuItem)).IsEnabled = true;

                // With both a title and an author, the user goes straight to the structure view
                // with navigation unlocked. Otherwise the user is sent to project info with
                // navigation locked, as for a new project.
                if (Globals.ProjectData.ProjectTitle != "" && Globals.ProjectData.AuthorName != "")
                {
                    Globals.MainWindow.triggerNavButton("StructureButton");
                    Globals.MainWindow.NavigationPanel.IsHitTestVisible = true;
                    Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = false;
                }
                else
                {
                    Globals.MainWindow.triggerNavButton("ProjectInfoButton");
                    Globals.MainWindow.NavigationPanel.IsHitTestVisible = false;
                    Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = true;
                }


                // Records the opened path in the settings' list of project locations.
                Globals.Settings.addToProjectLocations(Globals.ProjectPath);
                isOpeningFile = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Opens a file and parses the data to the application
        /// </summary>
        public static bool Open(string path)
        {
            // Accepts either an archive, which is first unpacked into local storage, or a local
            // project file. Any other extension returns false.
            if (isOpeningFile == false && isSavingFile == false)
            {
                isOpeningFile = true;

                if (string.IsNullOrEmpty(Globals.ProjectPath) == false)
                {
                    Save();
                }

                Globals.MainWindow.Sources.pdfViewModel.CloseFile(null);

                string ErrorMessage = "";

                // For an archive, path is replaced after unpacking by the local project file, so
                // the extension check and load below run on that file.
                if (Path.GetExtension(path) == Globals.ArchiveFileExtension)
                {
                    //load the archivePath
                    try
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        ErrorMessage = LoadFromArchive(path);
                        Mouse.OverrideCursor = null;
                    }
                    catch
                    {
                        Mouse.OverrideCursor = null;
                        isOpeningFile = false;
                        return false;
                    }

                    if (ErrorMessage == "")
                    {
                        isOpeningFile = false;
                        return false;
                    }
                    else
                    {
                        Globals.ProjectPath = ErrorMessage;
                    }
                    Globals.MainWindow.collapseAll(true);
                    path = ErrorMessage;
                }

                // Reached directly for a project file, or after unpacking. An archive path that
                // unpacked successfully now ends in the project extension and passes this check.
                if (Path.GetExtension(path) != Globals.FileExtension)
                {
                    isOpeningFile = false;
                    return false;
                }
                if (LoadFromXML(path) == false)
                {
                    MessageBox.Show("Writing Helper was unable to load the project");
                    isOpeningFile = false;
                    return false;
                }

                Globals.MainWindow.collapseAll(true);

                // When a project file is opened directly, ProjectPath changes only after a
                // successful load; in the archive case it was already set above.
                Globals.ProjectPath = path;


                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[1] as MenuItem)).IsEnabled = true;
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[2] as MenuItem)).IsEnabled = true;
                (((Globals.MainWindow.ProgramMenu.Items[0] as MenuItem).Items[3] as MenuItem)).IsEnabled = true;


                // The title and author of the loaded project decide whether navigation is
                // unlocked, in the same way as in the dialog version of Open.
                if (string.IsNullOrEmpty(Globals.ProjectData.ProjectTitle) == false && string.IsNullOrEmpty(Globals.ProjectData.AuthorName) == false)
                {
                    Globals.MainWindow.triggerNavButton("StructureButton");
                    Globals.MainWindow.NavigationPanel.IsHitTestVisible = true;
                    Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = false;
                }
                else
                {
                    Globals.MainWindow.triggerNavButton("ProjectInfoButton");
                    Globals.MainWindow.NavigationPanel.IsHitTestVisible = false;
                    Globals.MainWindow.NavContainerHitBox.IsHitTestVisible = true;
                }


                // Records the opened path in the settings' list of project locations.
                Globals.Settings.addToProjectLocations(Globals.ProjectPath);
                isOpeningFile = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Exports everything required to print for the project into a file package - A new file is created if no path avaliable
        /// </summary>
        public static bool Export(string targetArchivePath)
        {
            // Refused while a save is running. Save clears isSavingFile before calling Export for
            // exactly this reason.
            if (isSavingFile == false)
            {
                isSavingFile = true;
                try
                {
                    // A null or empty target makes the method ask the user where to save.
                    if (string.IsNullOrEmpty(targetArchivePath))
                    {
                        Microsoft.Win32.SaveFileDialog saveArchiveCWA = new Microsoft.Win32.SaveFileDialog();

                        //default filename = projectShort title.replace(illegalChars)
                        string defaultFilename = "";
                        // The default name prefers the short title and falls back to the full
                        // title.
                        if (string.IsNullOrEmpty(Globals.ProjectData.ProjectShortTitle) == false)
                        {
                            defaultFilename = Globals.ProjectData.ProjectShortTitle.Trim();
                        }
                        else
                        {
                            defaultFilename = Globals.ProjectData.ProjectTitle.Trim();
                        }

                        // A name of 79 characters or more is cut to its first 79 and trimmed, so a
                        // 100-character title keeps 79 characters, or fewer if trailing spaces are
                        // trimmed.
                        if (defaultFilename.Length >= 79) //illegal in windows filesystem
                        {
                            defaultFilename = defaultFilename.Substring(0, 79).Trim();
                        }

                        // Each listed character is removed, not replaced: "Ch.1: Intro" loses the
                        // dot and then the colon and becomes "Ch1 Intro". Removal happens after
                        // the cut, so the result can be shorter than 79.
                        string[] illegalChars = { @"*", @".", @"""", @"/", @"\", @"[", @"]", @":", @";", @"|", @",", @"<", @">", @"?" };

                        foreach (string i in illegalChars)
                        {
                            defaultFilename = defaultFilename.Replace(i, @"");
                        }

                        //add to save box
                        saveArchiveCWA.FileName = defaultFilename.Trim();
                        saveArchiveCWA.DefaultExt = Globals.ArchiveFileExtension;
                        saveArchiveCWA.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                        saveArchiveCWA.Filter = string.Format("Writing Helper Projects (*{0})|*{0}|All files (*.*)|*.*", Globals.ArchiveFileExtension);

                        // Cancelling leaves targetArchivePath empty, which falls through to return
                        // false below.
                        bool? result = saveArchiveCWA.ShowDialog();

                        if (result == true)
                        {
                            targetArchivePath = saveArchiveCWA.FileName;
                        }
                    }

                    if (string.IsNullOrEmpty(targetArchivePath) == false)
                    {
                        //save the files
                        Mouse.OverrideCursor = Cursors.Wait;

                        // ArchivePath is recorded only after createArchiveFile returns without
                        // throwing, so a failed write keeps the previous archive path.
                        Globals.ProjectData.createArchiveFile(targetArchivePath);
                        Globals.ProjectData.ArchivePath = targetArchivePath;

                        Mouse.OverrideCursor = null;

                        isSavingFile = false;
                        return true;
                    }
                    else
                    {
                        isSavingFile = false;
                        return false;
                    }
                }
                catch
                {
                    // Any exception, from the dialog or from writing, clears the flag and cursor
                    // and returns false.
                    isSavingFile = false;
                    Mouse.OverrideCursor = null;
                    return false;
                }
            }
            return false;

        }
        /// <summary>
        /// Deletes a project file and all contingent files
        /// </summary>
        public static bool DeleteProject(string path)
        {
            // Refused while saving or opening. isSavingFile is then held for the whole delete, so
            // autosave and Open cannot touch files partway through.
            if ((isSavingFile == false) && (isOpeningFile == false))
            {
                // Closes the document in the viewer before any files are removed.
                Globals.PdfViewerVM.CloseFile(null);
                isSavingFile = true;
                try
                {
                    // The project file is read to find its sources folder and archive. When
                    // ReadXML returns null, only the project file itself is deleted below.
                    ProjectDataModel Project = ProjectDataSerializer.ReadXML(path);

                    //escape if project doesn't exist
                    //remove all the local sources
                    if (Project != null)
                    {
                        // Local sources live in a folder named after the project GUID, and it is
                        // removed with everything inside it.
                        if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + Project.UserSpecifiedGuid.ToString()))
                        {
                            Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources\" + Project.UserSpecifiedGuid.ToString(), recursive: true);
                        }


                        //remove the archive
                        if (string.IsNullOrEmpty(Project.ArchivePath) == false)
                        {
                            // The archive is sent to the Recycle Bin rather than deleted outright,
                            // with only error dialogs shown to the user.
                            if (File.Exists(Project.ArchivePath) == true)
                            {
                                //delete the archive file as well (to save space and users hate data being duplicated)
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(Project.ArchivePath, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                            }
                        }

                    }

                    // Forces a collection and waits for finalizers, so undisposed objects still
                    // holding the project file release it before File.Delete runs.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    File.Delete(path); //remove the project file

                    // Matching recent entries are collected first and removed in a second loop,
                    // because removing from a collection while a foreach enumerates it throws.
                    List<RecentProject> DeleteFromList = new List<RecentProject>(); //make toDelete list

                    foreach (RecentProject p in Globals.recentProjects)
                    {
                        if (p.Path == path)
                        {
                            DeleteFromList.Add(p);
                        }
                    }
                    foreach (RecentProject DeleteProject in DeleteFromList)
                    {
                        Globals.recentProjects.Remove(DeleteProject);
                    }

                    // Each Remove call takes out one occurrence, so the loop repeats until every
                    // copy of the path is gone.
                    while (Globals.Settings.recentProjectLocations.Contains(path))
                    {
                        Globals.Settings.recentProjectLocations.Remove(path);
                    }

                    isSavingFile = false;

                    return true;

                }
                catch
                {
                    // On any failure the flag is cleared and false is returned; files already
                    // deleted stay deleted.
                    isSavingFile = false;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the entire application into the selected file path
        /// </summary>
        public static bool Save()
        {
            // Runs only when nothing is saving or opening, project data exists and a project path
            // is set; otherwise it returns false without writing.
            if (isSavingFile == false && isOpeningFile == false && Globals.ProjectData != null && string.IsNullOrEmpty(Globals.ProjectPath) == false)
            {
                isSavingFile = true;
                try
                {
                    // The PDF viewer saves its document first. The written word count is then read
                    // from the publish view so the XML written below holds the current figure.
                    Globals.MainWindow.Sources.pdfViewModel.SaveFile(true);

                    Globals.ProjectData.WrittenWordCount = Globals.MainWindow.Publish.wordCountBar.getWrittenWordCount();

                    // The project XML is written to ProjectPath, and the same path is stored in
                    // the app settings so it is persisted.
                    ProjectDataSerializer.WriteXML(Globals.ProjectData, Globals.ProjectPath);

                    Properties.Settings.Default.ProjectPath = Globals.ProjectPath;

                    Properties.Settings.Default.Save();

                    //save the settings
                    Globals.Settings.SaveSettings();

                    // With no ArchivePath, an archive path is generated only if the project has a
                    // title or short title; untitled projects get no archive here.
                    if (string.IsNullOrEmpty(Globals.ProjectData.ArchivePath)) //create a new archive file
                    {
                        if (string.IsNullOrEmpty(Globals.ProjectData.ProjectTitle) == false || string.IsNullOrEmpty(Globals.ProjectData.ProjectShortTitle) == false)
                        {
                            string defaultFilename;
                            if (string.IsNullOrEmpty(Globals.ProjectData.ProjectShortTitle) == false)
                            {
                                defaultFilename = Globals.ProjectData.ProjectShortTitle.Trim();
                            }
                            else
                            {
                                defaultFilename = Globals.ProjectData.ProjectTitle.Trim();
                            }

                            // This is the same 79-character cut and character removal that Export
                            // applies to its default name.
                            if (defaultFilename.Length >= 79) //illegal in windows filesystem
                            {
                                defaultFilename = defaultFilename.Substring(0, 79).Trim();
                            }

                            string[] illegalChars = { @"*", @".", @"""", @"/", @"\", @"[", @"]", @":", @";", @"|", @",", @"<", @">", @"?" };

                            foreach (string i in illegalChars)
                            {
                                defaultFilename = defaultFilename.Replace(i, @"");
                            }

                            //check if exists
                            if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Writing Helper") == false)
                            {
                                // Generated archives go into a subfolder of Documents, which is
                                // created if it is missing.
                                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Writing Helper");
                            }

                            Globals.ProjectData.ArchivePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Writing Helper\" + defaultFilename.Trim() + Globals.ArchiveFileExtension;

                            // A taken name gets a counter that starts at 2, because c is
                            // incremented before it is used. If "Essay" plus the archive extension
                            // exists, "Essay (2)" is tried next, then "Essay (3)".
                            int c = 1;
                            while (File.Exists(Globals.ProjectData.ArchivePath))
                            {
                                c += 1;
                                Globals.ProjectData.ArchivePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\Writing Helper\" + defaultFilename.Trim() + @" (" + c.ToString() + @")" + Globals.ArchiveFileExtension;
                            }

                            //update the new archive to suit
                            ProjectDataSerializer.WriteXML(Globals.ProjectData, Globals.ProjectPath);
                            // The project XML was rewritten first so the saved file records the
                            // new ArchivePath. isSavingFile is cleared because Export refuses
                            // while it is set, and a failed Export makes Save return false.
                            isSavingFile = false;

                            if (Export(Globals.ProjectData.ArchivePath) == false)
                            {
                                isSavingFile = false;
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // With an ArchivePath set, the archive is refreshed in place if the file
                        // still exists. If the file has gone, Export gets an empty target and
                        // opens a save dialog.
                        isSavingFile = false;
                        if (File.Exists(Globals.ProjectData.ArchivePath))
                        {
                            if (Export(Globals.ProjectData.ArchivePath) == false)
                            {
                                isSavingFile = false;
                                return false;
                            }
                        }
                        else
                        {
                            if (Export("") == false) //create a save as dialog
                            {
                                isSavingFile = false;
                                return false;
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception ends the save with false and clears the flag.
                    isSavingFile = false;
                    return false;
                }
                isSavingFile = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads both files fully into memory and compares them byte by byte, so it is true only
        /// for equal length and equal content. A missing file makes ReadAllBytes throw.
        /// </summary>
        public static bool compareFiles(string path1, string path2)
        {
            byte[] file1 = File.ReadAllBytes(path1);
            byte[] file2 = File.ReadAllBytes(path2);
            return file1.SequenceEqual(file2);
        }

        /// <summary>
        /// Loads a file into application (CWA - Talsatec Writing Archive).
        /// </summary>
        public static string LoadFromArchive(string path)
        {
            //check if file is correct
            if (File.Exists(path) == false || Path.GetExtension(path) != Globals.ArchiveFileExtension)
            {
                // An empty string is the failure value for every exit of this method, and both
                // Open overloads test for it.
                return "";
            }

            //create new locations in local storage
            string tempzipFolderLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Archive\" + Path.GetFileNameWithoutExtension(path) + ".zip";
            // This is the unpacking work folder, which is wiped and recreated on every call. The
            // archive is copied into it under a .zip name and extracted beside that copy.
            string archiveFolderlocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Archive\";

            try
            {
                //check if path already exists
                if (Directory.Exists(archiveFolderlocation))
                {
                    Directory.Delete(archiveFolderlocation, true); //delete any existing archive information
                }

                //create local storage
                if (Directory.Exists(archiveFolderlocation) == false)
                {
                    Directory.CreateDirectory(archiveFolderlocation);
                }

                //copy to local and unpack sources
                File.Copy(path, tempzipFolderLocation);
                // The folder was just emptied, so extraction starts clean; ExtractToDirectory
                // throws if an entry's target file already exists.
                ZipFile.ExtractToDirectory(tempzipFolderLocation, archiveFolderlocation);

                //tidy sources
                string[] files = Directory.GetFiles(archiveFolderlocation, "*", SearchOption.TopDirectoryOnly);

                string tempFileName = "";

                //collect CWP file (there should only be one)
                foreach (string f in files)
                {
                    // Only top-level files are searched, and the extension match is exact. If
                    // several files match, the last one listed wins.
                    if (Path.GetExtension(f) == ".cwp")
                    {
                        tempFileName = f;
                    }
                }

                if (tempFileName == "")
                {
                    return "";
                }

                //gather data from CWP file
                ProjectDataModel Project = ProjectDataSerializer.ReadXML(tempFileName);
                // A null result from ReadXML is reported here; other failures are reported by the
                // catch at the end.
                if (Project == null)
                {
                    MessageBox.Show("Unable to load project.");
                    return "";
                }

                // Both the unpacked project and the open project record the archive it came from,
                // so the next Save exports back to it.
                Project.ArchivePath = path; //set the path only to reception location
                Globals.ProjectData.ArchivePath = path;

                //create reference to project
                string projectID = Project.UserSpecifiedGuid.ToString();
                // A recent-project entry is built from the extracted file's UTC times; its Path is
                // replaced below with the final local file.
                RecentProject NewProject = new RecentProject()
                {
                    Path = tempFileName,
                    ProjectTitle = Project.ProjectTitle,
                    CreatedDate = File.GetCreationTimeUtc(tempFileName).ToString(),
                    CreatedDateTime = File.GetCreationTimeUtc(tempFileName),
                    ModifiedDate = File.GetLastWriteTimeUtc(tempFileName).ToString(),
                    ModifiedDateTime = File.GetLastWriteTimeUtc(tempFileName)
                };

                //in the application data folder, grab the needy info and pack into correct directory
                string CWPFolderLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Projects";
                string CWSFolderLocation = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Claro Software\TalsatecWritingHelper\Sources";

                // Sources for the project go into a folder under Sources named after the project
                // GUID. Despite its name, CWPTargetLocation is that sources folder.
                string CWPTargetLocation = CWSFolderLocation + @"\" + projectID;

                //if directory doesn't exist create the directory
                if (Directory.Exists(CWPFolderLocation) == false) // if projects directory does not exists- create it
                {
                    Directory.CreateDirectory(CWPFolderLocation);
                }

                //if sources location already exists, remove contents that are overridden and copy to specified location

                bool newProject = false;

                //fetch new file
                string TempCWPFileLocation = CWPFolderLocation + @"\" + Globals.DefaultFileName + " " + DateTime.Now.ToString("dd'-'MM'-'yyyy'-'HH''mm") + Globals.FileExtension;

                // A project file with the same name already in local projects means this archive
                // has been unpacked before.
                if (File.Exists(CWPFolderLocation + @"\" + Path.GetFileName(tempFileName)) == true) // project already exists
                {
                    // If the extracted file is byte-identical to the local one, and that local
                    // copy already points to this same archive, the local file is returned as it
                    // is, skipping the dialog and all copying.
                    ProjectDataModel ExistsCheck = ProjectDataSerializer.ReadXML(CWPFolderLocation + @"\" + Path.GetFileName(tempFileName));

                    //check that the files are the same and same path for archive
                    if (compareFiles(tempFileName, CWPFolderLocation + @"\" + Path.GetFileName(tempFileName)) == true && ExistsCheck.ArchivePath == path)
                    {
                        return CWPFolderLocation + @"\" + Path.GetFileName(tempFileName);
                    }

                    // The cursor is reset so the choice dialog shows normally, then set back to
                    // wait after it closes.
                    Mouse.OverrideCursor = null;
                    ChoiceDialog DecisionDialog = new ChoiceDialog("Project already exists", "A version of this project already exists, how would you like to proceed?", new List<string>{
                        "Replace existing project",
                        "Add as new Project",
                        "Cancel"
                        });

                    DecisionDialog.ShowDialog();
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Replace removes the local project file and its sources folder so the copies
                    // below arrive fresh. Add as new gives the project a new GUID, and so a new
                    // sources folder, and saves it under a timestamped default name. Cancel
                    // returns the failure value.
                    switch (DecisionDialog.DialogResult)
                    {
                        case "Replace existing project":
                            //delete files if already present
                            File.Delete(CWPFolderLocation + @"\" + Path.GetFileName(tempFileName)); // remove existing project file
                            if (Directory.Exists(CWPTargetLocation) == true) // remove existing sources
                            {
                                Directory.Delete(CWPTargetLocation, recursive: true);
                            }

                            break;
                        case "Add as new Project":
                            Project.UserSpecifiedGuid = Guid.NewGuid();
                            CWPTargetLocation = CWSFolderLocation + @"\" + Project.UserSpecifiedGuid.ToString();
                            newProject = true;
                            break;
                        case "Cancel":
                            return "";
                    }
                }

                // Every source path is re-pointed into the local sources folder, keeping only the
                // file name, so ...\old\paper.pdf becomes the sources folder plus \paper.pdf.
                foreach (SourceModel s in Project.Sources)
                {
                    s.SourceLocation = CWPTargetLocation + @"\" + Path.GetFileName(s.SourceLocation);
                }

                // The rewritten project is saved back to the extracted file, which is the copy
                // made into local storage next.
                ProjectDataSerializer.WriteXML(Project, tempFileName); // reorientate the file locations and save

                //copy / move into local storage
                if (newProject == false)
                {
                    // File.Copy does not overwrite, so it throws if the target still exists, and
                    // the catch then reports the load as failed.
                    File.Copy(tempFileName, CWPFolderLocation + @"\" + Path.GetFileName(tempFileName));
                    NewProject.Path = CWPFolderLocation + @"\" + Path.GetFileName(tempFileName);
                    Globals.recentProjects.Add(NewProject);
                    Globals.Settings.addToProjectLocations(CWPFolderLocation + @"\" + Path.GetFileName(tempFileName));
                }
                else
                {
                    File.Copy(tempFileName, TempCWPFileLocation);
                    NewProject.Path = TempCWPFileLocation;
                    Globals.recentProjects.Add(NewProject);
                    Globals.Settings.addToProjectLocations(TempCWPFileLocation);
                }

                //copy into correct directory
                if (Directory.Exists(CWPTargetLocation) == false)
                {
                    // Created here so the copy loop has a target even the first time a project is
                    // imported.
                    Directory.CreateDirectory(CWPTargetLocation);
                }

                // Copies every top-level file from the archive's Sources folder, deleting any
                // same-named file first because File.Copy will not overwrite. If the archive has
                // no Sources folder, GetFiles throws and the load fails through the catch.
                foreach (string f in Directory.GetFiles(archiveFolderlocation + @"\Sources", "*", SearchOption.TopDirectoryOnly))
                {
                    if (File.Exists(CWPTargetLocation + @"\" + Path.GetFileName(f)) == true) //if it already exists, delete
                    {
                        File.Delete(CWPTargetLocation + @"\" + Path.GetFileName(f));
                    }
                    File.Copy(f, CWPTargetLocation + @"\" + Path.GetFileName(f));
                }

                //cleanup
                Directory.Delete(archiveFolderlocation, recursive: true);

                // Returns the local project file path, which the caller then loads; for an added
                // project this is the timestamped file.
                if (newProject == true)
                {
                    return CWPFolderLocation + @"\" + Path.GetFileName(TempCWPFileLocation);
                }
                else
                {
                    return CWPFolderLocation + @"\" + Path.GetFileName(tempFileName);
                }

            }
            catch (Exception e)
            {
                // Any exception shows its message and returns the failure value; the unpacking
                // folder is left for the next call to wipe.
                MessageBox.Show("Unable to load project.\n\n" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Loads a specific file (CWP - Talsatec Writing Project) and parses the information to the application
        /// </summary>
        private static bool LoadFromXML(string path)
        {
            // A missing or unreadable file returns false before any global changes, so the current
            // project stays loaded.
            if (File.Exists(path) == false)
            {
                return false;
            }

            ProjectDataModel LoadedProject = ProjectDataSerializer.ReadXML(path);

            if (LoadedProject == null)
            {
                return false;
            }

            //set all models to correct value
            Globals.ProjectData.UserSpecifiedGuid = LoadedProject.UserSpecifiedGuid;
            // Project data, project info and the PDF and source views are all filled from the
            // loaded model. ProjectPath is not touched here, so callers set it themselves.
            Globals.ProjectData.ArchivePath = LoadedProject.ArchivePath;
            Globals.ProjectData.ProjectTitle = LoadedProject.ProjectTitle;
            Globals.ProjectData.ProjectShortTitle = LoadedProject.ProjectShortTitle;
            Globals.ProjectData.Sections = LoadedProject.Sections;
            Globals.ProjectData.Keywords = LoadedProject.Keywords;

            Globals.ProjectInfoVM.ProjectTitle = LoadedProject.ProjectTitle;
            Globals.ProjectInfoVM.ProjectShortTitle = LoadedProject.ProjectShortTitle;
            Globals.ProjectInfoVM.AuthorName = LoadedProject.AuthorName;
            Globals.ProjectInfoVM.DateStarted = LoadedProject.DateStarted;
            Globals.ProjectInfoVM.DateDue = LoadedProject.DateDue;
            Globals.ProjectInfoVM.WordCount = LoadedProject.WordCount;
            Globals.ProjectInfoVM.ReferenceStyle = LoadedProject.ReferenceStyle;

            Globals.PdfViewerVM.Sections = LoadedProject.Sections;
            Globals.PdfViewerVM.Sources = LoadedProject.Sources;

            Globals.SourceBrowserVM.Sources = LoadedProject.Sources;

            return true;
        }

        /// <summary>
        /// When the main window has been rendered on the screen, this function is called - this loads all required data into the application
        /// </summary>
        public void FinishedRender()
        {
            //load user settings
            if (Globals.Settings.LoadSettings() == true)
            {
                // The author name in the project data is prefilled from the user's saved name only
                // when settings loaded successfully.
                Globals.ProjectData.AuthorName = Globals.Settings.UsersName; // set filler of name box underneath
            }

            // A client id is created once and kept in settings, so later sessions reuse it.
            if (string.IsNullOrEmpty(Globals.Settings.OA_AnalyticsId) == true) // new id
            {
                Globals.Settings.OA_AnalyticsId = Guid.NewGuid().ToString();
            }
            Analytics.ClientId = Globals.Settings.OA_AnalyticsId; // set the analytics id for google analytics

            // When online, a start event is sent and any analytics recorded while offline are
            // reported.
            if (Globals.ProjectData.HasInternetConnection() == true) // online
            {
                Analytics.SendSessionEvent("Start Application", null, 0, Analytics.Session_Control.start);
                Analytics.ReportOfflineAnalytics();
            }

            Globals.VerbDictionary.LoadDictionary(); // load dictionary and display welcome page

            // Cleared so the autosave timer does nothing until New or Open sets a path.
            Globals.ProjectPath = ""; // clear path (during loading)
            Globals.MainWindow.currentContent = Globals.MainWindow.getContentByName("Welcome");
            Globals.MainWindow.currentContent.Visibility = Visibility.Visible;

            // A DispatcherTimer ticks on the UI thread, so the Save it triggers runs between UI
            // events rather than alongside them.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = TimeSpan.FromSeconds(60);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Saves the associated files every minute
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Save applies its own guards, so a tick that lands during an open or save writes
            // nothing.
            if (string.IsNullOrEmpty(Globals.ProjectPath) == false) // if a file has been opened
            {
                Save();
            }
        }

        /// <summary>
        /// Triggers on close of application - saves final version of project
        /// </summary>
        public static void Close()
        {
            // Offline, the session length is stored in settings as whole minutes since the process
            // started, in UTC, so 95.7 minutes is stored as 95. Online, a synchronous stop event
            // is sent instead.
            if (Globals.ProjectData.HasInternetConnection() == false)
            {
                Globals.Settings.OA_SessionDurationMinutes.Add((int)(DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime()).TotalMinutes);
            }
            else
            {
                Analytics.SendSyncSessionEvent("Stop Application", null, 0, Analytics.Session_Control.end);
            }
            // Keeps the offline counts and the settings also when no project is open to save them.
            Globals.Settings.SaveSettings();
            
            // The project is saved and then checked by reloading it only when a project is open
            // and the welcome page is not showing.
            if (Globals.ProjectPath != "" && Globals.MainWindow.currentContent != Globals.MainWindow.getContentByName("Welcome"))
            {
                // Each pass saves and then reloads the file, and a successful reload ends the
                // loop. From the fourth pass on, x exceeds 3 and the user is asked whether to
                // close anyway: No returns without closing, and Yes ends the loop.
                int x = 0;
                bool y = false;
                while (y == false)
                {
                    Save();

                    if (LoadFromXML(Globals.ProjectPath)) // check save is valid
                    {
                        y = true;
                    }
                    x += 1;
                    if (x > 3)
                    {
                        if (MessageBox.Show("A problem was encountered whilst closing the project, closing Writing Helper now may cause the project to be lost.\n\n Are you sure you want to close Writing Helper?", "", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                        y = true;
                    }
                }
            }

            // The window closes and the application shuts down only when no create, open or save
            // is still flagged; otherwise Close returns and the application stays open.
            if (isSavingFile == false && isOpeningFile == false && isCreatingNewFile == false)
            {
                Application.Current.MainWindow.Close();
                Application.Current.Shutdown();
            }
        }
    }
}
