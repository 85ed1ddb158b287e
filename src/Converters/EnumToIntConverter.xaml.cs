  /*
   * Maps an enum value to its integer and back, using the enum Type passed as the converter
   * parameter; without a Type, Convert yields 0 and ConvertBack yields null.
   */
  using System;
  using System.Windows;
  using System.Windows.Data;
  
  namespace WritingHelper.Converters
  {
    class EnumToIntConverter : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        int intValue = 0;
        if (parameter is Type)
        {
          intValue = (int)Enum.Parse((Type)parameter, value.ToString());
        }

        return intValue;
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        Enum enumValue = null;
        if (parameter is Type)
        {
          // Enum.Parse also accepts the integer's text, so a bound 2 becomes the enum value 2.
          enumValue = (Enum)Enum.Parse((Type)parameter, value.ToString());
        }

        return enumValue;
      }
    }
  }
