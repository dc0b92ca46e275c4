/*
 * Reports whether a bound value is null, or, with TrueWhenNull off, whether it is set; the
 * conversion runs only one way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class NullToBoolConverter : IValueConverter
    {
        public bool TrueWhenNull { get; set; }

        public NullToBoolConverter()
        {
            // Defaults to true, so a new converter answers true for null.
            TrueWhenNull = true;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TrueWhenNull ? value == null : value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
