/*
 * Passes each project detail straight through to Globals.ProjectData, keeping no copy of its own.
 * Each setter writes the value first and then raises the notice under its own name, so a view that
 * reads the getter on that notice sees the new value.
 */
using System;
using GalaSoft.MvvmLight;
using WritingHelper.Models;

namespace WritingHelper.ViewModels
{
    /// <summary>
    /// The project's details; every value is read from and written to Globals.ProjectData, which
    /// the views bind and the project file is written from.
    /// </summary>
    public class ProjectInfoViewModel : ViewModelBase
    {
        public string ProjectTitle
        {
            get { return Globals.ProjectData.ProjectTitle; }
            // The notice is raised on every set, even when the value is unchanged, while a write
            // made to Globals.ProjectData directly, not through these setters, raises none and
            // leaves bound views showing the old value.
            set { Globals.ProjectData.ProjectTitle = value; RaisePropertyChanged(nameof(ProjectTitle)); }
        }

        public string ProjectShortTitle
        {
            get { return Globals.ProjectData.ProjectShortTitle; }
            set { Globals.ProjectData.ProjectShortTitle = value; RaisePropertyChanged(nameof(ProjectShortTitle)); }
        }

        public string AuthorName
        {
            get { return Globals.ProjectData.AuthorName; }
            set { Globals.ProjectData.AuthorName = value; RaisePropertyChanged(nameof(AuthorName)); }
        }

        public string ReferenceStyle
        {
            get { return Globals.ProjectData.ReferenceStyle; }
            set { Globals.ProjectData.ReferenceStyle = value; RaisePropertyChanged(nameof(ReferenceStyle)); }
        }

        /// <summary>
        /// Both dates are stored as given, and no order between DateStarted and DateDue is kept
        /// here.
        /// </summary>
        public DateTime DateStarted
        {
            get { return Globals.ProjectData.DateStarted; }
            set { Globals.ProjectData.DateStarted = value; RaisePropertyChanged(nameof(DateStarted)); }
        }

        public DateTime DateDue
        {
            get { return Globals.ProjectData.DateDue; }
            set { Globals.ProjectData.DateDue = value; RaisePropertyChanged(nameof(DateDue)); }
        }

        public int WordCount
        {
            get { return Globals.ProjectData.WordCount; }
            set { Globals.ProjectData.WordCount = value; RaisePropertyChanged(nameof(WordCount)); }
        }
    }
}
