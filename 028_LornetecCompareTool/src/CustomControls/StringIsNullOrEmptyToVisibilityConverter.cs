/*
 * Maps a bound value to Visibility for one-way bindings, hiding the target when the value holds no
 * text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.CompareTool.CustomControls
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class StringIsNullOrEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The as cast yields null for any non-string value, so a bound number such as 5
            // collapses the target, just as null or "" do.
            if (string.IsNullOrEmpty(value as string))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
