/*
 * Shows the connector element only for a LineStyle with at least one flag set. None, null or any
 * other value collapses the element, so it takes no layout space at all.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

public class LineStyleToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is LineStyle lineStyle && lineStyle != LineStyle.None
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
