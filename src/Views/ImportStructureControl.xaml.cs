using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ImportStructureControl.xaml
    /// </summary>
    public partial class ImportStructureControl : UserControl
    {
        /// <summary>
        /// The project shown and rearranged in Structure. It is Structure's own project, so
        /// loadProject and every edit in the control change it in place.
        /// </summary>
        public ProjectDataModel importedProject;

        public ImportStructureControl()
        {
            InitializeComponent();
            importedProject = Structure.ProjectProperty;
        }

        /// <summary>
        /// Shows newProject's sections after Unsorted and Bin, in place of those shown before.
        /// </summary>
        public void loadProject(ProjectDataModel newProject)
        {
            importedProject.ProjectTitle = newProject.ProjectTitle;
            Structure.SetProject(newProject);
        }

        /// <summary>
        /// True while the open project still has the structure a new project starts with: after
        /// Unsorted and Bin only the empty sections "Section - 1", "Section - 2", ... in that order
        /// (as MainViewModel creates them), or nothing at all.
        /// </summary>
        public bool ProjectHasDefaultStructure()
        {
            ObservableCollection<SectionModel> sections = Globals.ProjectData.Sections;
            for (int i = 2; i < sections.Count; i++)
            {
                if (sections[i].Name != "Section - " + (i - 1) || sections[i].ChildSections.Count > 0 || sections[i].Tasks.Count > 0 || sections[i].Snippets.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A section colour from ProjectDataModel's palette that no top-level section of the
        /// imported project uses. With includeOpenProject, the colours of the open project's
        /// sections are taken too, unless the project has its default structure (which an import
        /// replaces).
        /// </summary>
        public Color getUnusedColour(bool includeOpenProject)
        {
            ProjectDataModel colourCheck = new ProjectDataModel();
            foreach (SectionModel section in importedProject.Sections)
            {
                colourCheck.Sections.Add(section);
            }
            if (includeOpenProject && !ProjectHasDefaultStructure())
            {
                foreach (SectionModel section in Globals.ProjectData.Sections)
                {
                    colourCheck.Sections.Add(section);
                }
            }
            return colourCheck.getNewColour();
        }

        private void ChooseFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            openDialog.Filter = "Structure maps (*.json)|*.json|All files (*.*)|*.*";

            if (openDialog.ShowDialog() == true)
            {
                try
                {
                    StudySkillsJson projectJson = JsonConvert.DeserializeObject<StudySkillsJson>(File.ReadAllText(openDialog.FileName));
                    (Window.GetWindow(this) as ImportStructureWindow).importProject(projectJson);
                    FileNameText.Text = Path.GetFileName(openDialog.FileName);
                }
                catch (Exception)
                {
                    MessageBox.Show("This file could not be read as a structure map.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Adds the imported sections to the open project and closes the window. A project still
        /// at its default structure has those placeholder sections replaced; any other project
        /// keeps its sections and gets the imported ones after them.
        /// </summary>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            if (ProjectHasDefaultStructure())
            {
                while (Globals.ProjectData.Sections.Count > 2)
                {
                    Globals.ProjectData.Sections.RemoveAt(Globals.ProjectData.Sections.Count - 1);
                }
            }
            foreach (SectionModel section in importedProject.Sections.Skip(2).ToList())
            {
                Globals.ProjectData.Sections.Add(section);
            }

            Window.GetWindow(this).Close();
        }
    }
}
