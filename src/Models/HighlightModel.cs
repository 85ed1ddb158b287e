/*
 * Represents one highlighted passage of a PDF source: its text, page range, character position,
 * the rectangles drawn on the PDF, and the IDs of snippets made from it. Each property raises
 * change notifications through the MVVM base class so bound views update. The highlight stores
 * only the ID of its section, and its helpers resolve that ID, and the snippets that point back at
 * this highlight, by walking the project held in Globals.ProjectData, so they need a loaded
 * project. Cloning produces an independent copy with its own identity.
 */
using GalaSoft.MvvmLight;
using Patagames.Pdf;
using Patagames.Pdf.Net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace WritingHelper.Models
{
    public class HighlightModel : ObservableObject
    {
        /// <summary>
        /// Gives every new highlight a fresh ID, the current time and empty collections, so callers
        /// and clone can add to the lists straight away without null checks.
        /// </summary>
        public HighlightModel()
        {
            this.HightlightID = Guid.NewGuid();
            this.CreationTime = DateTime.Now;

            this.associatedSnippetGuids = new ObservableCollection<Guid>();
            this.annotationBoundingBox = new ObservableCollection<ObservableCollection<FS_RECTF>>();

        }

        private Guid hightlightID;
        public Guid HightlightID
        {
            get
            {
                return hightlightID;
            }
            set
            {
                Set(() => this.HightlightID, ref this.hightlightID, value);
            }
        }

        private ObservableCollection<ObservableCollection<FS_RECTF>> annotationBoundingBox;
        //The list of locations in the attached PDF of the highlighted section.
        public ObservableCollection<ObservableCollection<FS_RECTF>> AnnotationBoundingBox
        {
            get
            {
                return annotationBoundingBox;
            }
            set
            {

                Set(() => this.AnnotationBoundingBox, ref this.annotationBoundingBox, value);
            }
        }

        private ObservableCollection<Guid> associatedSnippetGuids;
        public ObservableCollection<Guid> AssociatedSnippetGuids
        {
            get
            {
                return this.associatedSnippetGuids;
            }
            set
            {
                Set(() => this.AssociatedSnippetGuids, ref this.associatedSnippetGuids, value);
            }
        }

        private int startPage;
        public int StartPage
        {
            get
            {
                return startPage;
            }
            set
            {
                Set(() => this.StartPage, ref this.startPage, value);
            }
        }
        private int endPage;
        public int EndPage
        {
            get
            {
                return this.endPage;

            }
            set
            {
                Set(() => this.EndPage, ref this.endPage, value);
            }
        }

        private int posCharOnPage;
        public int PosCharOnPage
        {
            get
            {
                return posCharOnPage;
            }
            set
            {
                Set(() => this.PosCharOnPage, ref this.posCharOnPage, value);
            }
        }

        private int startIndex;
        public int StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                Set(() => this.StartIndex, ref this.startIndex, value);
            }
        }
        private DateTime creationTime;
        public DateTime CreationTime
        {
            get
            {
                return creationTime;
            }
            set
            {
                Set(() => this.CreationTime, ref this.creationTime, value);
            }
        }

        private Guid sectionID;
        public Guid SectionID
        {
            get
            {
                return sectionID;
            }
            set
            {
                Set(() => this.SectionID, ref this.sectionID, value);
            }
        }

        private string sourceContent;
        public string SourceContent
        {
            get
            {
                return this.sourceContent;
            }
            set
            {
                Set(() => this.SourceContent, ref this.sourceContent, value);
            }
        }

        private string content;
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                Set(() => this.Content, ref this.content, value);
            }
        }

        /// <summary>
        /// Converts the owning section's colour string to a PDF colour by parsing the two-character
        /// hex pairs at offsets 3, 5 and 7 as red, green and blue, so the first three characters
        /// are skipped. For example "#FF1E90FF" gives r = 0x1E = 30, g = 0x90 = 144, b = 0xFF =
        /// 255, and the FF pair is not used. A string shorter than nine characters makes Substring
        /// throw.
        /// </summary>
        public FS_COLOR getPDFHighlightColour()
        {
            // Going through getSection means a highlight whose section no longer exists is
            // coloured as, and reassigned to, the first section.
            string colour = this.getSection().Colour;
            int r = int.Parse(colour.Substring(3, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            int g = int.Parse(colour.Substring(5, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            int b = int.Parse(colour.Substring(7, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            FS_COLOR output = new FS_COLOR(r, g, b);
            return output;
        }

        /// <summary>
        /// Finds the section whose ID matches SectionID, checking each top-level section and then
        /// only its direct children, so a section nested deeper is not found. The first match wins.
        /// </summary>
        public SectionModel getSection()
        {
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                if (section.SectionID == this.SectionID)
                {
                    return section;
                }
                else
                {
                    foreach (SectionModel childSection in section.ChildSections)
                    {
                        if (childSection.SectionID == this.SectionID)
                        {
                            return childSection;
                        }
                    }
                }
            }
            //If section is not found, default to the first section.
            this.SectionID = Globals.ProjectData.Sections[0].SectionID;
            // The fallback also rewrites this highlight's SectionID, so a failed lookup has a side
            // effect; it needs at least one top-level section to exist.
            return Globals.ProjectData.Sections[0];
        }

        /// <summary>
        /// Collects every snippet whose HighlightID equals this highlight's ID, pairing each with
        /// its owner, which is either the section or the task that holds it. It searches top-level
        /// sections and their direct children, looking in each one's own snippets and in its tasks'
        /// snippets. Returns an empty list when nothing matches.
        /// </summary>
        public List<(object, SnippetModel)> getAssociatedSnippets()
        {

            List<(object, SnippetModel)> snippets = new List<(object, SnippetModel)>();
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {
                foreach (SnippetModel snippet in section.Snippets)
                {
                    if (snippet.HighlightID == this.HightlightID)
                    {
                        snippets.Add((section, snippet));
                    }
                }

                foreach (TaskModel task in section.Tasks)
                {

                    foreach (SnippetModel snippet in task.Snippets)
                    {
                        if (snippet.HighlightID == this.HightlightID)
                        {
                            snippets.Add((task, snippet));
                        }
                    }
                }

                foreach (SectionModel childSection in section.ChildSections)
                {
                    foreach (SnippetModel snippet in childSection.Snippets)
                    {
                        if (snippet.HighlightID == this.HightlightID)
                        {
                            snippets.Add((childSection, snippet));
                        }
                    }
                    foreach (TaskModel task in childSection.Tasks)
                    {

                        foreach (SnippetModel snippet in task.Snippets)
                        {
                            if (snippet.HighlightID == this.HightlightID)
                            {
                                snippets.Add((task, snippet));
                            }
                        }
                    }
                }
            }
            return snippets;
        }


        /// <summary>
        /// Builds a copy that shares no collections with this highlight: the new object keeps the
        /// HightlightID and CreationTime its constructor gave it rather than these, while section,
        /// pages, positions, text, snippet IDs and rectangles are copied across.
        /// </summary>
        public HighlightModel clone()
        {
            HighlightModel newHighlight = new HighlightModel();
            newHighlight.SectionID = this.SectionID;
            newHighlight.StartPage = this.StartPage;
            newHighlight.EndPage = this.EndPage;
            newHighlight.PosCharOnPage = this.PosCharOnPage;
            newHighlight.StartIndex = this.StartIndex;
            newHighlight.SourceContent = this.SourceContent;
            newHighlight.Content = this.Content;


            // Both levels of the nested rectangle list are copied into fresh collections, so
            // adding or removing rectangles on the clone leaves the original's lists untouched.
            ObservableCollection<Guid> associatedSnippetGuidsCopy = new ObservableCollection<Guid>();
            ObservableCollection<ObservableCollection<FS_RECTF>> annotationBoundingBoxCopy = new ObservableCollection<ObservableCollection<FS_RECTF>>();


            foreach (var guid in this.AssociatedSnippetGuids)
            { associatedSnippetGuidsCopy.Add(guid); }
            foreach (var snipAnnotationList in this.AnnotationBoundingBox)
            {

                var snipCopy = new ObservableCollection<FS_RECTF>();
                foreach (var item in snipAnnotationList)
                {
                    snipCopy.Add(item);
                }
                annotationBoundingBoxCopy.Add(snipCopy);
            }

            // The copies are then copied again into the collections the clone's constructor
            // created, rather than assigned, so the clone keeps the collection instances it was
            // built with.
            foreach (var guid in associatedSnippetGuidsCopy)
            {
                newHighlight.AssociatedSnippetGuids.Add(guid);
            }
            foreach (var snipAnnotationList in annotationBoundingBoxCopy)
            {

                var snipCopy = new ObservableCollection<FS_RECTF>();
                foreach (var item in snipAnnotationList)
                {
                    snipCopy.Add(item);
                }
                newHighlight.AnnotationBoundingBox.Add(snipCopy);
            }
            return newHighlight;
        }

    }


}
