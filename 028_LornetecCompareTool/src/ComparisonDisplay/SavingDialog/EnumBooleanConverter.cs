/*
 * Binds an enum property to radio buttons: true when the value equals ConverterParameter; checking
 * returns the parameter, and unchecking returns Binding.DoNothing so the source is left unchanged.
 */
using System;
using System.Windows.Data;

namespace Lornetec.CompareTool.ComparisonDisplay.SavingDialog;

public class EnumBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return value.Equals(parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        return (bool)value ? parameter : Binding.DoNothing;
    }
}
