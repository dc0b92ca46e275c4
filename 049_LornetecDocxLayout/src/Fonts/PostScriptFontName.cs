using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Fonts;

// PostScript-to-family normalization: derives a family name and style flags from
// a PostScript font name.
internal static class PostScriptFontName
{
    // Overrides where removing the spaces produced a different well-known family name.
    private static readonly IReadOnlyDictionary<string, string> Overrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["TimesNewRoman"] = "Times New Roman",
        ["CourierNew"] = "Courier New",
    };

    // Foundry suffixes, longest first so "PSMT" is stripped before "MT" or "PS".
    private static readonly string[] Suffixes = ["PSMT", "MT", "PS"];

    // Derives a family name and bold/italic flags from a PostScript
    // "<Family>-<Subfamily>" name. Only a subfamily that parses as a pure style
    // is removed; its flags are ORed into the requested ones.
    internal static (string Family, bool Bold, bool Italic) NormalizePostScriptName(
        string family, bool bold, bool italic)
    {
        // Null, empty or whitespace input throws, so the result is never an empty family.
        ArgumentException.ThrowIfNullOrWhiteSpace(family);

        var name = family;
        var dash = name.LastIndexOf('-');
        // Only the last dash is split on, and a dash at index 0 is ignored. For example,
        // "Arial-BoldMT" strips "MT" from "BoldMT" and keeps "Arial" as bold. "Foo-Light" stays
        // whole, because "Light" is not a pure style.
        if (dash > 0 && TryParsePostScriptStyle(StripSuffix(name[(dash + 1)..]), out var styleBold, out var styleItalic))
        {
            // Style flags are only ever added. A bold request stays bold even if the subfamily is
            // "Regular".
            bold |= styleBold;
            italic |= styleItalic;
            name = name[..dash];
        }

        // The suffix is stripped before the override lookup. "TimesNewRomanPSMT" becomes
        // "TimesNewRoman" and then "Times New Roman".
        name = StripSuffix(name);
        if (Overrides.TryGetValue(name, out var mapped))
            name = mapped;

        return (name, bold, italic);
    }

    private static string StripSuffix(string name)
    {
        // The first matching suffix wins and only one is stripped. For example, "ArialMT" becomes
        // "Arial".
        foreach (var suffix in Suffixes)
        {
            // Guard: never strip to an empty family name
            if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                return name[..^suffix.Length];
        }
        return name;
    }

    // Parses a PostScript subfamily into bold/italic flags. "Oblique" counts as
    // italic; "Regular" and "Roman" are ignored. True only when nothing else remains.
    internal static bool TryParsePostScriptStyle(string suffix, out bool bold, out bool italic)
    {
        bold = false;
        italic = false;
        if (suffix.Length == 0) return false;

        // Replacements remove every occurrence, and they ignore case.
        var s = suffix;
        if (s.Contains("Bold", StringComparison.OrdinalIgnoreCase))
        {
            bold = true;
            s = s.Replace("Bold", "", StringComparison.OrdinalIgnoreCase);
        }
        // Italic is checked before Oblique, so a name holding both only has "Italic" removed. The
        // leftover "Oblique" then makes the parse fail.
        if (s.Contains("Italic", StringComparison.OrdinalIgnoreCase))
        {
            italic = true;
            s = s.Replace("Italic", "", StringComparison.OrdinalIgnoreCase);
        }
        else if (s.Contains("Oblique", StringComparison.OrdinalIgnoreCase))
        {
            italic = true;
            s = s.Replace("Oblique", "", StringComparison.OrdinalIgnoreCase);
        }
        // "Regular" and "Roman" are removed without setting any flag. An empty remainder means the
        // subfamily was style words only, so "BoldItalic" parses and "Light" does not.
        s = s.Replace("Regular", "", StringComparison.OrdinalIgnoreCase)
             .Replace("Roman", "", StringComparison.OrdinalIgnoreCase);
        return s.Length == 0;
    }
}
