/*
 * Adds the bound numeric value to chosen sides of a base margin and returns the result as a
 * Thickness. The ConverterParameter carries both the side name and the base margin. ConvertBack
 * returns DependencyProperty.UnsetValue, so the converter only works from source to target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace WritingHelper.Converters.OperatorConverters
{
   public class MarginIncreaseConverter : IValueConverter
    {       
        
       
          public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {                   
            // A null source yields null rather than a margin, so nothing below runs on an empty
            // binding.
            if (value == null)
            {
                return (null);
            }

            // parameter = "side|left,top,right,bottom"
           
            double valueAsDouble = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);


            var parameterString = parameter as string;
            // Everything before the '|' names the side or sides to grow, and everything after it
            // is the base margin.
            string[] splitParameter1 = parameterString.Split('|');
            string externalParameter = splitParameter1[0];

            var parameterString2 = splitParameter1[1];

            string[] splitParameter2 = parameterString2.Split(',');

            // The four numbers are read in Thickness constructor order (left, top, right, bottom)
            // with the invariant culture, so '.' is the decimal separator whatever the UI culture.
            double l = System.Convert.ToDouble(splitParameter2[0], CultureInfo.InvariantCulture);
            double t = System.Convert.ToDouble(splitParameter2[1], CultureInfo.InvariantCulture);
            double rr = System.Convert.ToDouble(splitParameter2[2], CultureInfo.InvariantCulture);
            double b = System.Convert.ToDouble(splitParameter2[3], CultureInfo.InvariantCulture);

            Thickness margins = new Thickness(l, t, rr, b);
            // Side names match in any letter case. A name with no case here returns the base
            // margin unchanged. For example, value 10 with parameter "left|5,0,5,0" gives
            // Thickness(15,0,5,0).
            switch (externalParameter.ToUpper())
            {
                case "LEFT":
                    margins.Left = margins.Left + valueAsDouble;
                    break;
                case "TOP":
                    margins.Top = margins.Top + valueAsDouble;
                    break;
                case "RIGHT":
                    margins.Right = margins.Right + valueAsDouble;
                    break;
                case "BOTTOM":
                    margins.Bottom = margins.Bottom + valueAsDouble;
                    break;
                // For example, value 4 with base "2,2,2,2" gives 6 on every side.
                case "ALL":
                    margins.Left = margins.Left + valueAsDouble;
                    margins.Top = margins.Top + valueAsDouble;
                    margins.Right = margins.Right + valueAsDouble;
                    margins.Bottom = margins.Bottom + valueAsDouble;
                    break;
                // Both word orders are accepted for the paired sides.
                case "LEFTRIGHT":
                case "RIGHTLEFT":
                    margins.Left = margins.Left + valueAsDouble;
                    margins.Right = margins.Right + valueAsDouble;
                    break;
                case "TOPBOTTOM":
                case "BOTTOMTOP":
                    margins.Top = margins.Top + valueAsDouble;
                    margins.Bottom = margins.Bottom + valueAsDouble;
                    break;
            }


            return margins;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

  
    }
}
