/*
 * Turns a multi-binding into true when any bound value is a non-empty sequence, a non-zero int,
 * double or float, or true.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class AnyToBoolMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// A null array gives false; strings count as sequences, so [0, "", false] gives false
			// but [0, "x"] gives true.
			return values is not null && values.Any(value =>
				value is IEnumerable enumerable && enumerable.GetEnumerator().MoveNext()
				|| value is int i && i != 0
				|| value is double d && d != 0
				|| value is float f && f != 0
				|| value is bool b && b);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
