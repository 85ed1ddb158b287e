/*
 * Divides a bound number by 96, and ConvertBack multiplies by 96 again, so the directions mirror
 * each other. Before converting, each direction checks whether the value's invariant string form
 * parses as a double, and uses the ConverterParameter as the number whenever it does not.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.PixelUnitConverters
{
    public class PxToInchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Convert short-circuits on null; ConvertBack has no matching check.
            if (value == null) { return null; }
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                // The parameter is consulted only when the value fails to parse, and it must then
                // be non-null and numeric in invariant culture.
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 96;

            // For example, 192 gives 2.
            return valueParsed / dpi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double parameterParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                parameterParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                parameterParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 96;

            // For example, 2 gives 192, which undoes Convert.
            return parameterParsed * dpi;
        }
    }
}
