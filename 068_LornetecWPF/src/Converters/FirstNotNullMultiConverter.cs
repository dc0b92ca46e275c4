/*
 * Returns the first bound value that is not null, much like chaining ?? across bindings in binding
 * order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(object))]
	public class FirstNotNullMultiConverter : IMultiValueConverter
	{
		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
		{
			if (values == null)
			{
				return null;
			}
			
			// An empty array, or one holding only nulls, gives null.
			return values.FirstOrDefault(value => value != null);
		}

		public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
