/*
 * Adds a numeric ConverterParameter to a bound number for a WPF binding, and ConvertBack subtracts
 * the same parameter, so a round trip returns the starting value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.OperatorConverters
{
    public class IncreaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null source is returned as null, and the parameter is never read in that case.
            if (value == null)
            { return null; }

            double valueToIncrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The parameter must be non-null and parse in invariant culture (a '.' decimal point);
            // for example, value 25 with "10" gives 35.
            double increasingFactor = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);

            return (valueToIncrease + increasingFactor);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // ConvertBack has no null check; 35 with parameter "10" gives 25 back.
            double valueToDecrease = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            double decreasingFactor = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);

            return (valueToDecrease - decreasingFactor);
        }

    }
}
