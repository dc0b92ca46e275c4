/*
 * Maps a bool to one of two configurable strings, and maps a matching string back to a bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(bool), typeof(string))]
    public sealed class BooleanToStringConverter : IValueConverter
    {
        public string? TrueMapping { get; set; } = null;
		public string? FalseMapping { get; set; } = null;

		public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture) =>
            value is not bool b ? null : b == false ? FalseMapping : TrueMapping;

        /// <summary>
        /// Matching uses object.Equals, so it is case-sensitive; with both mappings left null, a
        /// null value reads back as true.
        /// </summary>
        public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
            object.Equals(value, TrueMapping) ? true
                : object.Equals(value, FalseMapping) ? false : null;
    }
}
