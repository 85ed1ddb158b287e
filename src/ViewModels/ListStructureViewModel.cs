/*
 * Exposes the shared project's title, user-chosen identifier and section list for binding. Reads
 * and writes go straight through to the project data object, and every set raises a change
 * notification even when the value is unchanged. Only the colour is held in the view model itself.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using WritingHelper.Models;



namespace WritingHelper.ViewModels
{
    public class ListStructureViewModel : ViewModelBase
    {
        
        private ProjectDataModel projectData;
        private Guid userSpecifiedGuid;
        private string colour;


        
        public ListStructureViewModel()
        {
            // Captures the object in Globals.ProjectData once; if that global is later replaced,
            // this instance keeps reading and writing the one captured here.
            projectData = Globals.ProjectData;
            userSpecifiedGuid = new Guid();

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
        /// <summary>
        /// Colour lives only in this instance and is not stored in the project data.
        /// </summary>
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

        /// <summary>
        /// Setting Sections swaps the project's whole collection, so views bound to the old
        /// collection learn of it only through this notification.
        /// </summary>
        public ObservableCollection<SectionModel> Sections
        {
            get { return projectData.Sections; }
            set
            {
                projectData.Sections = value;
                RaisePropertyChanged(nameof(Sections));
            }
        }
    }
}
