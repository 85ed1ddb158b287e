using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using WritingHelper.Models;
using System.Windows;
using System.Linq;

namespace WritingHelper.Models
{
    /// <summary>
    /// This class provides all of the methods required to serialize/deserialize a ProjectDataModel.
    /// </summary>
    class ProjectDataSerializer
    {
        /// <summary>
        /// This is how we save the project data to xml in the file system.
        /// </summary>
        public static void WriteXML(ProjectDataModel projectData, string filePath)
        {
            XmlSerializer ser = new XmlSerializer(typeof(ProjectDataModel));

            //CREATE BACKUP
            string backupPath = "";
            if (File.Exists(filePath))
            {
                // For "a\b.cwp" the backup is "a\b_backup.cwp".
                backupPath = Path.ChangeExtension(filePath, null) + "_backup" + Path.GetExtension(filePath);
                //Overwrite the current bakup if on exists.
                File.Copy(filePath, backupPath, true);
            }
            // Truncates the project file, so this must come after the backup copy.
            FileStream fs = File.Create(filePath);
            ser.Serialize(fs, projectData);
            fs.Close();

            //DELETE BACKUP ON SUCCESSFUL SAVE
            if (backupPath != "")
            {
                File.Delete(backupPath);
            }
            Console.WriteLine("Project Saved.");
        }

        /// <summary>
        /// This is how we load the project data from the file system and return our ProjectDataModel.
        /// </summary>
        public static ProjectDataModel ReadXML(string filePath)
        {

            RecoverXML(filePath);

            //Check for file compatiblity before trying to load in the whole project.
            StreamReader readerX = null;


            try
            {
                readerX = new StreamReader(filePath);


                XmlSerializer ser = new XmlSerializer(typeof(ProjectDataModel));

                string xml = readerX.ReadToEnd();
                readerX.Close();
                XElement rootX = XDocument.Parse(xml).Root;
                if (rootX != null)
                {

                    // Any FileVersion element anywhere in the file makes the load stop and return
                    // null.
                    XElement fileVersion = rootX.Descendants("FileVersion").FirstOrDefault();
                    if (fileVersion != null)
                    {
                        MessageBox.Show("This project was created in a newer version of Writing Helper and is not compatible with this version.");
                        return null;
                    }
                    else
                    {
                        Console.WriteLine("FileVersion property not found");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed version check is only logged; loading still goes ahead.
                ErrorHandler.LogError(ex);
            }


            ProjectDataModel model = new ProjectDataModel();



            StreamReader reader = null;

            try
            {
                reader = new StreamReader(filePath);

                XmlSerializer ser = new XmlSerializer(typeof(ProjectDataModel));
                model = (ProjectDataModel)ser.Deserialize(reader);
                reader.Close();
                Console.WriteLine("Project Loaded.");
            }
            catch (Exception ex)
            {
                ErrorHandler.LogError(ex);
                try { ErrorHandler.LogError(new Exception(Newtonsoft.Json.JsonConvert.SerializeObject(Globals.ProjectData))); } catch (Exception ex2) { ErrorHandler.LogError(ex2); }

                Console.WriteLine("Failed to Load Project.");
                if (reader != null) { reader.Close(); }
                Console.WriteLine("Attempting to load backup.");
                string backupPath = Path.ChangeExtension(filePath, null) + "_backup" + Path.GetExtension(filePath);
                // check for backup file
                if (File.Exists(backupPath))
                {
                    // Recursive call on the backup path; if the backup also fails, its own backup
                    // path ends in "_backup_backup", which normally does not exist, so the
                    // recursion ends there.
                    ProjectDataModel data = ReadXML(backupPath);
                    if (data != null)
                    {

                        // The loaded backup is copied over the main file before it is deleted,
                        // so the good copy stays on disk.
                        File.Copy(backupPath, filePath, true);
                        File.Delete(backupPath);
                        return data;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    Console.WriteLine("No backup found.");
                    return null;
                }
            }

            return model;

        }


        /// <summary>
        /// Replaces every "&amp;#xFFFE;" entity with literal text and writes the file back to disk
        /// before any parse; failures are only written to the console.
        /// </summary>
        private static void RecoverXML(string filePath)
        {

            if (File.Exists(filePath))
            {
                try
                {
                    string rawText = File.ReadAllText(filePath);
                    string text = rawText.Replace("&#xFFFE;", @"\uFFFE;");  //Remove character which XML deserializer doesn't understand.
                    File.WriteAllText(filePath, text);
                }
                catch
                {
                    Console.WriteLine("Failed to recover Project.");
                }


            }
            else
            {
                Console.WriteLine("Failed to recover project. File could not be found: " + filePath);
                return;
            }
        }




    }



}
