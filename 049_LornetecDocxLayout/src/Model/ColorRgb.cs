namespace Lornetec.Docx.Layout.Model;

/// <summary>An sRGB color resolved from an <c>RrggBb</c> hex value.</summary>
public readonly record struct ColorRgb(byte R, byte G, byte B)
{
    /// <summary>
    /// A new value is built on every read; as a record struct it compares equal to any other (0, 0,
    /// 0).
    /// </summary>
    public static ColorRgb Black => new(0, 0, 0);

    public static ColorRgb White => new(255, 255, 255);

    /// <summary>True for near-black backgrounds, where black text would be unreadable.</summary>
    public bool IsDarkBackground => (R * 77 + G * 151 + B * 28) >> 8 <= 60;

    /// <summary>Parses <c>RrggBb</c> or <c>AArrggbb</c>; null when unresolvable.</summary>
    public static ColorRgb? FromHex(string hex)
    {
        // Null, blank and "auto" give null, leaving the colour to whatever the caller falls back
        // on.
        if (string.IsNullOrWhiteSpace(hex) || hex.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Only surrounding whitespace and a leading '#' are stripped, so text such as "ff0000 "
        // still parses.
        var span = hex.AsSpan().Trim().TrimStart('#');
        if (span.Length == 8)
        {
            // An eight-digit value has its first two digits dropped as alpha, so "80FF0000"
            // resolves to red.
            span = span[2..];
        }

        // Any length other than six, or a non-hex pair, gives null rather than a partial colour.
        return span.Length == 6
            && byte.TryParse(span[..2], System.Globalization.NumberStyles.HexNumber, null, out var r)
            && byte.TryParse(span.Slice(2, 2), System.Globalization.NumberStyles.HexNumber, null, out var g)
            && byte.TryParse(span[4..], System.Globalization.NumberStyles.HexNumber, null, out var b)
                ? new ColorRgb(r, g, b)
                : null;
    }
}
