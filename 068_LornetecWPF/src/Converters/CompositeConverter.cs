/*
 * Chains the converters held in the list so that each one's output feeds the next; for
 * multi-bindings, PreprocessMultiConverter first collapses the values into a single value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.WPF.Converters
{
	public class CompositeConverter : List<IValueConverter>, IValueConverter, IMultiValueConverter
	{
		[DefaultValue(null)]
		public IMultiValueConverter? PreprocessMultiConverter { get; set; }

		public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
		{
			// Every step receives typeof(object) as its target type, so the caller's targetType is
			// ignored; an empty list returns the input unchanged.
			return this.Aggregate(value,
				(current, converter) => converter.Convert(current, typeof(object), parameter, culture));
		}

		public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
		{
			// Runs each converter's ConvertBack in the order EnumerateReversed yields the list,
			// passing each result on to the next.
			return this.EnumerateReversed().Aggregate(value,
				(current, converter) => converter.ConvertBack(current, typeof(object), parameter, culture));
		}

		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
		{
			// Without a preprocessor, a multi-binding gets null.
			if (PreprocessMultiConverter != null)
				return Convert(PreprocessMultiConverter.Convert(values, typeof(object), parameter, culture),
					targetType, parameter, culture);
			return null;
		}

		public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
		{
			// Undoes the chain first, then lets the preprocessor split the single value into
			// targetTypes.
			if (PreprocessMultiConverter != null)
				return PreprocessMultiConverter.ConvertBack(
					ConvertBack(value!, typeof(object), parameter, culture), targetTypes, parameter, culture);
			return null;
		}
	}
}
