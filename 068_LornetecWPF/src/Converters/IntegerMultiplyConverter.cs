/*
 * Multiplies a bound int by MultiplyAmount.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(object), typeof(int))]
	public class IntegerMultiplyConverter : IValueConverter
	{
		public int MultiplyAmount { get; set; }

		public IntegerMultiplyConverter()
		{
			// One by default, which leaves the value unchanged.
			MultiplyAmount = 1;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // Needs a boxed int, or the unbox throws; 3 with MultiplyAmount 4 gives 12.
            return (int) value * MultiplyAmount;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
