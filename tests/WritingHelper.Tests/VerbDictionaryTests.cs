using System;
using System.IO;
using System.Linq;
using WritingHelper.Models;
using WritingHelper.Views;
using Xunit;

namespace WritingHelper.Tests
{
    /// <summary>
    /// The shipped verb dictionary and how the question screen finds a title's instruction verbs in it.
    /// </summary>
    [Collection("Globals")]
    public class VerbDictionaryTests
    {
        // The program builds the same path from its base folder, which the test host gives without a closing separator.
        private static VerbDictionary Shipped()
        {
            return new VerbDictionary { dictionaryFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Dictionaries", "VerbDictionary_en-GB.xml") };
        }

        [Fact]
        public void ShippedDictionaryLoadsWithDefinitionsAndRelatedWords()
        {
            VerbDictionary dictionary = Shipped();

            Assert.True(dictionary.LoadDictionary());

            Assert.Equal(new[] { "Account for", "Account for", "Analyse", "Analyse", "Analyse" }, dictionary.Dictionary.Select(w => w.WordText));
            Word bath = dictionary.Dictionary[1];
            Assert.Equal("University of Bath", bath.Source);
            Assert.Equal(new[] { "Describe", "Explain", "Interpret" }, bath.RelatedWords);
        }

        [Fact]
        public void SavedWordWithoutRelatedWordsLoadsAgain()
        {
            string path = Path.Combine(Path.GetTempPath(), "wh-verbs-" + Guid.NewGuid().ToString("N") + ".xml");
            VerbDictionary saved = new VerbDictionary { dictionaryFileLocation = path };
            saved.Dictionary.Add(new Word { WordText = "Assess" });
            saved.Dictionary.Add(new Word("Compare", "", "", "", DateTime.Now, "", new System.Collections.ObjectModel.ObservableCollection<string> { "Contrast" }));
            Assert.True(saved.SaveDictionary());

            VerbDictionary loaded = new VerbDictionary { dictionaryFileLocation = path };
            bool ok = loaded.LoadDictionary();
            File.Delete(path);

            Assert.True(ok);
            Assert.Equal(new[] { "Assess", "Compare" }, loaded.Dictionary.Select(w => w.WordText));
            Assert.Equal(new[] { "Contrast" }, loaded.Dictionary[1].RelatedWords);
        }

        [Fact]
        public void TitleWordsAreMatchedToVerbsWithoutCaseOrPunctuation()
        {
            Globals.VerbDictionary = Shipped();
            Globals.VerbDictionary.LoadDictionary();

            TitleFragment verb = new TitleFragment("(analyse),", 4);
            TitleFragment other = new TitleFragment("rivers", 14);

            Assert.True(verb.IsInstructionalVerb);
            Assert.Equal("analyse", verb.Word);
            Assert.Equal(5, verb.StartIndex);
            Assert.Equal("(", verb.specialCharBefore);
            Assert.Equal("),", verb.specialCharAfter);
            Assert.Same(Globals.VerbDictionary.Dictionary[2], verb.AssociatedVerb);
            Assert.False(other.IsInstructionalVerb);
            Assert.Null(other.AssociatedVerb);
        }
    }
}
