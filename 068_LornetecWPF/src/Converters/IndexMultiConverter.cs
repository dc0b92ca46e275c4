/*
 * Picks the value at Index from a multi-binding.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lornetec.WPF.Converters
{
	[ContentProperty(nameof(Index))]
	public class IndexMultiConverter : IMultiValueConverter
	{
		[DefaultValue(0)]
		public int Index { get; set; }

		/// <summary>
		/// A null array gives null, but an empty array or an out-of-range Index throws
		/// IndexOutOfRangeException, unlike FirstItemMultiConverter.
		/// </summary>
		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture) =>
			values?[Index];

		public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
			throw new NotImplementedException();
	}
}
