/*
 * Chooses between two converters for each value: Condition decides, and TrueMapper or FalseMapper
 * then converts the same input.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(object))]
	[ContentProperty(nameof(Condition))]
	public class BranchConverter : IValueConverter
	{
		public IValueConverter? Condition { get; set; }
		public IValueConverter? TrueMapper { get; set; }
		public IValueConverter? FalseMapper { get; set; }

		public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
		{
			// Condition is asked for a bool; if Condition is missing, condition stays null.
			var condition = Condition?.Convert(value, typeof(bool), parameter, culture);

			// A non-bool result gives null, and so does a missing mapper on the chosen side; the
			// mapper receives the original value, not the condition result.
			return (condition as bool?).HasValue
				? (bool)condition!
					? TrueMapper?.Convert(value, targetType, parameter, culture)
					: FalseMapper?.Convert(value, targetType, parameter, culture)
				: null;
		}

		public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> throw new NotImplementedException();
	}
}
