using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    /// <summary>
    ///     Converts a value into a bool that is <c>true</c> if and only if it is a
    ///     non-empty <c>IEnumerable</c>, a non-zero number, or <c>true</c>.
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class AnyToBoolConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            return value switch
            {
                IEnumerable x when x.GetEnumerator().MoveNext()
                => true,
                int x when x != 0
                => true,
                double x when x != 0
                => true,
                float x when x != 0
                => true,
                bool x
                => x,
                _ => false
            };
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            throw new NotSupportedException();
        }
    }
}
