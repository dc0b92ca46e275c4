/*
 * Returns the first of a multi-binding's values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	public class FirstItemMultiConverter : IMultiValueConverter
	{
		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
		{
			if (values == null)
			{
				return null;
			}
			
			// An empty array gives null, and a null first value is returned as is rather than
			// skipped.
			return values.FirstOrDefault();
		}

		public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
