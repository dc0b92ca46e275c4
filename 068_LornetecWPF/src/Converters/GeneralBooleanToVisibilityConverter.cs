/*
 * Maps a bool to configurable Visibility values, Visible and Collapsed by default, and maps them
 * back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(bool), typeof(System.Windows.Visibility))]
	public sealed class GeneralBooleanToVisibilityConverter : IValueConverter
	{
		public System.Windows.Visibility TrueMapping { get; set; }
		public System.Windows.Visibility FalseMapping { get; set; }

		public GeneralBooleanToVisibilityConverter()
		{
			TrueMapping = System.Windows.Visibility.Visible;
			FalseMapping = System.Windows.Visibility.Collapsed;
		}

		/// <summary>
		/// Non-bool input, including null, gives null.
		/// </summary>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> value is bool b ? b == true ? TrueMapping : FalseMapping : null;

		/// <summary>
		/// TrueMapping is tested first, so if both mappings are equal the value reads back as true;
		/// with the defaults, Hidden matches neither and gives null.
		/// </summary>
		public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> Equals(value, TrueMapping) ? true : Equals(value, FalseMapping) ? false : null;
	}
}
