using System;
using System.IO;
using System.Xml.Serialization;

namespace WritingHelper.Properties
{
    /// <summary>
    /// The program's own small settings (the last project path and the web version's address),
    /// kept in a file in the user's application data folder.
    /// </summary>
    public class Settings
    {
        private static Settings defaultInstance;

        /// <summary>
        /// Where the settings are written; a public field so it can be pointed elsewhere.
        /// </summary>
        [XmlIgnore]
        public static string SettingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Claro Software", "TalsatecWritingHelper", "user.config.xml");

        public static Settings Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = Load(SettingsFilePath);
                }
                return defaultInstance;
            }
        }

        public Settings()
        {
            ProjectPath = "";
            WritingHelperWebAddress = "http://localhost/";
        }

        public string ProjectPath { get; set; }

        public string WritingHelperWebAddress { get; set; }

        public static Settings Load(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (FileStream stream = File.OpenRead(path))
                    {
                        return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorHandler.LogError(e);
            }
            return new Settings();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            using (FileStream stream = File.Create(SettingsFilePath))
            {
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
            }
        }
    }
}
