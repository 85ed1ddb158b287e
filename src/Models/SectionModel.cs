/*
 * Represents one section in the project's outline tree: a named, coloured node with notes, nested
 * child sections, snippets and tasks, identified by a fresh Guid. A section does not store its
 * parent; getParent finds it by searching down from the project's top-level sections by SectionID.
 * getFollowingSection and clone build on that search. Cloning relies on each child's clone
 * attaching itself to the original parent, and this clone then moves that copy over to the new
 * section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace WritingHelper.Models
{
    public class SectionModel : ObservableObject
    {
        Guid sectionID;
        public Guid SectionID { get { return sectionID; } set { Set(() => SectionID, ref sectionID, value); } }
        string name;
        public string Name { get { return name; } set { Set(() => Name, ref name, value); } }
        string notes;
        public String Notes { get { return notes; } set { Set(() => Notes, ref notes, value); } }
        string colour;
        public string Colour { get { return colour; } set { Set(() => Colour, ref colour, value); } } //as hex, for easy storage

        ObservableCollection<SectionModel> childSections;
        public ObservableCollection<SectionModel> ChildSections { get { return childSections; } set { Set(() => ChildSections, ref childSections, value); } }
        ObservableCollection<SnippetModel> snippets;
        public ObservableCollection<SnippetModel> Snippets { get { return snippets; } set { Set(() => Snippets, ref snippets, value); } }
        ObservableCollection<TaskModel> tasks;
        public ObservableCollection<TaskModel> Tasks { get { return tasks; } set { Set(() => Tasks, ref tasks, value); } }

        /// <summary>
        /// Every section gets a new SectionID here, clones included, so instances have distinct IDs
        /// unless the ID is set afterwards.
        /// </summary>
        public SectionModel()
        {
            this.childSections = new ObservableCollection<SectionModel>();
            this.snippets = new ObservableCollection<SnippetModel>();
            this.tasks = new ObservableCollection<TaskModel>();
            this.SectionID = Guid.NewGuid();
        }

        /// <summary>
        /// Returns the ProjectDataModel when this is a top-level section, otherwise the
        /// SectionModel whose ChildSections hold a section with this SectionID, or null when
        /// nothing matches. This overload searches Globals.ProjectData; the one below does the same
        /// over a given project.
        /// </summary>
        public object getParent() {
            foreach (SectionModel topLevelSection in Globals.ProjectData.Sections)
            {
                if (topLevelSection.SectionID == SectionID)
                    return Globals.ProjectData;
                foreach (SectionModel secondLevelSection in topLevelSection.ChildSections)
                {
                    if (secondLevelSection.SectionID == SectionID)
                        return topLevelSection;
                }
                // getDescendants flattens the whole subtree, so checking each descendant's
                // children covers the third level and deeper.
                foreach (SectionModel descendant in topLevelSection.getDescendants(topLevelSection))
                {
                    foreach (SectionModel child in descendant.ChildSections)
                    {
                        if (child.SectionID == this.SectionID) return descendant;
                    }
                }
            }
            return null;
        }
        public object getParent(ProjectDataModel parentProject)
        {
            foreach (SectionModel topLevelSection in parentProject.Sections)
            {
                if (topLevelSection.SectionID == SectionID)
                    return parentProject;
                foreach (SectionModel secondLevelSection in topLevelSection.ChildSections)
                {
                    if (secondLevelSection.SectionID == SectionID)
                        return topLevelSection;
                }
                foreach (SectionModel descendant in topLevelSection.getDescendants(topLevelSection))
                {
                    foreach (SectionModel child in descendant.ChildSections)
                    {
                        if (child.SectionID == this.SectionID) return descendant;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The section shown after this section's whole subtree in the given project: its next
        /// sibling, else the next sibling of the nearest ancestor that has one, else the next
        /// top-level section, or null at the end.
        /// </summary>
        public SectionModel getFollowingSection(ProjectDataModel project)
        {
            SectionModel current = this;
            object parent = current.getParent(project);
            // Climbs while the parent is a section; the type test relies on ToString giving the
            // type's full name. Example: with top-level A holding A1 and A2, followed by top-level
            // B, A1 yields A2. A2 is last in A, so the walk climbs to A and returns B. B itself
            // yields null.
            while (parent.ToString().Contains("SectionModel"))
            {
                SectionModel parentSection = parent as SectionModel;
                int index = parentSection.ChildSections.IndexOf(current);
                if (index != parentSection.ChildSections.Count - 1)
                {
                    return parentSection.ChildSections[index + 1];
                }
                current = parentSection;
                parent = current.getParent(project);
            }
            if (project.Sections.IndexOf(current) == project.Sections.Count - 1)
            {
                return null;
            }
            return project.Sections[project.Sections.IndexOf(current) + 1];
        }

        /// <summary>
        /// Direct children come first, followed by the descendants of each child in turn; a leaf
        /// gives an empty list.
        /// </summary>
        public List<SectionModel> getDescendants(SectionModel currentSection)
        {
            List<SectionModel> Descendants = new List<SectionModel>();
            Descendants.AddRange(currentSection.ChildSections);
            foreach (SectionModel section in currentSection.ChildSections)
            {
                Descendants.AddRange(getDescendants(section));
            }
            return Descendants;
        }

        /// <summary>
        /// Deep-copies this section, giving the copy and every nested section, snippet and task a
        /// new identity. The copy is appended to the same parent this section has in
        /// Globals.ProjectData.
        /// </summary>
        public SectionModel clone() {
            SectionModel clonedModel = new SectionModel();
            clonedModel.Name = this.Name;
            clonedModel.Notes = this.Notes;
            clonedModel.Colour = this.Colour;
            
            // The collections are snapshotted first because cloning a child adds that child's copy
            // to this section's own collections, since the child finds this section as its parent.
            // Enumerating the live collections would then break.
            List<SectionModel> originalChildSections = new List<SectionModel>();
            List<SnippetModel> originalSnippets = new List<SnippetModel>();
            List<TaskModel> originalTasks = new List<TaskModel>();
            
            foreach (SectionModel section in this.ChildSections)
            {
                originalChildSections.Add(section);
            }
            foreach (SnippetModel snippet in this.Snippets)
            {
                originalSnippets.Add(snippet);
            }
            
            foreach (TaskModel task in this.Tasks)
            {
                originalTasks.Add(task);
            }
            foreach (SectionModel oldModel in originalChildSections)
            {
                SectionModel newModel = oldModel.clone();
                // Takes the new copy back out of the original's ChildSections, where the child's
                // clone call appended it, before attaching it to the copy. Snippets and tasks
                // follow the same pattern.
                this.ChildSections.Remove(newModel);
                clonedModel.ChildSections.Add(newModel);
            }
            foreach (SnippetModel oldModel in originalSnippets)
            {
                SnippetModel newModel = oldModel.clone();
                this.Snippets.Remove(newModel);
                clonedModel.Snippets.Add(newModel);
            }
            foreach (TaskModel oldModel in originalTasks)
            {
                TaskModel newModel = oldModel.clone();
                this.Tasks.Remove(newModel);
                clonedModel.Tasks.Add(newModel);
            }

            var parent = this.getParent();
            // A nested copy is added at the end of its parent's ChildSections and keeps the
            // original's colour.
            if (parent.ToString().Contains("SectionModel")){
                //the model is a child (either direct or indirect) of the project.
                (parent as SectionModel).ChildSections.Add(clonedModel);

            }
            if (parent.ToString().Contains("ProjectDataModel")){
                //the model is one of the projects root level sections. In this case, we need to check if the colours have been duplicated.
                (parent as ProjectDataModel).Sections.Add(clonedModel);
                // The copy is already in Sections with the original's colour, so that colour
                // counts as used and getNewColour returns a different one. The new colour is then
                // spread to every descendant.
                Color candiColour = (parent as ProjectDataModel).getNewColour();
                clonedModel.Colour = candiColour.ToString();
                foreach (SectionModel descendant in clonedModel.getDescendants(clonedModel)){
                    descendant.Colour = candiColour.ToString();
                }
            }
            return clonedModel;
        }
    }
}
