/*
 * Wraps a project data object of its own, starting from a fresh ProjectDataModel rather than the
 * shared global. Callers can swap in another project through ProjectData. Title, identifier and
 * sections write through to the current project object and raise a change notification, while
 * colour is kept locally.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using WritingHelper.Models;



namespace WritingHelper.ViewModels
{
    public class OrganiseStructureViewModel : ViewModelBase
    {
        private string colour;
        /// <summary>
        /// Starts as a new, separate ProjectDataModel, so until ProjectData is set the pass-through
        /// properties read this empty object and not Globals.ProjectData.
        /// </summary>
        private ProjectDataModel projectData = new ProjectDataModel();



        public OrganiseStructureViewModel()
        {


        }

        public ProjectDataModel ProjectData
        {
            get { return projectData; }
            set
            {
                // Only ProjectData is announced here; bindings to ProjectTitle, UserSpecifiedGuid
                // or Sections are not notified by this setter, although their values now come from
                // the new object.
                projectData = value;
                RaisePropertyChanged(nameof(ProjectData));
            }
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
                projectData.Sections = value;
                RaisePropertyChanged(nameof(Sections));
            }
        }
    }
}
