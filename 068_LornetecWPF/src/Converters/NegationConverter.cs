/*
 * Flips a bound bool both ways, so a binding can show the inverse of a flag and write the inverse
 * back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public sealed class NegationConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Null or any non-bool input becomes null here rather than throwing.
            bool? asBool = value as bool?;
            return (asBool == null) ? null : !asBool;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool? asBool = value as bool?;
            return (asBool == null) ? null : !asBool;
        }
    }
}
