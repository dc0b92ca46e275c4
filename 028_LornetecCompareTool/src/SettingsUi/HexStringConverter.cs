/*
 * A WPF value converter for hex colour text. It adds a leading "#" for display. On the way back it
 * removes "#" and uppercases the text. Input that is neither hex nor blank is replaced by the last
 * value that was accepted.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.SettingsUi
{
    public class HexStringConverter : IValueConverter
    {
        /// <summary>
        /// Starts as null and is shared by every binding that uses this converter instance.
        /// </summary>
        private string? _lastValidValue;
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object? result = null;

            if (value is string incomingValue)
            {
                result = incomingValue.StartsWithIgnoringCase("#") ? incomingValue : "#" + incomingValue;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object? result = null;

            if (value is string incomingValue)
            {
                var hex = incomingValue.Replace("#", string.Empty).ToUpperInvariant();
                // Example: "#ab12cd" becomes "AB12CD" and is stored if IsHex accepts it. A later
                // rejected entry returns the stored "AB12CD" again. Blank text is accepted and
                // stored.
                result = _lastValidValue = ColorExtensions.IsHex(hex) || string.IsNullOrWhiteSpace(hex) ? hex : _lastValidValue;
            }

            return result;
        }
    }
}
