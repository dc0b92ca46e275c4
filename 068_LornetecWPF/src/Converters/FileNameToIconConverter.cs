/*
 * Turns a file name string into an icon ImageSource through string extension helpers, picking the
 * helper by Size.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using Lornetec.ExceptionHandling;
using Lornetec.WPF.Extensions;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(string), typeof(System.Windows.Media.ImageSource))]
	public class FileNameToIconConverter : IValueConverter
	{
		public enum IconSize
		{
			Size16X16,
			Size32X32,
			Size48X48
		}

		[DefaultValue(IconSize.Size16X16)]
		public IconSize Size { get; set; }

		public FileNameToIconConverter()
		{
			Size = IconSize.Size16X16;
		}

		public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Non-string values, null included, give no image.
				if (!(value is string fileName))
					return null;

				// Any Size outside the 16 and 32 cases falls through to the 48 helper.
				return Size switch
				{
					IconSize.Size16X16 => fileName.GetSmallIcon16(),
					IconSize.Size32X32 => fileName.GetLargeIcon32(),
					_ => fileName.GetHugeIcon48()
				};
			}
			catch (Exception ex)
			{
				// A failure is handed to the shared ExceptionsPubSub handler instead of reaching
				// the binding, and the target gets null, so no image is shown.
				ExceptionsPubSub.Instance.RequestHandling(ex);
				return null;
			}
		}

		public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
