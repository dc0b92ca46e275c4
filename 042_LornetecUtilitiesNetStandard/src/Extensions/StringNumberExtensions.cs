using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions
{
    public static class StringNumberExtensions
    {
        /// <summary>
        /// The number the text spells (invariant culture, e.g. "10.5"), or <paramref name="defaultValue"/>
        /// when it is not a number.
        /// </summary>
        public static double ToDouble(this string text, double defaultValue)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
        }
    }
}
