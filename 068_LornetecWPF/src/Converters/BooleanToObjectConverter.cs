/*
 * Maps a bool to one of two configurable objects, and maps an object that equals one of them back
 * to a bool.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(bool), typeof(object))]
	public sealed class BooleanToObjectConverter : IValueConverter
	{
		public object? TrueMapping { get; set; } = null;
		public object? FalseMapping { get; set; } = null;

		/// <summary>
		/// Any non-bool value, including null, converts to null.
		/// </summary>
		public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture) =>
			value is not bool b ? null : b == false ? FalseMapping : TrueMapping;

		/// <summary>
		/// TrueMapping is checked first, so if both mappings are equal the value reads back as
		/// true; a value matching neither gives null.
		/// </summary>
		public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
			object.Equals(value, TrueMapping) ? true
				: object.Equals(value, FalseMapping) ? false : null;
	}
}
