/*
 * Multi-binding converter that returns Collapsed for a narrow element unless the strip is
 * overflowing or the element is overflow chrome, and Visible otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.CompareTool.CustomControls
{
    public class NarrowTabCloseButtonVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects width, IsOverflowing and IsOverflowChrome in that order, plus an
            // invariant-culture number as the parameter; any other shape gives Visible. For
            // example, a parameter of 90 with a width of 80 collapses the element.
            if (values != null && values.Length == 3
                && values[0] is double width
                && values[1] is bool isOverflowing
                && values[2] is bool isOverflowChrome
                && double.TryParse(parameter as string, NumberStyles.Float, CultureInfo.InvariantCulture, out double narrowThreshold)
                && width < narrowThreshold
                && !isOverflowing
                && !isOverflowChrome)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
