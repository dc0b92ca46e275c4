/*
 * Turns a bound name string into initials through Utils.InitialsFromName.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(string), typeof(string))]
	public sealed class InitialsConverter : IValueConverter
	{
		/// <summary>
		/// Returned for every non-string value, not only null; it is null unless set.
		/// </summary>
		public string? ValueWhenNull { get; set; }

		/// <summary>
		/// An empty string is still a string, so it goes to InitialsFromName.
		/// </summary>
		public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> value is string v ? Utils.InitialsFromName(v) : ValueWhenNull;

		public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
			=> throw new NotImplementedException();
	}
}
