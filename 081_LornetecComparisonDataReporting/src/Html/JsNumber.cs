using System.Globalization;

namespace Lornetec.ComparisonData.Reporting.Html
{
    // Use this instead of double.ToString() to match Javascript results.
    public static class JsNumber
    {
        /// <summary>
        /// A whole value prints with no decimal point. Example: 10.0 gives "10", and 100/7 gives
        /// "14.285714285714286".
        /// </summary>
        public static string Format(double value)
        {
            // If it’s a whole number, print integer style (e.g. “10”)
            if (value == (long)value)
            {
                return ((long)value).ToString(CultureInfo.InvariantCulture);
            }
            else

            // Otherwise print the shortest roundtrip representation (e.g. “1.3333333333333333”)
            {
                return value.ToString("R", CultureInfo.InvariantCulture);
            }
        }
    }
}
