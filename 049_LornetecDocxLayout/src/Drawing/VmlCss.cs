/*
 * Parses VML inline CSS values: style strings into case-insensitive key/value maps, lengths into
 * points, and fractions clamped to 0..1. SplitNumberUnit is the shared base, splitting a leading
 * number from a lowercased unit suffix. LengthToPoints and Number build on it, while Percent
 * parses its own suffix forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlCss
{
    /// <summary>
    /// Parses a VML <c>style="..."</c> attribute into case-insensitive declaration key -> value pairs,
    /// split on <c>;</c> and the first <c>:</c> of each declaration.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ParseStyle(string? style)
    {
        // Keys compare case-insensitively, so "Position" and "position" are the same key. An empty
        // or null style yields an empty map, never null.
        Dictionary<string, string> result = new(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(style))
        {
            return result;
        }

        foreach (string declaration in style.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            int colon = declaration.IndexOf(':');
            // A colon at index 0 or no colon at all skips the declaration. Only the first colon
            // splits, so the value may contain further colons. For duplicate keys the later
            // declaration wins, so "width:10pt;width:20pt" gives 20pt.
            if (colon > 0)
            {
                result[declaration[..colon].Trim()] = declaration[(colon + 1)..].Trim();
            }
        }
        return result;
    }
    /// <summary>Parses <paramref name="style"/> over <paramref name="inheritedStyle"/>: declarations
    /// in <paramref name="style"/> override the inherited ones.</summary>
    public static IReadOnlyDictionary<string, string> ParseStyleOver(string? style, string? inheritedStyle)
    {
        // Inherited declarations are copied first and then overwritten, so a key present in both
        // takes the value from style.
        Dictionary<string, string> merged = new(ParseStyle(inheritedStyle), StringComparer.OrdinalIgnoreCase);
        foreach (KeyValuePair<string, string> declaration in ParseStyle(style))
        {
            merged[declaration.Key] = declaration.Value;
        }
        return merged;
    }

    public static bool IsAbsolutePosition(string? style)
        => ParseStyle(style).TryGetValue("position", out string? positionNow)
            && string.Equals(positionNow, "absolute", StringComparison.OrdinalIgnoreCase);

    /// <summary>VML CSS length (pt/in/pc/px/cm/mm/em or unit-less = pt) resolved to points.</summary>
    public static double? LengthToPoints(string? value) => LengthToPoints(value, allowNumber: true);

    /// <summary>Like <see cref="LengthToPoints(string?)"/>, but a unit-less number is not
    /// accepted.</summary>
    public static double? AbsoluteLengthToPoints(string? value) => LengthToPoints(value, allowNumber: false);

    private static double? LengthToPoints(string? value, bool allowNumber)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        (double? number, string unit) = SplitNumberUnit(value.Trim());
        if (number is not { } amount)
        {
            return null;
        }

        // Uses 72 points per inch: "2.54cm" gives 72, "96px" gives 72, and "1pc" gives 12. An em
        // is taken as a fixed 12pt. An unknown unit such as "%" gives null, and a bare number
        // gives null only when allowNumber is false.
        return unit switch
        {
            "" when !allowNumber => null,
            "" or "pt" => amount,
            "in" => amount * 72d,
            "pc" => amount * 12d,
            "px" => amount * 72d / 96d,
            "cm" => amount * 72d / 2.54d,
            "mm" => amount * 72d / 25.4d,
            "em" => amount * 12d,
            _ => null,
        };
    }

    /// <summary>
    /// The unit is ignored, so "12pt", "12in" and "12" all give 12.
    /// </summary>
    public static double? Number(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : SplitNumberUnit(value.Trim()).Number;
    /// <summary>
    /// Three forms are accepted: "50%" gives 0.5, a trailing F or f divides by 65536 so "32768f"
    /// gives 0.5, and a plain number is taken as a fraction. Every result is clamped to 0..1, so
    /// "1.5" gives 1 and "-20%" gives 0.
    /// </summary>
    public static double? Percent(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        value = value.Trim();
        if (value.EndsWith('%'))
        {
            string numericValue = value[..^1];
            return double.TryParse(numericValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double percent)
                ? Math.Clamp(percent / 100d, 0d, 1d)
                : null;
        }

        // Safe to index because a whitespace-only value was already rejected and the trimmed
        // string is non-empty.
        if (value[^1] is 'F' or 'f')
        {
            string numericValue = value[..^1];
            return double.TryParse(numericValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double halfPercent)
                ? Math.Clamp(halfPercent / 65_536d, 0d, 1d)
                : null;
        }

        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
            ? Math.Clamp(number, 0d, 1d)
            : null;
    }
    public static (double? Number, string Unit) SplitNumberUnit(string value)
    {
        int i = 0;
        // Signs and dots are accepted anywhere in the numeric prefix, so "1-2pt" yields the text
        // "1-2". TryParse then rejects it and the number is null.
        while (i < value.Length && (char.IsDigit(value[i]) || value[i] is '+' or '-' or '.'))
        {
            i++;
        }

        // An exponent is consumed only when digits follow. In "2em" the e is followed by m, so the
        // unit stays "em", while "1e3pt" gives 1000 with unit "pt".
        if (i < value.Length && value[i] is 'E' or 'e')
        {
            int exponent = i + 1;
            if (exponent < value.Length && value[exponent] is '+' or '-')
            {
                exponent++;
            }

            if (exponent < value.Length && char.IsDigit(value[exponent]))
            {
                while (exponent < value.Length && char.IsDigit(value[exponent]))
                {
                    exponent++;
                }

                i = exponent;
            }
        }

        string numberText = value[..i];
        string unit = value[i..].Trim().ToLowerInvariant();
        // The unit is returned even when the number fails to parse, and callers test the number
        // first.
        return (double.TryParse(numberText, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : null, unit);
    }
}
