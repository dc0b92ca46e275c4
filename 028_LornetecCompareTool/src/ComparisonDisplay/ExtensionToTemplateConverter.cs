/*
 * Converts a file-extension string into an icon ControlTemplate taken from the application
 * resources. Extensions are looked up ignoring case, and null, non-string, empty or unknown values
 * all resolve to the "Logo" template. A missing resource throws instead of returning null. Because
 * ProvideValue returns the instance itself, XAML can use the converter inline as a markup
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Maps a file extension to the matching icon control template.
/// </summary>
[MarkupExtensionReturnType(typeof(IValueConverter))]
public class ExtensionToTemplateConverter : MarkupExtension, IValueConverter
{
	/// <summary>
	/// The empty key lets null and non-string input, which Convert turns into "", map to "Logo".
	/// </summary>
	private static readonly Dictionary<string, string> ExtensionTemplateKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ "", "Logo" },
		{ "settings", "Gear" },
		{ "spinner", "Spinner" },
		{ "doc", "Doc" },
		{ "docx", "Docx" },
		{ "docm", "Docm" },
		{ "xls", "Xls" },
		{ "xlsx", "Xlsx" },
		{ "xlsm", "Xlsm" },
		{ "ppt", "Ppt" },
		{ "pptx", "Pptx" },
		{ "pptm", "Pptm" },
		{ "rtf", "Rtf" },
		{ "csv", "Csv" },
		{ "txt", "Txt" },
		{ "pdf", "Pdf" }
	};

	public override object ProvideValue(IServiceProvider serviceProvider)
	{
		return this;
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		// For example, " DOCX " is trimmed and lower-cased to "docx", which maps to the "Docx"
		// template.
		var key = (value as string)?.Trim().ToLowerInvariant() ?? "";
		if (ExtensionTemplateKeys.TryGetValue(key, out var resourceKey))
		{
			return FindTemplate(resourceKey);
		}

		// For example, "zip" has no entry and falls back to "Logo".
		return FindTemplate("Logo");
	}

	private static ControlTemplate FindTemplate(string key)
	{
		if (Application.Current.TryFindResource(key) is not ControlTemplate controlTemplate)
		{
			throw new InvalidOperationException("No ControlTemplate with key '" + key + "' found.");
		}

		return controlTemplate;
	}

	public object ConvertBack(object value, Type _, object __, CultureInfo ___)
	{
		throw new NotSupportedException();
	}
}
