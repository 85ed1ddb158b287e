/*
 * Data classes mirror a mind-map document: a title plus a dictionary of nodes keyed by integer id,
 * linked through each node's cIds and pIds lists. ConvertToProjectDataModel turns that graph into
 * a ProjectDataModel. It first creates one SectionModel per node, then wires children by id, and
 * then flattens the tree into top-level sections, each carrying tasks named after deeper nodes.
 * How far the tree is flattened depends on whether the graph has exactly one node with an empty
 * pIds list.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WritingHelper.Models;
using WritingHelper.ViewModels;
using Path = System.IO.Path;

namespace WritingHelper.Views;

public class StudySkillsNode
{
    public StudySkillsNode()
    {
        
    }
    public string title { get; set; }
    public string content { get; set; }
    public object titleImage { get; set; }
    public string colour { get; set; }
    public string sourceTitle { get; set; }
    public string sourcePath { get; set; }
    public string sourceCaptureDate { get; set; }
    /// <summary>
    /// Starts as an empty list, unlike the other collections, which stay null unless set.
    /// </summary>
    public List<byte[]> audio { get; set; } = new();
    public StudySkillsFont font { get; set; }
    /// <summary>
    /// Each id here must be a key in nodes, or the conversion's child-linking lookup throws.
    /// </summary>
    public List<int> cIds { get; set; }
    /// <summary>
    /// Must not be null: the conversion reads its Count, and an empty list marks a root.
    /// </summary>
    public List<int> pIds { get; set; }
}

public class StudySkillsJson
{
    public StudySkillsJson()
    {

    }
    public string docTitle { get; set; }
    public Dictionary<int, StudySkillsNode> nodes { get; set; }
    public List<Dictionary<int, IList>> doc { get; set; }

    public ProjectDataModel ConvertToProjectDataModel()
    {
        // The project always starts with the Unsorted and Bin sections, and imported sections are
        // appended after them.
        ProjectDataModel importedProject = new ProjectDataModel
        {
            UserSpecifiedGuid = Guid.NewGuid(),
            ArchivePath = "",
            ProjectTitle = docTitle,
            ProjectShortTitle = "",
            AuthorName = Globals.Settings.UsersName,
            DateStarted = DateTime.Now,
            DateDue = DateTime.Today.AddDays(MainViewModel.DaysUntilDue),
            WordCount = 0,
            ReferenceStyle = "",
            WrittenWordCount = 0,
            Sections = new ObservableCollection<SectionModel>
            { 
                new SectionModel
                {
                 Name = "Unsorted", 
                 Colour = "#FFFFFF9F"
                }, 
                new SectionModel
                {
                 Name = "Bin",
                 Colour = "#FF888888"
                }
            }
        };
        // Counts the nodes whose pIds is empty; the branch below chooses its flattening depth from
        // this count.
        int rootCount = 0;
        Dictionary<int, SectionModel> convertedNodes = new Dictionary<int, SectionModel>();
        foreach (KeyValuePair<int, StudySkillsNode> node in nodes)
        {
            SectionModel section = new SectionModel
            {
                Name = node.Value.title,
                Colour = node.Value.colour
            };
            convertedNodes.Add(node.Key, section);

            if (node.Value.pIds.Count == 0)
            {
                rootCount++;
            }
        }
        // With one root, the root itself is dropped and its children become the top-level
        // sections. For a chain R→A→B→C, A is added, B takes A's colour, and C becomes a task on
        // B.
        if (rootCount == 1)
        {
            foreach (KeyValuePair<int, StudySkillsNode> node in nodes)
            {
                foreach (int cId in node.Value.cIds)
                {
                    // A node listed by several parents gets the same SectionModel instance under
                    // each of them.
                    convertedNodes[node.Key].ChildSections.Add(convertedNodes[cId]);
                }
            }
            foreach (KeyValuePair<int, StudySkillsNode> node in nodes)
            {
                if (node.Value.pIds.Count == 0)
                {
                    foreach (SectionModel childNode in convertedNodes[node.Key].ChildSections)
                    {
                        foreach (SectionModel subChildNode in childNode.ChildSections)
                        {
                            subChildNode.Colour = childNode.Colour;
                            // Each section returned by getDescendants for this grandchild becomes
                            // a task named after it.
                            foreach (SectionModel subSubChildNode in subChildNode.getDescendants(subChildNode))
                            {
                                TaskModel task = new TaskModel
                                {
                                    Content = subSubChildNode.Name,
                                };
                                subChildNode.Tasks.Add(task);
                            }
                        }
                        importedProject.Sections.Add(childNode);
                    }
                }
            }
        }
        else
        {
            // Runs for zero roots as well as for several. With zero roots, nothing beyond Unsorted
            // and Bin is added.
            foreach (KeyValuePair<int, StudySkillsNode> node in nodes)
            {
                foreach (int cId in node.Value.cIds)
                {
                    convertedNodes[node.Key].ChildSections.Add(convertedNodes[cId]);
                }
            }
            foreach (KeyValuePair<int, StudySkillsNode> node in nodes)
            {
                if (node.Value.pIds.Count == 0)
                {
                    foreach (SectionModel childNode in convertedNodes[node.Key].ChildSections)
                    {
                        // Children inherit their root's colour, which overwrites their own.
                        childNode.Colour = convertedNodes[node.Key].Colour;
                        foreach (SectionModel subChildNode in childNode.getDescendants(childNode))
                        {
                            TaskModel task = new TaskModel
                            {
                                Content = subChildNode.Name,
                            };
                            childNode.Tasks.Add(task);
                        }
                    }
                    // In this branch each root is added itself, keeping its children beneath it.
                    importedProject.Sections.Add(convertedNodes[node.Key]);
                }
            }
        }
        return importedProject;
    }
}
/// <summary>
/// Holds font settings for a node; the conversion above does not read it.
/// </summary>
public class StudySkillsFont
{
    public StudySkillsFont()
    {

    }
    public string name { get; set; }
    public int size { get; set; }
    public bool bold { get; set; }
    public bool italic { get; set; }
    public bool underline { get; set; }
}
