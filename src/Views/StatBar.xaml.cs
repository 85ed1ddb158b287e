/*
 * Draws a horizontal progress bar. Its owner sets the public minValue, Value, maxValue and
 * threshold fields and then calls updateBar, and the bar also redraws itself whenever its grid is
 * resized. The bar's width is a fraction of the grid width, its colour depends on whether Value
 * reaches the threshold percentage, and the value label sits inside or outside the bar.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WritingHelper.Views
{
    /// <summary>
    /// Interaction logic for StatBar.xaml
    /// </summary>
    public partial class StatBar : UserControl
    {
        public StatBar()
        {
            InitializeComponent();
        }

        public double minValue;

        public double maxValue;
        /// <summary>
        /// The percentage of maxValue that Value must reach to get the first fill colour; at 100,
        /// the colour changes only when the bar is full.
        /// </summary>
        public double PercentageCompleteThreshold = 100;

        public double Value;

        public void updateBar()
        {
            //setup
            minValueTextbox.Text = minValue.ToString();
            valueTextboxInner.Text = Value.ToString();
            valueTextboxOuter.Text = Value.ToString();
            maxValueTextbox.Text = maxValue.ToString();
            // A zero maxValue gives an empty bar instead of a division by zero. Otherwise, with
            // Value 6 and maxValue 10, the bar takes 60% of the grid width.
            if (maxValue == 0)
            {
                bar.Width = 0;
            }
            else
            {
                bar.Width = barGrid.Width * (Value / maxValue);
            }

            if (Value >= maxValue * (PercentageCompleteThreshold / 100))
            {
                barRectangle.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#27B922");
            }
            else
            {
                barRectangle.Fill = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF3E3E");
            }

            // The label goes inside the bar once Value reaches half of maxValue.
            if (Value >= (maxValue * 0.5))
            {
                valueTextboxInner.Visibility = Visibility.Visible;
                valueTextboxOuter.Visibility = Visibility.Collapsed;
            }
            else
            {
                valueTextboxInner.Visibility = Visibility.Collapsed;
                valueTextboxOuter.Visibility = Visibility.Visible;
            }

            // At zero or when full, both labels are hidden.
            if (Value == 0 || Value >= maxValue)
            {
                valueTextboxInner.Visibility = Visibility.Collapsed;
                valueTextboxOuter.Visibility = Visibility.Collapsed;
            }
        }

        private void barGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            updateBar();
        }
    }
}
