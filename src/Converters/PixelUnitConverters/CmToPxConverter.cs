/*
 * Converts between the number on one side of a WPF binding and the other by multiplying or
 * dividing by 37.7952755905512, so the two directions mirror each other. Each direction first
 * tests whether the value's invariant string form parses, and if it does not, falls back to the
 * ConverterParameter as the number to convert.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.PixelUnitConverters
{
    public class CmToPxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Convert returns null for null; ConvertBack has no such check.
            if (value == null) { return null; }
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                // The fallback parameter must be non-null and parse in invariant culture; for
                // example, value "abc" with parameter "1" converts 1.
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 37.7952755905512;

            // For example, 2 gives about 75.59.
            return valueParsed * dpi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                // The same parse-or-fallback test is repeated for the reverse direction.
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 37.7952755905512;
            // Dividing reverses Convert: about 75.59 gives back 2.
            return valueParsed / dpi;
        }
    }
}
