/*
 * Shrinks chosen sides of a base WPF Thickness by a percentage of the bound number. Both the
 * percentage and the base margin come from a ConverterParameter of the form
 * "PERCENT|SIDE|left,top,right,bottom". Each affected side loses value × PERCENT / 100, and every
 * other side keeps its base value. ConvertBack returns UnsetValue, so the binding never writes
 * back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class PercentageMarginDecreaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            // A null value returns null first, so the parameter is parsed only for non-null
            // values.
            if (value == null)
            { return null; }
            // value = value to decrease
            // parameter -> със '|' се разделя: {процетът от value от което извадид} | {левия - за кой отстъп е възможно да го увеличиш/намалиш} | {първият отстъп от марджина}

            double valueToDecrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The parameter must be a string with at least three '|' parts: percent first, side
            // second, margins third. Any other type becomes null through 'as' and makes Split
            // throw.
            string[] parts = ((parameter as string).Split('|'));

            // The percentage is not limited to the range 0 to 100; 0 leaves the margin unchanged,
            // and 200 subtracts twice the value.
            double percentageFromValueToDecreaseFrom = System.Convert.ToDouble(parts[0], CultureInfo.InvariantCulture);
            string firstMarginSide = parts[1];
            // The third part needs four numbers separated by commas in invariant culture, so
            // fractions use '.'; fewer than four throws.
            string[] parts2 = parts[2].Split(',');
            double defaultParametert1 = System.Convert.ToDouble(parts2[0], CultureInfo.InvariantCulture);
            double defaultParametert2 = System.Convert.ToDouble(parts2[1], CultureInfo.InvariantCulture);
            double defaultParametert3 = System.Convert.ToDouble(parts2[2], CultureInfo.InvariantCulture);
            double defaultParametert4 = System.Convert.ToDouble(parts2[3], CultureInfo.InvariantCulture);

            // Thickness is a struct, so the edits work on this local copy, which is returned at
            // the end.
            Thickness newLocationParameterThickness = new Thickness(defaultParametert1, defaultParametert2, defaultParametert3, defaultParametert4);

            // ToUpper makes side names case-insensitive, and each pair name is accepted in either
            // order.
            switch (firstMarginSide.ToUpper())
            {
                // For example, "50|LEFT|20,0,0,0" with value 30 takes 15 off the left, giving 5;
                // value 60 gives -10, since nothing clamps the result.
                case "LEFT":
                    // left
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                case "TOP":
                    // top
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                case "RIGHT":
                    // right
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                case "BOTTOM":
                    // bottom
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                // All four sides lose the same amount; for example, "10|ALL|8,8,8,8" with value 40
                // gives 4,4,4,4.
                case "ALL":
                    // all
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                case "LEFTRIGHT":
                case "RIGHTLEFT":
                    // left/right
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                case "TOPBOTTOM":
                case "BOTTOMTOP":
                    // top/bottom
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - (valueToDecrease * (percentageFromValueToDecreaseFrom / 100));
                    break;
                // An unrecognised side returns the parsed base thickness unchanged, without any
                // error.
                default:
                    break;
            }

            return newLocationParameterThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // UnsetValue tells WPF that there is no converted value to push back.
            return (DependencyProperty.UnsetValue);
        }
    }
}
