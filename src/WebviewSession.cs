/*
 * Saves and restores, as XML in the user's application data folder, whether a web view was open.
 * While saving, it keeps a _backup copy of the previous file so that a failed write or a corrupt
 * file can fall back to it. saveWebviewSession serializes the current instance, LoadSession copies
 * wasWebViewOpen from disk into it, and ReadXML does the reading with a retry on the backup.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using WritingHelper.Models;

[Serializable]
public class WebviewSession
{
    /// <summary>
    /// As a public field it is also written into the XML by XmlSerializer. LoadSession copies back
    /// only wasWebViewOpen, so the live path is kept.
    /// </summary>
    public string webViewSessionFileLocation = Environment.GetFolderPath(
        System.Environment.SpecialFolder.ApplicationData)
        + @"\Claro Software\TalsatecWritingHelper\webViewSession.xml";
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor; a new session starts with the flag
        /// false.
        /// </summary>
        public WebviewSession()
        {
            wasWebViewOpen = false;
        }
        public bool wasWebViewOpen
        { get; set; }

        /// <summary>
        /// Copies any existing file to webViewSession_backup.xml, writes the new file, and deletes
        /// the backup only after the write succeeds. A failed write therefore leaves the backup for
        /// ReadXML to fall back on.
        /// </summary>
        public bool saveWebviewSession()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WebviewSession));
                string backupFileLocation = "";
                if (File.Exists(webViewSessionFileLocation))
                {
                    backupFileLocation = Path.ChangeExtension(webViewSessionFileLocation, null)
                        + "_backup" + Path.GetExtension(webViewSessionFileLocation);
                    File.Copy(webViewSessionFileLocation, backupFileLocation, true);
                }
                // File.Create truncates an existing file, which is why the backup copy has to be
                // made first.
                FileStream myFileStream = File.Create(webViewSessionFileLocation);
                serializer.Serialize(myFileStream, this);
                myFileStream.Close();
                if (backupFileLocation != "")
                {
                    File.Delete(backupFileLocation);
                }
                Console.WriteLine("Settings Saved.");
                return true;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Failed to save settings.\n\n" + ex.GetType() + "\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false and keeps the current flag when the file is missing or neither it nor its
        /// backup can be read.
        /// </summary>
        public bool LoadSession()
        {
            try
            {
                WebviewSession ws = ReadXML(webViewSessionFileLocation);
                if (ws != null)
                {
                    wasWebViewOpen = ws.wasWebViewOpen;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load session.\n\n" + ex.GetType() + "\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null for a missing file. On a parse failure it falls back to the backup,
        /// returning null if that is also missing or unreadable.
        /// </summary>
        public static WebviewSession ReadXML(string filePath)
        {
            if (!File.Exists(filePath))
            {
                Console.WriteLine("Failed to load session file. File could not be found: " + filePath);
                return null;
            }
             WebviewSession ws = new WebviewSession();
            StreamReader file = new StreamReader(filePath);

            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(WebviewSession));
                ws = (WebviewSession)deserializer.Deserialize(file);
                file.Close();
                Console.WriteLine("session Loaded.");
            }
            catch
            {
                // Any deserialization error closes the reader and retries once with the _backup
                // file.
                Console.WriteLine("Failed to Load session.");
                file.Close();
                Console.WriteLine("Attempting to load backup session.");
                string backupFileLocation = Path.ChangeExtension(filePath, null)
                        + "_backup" + Path.GetExtension(filePath);
                if (File.Exists(backupFileLocation))
                {
                    // The recursive call looks for a file named with _backup twice and returns
                    // null if it is absent, which ends the retries.
                    WebviewSession backupWebSession = WebviewSession.ReadXML(backupFileLocation);
                    if (backupWebSession != null)
                    {
                        // The backup is removed after it loads. The unreadable main file stays in
                        // place until the next save overwrites it.
                        File.Delete(backupFileLocation);
                        return backupWebSession;
                    }

                    return null;
                }
                else
                {
                    Console.WriteLine("No settings backup found.");
                    return null;
                }
            }

            return ws;
        }
}
