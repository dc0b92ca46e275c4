/*
 * Maps a bool binding value to Visible or Collapsed, inverting it first whenever a converter
 * parameter is present.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.CompareTool.CustomControls;

public class BooleanWithNegationToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var isTrue = (bool)value;
        // Any non-null parameter negates, whatever its value: even a parameter of "False" turns
        // true into Collapsed.
        isTrue = parameter != null ? !isTrue : isTrue;

        return isTrue ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
