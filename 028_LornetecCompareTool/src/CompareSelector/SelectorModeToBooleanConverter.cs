using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornetec.CompareTool.CompareSelector
{
    /// <summary>
    /// Converts a <see cref="ComparisonSelectorMode"/> to a bool, where converter parameter is the enum name to compare against
    /// For use with two-way bindings to RadioButtons where each radio button is bound to the same property
    /// and has a different ConverterParameter representing its value.
    /// </summary>
    public class SelectorModeToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-string parameter leaves the radio button unchecked.
            if (!(parameter is string parameterString))
                return false;

            // Layout is tried before mode; a parameter that parses as neither yields false.
            if (value is ComparisonLayout comparisonLayout
                && Enum.TryParse(parameterString, out ComparisonLayout layoutType))
            {
                return comparisonLayout == layoutType;
            }

            if (value is ComparisonSelectorMode mode
                && Enum.TryParse(parameterString, out ComparisonSelectorMode modeType))
            {
                return mode == modeType;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a checked button writes back; unchecking returns DoNothing so the other
            // button's check is not overwritten.
            if (!(value is bool isChecked) || !isChecked || !(parameter is string parameterString))
                return Binding.DoNothing;

            // targetType decides which enum is parsed, so the bound property's type must be
            // ComparisonLayout or ComparisonSelectorMode.
            if (targetType == typeof(ComparisonLayout)
                && Enum.TryParse(parameterString, out ComparisonLayout layout))
            {
                return layout;
            }

            if (targetType == typeof(ComparisonSelectorMode)
                && Enum.TryParse(parameterString, out ComparisonSelectorMode type))
            {
                return type;
            }

            return Binding.DoNothing;
        }
    }
}
