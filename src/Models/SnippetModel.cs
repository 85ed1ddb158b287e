/*
 * Models one snippet of text taken from a source, with a reworded version, its page, a link to a
 * highlight in that source, and flags that track rewording and citation completeness. Like a
 * section, it stores no parent; getParent and GetSource search Globals.ProjectData by Guid. clone
 * copies every field and attaches the copy beside the original. It also gives the copy its own
 * copy of the linked highlight, so the two snippets do not share one.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;

namespace WritingHelper.Models
{
    public class SnippetModel : ObservableObject
    {
        // generals
        Guid snippetID;
        public Guid SnippetID { get { return snippetID; } set { Set(() => SnippetID, ref snippetID, value); } }
        string name;
        public string Name { get { return name; } set { Set(() => Name, ref name, value); } }
        string content;
        public string Content { get { return content; } set { Set(() => Content, ref content, value); } }

        public string RewordedContent { get { return rewordedContent; } set { Set(() => RewordedContent, ref rewordedContent, value); } }
        string rewordedContent;

        // Source information for reference sets
        Guid sourceID;
        /// <summary>
        /// Guid.Empty means no source is linked, and GetSource and updateMetaDataComplete then find
        /// nothing.
        /// </summary>
        public Guid SourceID { get { return sourceID; } set { Set(() => SourceID, ref sourceID, value); } }

        Guid highlightID;
        public Guid HighlightID { get { return highlightID; } set { Set(() => HighlightID, ref highlightID, value); } }

        string sourcePage;
        public string SourcePage { get { return sourcePage; } set { Set(() => SourcePage, ref sourcePage, value); } }

        public string originalSourcePage;

        int positionX;
        public int PositionX { get { return positionX; } set { Set(() => PositionX, ref positionX, value); } }
        int positionY;
        public int PositionY { get { return positionY; } set { Set(() => PositionY, ref positionY, value); } }

        bool? hasBeenReworded = null;
        public bool? HasBeenReworded { get { return hasBeenReworded; } set { Set(() => HasBeenReworded, ref hasBeenReworded, value); } }

        bool metaDataComplete = false;
        public bool MetaDataComplete{get{return metaDataComplete;} set{Set(() => MetaDataComplete, ref metaDataComplete, value);}}

        bool isCustom = false;
        public bool IsCustom { get { return isCustom; } set { Set(() => IsCustom, ref isCustom, value); } }

        bool isQuote = false;
        public bool IsQuote { get { return isQuote; } set { Set(() => IsQuote, ref isQuote, value); } }

        public SnippetModel() { this.SnippetID = Guid.NewGuid(); }

        /// <summary>
        /// Within each top-level section the search checks the snippets of its tasks, then its own
        /// snippets, then, for each descendant, that descendant's task snippets and its own
        /// snippets. It returns the owning TaskModel or SectionModel, or null when no snippet with
        /// this SnippetID is found. Only tasks held directly by sections are searched.
        /// </summary>
        public object getParent() {
            foreach (SectionModel topLevelSection in Globals.ProjectData.Sections)
            {
                foreach (TaskModel childTask in topLevelSection.Tasks)
                {
                    foreach (SnippetModel childSnippet in childTask.Snippets)
                    { 
                        if(childSnippet.SnippetID == this.SnippetID)
                            return childTask;
                    }
                }
                foreach (SnippetModel childSnippet in topLevelSection.Snippets)
                {
                    if (childSnippet.SnippetID == this.SnippetID)
                        return topLevelSection;
                }
                foreach (SectionModel descendant in topLevelSection.getDescendants(topLevelSection))
                {
                    foreach (TaskModel childTask in descendant.Tasks)
                    {
                        foreach (SnippetModel childSnippet in childTask.Snippets)
                        {
                            if (childSnippet.SnippetID == this.SnippetID)
                                return childTask;
                        }
                    }
                    foreach (SnippetModel childSnippet in descendant.Snippets)
                    {
                        if (childSnippet.SnippetID == this.SnippetID)
                            return descendant;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first source in the project whose ID equals SourceID, or null when the
        /// snippet is unlinked or no source matches.
        /// </summary>
        public SourceModel GetSource()
        {
            SourceModel associatedSource = null;
            if (SourceID != Guid.Empty)
            {
                foreach (SourceModel source in Globals.ProjectData.Sources){
                    if (source.ID == SourceID){
                        associatedSource = source;
                        break;
                    }
                }
            }
            return associatedSource;
        }
        /// <summary>
        /// Refreshes the linked source's own flag first, then copies it here. Book sources also
        /// need a non-blank SourcePage, so a book with page "  " gives false even when the source
        /// itself is complete. If no source is found, MetaDataComplete keeps its current value.
        /// </summary>
        public void updateMetaDataComplete() {
            SourceModel associatedSource = null;
            if (SourceID != Guid.Empty)
            {
                // Unlike GetSource, this loop does not stop at a match, so the last source with
                // the ID is the one used.
                foreach (SourceModel source in Globals.ProjectData.Sources)
                {
                    if (source.ID == SourceID)
                    {
                        associatedSource = source;
                    }
                }
            }
            if (associatedSource != null)
            {
                associatedSource.updateMetaDataComplete();
                if (associatedSource.Type != SourceType.Book)
                {
                    this.MetaDataComplete = associatedSource.MetaDataComplete;
                }
                else
                {
                    if (this.SourcePage != null && this.SourcePage.Trim() != "") { this.MetaDataComplete = associatedSource.MetaDataComplete; }
                    else { this.MetaDataComplete = false; }
                }
            }
        }
        
        /// <summary>
        /// Returns a copy with a new SnippetID, appended to the same section or task collection
        /// that holds the original in Globals.ProjectData. SectionModel.clone then moves it from
        /// there into the new section.
        /// </summary>
        public SnippetModel clone()
        {
            SnippetModel clonedModel = new SnippetModel();
            clonedModel.SnippetID = Guid.NewGuid();
            clonedModel.Name = this.Name;
            clonedModel.Content = this.Content;
            clonedModel.RewordedContent = this.RewordedContent;
            clonedModel.HighlightID = this.HighlightID;
            clonedModel.SourceID = this.SourceID;
            clonedModel.SourcePage = this.SourcePage;
            clonedModel.originalSourcePage = this.originalSourcePage;
            clonedModel.PositionX = this.PositionX;
            clonedModel.PositionY = this.PositionY;
            clonedModel.HasBeenReworded = this.HasBeenReworded;
            clonedModel.MetaDataComplete = this.MetaDataComplete;
            clonedModel.IsQuote = this.IsQuote;
            clonedModel.IsCustom = this.IsCustom;

            var parent = this.getParent();
            if (parent.ToString().Contains("SectionModel"))
            {
                (parent as SectionModel).Snippets.Add(clonedModel);

            }
            else if (parent.ToString().Contains("TaskModel"))
            {
                (parent as TaskModel).Snippets.Add(clonedModel);
            }
            // When the original's highlight is found in its source, the copy gets a clone of that
            // highlight listing only the copy's SnippetID. HighlightID is then repointed to the
            // new highlight.
            var source = this.GetSource();
            if (source != null) {
                foreach (HighlightModel highlight in source.Highlights)
                {
                    if (highlight.HightlightID == this.HighlightID)
                    {
                        HighlightModel clonedHighlight = highlight.clone();
                        clonedHighlight.AssociatedSnippetGuids.Clear(); //clone assigns an SnippetGuids, so need to wipe this so we don't get flow on of unneccessary stuffs
                        clonedHighlight.AssociatedSnippetGuids.Add(clonedModel.SnippetID);
                        source.Highlights.Add(clonedHighlight);
                        clonedModel.HighlightID = clonedHighlight.HightlightID;
                        // Leaving the loop right after adding to Highlights also stops enumeration
                        // of a collection that was just modified.
                        break;
                    }
                }
            }
            return clonedModel;
        }
    }
}
