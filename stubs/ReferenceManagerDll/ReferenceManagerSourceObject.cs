// Stand-in for the maker's ReferenceManagerDll library, which can't be had: the details of one
// source found by the reference search.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ReferenceManagerDll
{
    /// <summary>
    /// The details of one source. ModifiedFields is filled by the program as the user edits:
    /// a field key followed by that field's original value.
    /// </summary>
    public class ReferenceManagerSourceObject
    {
        public SourceType Type { get; set; } = SourceType.Unspecified;
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string JournalName { get; set; }
        public string Publisher { get; set; }
        public string CityPublished { get; set; }
        public string DOI { get; set; }
        public string URL { get; set; }
        public string Edition { get; set; }
        public string Issue { get; set; }
        public string Level { get; set; }
        public string Magazine { get; set; }
        public string ConferenceName { get; set; }
        public string ConferenceLocation { get; set; }
        public string PagesUsed { get; set; }
        public string University { get; set; }
        public string Volume { get; set; }
        public DateTime? PublishedDate { get; set; }
        public ObservableCollection<string> Authors { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<string> Editors { get; set; } = new ObservableCollection<string>();
        public List<string> ModifiedFields { get; set; } = new List<string>();

        /// <summary>
        /// A copy whose lists are new lists holding the same entries, so editing the copy's
        /// authors, editors or modified fields leaves this object's unchanged.
        /// </summary>
        public ReferenceManagerSourceObject Clone()
        {
            ReferenceManagerSourceObject copy = (ReferenceManagerSourceObject)MemberwiseClone();
            copy.Authors = new ObservableCollection<string>(Authors);
            copy.Editors = new ObservableCollection<string>(Editors);
            copy.ModifiedFields = new List<string>(ModifiedFields);
            return copy;
        }
    }

    /// <summary>
    /// The source shown by one row of the search results.
    /// </summary>
    public class SourceData : ReferenceManagerSourceObject
    {
    }
}
