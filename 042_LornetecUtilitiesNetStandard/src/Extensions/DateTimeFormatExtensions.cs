using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class DateTimeFormatExtensions
{
    /// <summary>
    /// The date written with the given format in the invariant culture, so "yy-MM-dd" gives
    /// "26-12-13" whatever the machine's culture.
    /// </summary>
    public static string DatetimeToStr(this DateTime dateTime, string format) =>
        dateTime.ToString(format, CultureInfo.InvariantCulture);
}
