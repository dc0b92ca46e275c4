/*
 * Passes values through unchanged in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(object))]
	public sealed class IdentityConverter : IValueConverter
	{
		/// <summary>
		/// Can fill a converter slot, such as a BranchConverter mapper, where the value should stay
		/// as it is.
		/// </summary>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> value;

		public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> value;
	}
}
