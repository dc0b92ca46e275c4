using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.CompareTool.Presentation;

/// <summary>
/// Binds radio buttons to an enum value. A button is checked when the bound value is the enum member
/// named by its ConverterParameter.
/// </summary>
public class EnumBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null || parameter is not string name || !value.GetType().IsEnum)
        {
            return false;
        }

        return Enum.TryParse(value.GetType(), name, out var member) && member.Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Unchecking writes nothing, so only the newly checked button sets the value.
        if (value is not true || parameter is not string name)
        {
            return Binding.DoNothing;
        }

        var enumType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        return Enum.TryParse(enumType, name, out var member) ? member : Binding.DoNothing;
    }
}
