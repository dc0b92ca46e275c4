/*
 * Formats either a single value or all multi-binding values into Format, using the binding's
 * culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lornetec.WPF.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    [ContentProperty(nameof(Format))]
    public class FormatStringConverter : IValueConverter, IMultiValueConverter
    {
	    public string? Format { get; set; }

	    /// <summary>
	    /// The values array becomes the format arguments, so "{0} of {1}" with [3, 10] gives "3 of
	    /// 10"; a placeholder beyond the last value makes string.Format throw FormatException.
	    /// </summary>
	    public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture) =>
			Format != null ? string.Format(culture, Format, values!) : null;

	    public object?[]? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
			throw new NotImplementedException();

	    /// <summary>
	    /// Only {0} is available here; a null Format gives null.
	    /// </summary>
	    public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture) =>
			Format != null ? string.Format(culture, Format, value) : null;

	    public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
			throw new NotImplementedException();
    }
}
