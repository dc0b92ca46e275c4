/*
 * Scales a bound double by MultiplyAmount.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(double))]
	public class DoubleMultiplyConverter : IValueConverter
	{
		public double MultiplyAmount { get; set; }

		public DoubleMultiplyConverter()
		{
			// One by default, which leaves the value unchanged.
			MultiplyAmount = 1.0;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed double or the unbox throws; 10.0 with MultiplyAmount 0.5
			// gives 5.0.
			return (double) value * MultiplyAmount;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
