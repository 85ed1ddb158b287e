/*
 * Grows chosen sides of a base WPF Thickness by a percentage of the bound number. The
 * ConverterParameter has the form "PERCENT|SIDE|left,top,right,bottom". Each affected side gains
 * value × PERCENT / 100, and the remaining sides keep the base margin. ConvertBack returns
 * UnsetValue, so no value flows back to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class PercentageMarginIncreaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            // Null returns null before any parsing, so a bad parameter surfaces only once a real
            // value arrives.
            if (value == null)
            { return null; }
            // value = value to increase
            // parameter -> със '|' се разделя:  {процетът от value с която се увличава} | {левия - за кой отстъп е възможно да го увеличиш/намалиш} | {първият отстъп от марджина}

            double valueToIncrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The parameter must be a string with at least three '|' parts, in the order percent,
            // side, margins; 'as' turns any other type into null, and Split then throws.
            string[] parts = ((parameter as string).Split('|'));

            // Any number is accepted as the percentage: 0 adds nothing, and a negative percentage
            // shrinks the named sides.
            double percentageFromValueIncrease = System.Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
            string firstMarginSide = parts[1];
            // The four margin numbers use ',' as separator and '.' for decimals in invariant
            // culture, in left, top, right, bottom order.
            string[] parts2 = parts[2].Split(',');
            double defaultParametert1 = System.Convert.ToDouble(parts2[0], CultureInfo.InvariantCulture);
            double defaultParametert2 = System.Convert.ToDouble(parts2[1], CultureInfo.InvariantCulture);
            double defaultParametert3 = System.Convert.ToDouble(parts2[2], CultureInfo.InvariantCulture);
            double defaultParametert4 = System.Convert.ToDouble(parts2[3], CultureInfo.InvariantCulture);

            // The changes below edit this struct copy only, and the copy is returned once the
            // switch is done.
            Thickness newLocationParameterThickness = new Thickness(defaultParametert1, defaultParametert2, defaultParametert3, defaultParametert4);

            // ToUpper makes the side word case-insensitive; two-side names work in either order.
            switch (firstMarginSide.ToUpper())
            {
                case "LEFT":
                    // left
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                case "TOP":
                    // top
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                case "RIGHT":
                    // right
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                case "BOTTOM":
                    // bottom
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                case "ALL":
                    // all
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + (valueToIncrease * (percentageFromValueIncrease / 100));
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + (valueToIncrease * (percentageFromValueIncrease / 100));
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + (valueToIncrease * (percentageFromValueIncrease / 100));
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                case "LEFTRIGHT":
                case "RIGHTLEFT":
                    // left/right
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left + (valueToIncrease * (percentageFromValueIncrease / 100));
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                // For example, "25|TOPBOTTOM|0,8,0,8" with value 40 adds 10 to each, giving
                // 0,18,0,18.
                case "TOPBOTTOM":
                case "BOTTOMTOP":
                    // top/bottom
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top + (valueToIncrease * (percentageFromValueIncrease / 100));
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom + (valueToIncrease * (percentageFromValueIncrease / 100));
                    break;
                // A side name that matches no case returns the base thickness just as it was
                // parsed.
                default:
                    break;
            }

            return newLocationParameterThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // UnsetValue means the converter gives nothing back to the binding source.
            return (DependencyProperty.UnsetValue);
        }
    }
}
