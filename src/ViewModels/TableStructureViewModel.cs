/*
 * Binds a table view to the shared project. Title, user-chosen identifier and section list are
 * read from and written to the project data object taken from Globals.ProjectData, and each set
 * raises a change notification. Colour is held only in this view model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.ObjectModel;
using WritingHelper.Models;
using System.Windows.Automation.Peers;



namespace WritingHelper.ViewModels
{
    public class TableStructureViewModel : ViewModelBase
    {

        private ProjectDataModel projectData;
        private string colour;
        public TableStructureViewModel()
        {
            // Captured once; if Globals.ProjectData is later replaced, this instance keeps working
            // on the object captured here.
            projectData = Globals.ProjectData;


        }
        public string ProjectTitle
        {
            get { return projectData.ProjectTitle; }
            set
            {
                projectData.ProjectTitle = value;
                RaisePropertyChanged(nameof(ProjectTitle));
            }
        }
        public string Colour
        {
            get { return colour; }
            set
            {
                colour = value;
                RaisePropertyChanged(nameof(Colour));
            }
        }

        public Guid UserSpecifiedGuid
        {
            get { return projectData.UserSpecifiedGuid; }
            set
            {
                projectData.UserSpecifiedGuid = value;
                RaisePropertyChanged(nameof(UserSpecifiedGuid));
            }
        }

        public ObservableCollection<SectionModel> Sections
        {
            get { return projectData.Sections; }
            set
            {
                // Replaces the project's whole section collection, which any other view model
                // holding the same project object will also read from now on.
                projectData.Sections = value;
                RaisePropertyChanged(nameof(Sections));
            }
        }

    }
}
