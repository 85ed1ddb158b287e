using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using WritingHelper.Models;
using WritingHelper.Views;

namespace WritingHelper
{
    /// <summary>
    /// Turns a structure-map file (the format ExportToMindMap.CreateStructureMapperMap writes) into
    /// a project structure that can sit beside ExistingSections: no imported top-level section takes
    /// a name or a colour that one of ExistingSections, or an earlier imported section, already has.
    /// </summary>
    public class ImportFromMindMap
    {
        /// <summary>
        /// The top-level sections the imported ones must not clash with, Unsorted and Bin included.
        /// </summary>
        public List<SectionModel> ExistingSections = new List<SectionModel>();

        /// <summary>
        /// The same palette, in the same order, as ProjectDataModel.getNewColour, kept as strings so
        /// that an import needs no WPF colour types.
        /// </summary>
        private static readonly string[] colourList = new string[] { "#FF7D94FA", "#FF3FFA61", "#FF7BB45A", "#FFEFC8FA", "#FFE67373", "#FFFCDEDE", "#FFC796C8",
            "#FF80FFB4", "#FFFAC27D", "#FF6EBFDC", "#FFE6F078", "#FFBF8FAA", "#FFFFFF99", "#FFABABAB" };

        /// <summary>
        /// Builds the project with StudySkillsJson.ConvertToProjectDataModel, after putting every
        /// node's children, and the nodes themselves, in the order the map's doc tree shows them.
        /// Unsorted and Bin stay at indexes 0 and 1. Each later top-level section gets a name unused
        /// in ExistingSections (a repeat becomes "Name (2)", "Name (3)", ...) and a colour that
        /// every section below it takes as well. With keepMapColours false every top-level section
        /// gets the first palette colour not yet in use; with it true a section keeps the map's
        /// colour unless that colour is already in use.
        /// </summary>
        public ProjectDataModel ImportFromStructureMapper(StudySkillsJson projectJson, bool keepMapColours)
        {
            // Nodes the doc tree does not list go after the listed ones, in their own order.
            List<int> documentOrder = new List<int>();
            if (projectJson.doc != null)
            {
                foreach (Dictionary<int, IList> docEntry in projectJson.doc)
                {
                    addDocumentOrder(docEntry, documentOrder);
                }
            }
            Func<int, int> orderOf = nodeId => documentOrder.Contains(nodeId) ? documentOrder.IndexOf(nodeId) : int.MaxValue;

            // A reordered copy, so the caller's object is left as it was. ConvertToProjectDataModel
            // reads only these four node fields.
            StudySkillsJson orderedJson = new StudySkillsJson
            {
                docTitle = projectJson.docTitle,
                doc = projectJson.doc,
                nodes = new Dictionary<int, StudySkillsNode>()
            };
            foreach (KeyValuePair<int, StudySkillsNode> node in projectJson.nodes.OrderBy(node => orderOf(node.Key)))
            {
                orderedJson.nodes.Add(node.Key, new StudySkillsNode
                {
                    title = node.Value.title,
                    colour = node.Value.colour,
                    cIds = node.Value.cIds?.OrderBy(orderOf).ToList(),
                    pIds = node.Value.pIds
                });
            }

            ProjectDataModel importedProject = orderedJson.ConvertToProjectDataModel();

            List<string> usedNames = ExistingSections.Select(section => section.Name).ToList();
            List<string> usedColours = ExistingSections.Select(section => normaliseColour(section.Colour)).ToList();

            for (int i = 2; i < importedProject.Sections.Count; i++)
            {
                SectionModel section = importedProject.Sections[i];

                string name = section.Name;
                int copyNumber = 2;
                while (usedNames.Contains(name))
                {
                    name = section.Name + " (" + copyNumber + ")";
                    copyNumber++;
                }
                section.Name = name;
                usedNames.Add(name);

                if (!keepMapColours || string.IsNullOrEmpty(section.Colour) || usedColours.Contains(normaliseColour(section.Colour)))
                {
                    section.Colour = getUnusedColour(usedColours);
                }
                usedColours.Add(normaliseColour(section.Colour));

                foreach (SectionModel descendant in section.getDescendants(section))
                {
                    descendant.Colour = section.Colour;
                }
            }

            return importedProject;
        }

        /// <summary>
        /// Adds the ids of a doc entry depth first: a node comes before its children. An entry is a
        /// node id mapped to the list of its children's entries; read from JSON the children are
        /// JObjects.
        /// </summary>
        private void addDocumentOrder(object docEntry, List<int> documentOrder)
        {
            if (docEntry is JObject jsonEntry)
            {
                foreach (JProperty property in jsonEntry.Properties())
                {
                    documentOrder.Add(int.Parse(property.Name));
                    addDocumentOrderOfChildren(property.Value as IList, documentOrder);
                }
            }
            else if (docEntry is IDictionary entry)
            {
                foreach (DictionaryEntry pair in entry)
                {
                    documentOrder.Add(Convert.ToInt32(pair.Key));
                    addDocumentOrderOfChildren(pair.Value as IList, documentOrder);
                }
            }
        }

        private void addDocumentOrderOfChildren(IList children, List<int> documentOrder)
        {
            if (children != null)
            {
                foreach (object child in children)
                {
                    addDocumentOrder(child, documentOrder);
                }
            }
        }

        /// <summary>
        /// The first palette colour not in usedColours; once all are taken, a random opaque colour
        /// that is not in use, in the same "#FFRRGGBB" form.
        /// </summary>
        private string getUnusedColour(List<string> usedColours)
        {
            foreach (string colour in colourList)
            {
                if (!usedColours.Contains(colour))
                {
                    return colour;
                }
            }
            Random random = new Random();
            string candidate;
            do
            {
                candidate = "#FF" + random.Next(0x1000000).ToString("X6");
            }
            while (usedColours.Contains(candidate));
            return candidate;
        }

        /// <summary>
        /// Upper-case "#AARRGGBB", so "#395991" and "#ff395991" count as the same colour.
        /// </summary>
        private string normaliseColour(string colour)
        {
            if (string.IsNullOrEmpty(colour))
            {
                return colour;
            }
            colour = colour.ToUpperInvariant();
            if (colour.Length == 7 && colour.StartsWith("#"))
            {
                colour = "#FF" + colour.Substring(1);
            }
            return colour;
        }
    }
}
