  /*
   * Formats two bound values as one page-range line, such as "-   12, 15": a dash, three spaces,
   * then both values joined by a comma. A value that is blank or only whitespace shows as "<!>",
   * and ConvertBack does not convert.
   */
  using System;
  using System.Globalization;
  using System.Windows;
  using System.Windows.Data;
  
  namespace WritingHelper.Converters
  {
    public class QuoteFormatConverter : IMultiValueConverter
    {
      public object Convert(object[] values,
        Type targetType, object parameter, CultureInfo culture)
      {
        int indent = 3;
        string indentString = "";

        for (int i = 0; i < indent; i++)
        {
          indentString += " ";
        }
        
        string firstPage;
        string lastPage;

        try{
          firstPage = values[0].ToString();

          if(firstPage.Trim() == ""){
            firstPage = "<!>";
          }

          lastPage = values[1].ToString();

          if(lastPage.Trim() == ""){
            lastPage = "<!>";
          }
        }catch(Exception){
          return "-" + indentString + "<!>, <!>";
        }

        return "-" + indentString + firstPage + ", " + lastPage;
      }

      public object[] ConvertBack(object value, Type[] targetTypes,
        object parameter, CultureInfo culture)
      {
        return new object[] { DependencyProperty.UnsetValue };
      }
    }
  }
