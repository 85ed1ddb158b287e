/*
 * Takes a percentage of the bound number and adds a fixed amount, both read from a "PERCENT|ADD"
 * ConverterParameter; ConvertBack returns UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class increasePercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            if (value == null)
            { return null; }

            double valueToCheck = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The parameter must be a string with at least two '|' parts, parsed in invariant
            // culture.
            string[] parts = ((parameter as string).Split('|'));
            double valuePercentage = System.Convert.ToDouble(parts[0].ToString(), CultureInfo.InvariantCulture);
            double valueIncrease = System.Convert.ToDouble(parts[1].ToString(), CultureInfo.InvariantCulture);
            // For example, value 200 with "50|10" gives 100 + 10 = 110.
            return ((valueToCheck * (valuePercentage / 100)) + valueIncrease);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (DependencyProperty.UnsetValue);
        }
    }
}
