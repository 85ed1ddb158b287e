/*
 * Exposes the shared project's source list and keeps a detached snapshot of it in originalSources.
 * The constructor and refreshOrigrinalSources both build that snapshot by copying every source
 * into a new SourceModel with its own ModifiedFields, Authors and Editors collections. The refresh
 * also pads empty author and editor lists on the live sources before copying.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using WritingHelper.Models;
using System.Windows.Automation.Peers;

namespace WritingHelper.ViewModels
{
    public class SourceViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from Globals.ProjectData in the constructor and again on each refresh, so Sources
        /// follows whatever project object was global at the later of those calls.
        /// </summary>
        private ProjectDataModel projectData;
        /// <summary>
        /// Snapshot of separate SourceModel objects whose string collections are their own, so
        /// later edits to the live Sources leave it unchanged. Reassigning Sources does not update
        /// it.
        /// </summary>
        public List<SourceModel> originalSources;
        public SourceViewModel()
        {
            projectData = Globals.ProjectData;

            // ToList copies only the outer list: slot i still holds the live source until it is
            // replaced below, and Sources itself is never modified by this loop.
            List<SourceModel> tempList = Sources.ToList();
            for (int i = 0; i < tempList.Count; i++)
            {
                SourceModel currentSource = tempList[i];
                // Each string collection is rebuilt into a new ObservableCollection, so items
                // added to or removed from the live source's lists cannot reach the snapshot.
                List<string> tempModieifiedFields = currentSource.ModifiedFields.ToList();

                ObservableCollection<string> modifiedFields = new ObservableCollection<string>();

                for (int j = 0; j < tempModieifiedFields.Count; j++)
                {
                    modifiedFields.Add(tempModieifiedFields[j]);
                }

                List<string> currentAuthors = currentSource.Authors.ToList();
                ObservableCollection<string> tempAuthors = new ObservableCollection<string>();
                for (int j = 0; j < currentAuthors.Count; j++)
                {
                    tempAuthors.Add(currentAuthors[j]);
                }

                List<string> currentEditors = currentSource.Editors.ToList();
                ObservableCollection<string> tempEditors = new ObservableCollection<string>();
                for (int j = 0; j < currentEditors.Count; j++)
                {
                    tempEditors.Add(currentEditors[j]);
                }

                // The copy shares no collection with currentSource; the remaining properties are
                // assigned as they are.
                tempList[i] = new SourceModel
                {
                    ID = currentSource.ID,
                    Title = currentSource.Title,
                    Authors = tempAuthors,
                    Publisher = currentSource.Publisher,
                    PublishDate = currentSource.PublishDate,
                    SourceLocation = currentSource.SourceLocation,
                    AccessDate = currentSource.AccessDate,
                    ModifiedFields = modifiedFields,
                    PublishLocation = currentSource.PublishLocation,
                    BookSubtitle = currentSource.BookSubtitle,
                    BookEdition = currentSource.BookEdition,
                    Editors = tempEditors,
                    JournalName = currentSource.JournalName,
                    JournalVolume = currentSource.JournalVolume,
                    JournalIssue = currentSource.JournalIssue,
                    WebsiteName = currentSource.WebsiteName,
                    WebsiteUrl = currentSource.WebsiteUrl
                };
            }

            originalSources = tempList;
        }

        public ObservableCollection<SourceModel> Sources
        {
            get { return projectData.Sources; }
            set
            {
                projectData.Sources = value;
                RaisePropertyChanged(nameof(Sources));
            }
        }

        /// <summary>
        /// Re-reads the global project and rebuilds originalSources the same way as the
        /// constructor, except that empty author and editor lists are padded first.
        /// </summary>
        public void refreshOrigrinalSources()
        {
            projectData = Globals.ProjectData;

            List<SourceModel> tempList = Sources.ToList();
            for (int i = 0; i < tempList.Count; i++)
            {
                SourceModel currentSource = tempList[i];
                List<string> tempModieifiedFields = currentSource.ModifiedFields.ToList();

                ObservableCollection<string> modifiedFields = new ObservableCollection<string>();

                for (int j = 0; j < tempModieifiedFields.Count; j++)
                {
                    modifiedFields.Add(tempModieifiedFields[j]);
                }

                // This writes into the live source as well as the copy. A source with no authors
                // ends up with Authors = [""] in both Sources and originalSources, while one with
                // ["A", "B"] is copied unchanged. The constructor does no such padding.
                if (currentSource.Authors.Count == 0)
                {
                    currentSource.Authors.Add("");
                }
                List<string> currentAuthors = currentSource.Authors.ToList();
                ObservableCollection<string> tempAuthors = new ObservableCollection<string>();
                for (int j = 0; j < currentAuthors.Count; j++)
                {
                    tempAuthors.Add(currentAuthors[j]);
                }
                
                // Same padding for editors, also applied to the live source.
                if (currentSource.Editors.Count == 0)
                {
                    currentSource.Editors.Add("");
                }
                List<string> currentEditors = currentSource.Editors.ToList();
                ObservableCollection<string> tempEditors = new ObservableCollection<string>();
                for (int j = 0; j < currentEditors.Count; j++)
                {
                    tempEditors.Add(currentEditors[j]);
                }

                tempList[i] = new SourceModel
                {
                    ID = currentSource.ID,
                    Title = currentSource.Title,
                    Authors = tempAuthors,
                    Publisher = currentSource.Publisher,
                    PublishDate = currentSource.PublishDate,
                    SourceLocation = currentSource.SourceLocation,
                    AccessDate = currentSource.AccessDate,
                    ModifiedFields = modifiedFields,
                    PublishLocation = currentSource.PublishLocation,
                    BookSubtitle = currentSource.BookSubtitle,
                    BookEdition = currentSource.BookEdition,
                    Editors = tempEditors,
                    JournalName = currentSource.JournalName,
                    JournalVolume = currentSource.JournalVolume,
                    JournalIssue = currentSource.JournalIssue,
                    WebsiteName = currentSource.WebsiteName,
                    WebsiteUrl = currentSource.WebsiteUrl
                };
            }

            // Replaces the previous snapshot outright; anything still holding the old list keeps
            // its contents.
            originalSources = tempList;
        }
    }
}
