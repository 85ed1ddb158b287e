/*
 * Checks the section, task and snippet models against the global project data. Each test first
 * resets Globals.ProjectData through Root, builds a small tree by hand, and then asserts what
 * clone, getParent, getDescendants and getParentSection return or change. Every test writes the
 * same shared global, so the class sits in the Globals collection, and xUnit does not run tests in
 * one collection in parallel with each other.
 */
using System.Linq;
using WritingHelper.Models;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// The model rules that the structure screens' add, copy and move rest on.
    /// </summary>
    [Collection("Globals")]
    public class StructureTests
    {
        /// <summary>
        /// Replaces the project data with a fresh model that holds one top-level section, so no
        /// test sees sections, sources or identifiers left behind by another.
        /// </summary>
        private static SectionModel Root()
        {
            Globals.ProjectData = new ProjectDataModel();
            SectionModel root = new SectionModel { Name = "Body", Colour = "#FF445566" };
            Globals.ProjectData.Sections.Add(root);
            return root;
        }

        [Fact]
        public void CopiedSubsectionIsDeepWithNewIdsBesideTheOriginal()
        {
            SectionModel root = Root();
            SectionModel part = new SectionModel { Name = "Part", Colour = root.Colour };
            SectionModel detail = new SectionModel { Name = "Detail", Colour = root.Colour };
            TaskModel task = new TaskModel { Content = "Check figures" };
            part.ChildSections.Add(detail);
            detail.Tasks.Add(task);
            task.Snippets.Add(new SnippetModel { Content = "Figure 2" });
            part.Snippets.Add(new SnippetModel { Content = "Opening" });
            root.ChildSections.Add(part);

            // clone is given no target, yet the next assertion expects the copy in
            // root.ChildSections directly after part, so clone itself must put the copy beside the
            // original.
            SectionModel copy = part.clone();

            Assert.Equal(new[] { part, copy }, root.ChildSections);
            Assert.NotEqual(part.SectionID, copy.SectionID);
            // The copy is deep: its nested section gets a new identifier, while the task snippet
            // inside it and the section's own snippet keep their text.
            Assert.Equal("Detail", copy.ChildSections.Single().Name);
            Assert.NotEqual(detail.SectionID, copy.ChildSections[0].SectionID);
            Assert.Equal("Figure 2", copy.ChildSections[0].Tasks.Single().Snippets.Single().Content);
            Assert.Equal("Opening", copy.Snippets.Single().Content);
            // The original keeps exactly what it had.
            Assert.Single(part.ChildSections);
            Assert.Single(detail.Tasks);
            Assert.Single(task.Snippets);
            Assert.Single(part.Snippets);
        }

        [Fact]
        public void ParentsAreFoundAtEveryDepth()
        {
            SectionModel root = Root();
            SectionModel level2 = new SectionModel();
            SectionModel level3 = new SectionModel();
            SectionModel level4 = new SectionModel();
            TaskModel task = new TaskModel();
            SnippetModel inTask = new SnippetModel();
            SnippetModel inSection = new SnippetModel();
            root.ChildSections.Add(level2);
            level2.ChildSections.Add(level3);
            level3.ChildSections.Add(level4);
            level4.Tasks.Add(task);
            task.Snippets.Add(inTask);
            level3.Snippets.Add(inSection);

            // A top-level section's parent is the project data itself, not a section, and a
            // section that is attached to nothing returns null.
            Assert.Same(Globals.ProjectData, root.getParent());
            Assert.Same(level3, level4.getParent());
            // getDescendants leaves out the section it starts from and lists the chain from the
            // outermost level inward.
            Assert.Equal(new[] { level2, level3, level4 }, root.getDescendants(root));
            // A snippet's parent is whichever holder lists it, which may be a task or a section.
            Assert.Same(task, inTask.getParent());
            Assert.Same(level3, inSection.getParent());
            Assert.Same(level4, task.getParentSection());
            Assert.Null(new SectionModel().getParent());
        }

        [Fact]
        public void ListViewModelKeepsTheProjectsIdentifier()
        {
            Root();
            System.Guid id = System.Guid.NewGuid();
            Globals.ProjectData.UserSpecifiedGuid = id;

            // The view model is thrown away, so only its constructor runs, and it must leave the
            // project's UserSpecifiedGuid unchanged.
            new WritingHelper.ViewModels.ListStructureViewModel();

            Assert.Equal(id, Globals.ProjectData.UserSpecifiedGuid);
        }

        [Fact]
        public void CopiedSnippetStaysInItsTaskWithItsOwnHighlight()
        {
            SectionModel root = Root();
            TaskModel task = new TaskModel { Content = "Read" };
            root.Tasks.Add(task);
            SourceModel source = new SourceModel { ID = System.Guid.NewGuid() };
            HighlightModel highlight = new HighlightModel { Content = "marked words" };
            source.Highlights.Add(highlight);
            Globals.ProjectData.Sources.Add(source);
            // The snippet and the highlight point at each other: the snippet holds SourceID and
            // HighlightID, and the highlight lists the snippet's ID.
            SnippetModel snippet = new SnippetModel { Content = "marked words", RewordedContent = "my words", HasBeenReworded = true, IsQuote = false, SourceID = source.ID, HighlightID = highlight.HightlightID };
            highlight.AssociatedSnippetGuids.Add(snippet.SnippetID);
            task.Snippets.Add(snippet);

            SnippetModel copy = snippet.clone();

            Assert.Equal(new[] { snippet, copy }, task.Snippets);
            Assert.NotEqual(snippet.SnippetID, copy.SnippetID);
            Assert.Equal("my words", copy.RewordedContent);
            Assert.True(copy.HasBeenReworded);
            // Each snippet keeps a highlight of its own in the source.
            Assert.Equal(2, source.Highlights.Count);
            // The copy's new highlight is appended at index 1 and lists only the copy, while the
            // original highlight still lists only the original snippet.
            Assert.NotEqual(highlight.HightlightID, copy.HighlightID);
            Assert.Equal(new[] { snippet.SnippetID }, highlight.AssociatedSnippetGuids);
            Assert.Equal(new[] { copy.SnippetID }, source.Highlights[1].AssociatedSnippetGuids);
        }
    }
}
