/*
 * Tests of importing a structure map (StudySkillsJson) as project sections next to four existing
 * ones. Import builds an ImportFromMindMap whose ExistingSections are Unsorted, Bin, Introduction
 * and "Introduction (2)", and it checks the project that ImportFromStructureMapper returns. The
 * checks cover section order, names, nesting, tasks and colours. The order comes from the "doc"
 * tree and not from the node ids. With one root, the root itself is dropped. With several roots,
 * each root becomes a top-level section.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WritingHelper.Models;
using WritingHelper.Views;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// Importing a structure map beside the sections a project already has.
    /// </summary>
    [Collection("Globals")]
    public class ImportStructureTests
    {
        // Node ids run 0-6, while the doc tree lists Introduction (2) with Context (5) before Aims (4),
        // then Results (3), then Method (1). Define terms (6) sits below the subsection Aims.
        private const string Map = @"{""docTitle"":""Essay"",""nodes"":{
            ""0"":{""title"":""Essay"",""colour"":""#172b4d"",""cIds"":[1,2,3],""pIds"":[]},
            ""1"":{""title"":""Method"",""colour"":""#123456"",""cIds"":[],""pIds"":[0]},
            ""2"":{""title"":""Introduction"",""colour"":""#7d94fa"",""cIds"":[4,5],""pIds"":[0]},
            ""3"":{""title"":""Results"",""colour"":""#123456"",""cIds"":[],""pIds"":[0]},
            ""4"":{""title"":""Aims"",""colour"":""#395991"",""cIds"":[6],""pIds"":[2]},
            ""5"":{""title"":""Context"",""colour"":""#395991"",""cIds"":[],""pIds"":[2]},
            ""6"":{""title"":""Define terms"",""colour"":""#395991"",""cIds"":[],""pIds"":[4]}},
            ""doc"":[{""0"":[{""2"":[{""5"":[]},{""4"":[{""6"":[]}]}]},{""3"":[]},{""1"":[]}]}]}";

        /// <summary>
        /// keepMapColours picks between the map's own colours and palette colours. Either way, a
        /// colour or name already used by an existing section is not reused.
        /// </summary>
        private static ProjectDataModel Import(string map, bool keepMapColours)
        {
            ImportFromMindMap importer = new ImportFromMindMap
            {
                ExistingSections = new List<SectionModel>
                {
                    new SectionModel { Name = "Unsorted", Colour = "#FFFFFF9F" },
                    new SectionModel { Name = "Bin", Colour = "#FF888888" },
                    new SectionModel { Name = "Introduction", Colour = "#FF7D94FA" },
                    new SectionModel { Name = "Introduction (2)", Colour = "#FF7D94FA" }
                }
            };
            return importer.ImportFromStructureMapper(JsonConvert.DeserializeObject<StudySkillsJson>(map), keepMapColours);
        }

        [Fact]
        public void MapBecomesSectionsInDocumentOrderWithUnusedNamesAndPaletteColours()
        {
            ProjectDataModel project = Import(Map, false);

            // The returned project holds only Unsorted and Bin from the existing sections,
            // followed by the map's sections. The root "Essay" is not among them. Both
            // "Introduction" and "Introduction (2)" are taken, so the import is named
            // "Introduction (3)".
            Assert.Equal(new[] { "Unsorted", "Bin", "Introduction (3)", "Results", "Method" }, project.Sections.Select(s => s.Name));
            SectionModel intro = project.Sections[2];
            // Level-two nodes become child sections in "doc" order (Context before Aims). The
            // level-three node "Define terms" becomes a task of Aims rather than a section.
            Assert.Equal(new[] { "Context", "Aims" }, intro.ChildSections.Select(s => s.Name));
            Assert.Equal(new[] { "Define terms" }, intro.ChildSections[1].Tasks.Select(t => t.Content));
            Assert.Empty(intro.ChildSections[0].Tasks);
            // The first palette colour is taken by the existing Introduction.
            Assert.Equal(new[] { "#FF3FFA61", "#FF7BB45A", "#FFEFC8FA" }, project.Sections.Skip(2).Select(s => s.Colour));
            // Every section from getDescendants of the imported Introduction has that section's
            // colour, so children take the colour of their top-level section.
            Assert.Equal(new[] { "#FF3FFA61" }, intro.getDescendants(intro).Select(s => s.Colour).Distinct());
        }

        [Fact]
        public void KeptMapColoursGiveWayOnlyWhenAlreadyInUse()
        {
            // The kept colour stays in the map's own "#123456" form. The palette still starts at
            // its second colour, as in the first test.
            ProjectDataModel project = Import(Map, true);

            // Introduction's #7d94fa is the existing #FF7D94FA; Method's repeats Results'.
            Assert.Equal(new[] { "#FF3FFA61", "#123456", "#FF7BB45A" }, project.Sections.Skip(2).Select(s => s.Colour));
        }

        [Fact]
        public void MapWithSeveralRootsGivesOneSectionPerRootInDocumentOrder()
        {
            // Two roots, listed in "doc" as node 1 then node 0. Node 1 has a child and a
            // grandchild.
            string map = @"{""docTitle"":""Notes"",""nodes"":{
                ""0"":{""title"":""Later"",""colour"":""#395991"",""cIds"":[],""pIds"":[]},
                ""1"":{""title"":""Earlier"",""colour"":""#395991"",""cIds"":[2],""pIds"":[]},
                ""2"":{""title"":""Point"",""colour"":""#395991"",""cIds"":[3],""pIds"":[1]},
                ""3"":{""title"":""Detail"",""colour"":""#395991"",""cIds"":[],""pIds"":[2]}},
                ""doc"":[{""1"":[{""2"":[{""3"":[]}]}]},{""0"":[]}]}";

            ProjectDataModel project = Import(map, false);

            // The roots themselves become top-level sections, ordered by "doc" (Earlier, then
            // Later) rather than by node id.
            Assert.Equal(new[] { "Unsorted", "Bin", "Earlier", "Later" }, project.Sections.Select(s => s.Name));
            SectionModel point = project.Sections[2].ChildSections.Single();
            // As with a single root, a node two levels below its top-level section becomes a task.
            Assert.Equal(new[] { "Detail" }, point.Tasks.Select(t => t.Content));
        }
    }
}
