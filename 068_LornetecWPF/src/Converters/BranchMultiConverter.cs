/*
 * Multi-binding form of BranchConverter: Condition sees all bound values, and each mapper may be
 * either a plain value or a multi-converter.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(object))]
	[ContentProperty(nameof(Condition))]
	public class BranchMultiConverter : IMultiValueConverter
	{
		public IMultiValueConverter? Condition { get; set; }
		public object? TrueMapper { get; set; }
		public object? FalseMapper { get; set; }

		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
		{
			var condition = Condition?.Convert(values, typeof(bool), parameter, culture);
			// A mapper that is an IMultiValueConverter converts the same values; if it is a plain
			// object, or its conversion returns null, the mapper object itself is returned. A
			// non-bool condition yields null.
			if (condition as bool? is bool b)
				return b
					? (TrueMapper as IMultiValueConverter)?.Convert(values, targetType, parameter, culture) ?? TrueMapper
					: (FalseMapper as IMultiValueConverter)?.Convert(values, targetType, parameter, culture) ?? FalseMapper;
			return null;
		}

		public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
			=> throw new NotImplementedException();
	}
}
