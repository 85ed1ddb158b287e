/*
 * Returns the larger of a percentage of the bound number and a fixed floor, both taken from a
 * "PERCENT|FLOOR" ConverterParameter; ConvertBack returns UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class minPercentageConverter : IValueConverter
    {
        // value = value to check
        // param = params separeted by |:
        // 1: percentage to do by value
        // 2: value to compare

        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            if (value == null)
            { return null; }

            double valueToCheck = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The parameter must be a string with two or more '|' parts, each parsing in invariant
            // culture.
            string[] parts = ((parameter as string).Split('|'));
            double valuePercentage = System.Convert.ToDouble(parts[0].ToString(), CultureInfo.InvariantCulture);
            double valueToCompare = System.Convert.ToDouble(parts[1].ToString(), CultureInfo.InvariantCulture);
            // For example, "20|100" with value 400 gives 80, which is not above 100, so 100 is
            // returned; value 1000 gives 200, so 200 is returned. A tie returns the floor, which
            // is the same number.
            if ((valueToCheck * (valuePercentage / 100)) > valueToCompare)
            {
                return ((valueToCheck * (valuePercentage / 100)));
            };
            return valueToCompare;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (DependencyProperty.UnsetValue);
        }
    }
}
