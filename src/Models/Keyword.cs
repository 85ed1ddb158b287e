using System;
using System.Collections.Generic;

namespace WritingHelper.Models
{
    /// <summary>
    /// One place in the open PDF where a project keyword was found: the page (0-based index and
    /// 1-based number), the character index on that page, the words as they stand on the page and
    /// the section a highlight made from it goes into.
    /// </summary>
    public class Keyword
    {
        public SectionModel Section { get; set; }
        public int PageIndex { get; set; }
        public int CharIndex { get; set; }
        public int Page { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Finds each word in a page's text as a whole word, whatever its case, and returns the
        /// places in the order they stand on the page. For example, "art" is found in "Art, the
        /// arts" once, at 0.
        /// </summary>
        public static List<Keyword> FindAll(string pageText, int pageIndex, IEnumerable<string> words)
        {
            List<Keyword> found = new List<Keyword>();
            foreach (string word in words)
            {
                string trimmed = word?.Trim();
                if (string.IsNullOrEmpty(trimmed))
                {
                    continue;
                }
                int index = pageText.IndexOf(trimmed, StringComparison.OrdinalIgnoreCase);
                while (index != -1)
                {
                    int end = index + trimmed.Length;
                    // A letter or digit on either side means the word is part of a longer one.
                    bool wholeWord = (index == 0 || !char.IsLetterOrDigit(pageText[index - 1]))
                        && (end == pageText.Length || !char.IsLetterOrDigit(pageText[end]));
                    if (wholeWord)
                    {
                        found.Add(new Keyword
                        {
                            PageIndex = pageIndex,
                            Page = pageIndex + 1,
                            CharIndex = index,
                            Text = pageText.Substring(index, trimmed.Length)
                        });
                    }
                    index = pageText.IndexOf(trimmed, index + 1, StringComparison.OrdinalIgnoreCase);
                }
            }
            found.Sort((a, b) => a.CharIndex.CompareTo(b.CharIndex));
            return found;
        }
    }
}
