/*
 * Holds one cited source's bibliographic metadata as bindable properties and decides whether
 * enough of it is filled in for the source's type. Each property setter goes through the MVVM
 * Light Set helper, so bound views are notified when a value changes. updateMetaDataComplete reads
 * those properties and writes MetaDataComplete. It is not run by any setter, so callers must
 * invoke it after editing fields. getSnippets does not keep links of its own: it scans the global
 * project's sections, their tasks and their descendant sections, and picks out snippets whose
 * SourceID equals this source's ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace WritingHelper.Models
{
    public class SourceModel : ObservableObject
    {
        /// <summary>
        /// Identity that snippets point back to through their SourceID; getSnippets matches on the
        /// value held here at call time.
        /// </summary>
        private Guid id;
        private ObservableCollection<HighlightModel> highlights;
        private ObservableCollection<int> ocrPages;
        private bool metaDataComplete;
        /// <summary>
        /// Selects which set of fields updateMetaDataComplete requires.
        /// </summary>
        private SourceType type;
        private ObservableCollection<String> modifiedFields;
        private String title;
        private ObservableCollection<String> authors;
        private String publisher;
        private DateTime? publishDate;
        private String sourceLocation;
        private DateTime accessDate;
        private String bookPublishLocation;
        private String bookSubtitle;
        private String bookEdition;
        private ObservableCollection<string> editors;
        private String journalName;
        private String journalVolume;
        private String journalIssue;
        private String websiteName;
        private String websiteUrl;

        /// <summary>
        /// Starts with a fresh Guid and empty collections, so Authors, Editors and the other
        /// collections are non-null until a setter replaces them with null.
        /// </summary>
        public SourceModel()
        {
            id = Guid.NewGuid();
            authors = new ObservableCollection<String>();
            editors = new ObservableCollection<string>();
            modifiedFields = new ObservableCollection<String>();
            ocrPages = new ObservableCollection<int>();
            highlights = new ObservableCollection<HighlightModel>();
            // Set through the property so the initial false takes the same notification path as
            // later updates.
            MetaDataComplete = false;
        }

        /// <summary>
        /// Builds a new list on every call by walking Globals.ProjectData.Sections. For each
        /// top-level entry it checks the section's own snippets, then each task's snippets, then
        /// repeats both checks for every section returned by getDescendants. The order of results
        /// follows that traversal.
        /// </summary>
        public List<SnippetModel> getSnippets()
        {
            var snippets = new List<SnippetModel>();

            foreach(SectionModel s in Globals.ProjectData.Sections)
            {
                foreach (SnippetModel sn in s.Snippets)
                {
                    // Guid equality, so only snippets tagged with exactly this source's current ID
                    // are collected.
                    if (sn.SourceID == ID)
                    {
                        snippets.Add(sn);
                    }
                }

                foreach (TaskModel t in s.Tasks)
                {
                    foreach(SnippetModel sn in t.Snippets)
                    {
                        if (sn.SourceID == ID)
                        {
                            snippets.Add(sn);
                        }
                    }
                }

                // Descendants are asked of the section itself, so nested sections are reached
                // without recursion here.
                foreach(SectionModel sd in s.getDescendants(s))
                {
                    foreach (SnippetModel sn in sd.Snippets)
                    {
                        if (sn.SourceID == ID)
                        {
                            snippets.Add(sn);
                        }
                    }

                    foreach (TaskModel t in sd.Tasks)
                    {
                        foreach (SnippetModel sn in t.Snippets)
                        {
                            if (sn.SourceID == ID)
                            {
                                snippets.Add(sn);
                            }
                        }
                    }
                }
            }

            return snippets;
        }

        /// <summary>
        /// Recomputes MetaDataComplete from the current field values by source type. Text fields
        /// count only when they are non-null and not blank after trimming, so "   " fails. Example:
        /// a Website with Title "Guide", WebsiteName "Docs" and WebsiteUrl "  " comes out false
        /// because the trimmed URL is empty.
        /// </summary>
        public void updateMetaDataComplete()
        {
            switch (type)
            {
                case SourceType.Unspecified:
                    {
                        // Only the first author is checked, so a list whose first entry is
                        // non-blank passes even if later entries are blank. An empty Authors list
                        // fails on the Count test before Authors[0] is read.
                        if(Title != null && Title.Trim() != "" && Authors != null && Authors.Count > 0 && Authors[0].Trim() != "" && AccessDate != null)
                        {
                            MetaDataComplete = true;
                        }
                        else
                        {
                            MetaDataComplete = false;
                        }
                        break;
                    }

                case SourceType.Book:
                    {
                        // Book adds a non-blank Publisher and a PublishDate that has a value to
                        // the Unspecified rules.
                        if (Title != null && Title.Trim() != "" && Authors != null && Authors.Count > 0 && Authors[0].Trim() != "" && Publisher != null && Publisher.Trim() != "" && PublishDate != null && AccessDate != null)
                        {
                            MetaDataComplete = true;
                        }
                        else
                        {
                            MetaDataComplete = false;
                        }
                        break;
                    }
                case SourceType.Journal:
                    {
                        // Journal needs everything Book does plus a non-blank journal name, volume
                        // and issue.
                        if (Title != null && Title.Trim() != "" && Authors != null && Authors.Count > 0 && Authors[0].Trim() != "" && Publisher != null && Publisher.Trim() != "" && JournalName != null && JournalName.Trim() != "" && JournalVolume != null && JournalVolume.Trim() != "" && JournalIssue != null && JournalIssue.Trim() != "" && PublishDate != null && AccessDate != null)
                        {
                            MetaDataComplete = true;
                        }
                        else
                        {
                            MetaDataComplete = false;
                        }
                        break;
                    }
                case SourceType.Website:
                    {
                        // Website needs no authors or publisher, only title, site name, URL and
                        // access date.
                        if (Title != null && Title.Trim() != "" && WebsiteName != null && WebsiteName.Trim() != "" && WebsiteUrl != null && WebsiteUrl.Trim() != "" && AccessDate != null)
                        {
                            MetaDataComplete = true;
                        }
                        else
                        {
                            MetaDataComplete = false;
                        }
                        break;
                    }
                case SourceType.Custom:
                    {
                        // Custom sources are treated as complete whatever their fields hold.
                        MetaDataComplete = true;
                        break;
                    }
                // Any other type value leaves MetaDataComplete as it was.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change notification. Adding to or removing from
        /// it notifies only through the collection's own events.
        /// </summary>
        public ObservableCollection<HighlightModel> Highlights
        {
            get
            {
                return highlights;
            }
            set
            {
                Set(() => Highlights, ref highlights, value);
            }
        }

        public ObservableCollection<int> OcrPages
        {
            get
            {
                return ocrPages;
            }
            set
            {
                Set(() => OcrPages, ref ocrPages, value);
            }
        }

        public ObservableCollection<String> ModifiedFields
        {
            get
            {
                return modifiedFields;
            }
            set
            {
                Set(() => ModifiedFields, ref modifiedFields, value);
            }
        }

        public String Title
        {
            get
            {
                return title;
            }
            set
            {
                Set(() => Title, ref title, value);
            }
        }

        public String BookSubtitle
        {
            get
            {
                return bookSubtitle;
            }
            set
            {
                Set(() => BookSubtitle, ref bookSubtitle, value);
            }
        }

        public String BookEdition
        {
            get
            {
                return bookEdition;
            }
            set
            {
                Set(() => BookEdition, ref bookEdition, value);
            }
        }

        public ObservableCollection<String> Editors
        {
            get
            {
                return editors;
            }
            set
            {
                Set(() => Editors, ref editors, value);
            }
        }

        public ObservableCollection<String> Authors
        {
            get
            {
                return authors;
            }
            set
            {
                Set(() => Authors, ref authors, value);
            }
        }

        public String Publisher
        {
            get
            {
                return publisher;
            }
            set
            {
                Set(() => Publisher, ref publisher, value);
            }
        }

        /// <summary>
        /// Exposes the bookPublishLocation field under a shorter property name.
        /// </summary>
        public String PublishLocation
        {
            get
            {
                return bookPublishLocation;
            }
            set
            {
                Set(() => PublishLocation, ref bookPublishLocation, value);
            }
        }

        /// <summary>
        /// Nullable, so an unset publish date stays distinct from any real date; Book and Journal
        /// require it to have a value.
        /// </summary>
        public DateTime? PublishDate
        {
            get
            {
                return publishDate;
            }
            set
            {
                Set(() => PublishDate, ref publishDate, value);
            }
        }

        public String JournalName
        {
            get
            {
                return journalName;
            }
            set
            {
                Set(() => JournalName, ref journalName, value);
            }
        }

        public String JournalVolume
        {
            get
            {
                return journalVolume;
            }
            set
            {
                Set(() => JournalVolume, ref journalVolume, value);
            }
        }

        public String JournalIssue
        {
            get
            {
                return journalIssue;
            }
            set
            {
                Set(() => JournalIssue, ref journalIssue, value);
            }
        }

        public String SourceLocation
        {
            get
            {
                return sourceLocation;
            }
            set
            {
                Set(() => SourceLocation, ref sourceLocation, value);
            }
        }

        public String WebsiteName
        {
            get
            {
                return websiteName;
            }
            set
            {
                Set(() => WebsiteName, ref websiteName, value);
            }
        }

        public String WebsiteUrl
        {
            get
            {
                return websiteUrl;
            }
            set
            {
                Set(() => WebsiteUrl, ref websiteUrl, value);
            }
        }

        public DateTime AccessDate
        {
            get
            {
                return accessDate;
            }
            set
            {
                Set(() => AccessDate, ref accessDate, value);
            }
        }

        /// <summary>
        /// Writable, so the generated Guid can be replaced. Snippets tagged with the old value then
        /// no longer match in getSnippets.
        /// </summary>
        public Guid ID
        {
            get
            {
                return id;
            }
            set
            {
                Set(() => ID, ref id, value);
            }
        }

        /// <summary>
        /// Holds only what the last updateMetaDataComplete call, or a direct assignment, stored. It
        /// can be stale after other fields change.
        /// </summary>
        public bool MetaDataComplete
        {
            get
            {
                return metaDataComplete;
            }
            set
            {
                Set(() => MetaDataComplete, ref metaDataComplete, value);
            }
        }

        public SourceType Type
        {
            get
            {
                return type;
            }
            set
            {
                Set(() => Type, ref type, value);
            }
        }
    }
}
