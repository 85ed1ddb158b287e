/*
 * Subtracts a numeric ConverterParameter from a bound number for a WPF binding, and ConvertBack
 * adds the same parameter back, so the two directions undo each other.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class DecreaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null source passes straight through as null, before the parameter is read at all.
            if (value == null)
            { return null; }

            double valueToDecrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

            // ToString lets the parameter be either a string or a number, but it must be non-null
            // and parse in invariant culture; for example, value 25 with "10" gives 15.
            double decreasingFactor = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);

            return (valueToDecrease - decreasingFactor);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // ConvertBack has no null check; 15 with parameter "10" gives 25 again.
            double valueToIncrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double increasingFactor = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);

            return (valueToIncrease + increasingFactor);
        }
    }
}
