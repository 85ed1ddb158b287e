/*
 * Divides a bound number by 37.7952755905512, and ConvertBack multiplies by the same constant, so
 * the two directions cancel out. Each direction uses the value when its invariant string form
 * parses as a double; otherwise it converts the ConverterParameter instead.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WritingHelper.Converters.PixelUnitConverters
{
    public class PxToCmConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null returns null here, but ConvertBack performs no null check.
            if (value == null) { return null; }
            double valueParsed;

            // няма да се получават double::-1/-2, но ако така стане... това не е роля на този клас
            if (double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                valueParsed = System.Convert.ToDouble(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
            else
            {
                // On the fallback path, the parameter must be non-null and parse in invariant
                // culture.
                valueParsed = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }

            double dpi = 37.7952755905512;

            // For example, 75.59 gives about 2.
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

            double dpi = 37.7952755905512;

            // Multiplying reverses Convert: 2 gives about 75.59.
            return parameterParsed * dpi;
        }
    }
}
