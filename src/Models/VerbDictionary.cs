/*
 * Stores a list of instruction-verb definitions, each with its source, link, access date and
 * related words, and moves it to and from an XML file under the application's base directory.
 * Loading deserializes the file with XmlSerializer and then reads each entry's related words again
 * from the raw XML, merging them in without duplicates. Saving and loading report failure by
 * returning false, and ReadXML by returning null, printing details to the console instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace WritingHelper.Models
{
    [Serializable]
    public class VerbDictionary
    {
        public VerbDictionary()
        {
            Dictionary = new List<Word>();
        }

        /// <summary>
        /// Resolved from the application's base directory; because it is a public property it is
        /// also serialized along with the words.
        /// </summary>
        public string dictionaryFileLocation { get; set; } = AppDomain.CurrentDomain.BaseDirectory + @"Resources\Dictionaries\VerbDictionary_en-GB.xml";

        public List<Word> Dictionary { get; set; }

        /// <summary>
        /// Builds five sample entries, three of them for the same verb from different sources, each
        /// with a fixed access date and a list of related words, and appends them to Dictionary.
        /// </summary>
        private void getExamples()
        {
            Word word1 = new Word("Account for", "Give reasons for; explain(note: give an account of; describe).", "University of Kent", "https://www.kent.ac.uk/ai/ask/documents/step_1_Instruction_verbs.pdf", DateTime.Parse("06/03/2020"), "", new System.Collections.ObjectModel.ObservableCollection<string>() { "Explain" });
            Word word2 = new Word("Account for", "Describe the facts but also give causes and reasons for them. Depending on the context, these words may also suggest that you need to make the possible implications clear as well. Explain X and its importance for Y is an example. Also Explain, Interpret.", "University of Bath", "https://blogs.bath.ac.uk/academic-skills/2019/08/13/understanding-instruction-words-in-academic-essay-titles/", DateTime.Parse("06/03/2020"), "", new System.Collections.ObjectModel.ObservableCollection<string>() { "Describe", "Explain", "Interpret" });
            Word word3 = new Word("Analyse", "Examine in very close detail and break an issue into its constituent parts. Look in depth at each part using supporting arguments and evidence for and against as well as how these interrelate to each other.", "The University of Leeds Library", "https://library.leeds.ac.uk/downloads/download/45/using_the_right_instructional_verbs", DateTime.Parse("06/03/2020"), "", new System.Collections.ObjectModel.ObservableCollection<string>() { "Examine" });
            Word word4 = new Word("Analyse", "Break the information into constituent parts; examine the relationship between the parts; question the information.", "University of Kent", "https://www.kent.ac.uk/ai/ask/documents/step_1_Instruction_verbs.pdf", DateTime.Parse("06/03/2020"), "", new System.Collections.ObjectModel.ObservableCollection<string>() { "Examine" });
            Word word5 = new Word("Analyse", "Separate an argument, a theory or a claim into its elements or component parts; to trace the causes of a particular event; to reveal the general principles underlying phenomena", "Greetham, Brian. “How to Write Better Essays.” Macmillan Study Skills, 4th Edition, 2018.", "", DateTime.Parse("06/03/2020"), "", new System.Collections.ObjectModel.ObservableCollection<string>() { "Examine" });

            Dictionary.Add(word1);
            Dictionary.Add(word2);
            Dictionary.Add(word3);
            Dictionary.Add(word4);
            Dictionary.Add(word5);
        }

        //Used to save the entire dictionary as a model.
        public bool SaveDictionary()
        {
            // File.Create replaces any existing file. On any exception the method prints the
            // exception type and message and those of up to two nested inner exceptions, then
            // returns false.
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(VerbDictionary));
                FileStream fs = File.Create(dictionaryFileLocation);
                ser.Serialize(fs, this);
                fs.Close();
                return true;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to save dictionary.\n\n" + ex.GetType().ToString() + "\n" + ex.Message + "\n\n" + ex.InnerException?.GetType().ToString() + "\n" + ex.InnerException?.Message);
                Console.WriteLine("\n\n" + ex.InnerException?.InnerException?.GetType().ToString() + "\n" + ex.InnerException?.InnerException?.Message);
                return false;
            }
        }


        //Used to load the entire dictionary as a model.
        public bool LoadDictionary()
        {
            try
            {
                VerbDictionary model = ReadXML(dictionaryFileLocation);
                // A null model means the file was missing or could not be parsed; both give false.
                if (model != null)
                {
                    // Entries read from the file are appended to the words already in this
                    // dictionary rather than replacing them, so loading into a non-empty
                    // dictionary keeps both sets.
                    foreach (Word word in model.Dictionary)
                    {
                        this.Dictionary.Add(word);
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load Dictionary.\n\n" + ex.GetType().ToString() + "\n" + ex.Message);
                return false;
            }
        }

        //Loads a dictionary file from the file system and returns it as a VerbDictionary.
        public static VerbDictionary ReadXML(string filePath)
        {
            // Returns null when the file is absent. Otherwise the file is read twice: once by
            // XmlSerializer into a model, then again as an XmlDocument so each entry's related
            // words can be taken from the raw XML.
            if (File.Exists(filePath))
            {
                VerbDictionary model = new VerbDictionary();
                StreamReader reader = new StreamReader(filePath);

                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(VerbDictionary));
                    model = (VerbDictionary)ser.Deserialize(reader);
                    reader.Close();

                    XmlDocument doc = new XmlDocument();
                    doc.Load(filePath);

                    // The XPath picks Word elements in document order, and the loop pairs the i-th
                    // element with the i-th deserialized entry, so the two must match in order and
                    // count.
                    XmlNodeList words = doc.DocumentElement.SelectNodes("//VerbDictionary//Dictionary//Word");
                    for (int i = 0; i < model.Dictionary.Count; i++)
                    {
                        //RelatedWords is commonly null (then the word has no seventh child), but requires manual loading when it isn't.
                        XmlNode node6 = words.Item(i).ChildNodes.Item(6);
                        // The null-conditional check skips entries that have no seventh child
                        // node.
                        if (node6?.ChildNodes != null)
                            foreach (XmlNode node in node6.ChildNodes)
                            {
                                // The serializer may already have read the same items, so each
                                // hand-read value is added only once.
                                if (!model.Dictionary[i].RelatedWords.Contains(node.InnerText))
                                    model.Dictionary[i].RelatedWords.Add(node.InnerText);
                            }
                    }


                    Console.WriteLine("Dictionary Loaded.");
                }
                catch (Exception ex)
                {
                    // Any failure in deserialization or in the related-word pass closes the reader
                    // and returns null, which LoadDictionary treats as a failed load.
                    Console.WriteLine("Failed to Load Dictionary.");
                    reader.Close();
                    return null;
                }

                return model;
            }
            else
            {
                Console.WriteLine("Failed to load dictionary file. File could not be found: " + filePath);
                return null;
            }
        }




    }


    /// <summary>
    /// Plain data record for one definition; XmlSerializer uses the public parameterless
    /// constructor when reading entries back.
    /// </summary>
    [Serializable]

    public class Word
    {
        /// <summary>
        /// Fills every string with an empty value and the access date with the current time, but
        /// leaves RelatedWords null.
        /// </summary>
        public Word()
        {
            this.WordText = "";
            this.Definition = "";
            this.Source = "";
            this.Hyperlink = "";
            this.LinkAccessDate = DateTime.Now;
            this.SourceLocation = "";
        }

        /// <summary>
        /// Stores the related-words collection passed in as is, so the caller's collection and this
        /// entry refer to the same instance.
        /// </summary>
        public Word(string wordText, string definition, string source, string hyperlink, DateTime date, string location, System.Collections.ObjectModel.ObservableCollection<string> related)
        {
            this.WordText = wordText;
            this.Definition = definition;
            this.Source = source;
            this.Hyperlink = hyperlink;
            this.LinkAccessDate = date;
            this.SourceLocation = location;
            this.RelatedWords = related;
        }

        public string WordText { get; set; }
        public string Definition { get; set; }
        public string Source { get; set; }
        public string Hyperlink { get; set; }
        public DateTime LinkAccessDate { get; set; }
        public string SourceLocation { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<string> RelatedWords { get; set; }

    }
}
