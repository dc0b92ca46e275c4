using System;
using System.Globalization;
using System.Windows.Data;

using Lornetec.ExceptionHandling;

namespace Lornetec.WPF.Converters {
    /// <summary>
    /// <para>
    ///     Converts DateTime objects into strings using the full date/time
    ///     pattern ("F") of the culture supplied by the binding.
    /// </para>
    /// <para>
    ///     As such, a DateTime such as:
    /// </para>
    /// <code>
    /// 2021/06/12 11:27AM
    /// </code>
    /// <para>
    ///     ...would be converted to:
    /// </para>
    /// <code>
    /// Saturday, June 12, 2021 11:27:00 AM
    /// </code>
    /// <para>
    ///     ...for the en-US culture.
    /// </para>
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class AbsoluteDateConverter : System.Windows.Data.IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                // Null passes through as null so an unset binding shows nothing.
                if (value == null) return null;
                // Any non-DateTime value throws on this cast and is routed to the shared handler,
                // producing null instead of a binding error.
                var dt = (DateTime) value;
                return FormatAbsolute(dt, culture);
            } catch (Exception e) {
                ExceptionsPubSub.Instance.RequestHandling(e);
                return null;
            }
        }

        private static string FormatAbsolute(DateTime dt, CultureInfo culture) {
            // For en-US, 2021-06-12 11:27 gives "Saturday, June 12, 2021 11:27:00 AM".
            return dt.ToString("F", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
