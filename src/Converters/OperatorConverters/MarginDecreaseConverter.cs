/*
 * Produces a WPF Thickness from a base margin written in the ConverterParameter, after subtracting
 * the bound number from the sides that the parameter names. The parameter has the form
 * "SIDE|left,top,right,bottom". The side word picks which of the four components shrink, and every
 * other component keeps its base value. ConvertBack returns UnsetValue, so nothing is written back
 * to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class MarginDecreaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            // The null check runs before the parameter is parsed, so a malformed parameter goes
            // unnoticed while the value is null.
            if (value == null)
            { return null; }

            // value = value to decrease
            // parameter -> със '|' се разделя: {левия - за кой отстъп е възможно да го увеличиш/намалиш} | {първият отстъп от марджина}

            double valueToDecrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

            // The parameter must be a string with at least two '|' parts; any other type becomes
            // null through 'as', and Split then throws.
            string[] parts = ((parameter as string).Split('|'));
            string firstMarginSide = parts[0];
            // Commas separate the four numbers, so decimals must use '.' in invariant culture;
            // fewer than four parts throws, and any extra parts are ignored.
            string[] parts2 = parts[1].Split(',');
            double defaultParametert1 = System.Convert.ToDouble(parts2[0], CultureInfo.InvariantCulture);
            double defaultParametert2 = System.Convert.ToDouble(parts2[1], CultureInfo.InvariantCulture);
            double defaultParametert3 = System.Convert.ToDouble(parts2[2], CultureInfo.InvariantCulture);
            double defaultParametert4 = System.Convert.ToDouble(parts2[3], CultureInfo.InvariantCulture);

            // Thickness is a struct, so the edits below change only this local copy, which is then
            // returned boxed.
            Thickness newLocationParameterThickness = new Thickness(defaultParametert1, defaultParametert2, defaultParametert3, defaultParametert4);

            // ToUpper makes the side match case-insensitive, and each two-side name is accepted in
            // either order, so "leftRight" and "RIGHTLEFT" behave the same.
            switch (firstMarginSide.ToUpper())
            {
                case "LEFT":
                    // left
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - valueToDecrease;
                    break;
                case "TOP":
                    // top
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - valueToDecrease;
                    break;
                case "RIGHT":
                    // right
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - valueToDecrease;
                    break;
                case "BOTTOM":
                    // bottom
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - valueToDecrease;
                    break;
                // For example, "ALL|10,10,10,10" with value 4 gives 6,6,6,6; nothing clamps the
                // result, so value 12 gives -2 on every side.
                case "ALL":
                    // all
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - valueToDecrease;
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - valueToDecrease;
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - valueToDecrease;
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - valueToDecrease;
                    break;
                case "LEFTRIGHT":
                case "RIGHTLEFT":
                    // left/right
                    newLocationParameterThickness.Left = newLocationParameterThickness.Left - valueToDecrease;
                    newLocationParameterThickness.Right = newLocationParameterThickness.Right - valueToDecrease;
                    break;
                case "TOPBOTTOM":
                case "BOTTOMTOP":
                    // top/bottom
                    newLocationParameterThickness.Top = newLocationParameterThickness.Top - valueToDecrease;
                    newLocationParameterThickness.Bottom = newLocationParameterThickness.Bottom - valueToDecrease;
                    break;
                // An unrecognised side name returns the base thickness unchanged and raises no
                // error.
                default:
                    break;
            }

            return newLocationParameterThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // UnsetValue tells the binding that there is no value to push back to the source.
            return (DependencyProperty.UnsetValue);
        }
    }
}
