using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.CompareTool.Presentation;

/// <summary>
/// Turns a flag into one of two texts given as ConverterParameter "text when true|text when false".
/// </summary>
public class BooleanToTextConverter : IValueConverter
{
    public static BooleanToTextConverter Instance { get; } = new();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var texts = (parameter as string ?? string.Empty).Split('|');
        var trueText = texts[0];
        var falseText = texts.Length > 1 ? texts[1] : string.Empty;
        return value is true ? trueText : falseText;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
