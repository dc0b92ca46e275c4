/*
 * Reports whether the bound value equals the configured integer Target.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(int), typeof(bool))]
	public sealed class CompareIntegerConverter : IValueConverter
	{
		public int Target { get; set; }

		/// <summary>
		/// object.Equals needs a boxed int of equal value, so a long 5 or the string "5" gives
		/// false.
		/// </summary>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> Equals(value, Target);

		public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
			=> throw new NotImplementedException();
	}
}
