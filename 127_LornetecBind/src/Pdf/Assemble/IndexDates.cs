/*
 * Formats index dates from ISO strings in one of several fixed layouts with English month names
 * and invariant-culture digits. It also maps the request-side date format enum onto the enum used
 * for assembly. Any input that doesn't parse yields an empty string rather than an exception.
 */
using System;
using System.Globalization;

namespace Lornetec.Bind.Pdf.Assemble;

public static class IndexDates
{
    private static readonly string[] EnMonths =
    [
        "January", "February", "March", "April", "May", "June", "July", "August", "September",
        "October", "November", "December"
    ];

    /// <summary>Formats an ISO date in the index. Only the first ten characters are read.</summary>
    public static string Format(string? iso, IndexDateFormat format)
    {
        // Rejects null, strings shorter than ten characters and invalid calendar dates alike; any
        // time part after the date is ignored.
        if (iso is null
            || iso.Length < 10
            || !DateOnly.TryParseExact(iso.Substring(0, 10), "yyyy-MM-dd",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
        {
            return "";
        }

        // DateOnly months run 1–12, so the lookup stays in range.
        var month = EnMonths[d.Month - 1];
        // Day and month are zero-padded to two digits, while the year is printed unpadded, so a
        // parsed year 0045 prints as 45.
        string day = d.Day.ToString("00", CultureInfo.InvariantCulture);
        string month2 = d.Month.ToString("00", CultureInfo.InvariantCulture);
        string year = d.Year.ToString(CultureInfo.InvariantCulture);
        // Day 5 of March gives "05/03/…" for Numeric, "03/05/…" for UsNumeric, "March 5, …" for
        // UsLong and "5 March …" for the long form.
        return format switch
        {
            IndexDateFormat.Numeric => $"{day}/{month2}/{year}",
            IndexDateFormat.Dotted => $"{day}.{month2}.{year}",
            IndexDateFormat.Iso => $"{year}-{month2}-{day}",
            IndexDateFormat.UsLong => $"{month} {d.Day}, {year}",
            IndexDateFormat.UsNumeric => $"{month2}/{day}/{year}",
            _ => $"{d.Day} {month} {year}",
        };
    }

    /// <summary>Maps the request date format onto the assemble vocabulary. Any other value
    /// falls back to <see cref="IndexDateFormat.LongForm"/>.</summary>
    public static IndexDateFormat Of(Lornetec.Bind.Types.IndexDateFormat format) =>
        format switch
        {
            Lornetec.Bind.Types.IndexDateFormat.Numeric => IndexDateFormat.Numeric,
            Lornetec.Bind.Types.IndexDateFormat.Dotted => IndexDateFormat.Dotted,
            Lornetec.Bind.Types.IndexDateFormat.Iso => IndexDateFormat.Iso,
            Lornetec.Bind.Types.IndexDateFormat.UsLong => IndexDateFormat.UsLong,
            Lornetec.Bind.Types.IndexDateFormat.UsNumeric => IndexDateFormat.UsNumeric,
            _ => IndexDateFormat.LongForm,
        };
}
