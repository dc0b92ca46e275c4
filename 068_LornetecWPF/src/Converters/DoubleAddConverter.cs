/*
 * Adds AddAmount to a bound double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(double))]
	public class DoubleAddConverter : IValueConverter
	{
		public double AddAmount { get; set; }

		public DoubleAddConverter()
		{
			// Zero by default, which leaves the value unchanged.
			AddAmount = 0.0;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unbox demands a double, so a boxed int throws InvalidCastException. Example: 2.5
			// with AddAmount 1 gives 3.5.
			return (double) value + AddAmount;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
