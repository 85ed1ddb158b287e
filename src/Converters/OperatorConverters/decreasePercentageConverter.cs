/*
 * Scales the bound number by a percentage and then subtracts a fixed pixel amount, for example to
 * size an element relative to its container. Null input returns null, and ConvertBack returns
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace WritingHelper.Converters.OperatorConverters
{
   public class decreasePercentageConverter : IValueConverter
    {       
        
       
          public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {                   
            if (value == null)
            {
                return (null);
            }

            // parameter = "percent|px"
           
            double valueAsDouble = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

            var parameterString = parameter as string;
            // The part before '|' is the percentage and the part after it is the pixel amount,
            // both parsed with the invariant culture.
            string[] SplitParameter = parameterString.Split('|');
            double doubleParameterPercent = System.Convert.ToDouble(SplitParameter[0].ToString(), CultureInfo.InvariantCulture);
            double doubleParameterPx = System.Convert.ToDouble(SplitParameter[1].ToString(), CultureInfo.InvariantCulture);
            // For example, value 800 with parameter "50|20" gives 800 * 0.5 - 20 = 380.
            double decreasedValue = valueAsDouble * (doubleParameterPercent / 100) - doubleParameterPx;
            return decreasedValue;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

  
    }
}
