/*
 * Offsets a base WPF Thickness taken from the ConverterParameter by adding the first bound value
 * of a MultiBinding to the sides the parameter names. The parameter has the form
 * "SIDE|left,top,right,bottom". Only values[0] feeds the arithmetic, but because this is a
 * MultiBinding, a change in any other bound value still makes Convert run again. ConvertBack sends
 * nothing back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class MarginIncreaseMultiConverter : IMultiValueConverter
    {
        // value[0] = value to increase
        // parameter -> със '|' се разделя: {левия - за кой отстъп е възможно да го увеличиш/намалиш} | {първият отстъп от марджина}

        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null array or a null first value returns null before parsing; an empty array would
            // throw on values[0], so at least one binding is required.
            if (values == null || values[0] == null)
            { return null; }

            double valueToIncrease = System.Convert.ToDouble(values[0], CultureInfo.InvariantCulture);
            // The parameter must be a string holding at least two '|' parts; a non-string
            // parameter becomes null through 'as', and Split throws.
            string[] parts = ((parameter as string).Split('|'));
            string firstMarginSide = parts[0];
            // The four comma-separated numbers are parsed in invariant culture, in Thickness
            // constructor order: left, top, right, bottom.
            string[] parts2 = parts[1].Split(',');
            double defaultParametert1 = System.Convert.ToDouble(parts2[0], CultureInfo.InvariantCulture);
            double defaultParametert2 = System.Convert.ToDouble(parts2[1], CultureInfo.InvariantCulture);
            double defaultParametert3 = System.Convert.ToDouble(parts2[2], CultureInfo.InvariantCulture);
            double defaultParametert4 = System.Convert.ToDouble(parts2[3], CultureInfo.InvariantCulture);

            // Because Thickness is a value type, the cases below modify this copy only, and it is
            // then returned as the result.
            Thickness newLocationParameterThickness = new Thickness(defaultParametert1, defaultParametert2, defaultParametert3, defaultParametert4);

            // ToUpper makes the match case-insensitive; combined sides are accepted in either word
            // order.
            switch (firstMarginSide.ToUpper())
            {
                case "LEFT":
                    // left
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + valueToIncrease;
                    break;
                case "TOP":
                    // top
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + valueToIncrease;
                    break;
                case "RIGHT":
                    // right
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + valueToIncrease;
                    break;
                case "BOTTOM":
                    // bottom
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + valueToIncrease;
                    break;
                // For example, "ALL|5,5,5,5" with values[0] = 3 gives 8,8,8,8, and
                // "LEFTRIGHT|0,2,0,2" with 3 gives 3,2,3,2.
                case "ALL":
                    // all
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + valueToIncrease;
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + valueToIncrease;
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + valueToIncrease;
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + valueToIncrease;
                    break;
                case "LEFTRIGHT":
                case "RIGHTLEFT":
                    // left/right
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + valueToIncrease;
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + valueToIncrease;
                    break;
                case "TOPBOTTOM":
                case "BOTTOMTOP":
                    // top/bottom
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + valueToIncrease;
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + valueToIncrease;
                    break;
                // An unknown side name leaves the base thickness as parsed and returns it.
                default:
                    break;
            }

            return newLocationParameterThickness;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
           CultureInfo culture)
        {
            // Returns a one-element array holding UnsetValue, whatever targetTypes contains.
            return (new object[] { DependencyProperty.UnsetValue });
        }
    }

}
