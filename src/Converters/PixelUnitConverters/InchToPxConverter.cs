/*
 * Multiplies a bound number by 96, and ConvertBack divides by 96, so a round trip returns the
 * start value. In both directions, the value is first checked by parsing its invariant string
 * form; if that fails, the ConverterParameter is converted instead.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.PixelUnitConverters
{
    public class InchToPxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns null in Convert only; ConvertBack goes straight to parsing.
            if (value == null) { return null; }
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                // The parameter is read only on this fallback path, where it must be non-null and
                // parse in invariant culture.
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 96;

            // For example, 1.5 becomes 144.
            return valueParsed * dpi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 96;

            // For example, 144 becomes 1.5 again.
            return valueParsed / dpi;
        }
    }
}
