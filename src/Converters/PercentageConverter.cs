using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WritingHelper.Converters
{
    /// <summary>
    /// Scales the value by the percent given as the parameter, e.g. 25 on 400 gives 100.
    /// </summary>
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
           CultureInfo culture)
        {
            if (value == null || parameter == null)
            { return null; }

            double valueToCheck = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // WordCountBar builds the parameter with double.ToString(), in the current culture;
            // the views' XAML writes it in invariant form ("13.4375").
            double valuePercentage;
            if (!double.TryParse(parameter.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out valuePercentage))
            {
                valuePercentage = System.Convert.ToDouble(parameter.ToString(), CultureInfo.InvariantCulture);
            }
            if (double.IsNaN(valuePercentage) || double.IsInfinity(valuePercentage))
            { return 0.0; }
            return valueToCheck * (valuePercentage / 100);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (DependencyProperty.UnsetValue);
        }
    }
}
