using System.Globalization;

namespace Lornetec.Docx.Layout.Units;

/// <summary>
/// Parses OOXML measurement attributes into points. These helpers accept
/// invariant-culture measurements but do not themselves apply schema-specific
/// signed-vs-unsigned limits; callers keep those validation choices.
/// </summary>
internal static class OoxmlMeasure
{
    /// <summary>Shared bound for drawing coordinates, in points; callers comparing two already-converted coordinates use this bound directly.</summary>
    public const double DrawingCoordinateLimitPoints = 2147483648.0;

    /// <summary>
    /// Rejects NaN and ±Infinity as well as unparsable text, and zeroes number on failure.
    /// NumberStyles.Float allows surrounding whitespace, a sign, a decimal point and an exponent,
    /// but no thousands separators.
    /// </summary>
    public static bool TryParseNumber(string? value, out double number)
    {
        if (double.TryParse(
                value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out number) &&
            double.IsFinite(number))
        {
            return true;
        }

        number = 0d;
        return false;
    }

    /// <summary>Parses an EMU value into points, or null when it does not parse as a finite number.</summary>
    public static double? EmusToPoints(string? value) =>
        TryParseNumber(value, out var emus)
            ? UnitConversions.EmusToPoints(emus)
            : null;

    /// <summary>
    /// Unlike the nullable variants, null or unparsable input yields fallback rather than null.
    /// </summary>
    public static double UniversalMeasureToPoints(string? value, double fallback) =>
        SignedTwipsOrUniversalToPoints(value) ?? fallback;

    /// <summary>Parses the package wire form of a signed decimal-twips or ST_UniversalMeasure value into points.</summary>
    public static double? SignedTwipsOrUniversalToPoints(string? value)
    {
        if (value is null) return null;
        // A unit suffix is tried first, and only a bare number is read as twips: "1440" and "1in"
        // both give 72 pt.
        var converted = UniversalMeasureSuffixToPoints(value);
        if (converted is not null) return converted;
        return TryParseNumber(value.Trim(), out var twips)
            ? UnitConversions.TwipsToPoints(twips)
            : null;
    }

    /// <summary>§22.9.2.16 ST_UniversalMeasure — a decimal number
    /// immediately followed by a length unit (mm|cm|in|pt|pc|pi) — in
    /// points, or null when no unit suffix presents (or the number does not
    /// parse as finite).</summary>
    public static double? UniversalMeasureSuffixToPoints(string? value)
    {
        if (value is null) return null;
        var text = value.Trim();
        // If a suffix matches but the number before it does not parse, the loop moves on to the
        // remaining suffixes and then returns null.
        foreach (var (suffix, pointsPer) in UniversalMeasureUnits)
        {
            if (!text.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)) continue;
            // "2.54cm" gives 2.54 × 72 / 2.54 = 72 pt, and "2pc" gives 24 pt.
            if (TryParseNumber(text[..^suffix.Length], out var number)) return number * pointsPer;
        }
        return null;
    }

    // ST_UniversalMeasure unit suffixes with their points per unit; "pi" is
    // the pica spelling alongside "pc".
    private static readonly (string Suffix, double PointsPer)[] UniversalMeasureUnits =
    [
        ("mm", UnitConversions.PointsPerInch / 25.4),
        ("cm", UnitConversions.PointsPerInch / 2.54),
        ("in", UnitConversions.PointsPerInch),
        ("pt", 1d),
        ("pc", 12d),
        ("pi", 12d)
    ];

    /// <summary>Parses a signed decimal-twips or ST_UniversalMeasure value
    /// into twips, or null when it does not parse.</summary>
    public static double? SignedTwipsOrUniversalToTwips(string? value)
    {
        // "1in" becomes 72 pt and then 1440 twips. A bare "720" becomes 36 pt and then 720 twips
        // again.
        var points = SignedTwipsOrUniversalToPoints(value);
        return points is null
            ? null
            : UnitConversions.PointsToTwips(points.Value);
    }

    /// <summary>Parses the negative-permitted form of ST_HpsMeasure
    /// (§17.18.40) as half-point units, or a universal measure, into points.</summary>
    public static double? SignedHalfPointsOrUniversalToPoints(string? value)
    {
        if (value is null) return null;
        var converted = UniversalMeasureSuffixToPoints(value);
        if (converted is not null) return converted;
        // Bare numbers are half-points and keep their sign: "24" gives 12 pt and "-4" gives -2 pt.
        return TryParseNumber(value.Trim(), out var halfPoints)
            ? UnitConversions.HalfPointsToPoints(halfPoints)
            : null;
    }

    /// <summary>Converts an <c>ST_EighthPointMeasure</c> value to points, or returns <paramref name="fallback"/> when it does not parse.</summary>
    public static double EighthPointsToPoints(string? value, double fallback = 0d) =>
        TryParseNumber(value, out var eighths)
            ? UnitConversions.EighthPointsToPoints(eighths)
            : fallback;
}
