  /*
   * Wraps a bound string between two parameter fragments for display, turns its line breaks and
   * tabs into spaces, and returns an empty string when there is no text; ConvertBack does not
   * convert.
   */
  using System;
  using System.Globalization;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Data;
  
  namespace WritingHelper.Converters
  {
    public class AppendStringConverter : IMultiValueConverter
    {
      public object Convert(object[] values,
        Type targetType, object parameter, CultureInfo culture)
      {

        // The parameter must be a string containing a '|'; for example "(|)" puts "(" before the
        // value and ")" after it.
        string[] parameterSplit = (parameter as String).Split('|');
        string firstParameter = parameterSplit[0].ToString();
        string secondParameter = parameterSplit[1].ToString();

        string reconstructed = "";

        if (values[0] != null && values[0] != DependencyProperty.UnsetValue)
        {
          reconstructed = firstParameter + (string)(values[0]) + secondParameter;
        }

        // Each run of newlines, carriage returns or tabs becomes a single space, so "(|)" with
        // "a\r\n\tb" yields "(a b)".
        reconstructed = Regex.Replace(reconstructed, @"[\n\r\t]+", " ");


        if ((values[0] as string) != "")
        {
          return reconstructed;
        }
        else
        {
          return "";
        }

      }

      public object[] ConvertBack(object value, Type[] targetTypes,
        object parameter, CultureInfo culture)
      {
        return new object[] { DependencyProperty.UnsetValue };
      }
    }
  }
