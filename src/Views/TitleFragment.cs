/*
 * Models one piece of a title: the constructor strips surrounding punctuation into the before and
 * after strings, shifts StartIndex past stripped leading characters, then looks the remaining word
 * up case-insensitively in the global verb dictionary, keeping the first match.
 */
using System.Collections.Generic;
using WritingHelper.Models;

namespace WritingHelper.Views
{
  public class TitleFragment
  {
    public string Word { get; set; }
    public string Text { get; set; }
    public int StartIndex { get; set; }
    public bool IsInstructionalVerb { get; set; }
    public Word AssociatedVerb { get; set; }
    public string specialCharBefore { get; set; }
    public string specialCharAfter { get; set; }


    public TitleFragment(string FragmentText, int startIndex)
    {
      this.Text = FragmentText;
      // StartIndex must be set before trimToWord runs, because that method increments it once per
      // leading character removed.
      this.StartIndex = startIndex;
      specialCharBefore = "";
      specialCharAfter = "";
      this.Word = trimToWord(FragmentText);
      this.IsInstructionalVerb = false;
      foreach (Word iv in Globals.VerbDictionary.Dictionary)
      {
        if (iv.WordText.ToLower() == this.Word.ToLower())
        {
          this.AssociatedVerb = iv;
          this.IsInstructionalVerb = true;
          return;
        }
      }

    }

    /// <summary>
    /// Example: "(Describe)," at index 10 gives specialCharBefore "(", specialCharAfter ")," and
    /// Word "Describe" with StartIndex 11; trailing characters are prepended so they keep their
    /// original order, and input made only of these characters yields an empty word.
    /// </summary>
    private string trimToWord(string input)
    {
      List<char> SpecialChars = new List<char> { ' ', '!', '?', '(', ')', '.', ',', '[', ']', '|', '"', '\'' };
      string result = input;
      for (int i = 0; i < input.Length; i++)
      {
        if (i == 0 && SpecialChars.Contains(input[i]))
        {
          this.specialCharBefore += input[0];
          input = input.Substring(1);
          StartIndex++;
          i--;
          continue;
        }
        if (i == input.Length - 1 && SpecialChars.Contains(input[i]))
        {
          this.specialCharAfter = input[i] + this.specialCharAfter;
          input = input.Substring(0, i);
          i -= 2;
          continue;
        }

      }
      result = input;
      return result;
    }


    public bool isEqual(TitleFragment newFragment)
    {
      if (newFragment.Word == this.Word && newFragment.StartIndex == this.StartIndex && newFragment.Text == this.Text) return true;
      return false;
    }

    public bool isEqual(TitleFragment newFragment, bool ignorePosition)
    {
      if (ignorePosition == false)
      {
        if (newFragment.Word == this.Word && newFragment.StartIndex == this.StartIndex && newFragment.Text == this.Text) return true;
        else return false;
      }
      else
      {
        // Skips StartIndex, so fragments with the same text at different positions match.
        if (newFragment.Word == this.Word && newFragment.Text == this.Text) return true;
        else return false;
      }
    }
  }
}
