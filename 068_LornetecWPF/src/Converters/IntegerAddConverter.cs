/*
 * Adds AddAmount to a bound int.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(int))]
	public class IntegerAddConverter : IValueConverter
	{
		public int AddAmount { get; set; }
		
		public IntegerAddConverter()
		{
			// Defaults to 1, unlike DoubleAddConverter's 0, so a zero-based index 0 shows as 1.
			AddAmount = 1;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed int; int.MaxValue plus 1 wraps around unless checked
			// arithmetic is enabled.
			return (int) value + AddAmount;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
