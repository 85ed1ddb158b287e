/*
 * Tests of the project's file work. They cover writing and reading .cwp project XML through
 * ProjectDataSerializer, falling back to a backup when the file is damaged, packing a .cwh zip
 * archive, and the recent-projects list kept by Settings. Each test instance gets its own temp
 * folder, which Dispose deletes. Globals.recentProjects is cleared before and after each test
 * because it is shared static state. MakeProject builds a small project: one section with a
 * snippet and a child section, plus one source.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using WritingHelper.Models;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Save, open, export and the recent-projects list: the file work behind MainViewModel's project jobs.
    /// </summary>
    [Collection("Globals")]
    public class ProjectFileTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps files such as essay_backup.cwp from one test out of
        /// another's folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wh-tests-" + Guid.NewGuid().ToString("N"));

        public ProjectFileTests()
        {
            Directory.CreateDirectory(folder);
            Globals.recentProjects.Clear();
        }

        public void Dispose()
        {
            Globals.recentProjects.Clear();
            Directory.Delete(folder, true);
        }

        private static ProjectDataModel MakeProject(string title)
        {
            // The recent-projects test checks WrittenWordCount 42 and, for a project titled "",
            // the substitute title.
            ProjectDataModel project = new ProjectDataModel { ProjectTitle = title, AuthorName = "Ada", WordCount = 1500, WrittenWordCount = 42, ReferenceStyle = "APA", UserSpecifiedGuid = Guid.NewGuid() };
            SectionModel intro = new SectionModel { Name = "Introduction", Colour = "#FF112233" };
            intro.Snippets.Add(new SnippetModel { Content = "A first thought." });
            intro.ChildSections.Add(new SectionModel { Name = "Background", Colour = "#FF112233" });
            project.Sections.Add(intro);
            project.Sources.Add(new SourceModel { Title = "A Book", Type = SourceType.Book });
            return project;
        }

        [Fact]
        public void SavedProjectReadsBackWithItsStructure()
        {
            string path = Path.Combine(folder, "essay.cwp");
            ProjectDataSerializer.WriteXML(MakeProject("On Rivers"), path);

            ProjectDataModel read = ProjectDataSerializer.ReadXML(path);

            Assert.Equal("On Rivers", read.ProjectTitle);
            Assert.Equal("Ada", read.AuthorName);
            Assert.Equal(1500, read.WordCount);
            Assert.Equal("Introduction", read.Sections[0].Name);
            Assert.Equal("Background", read.Sections[0].ChildSections[0].Name);
            Assert.Equal("A first thought.", read.Sections[0].Snippets[0].Content);
            Assert.Equal(SourceType.Book, read.Sources[0].Type);
            // A successful write leaves no _backup copy next to the project file.
            Assert.False(File.Exists(Path.Combine(folder, "essay_backup.cwp")));
        }

        [Fact]
        public void DamagedProjectOpensFromItsBackupWhichThenStandsAsTheProjectFile()
        {
            string path = Path.Combine(folder, "essay.cwp");
            ProjectDataSerializer.WriteXML(MakeProject("On Rivers"), path);
            // The good copy is stored as the backup, then the project file is cut short so it is
            // no longer valid XML.
            File.Copy(path, Path.Combine(folder, "essay_backup.cwp"));
            File.WriteAllText(path, "<ProjectDataModel><Proj");

            Assert.Equal("On Rivers", ProjectDataSerializer.ReadXML(path).ProjectTitle);
            // Once read, the backup is gone: it has taken the damaged file's place. The second
            // read therefore succeeds from the project path alone.
            Assert.False(File.Exists(Path.Combine(folder, "essay_backup.cwp")));
            Assert.Equal("On Rivers", ProjectDataSerializer.ReadXML(path).ProjectTitle);
        }

        [Fact]
        public void ArchiveHoldsTheProjectFileThatOpensAgain()
        {
            ProjectDataModel project = MakeProject("Archived");
            Globals.ProjectPath = Path.Combine(folder, "archived.cwp");
            ProjectDataSerializer.WriteXML(project, Globals.ProjectPath);
            string archive = Path.Combine(folder, "archived.cwh");

            // createArchiveFile reports success as true.
            Assert.True(project.createArchiveFile(archive));

            // Unpacked as MainViewModel.LoadFromArchive does: the one .cwp at the top of the archive.
            string unpacked = Path.Combine(folder, "unpacked");
            ZipFile.ExtractToDirectory(archive, unpacked);
            // Single throws unless exactly one .cwp sits at the top of the archive.
            string projectFile = Directory.GetFiles(unpacked, "*", SearchOption.TopDirectoryOnly).Single(f => Path.GetExtension(f) == ".cwp");
            Assert.Equal("Archived", ProjectDataSerializer.ReadXML(projectFile).ProjectTitle);
        }

        [Fact]
        public void RecentProjectsListSavedProjectsNewestFirstAndSkipsMissingOnes()
        {
            Settings settings = new Settings();
            string older = Path.Combine(folder, "older.cwp");
            string newer = Path.Combine(folder, "newer.cwp");
            ProjectDataSerializer.WriteXML(MakeProject("Older"), older);
            ProjectDataSerializer.WriteXML(MakeProject(""), newer);
            // The older file's write time is set two days back, so the newest-first order does not
            // depend on how quickly the two writes happened.
            File.SetLastWriteTime(older, DateTime.Now.AddDays(-2));

            // Adding a path returns true the first time and false for the same path again.
            Assert.True(settings.addToProjectLocations(older));
            Assert.False(settings.addToProjectLocations(older));
            // No file is ever written at this path. It is recorded here but is expected to be left
            // out of the list.
            settings.addToProjectLocations(Path.Combine(folder, "gone.cwp"));
            settings.addToProjectLocations(newer);

            var recent = settings.getRecentProjects();

            // Newest first: the newer project has an empty title, which is shown as "un-named
            // project". The missing gone.cwp gives no entry.
            Assert.Equal(new[] { "un-named project", "Older" }, recent.Select(r => r.ProjectTitle));
            // The recent entry gives the written word count as a string.
            Assert.Equal("42", recent[1].WrittenWordCount);
        }
    }
}
