/*
 * Applies a theme tint or shade byte to an RGB colour. The colour is converted into a 0–240
 * integer HLS scale, only the luminance is rewritten, and then it is converted back. Apply parses
 * the hex strings and Hls recomputes luminance, while RgbToHls and HlsToRgb round with integer
 * arithmetic at each step.
 */
using System;
using System.Globalization;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The theme tint and shade colour transform, applied in HLS space.
///
/// Shade scales the luminance toward zero by shade/255; tint moves the
/// luminance toward the 240 maximum. A tint takes precedence over a shade.
/// </summary>
internal static class ThemeTintShade
{
    private const int MaxLuminance = 240;
    private const int MaxHue = 240;
    private const int HueSector = 80;

    public static ColorRgb Apply(ColorRgb baseColor, string? themeTint, string? themeShade)
    {
        // A parsable tint wins, and the shade is then never read. An empty or unparsable tint
        // falls through to the shade.
        if (TryParseByte(themeTint, out var tint))
            return Hls(baseColor, tint, tintMode: true);

        if (TryParseByte(themeShade, out var shade))
            return Hls(baseColor, shade, tintMode: false);

        return baseColor;
    }

    private static bool TryParseByte(string? text, out int value)
    {
        // Only hex from 00 to FF parses, after trimming. A value such as "1FF" overflows a byte
        // and fails, so that transform is skipped.
        if (!string.IsNullOrWhiteSpace(text) &&
            byte.TryParse(text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var parsed))
        {
            value = parsed;
            return true;
        }

        value = 0;
        return false;
    }

    private static ColorRgb Hls(ColorRgb color, int amount, bool tintMode)
    {
        var (h, s, l) = RgbToHls(color);
        // For example, tint "80" is 128, so the factor is about 0.502. With l=60, the new
        // luminance is 60*0.502+240*0.498, about 149.6, which truncates to 149. Shade "80" on l=60
        // gives 30.
        var factor = amount / 255.0;
        var newLum = tintMode
            ? l * factor + MaxLuminance * (1 - factor)
            : l * factor;
        var newL = Math.Clamp((int)newLum, 0, MaxLuminance);
        return HlsToRgb(h, s, newL);
    }

    /// <summary>HLS in a 0-240 integer scale. Achromatic colours carry hue 0
    /// and saturation 0.</summary>
    private static (int H, int S, int L) RgbToHls(ColorRgb color)
    {
        var r = color.R;
        var g = color.G;
        var b = color.B;

        var max = Math.Max(r, Math.Max(g, b));
        var min = Math.Min(r, Math.Min(g, b));
        // Adding 255 before dividing by 510 rounds to the nearest value, so white gives
        // (122400+255)/510 = 240.
        var l = ((max + min) * MaxLuminance + 255) / (255 + 255);

        // Greys get no hue, and HlsToRgb's zero-saturation branch maps them back to grey.
        if (max == min) return (0, 0, l);

        var d = max - min;
        var s = l <= 120
            ? (d * MaxLuminance + (max + min) / 2) / (max + min)
            : (d * MaxLuminance + (2 * 255 - max - min) / 2) / (2 * 255 - max - min);

        // Each value is that channel's distance from the maximum, scaled to 40 (half a hue sector)
        // and rounded.
        var rc = ((max - r) * 40 + d / 2) / d;
        var gc = ((max - g) * 40 + d / 2) / d;
        var bc = ((max - b) * 40 + d / 2) / d;

        // Hue is centred on 0 when red is largest, on 80 for green and on 160 for blue.
        var h = r == max ? bc - gc
            : g == max ? HueSector + rc - bc
            : 2 * HueSector + gc - rc;
        if (h < 0) h += MaxHue;
        else if (h > MaxHue) h -= MaxHue;

        return (h, s, l);
    }

    /// <summary>HLS back to 8-bit channels, with integer rounding at every
    /// step.</summary>
    private static ColorRgb HlsToRgb(int h, int s, int l)
    {
        if (s == 0)
        {
            var gray = Channel(l);
            return new ColorRgb(gray, gray, gray);
        }

        // m2 and m1 are the highest and lowest channel values on the 0–240 scale.
        var m2 = l <= 120
            ? (l * (MaxLuminance + s) + MaxLuminance / 2) / MaxLuminance
            : l + s - (l * s + MaxLuminance / 2) / MaxLuminance;
        var m1 = 2 * l - m2;

        return new ColorRgb(
            Channel(HueToRgb(m1, m2, h + HueSector)),
            Channel(HueToRgb(m1, m2, h)),
            Channel(HueToRgb(m1, m2, h - HueSector)));
    }

    /// <summary>
    /// Rescales 0–240 to 0–255 with rounding, so 120 becomes (30600+120)/240 = 128.
    /// </summary>
    private static byte Channel(int value)
        => (byte)Math.Clamp((value * 255 + MaxLuminance / 2) / MaxLuminance, 0, 255);

    private static int HueToRgb(int m1, int m2, int hue)
    {
        if (hue < 0) hue += MaxHue;
        else if (hue > MaxHue) hue -= MaxHue;

        // The channel rises over 0–40, holds at m2 until 120, falls until 160, and stays at m1
        // beyond that.
        if (hue < 40)
            return m1 + ((m2 - m1) * hue + 20) / 40;
        if (hue < 120)
            return m2;
        if (hue >= 160)
            return m1;
        return m1 + ((m2 - m1) * (160 - hue) + 20) / 40;
    }
}
