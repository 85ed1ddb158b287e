/*
 * Hosts the structure-import control in a window that is 100 pixels shorter than the main window's
 * current height, uses the main window's icon, and centres itself on the primary screen once.
 * importProject runs a mind-map importer over a StudySkillsJson project and gives it a combined
 * list of existing sections. The importer's resulting ProjectDataModel is loaded back into the
 * hosted control.
 */
using System.Linq;
using System.Windows;
using WritingHelper.Models;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for ImportStructureWindow.xaml
    /// </summary>
    public partial class ImportStructureWindow : Window
    {
        /// <summary>
        /// Set after the first centring, so later size changes never move the window again.
        /// </summary>
        private bool runAtStartup = false;
        public ImportStructureWindow()
        {
            InitializeComponent();
            Icon = Globals.MainWindow.Icon;

            // For example, a main window 900 pixels tall gives this window a height of 800.
            this.Height = Globals.MainWindow.ActualHeight - 100;
        }

        private void CenterWindow(object sender, SizeChangedEventArgs e)
        {
            // Centring needs ActualWidth and ActualHeight, which only hold real values once a size
            // change has been reported.
            if (!runAtStartup)
            {
                Left = (SystemParameters.PrimaryScreenWidth - this.ActualWidth) / 2;
                Top = (SystemParameters.PrimaryScreenHeight - this.ActualHeight) / 2;
                runAtStartup = true;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void importProject(StudySkillsJson projectJson)
        {
            ImportFromMindMap mindMapImporter = new ImportFromMindMap();
            // When the current project has more than the default structure, its sections are added
            // after the imported ones, so the importer sees both lists.
            if (!ImportStructureControl.ProjectHasDefaultStructure())
            {
                mindMapImporter.ExistingSections = ImportStructureControl.importedProject.Sections.Concat(Globals.ProjectData.Sections).ToList();
            } 
            else
            {
                mindMapImporter.ExistingSections = ImportStructureControl.importedProject.Sections.ToList();
            }

            ProjectDataModel newProjectStructure = mindMapImporter.ImportFromStructureMapper(projectJson, false);

            ImportStructureControl.loadProject(newProjectStructure);
        }
    }
}
