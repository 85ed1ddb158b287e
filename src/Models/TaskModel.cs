/*
 * Represents a task inside a section: its text, completion flag and the snippets attached to it,
 * with change notifications for bound views. A task does not store its parent, so getParentSection
 * finds it by searching sections for a task with the same ID, and clone relies on that lookup to
 * add the copy to the same section of the loaded project.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WritingHelper.ViewModels;

namespace WritingHelper.Models
{
    public class TaskModel : ObservableObject
    {
        /// <summary>
        /// Each task starts with a new ID, not completed, and an empty snippet list.
        /// </summary>
        public TaskModel()
        {
            this.TaskID = Guid.NewGuid();
            this.Completed = false;
            snippets = new ObservableCollection<SnippetModel>();
        }


        private Guid taskID;
        public Guid TaskID
        {
            get
            {
                return this.taskID;
            }
            set
            {
                Set(() => this.TaskID, ref this.taskID, value);
            }
        }

        private string content;
        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                Set(() => this.Content, ref this.content, value);
            }
        }

        private bool completed;
        public bool Completed
        {
            get
            {
                return this.completed;
            }
            set
            {
                Set(() => this.Completed, ref this.completed, value);
            }
        }

        private ObservableCollection<SnippetModel> snippets;
        public ObservableCollection<SnippetModel> Snippets
        {
            get
            {
                return this.snippets;
            }
            set
            {
                Set(() => this.Snippets, ref this.snippets, value);
            }
        }

        /// <summary>
        /// Searches the project in Globals for the section holding this task: each top-level
        /// section's own tasks first, then the tasks of every section its getDescendants returns.
        /// Returns the first match, or null if no section holds a task with this ID.
        /// </summary>
        public SectionModel getParentSection()
        {
            foreach (SectionModel section in Globals.ProjectData.Sections)
            {

                foreach (TaskModel task in section.Tasks)
                {
                    if (task.TaskID == this.TaskID)
                    {
                        return section;
                    }
                }
                foreach (SectionModel childSection in section.getDescendants(section))
                {
                    foreach (TaskModel task in childSection.Tasks)
                    {
                        if (task.TaskID == this.TaskID)
                        {
                            return childSection;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same search over the given project instead of the global one, for a task that belongs to
        /// a project other than the loaded one.
        /// </summary>
        public SectionModel getParentSection(ProjectDataModel parentProject)
        {
            foreach (SectionModel section in parentProject.Sections)
            {

                foreach (TaskModel task in section.Tasks)
                {
                    if (task.TaskID == this.TaskID)
                    {
                        return section;
                    }
                }
                foreach (SectionModel childSection in section.getDescendants(section))
                {
                    foreach (TaskModel task in childSection.Tasks)
                    {
                        if (task.TaskID == this.TaskID)
                        {
                            return childSection;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a new task with a fresh ID, the same text and completion state and a clone of
        /// each snippet, then appends it to this task's parent section so it appears beside the
        /// original.
        /// </summary>
        public TaskModel clone()
        {
            TaskModel newTask = new TaskModel();
            newTask.Content = this.Content;
            newTask.Completed = this.Completed;

            // Snippets are first gathered into a separate list so the following loop iterates that
            // list rather than the collection it calls Remove on.
            List<SnippetModel> temp = new List<SnippetModel>();
            foreach (SnippetModel snippet in this.Snippets)
            {
                temp.Add(snippet);
            }

            foreach (var snippet in temp)
            {
                SnippetModel temp2 = snippet.clone();
                this.Snippets.Remove(temp2);
                newTask.Snippets.Add(temp2); ;
            }

            this.getParentSection().Tasks.Add(newTask);

            return newTask;
        }

    }
}
