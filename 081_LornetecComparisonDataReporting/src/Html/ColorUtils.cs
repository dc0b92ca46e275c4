/*
 * Turns CSS color strings into opaque "#RRGGBB" colors by alpha-blending them over a background
 * color, and turns such hex colors into "rgb(r, g, b)" text. BlendColorWithBackground calls
 * ParseCssColor, which calls ParseValue. ParseValue sends each input to one parser: the
 * named-color table, ParseHexColor, ParseRgbFunc or ParseHslFunc. The function forms read their
 * numbers through ExtractFunctionArgs, and HSL goes through Hsl2Rgb and HueToRgb. Input that
 * matches none of these throws FormatException. The class keeps no mutable state, only two static
 * read-only tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lornetec.ComparisonData.Reporting.Html
{
    public static class ColorUtils
    {
        /// <summary>
        /// Splitting on commas, spaces and slashes reads both "rgb(1, 2, 3)" and "rgb(1 2 3 /
        /// 50%)". RemoveEmptyEntries drops the empty pieces left between ", ".
        /// </summary>
        private static readonly char[] ColorSeparators = { ',', ' ', '/' };

        /// <summary>
        /// ParseValue lowercases its input before looking it up here. Any other name, such as
        /// "red", falls through to the FormatException.
        /// </summary>
        private static readonly Dictionary<string, (int R, int G, int B, double A)> Named =
            new Dictionary<string, (int R, int G, int B, double A)>
            {
                ["black"] = (0, 0, 0, 1.0),
                ["white"] = (255, 255, 255, 1.0),
            };

        /// <summary>
        /// Only the exact string "transparent" returns the background unchanged. The background is
        /// read from fixed positions, so it must be "#RRGGBB". For example, "rgba(0, 0, 0, 0.5)"
        /// over "#FFFFFF" gives floor(255 * 0.5) = 127 per channel, which is "#7F7F7F".
        /// </summary>
        public static string BlendColorWithBackground(string color, string backgroundColor = "#FFFFFF")
        {
            if (color == "transparent")
            {
                return backgroundColor;
            }

            var (cHex, alpha) = ParseCssColor(color);
            var foregroundRed = Convert.ToInt32(cHex.Substring(1, 2), 16);
            var foregroundGreen = Convert.ToInt32(cHex.Substring(3, 2), 16);
            var foregroundBlue = Convert.ToInt32(cHex.Substring(5, 2), 16);
            var backgroundRed = Convert.ToInt32(backgroundColor.Substring(1, 2), 16);
            var backgroundGreen = Convert.ToInt32(backgroundColor.Substring(3, 2), 16);
            var backgroundBlue = Convert.ToInt32(backgroundColor.Substring(5, 2), 16);
            // Math.Floor truncates the blend rather than rounding it, so 127.5 becomes 127.
            var newRed = (int)Math.Floor(foregroundRed * alpha + backgroundRed * (1 - alpha));
            var newGreen = (int)Math.Floor(foregroundGreen * alpha + backgroundGreen * (1 - alpha));
            var newBlue = (int)Math.Floor(foregroundBlue * alpha + backgroundBlue * (1 - alpha));
            return "#" + ToHexByte(newRed) + ToHexByte(newGreen) + ToHexByte(newBlue);
        }

        public static string HexToCssRgb(string hex)
        {
            var r = Convert.ToInt32(hex.Substring(1, 2), 16);
            var g = Convert.ToInt32(hex.Substring(3, 2), 16);
            var b = Convert.ToInt32(hex.Substring(5, 2), 16);
            return $"rgb({r}, {g}, {b})";
        }

        /// <summary>
        /// The "x" format gives lowercase hex with no padding, so 10 becomes "a" and then "0A".
        /// </summary>
        private static string ToHexByte(int v)
        {
            var s = v.ToString("x", CultureInfo.InvariantCulture);
            return (s.Length == 1 ? "0" + s : s).ToUpperInvariant();
        }

        /// <summary>
        /// Alpha travels apart from the hex string because the hex has no alpha digits.
        /// </summary>
        private static (string color, double alpha) ParseCssColor(string color)
        {
            // Named or plain color?
            var (r, g, b, a) = ParseValue(color);
            return ("#" + ToHexByte(r) + ToHexByte(g) + ToHexByte(b), a);
        }

        /// <summary>
        /// Checks run in this order: named color, '#' prefix, "rgb" prefix, "hsl" prefix. The
        /// prefix tests also accept "rgba(" and "hsla(".
        /// </summary>
        private static (int R, int G, int B, double A) ParseValue(string input)
        {
            var v = input.Trim();

            // named
            if (Named.TryGetValue(v.ToLowerInvariant(), out var named))
            {
                return named;
            }

            // #RGB or #RRGGBB
            if (v.StartsWith("#", StringComparison.Ordinal))
            {
                return ParseHexColor(v);
            }

            // rgb()/hsl()
            var lower = v.ToLowerInvariant();

            if (lower.StartsWith("rgb", StringComparison.Ordinal))
            {
                return ParseRgbFunc(v);
            }
            else if (lower.StartsWith("hsl", StringComparison.Ordinal))
            {
                return ParseHslFunc(v);
            }

            // The message quotes the original, untrimmed input.
            throw new FormatException("Unsupported color value for report: '" + input + "'");
        }

        /// <summary>
        /// Three or four digits are widened by doubling each one. "F0A" becomes "FF00AA", and
        /// "F0A8" becomes "FF00AA88", whose alpha is 0x88 / 255 = 136 / 255.
        /// </summary>
        private static (int R, int G, int B, double A) ParseHexColor(string c)
        {
            var hex = c.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                var expanded = string.Empty;
                foreach (var ch in hex)
                {
                    expanded += ch;
                    expanded += ch;
                }

                hex = expanded;
            }

            var r = Convert.ToInt32(hex.Substring(0, 2), 16);
            var g = Convert.ToInt32(hex.Substring(2, 2), 16);
            var b = Convert.ToInt32(hex.Substring(4, 2), 16);
            // Alpha is read only when there are eight or more digits; six digits mean fully
            // opaque.
            var a = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(6, 2), 16) / 255.0 : 1.0;
            return (r, g, b, a);
        }

        /// <summary>
        /// Only the text between the first '(' and the last ')' is read. Each piece is parsed with
        /// the invariant culture, so a unit suffix such as "120deg" makes double.Parse throw.
        /// </summary>
        private static double[] ExtractFunctionArgs(string a)
        {
            var start = a.IndexOf('(');
            var end = a.LastIndexOf(')');
            var inner = a.Substring(start + 1, end - start - 1);
            var parts = inner.Split(ColorSeparators, StringSplitOptions.RemoveEmptyEntries);
            var vals = new List<double>();
            foreach (var p in parts)
            {
                var t = p.Trim();
                // A percent alpha is scaled to 0..1 and a percent rgb channel to 0..255; hsl
                // saturation and lightness keep their number, as ParseHslFunc scales them.
                if (t.EndsWith("%", StringComparison.Ordinal))
                {
                    var n = double.Parse(t.Substring(0, t.Length - 1), CultureInfo.InvariantCulture);
                    // The function name is matched without regard to case, after any leading
                    // whitespace.
                    var isRgb = a.TrimStart().StartsWith("rgb", StringComparison.OrdinalIgnoreCase);
                    // A count of three means this is the fourth value. For example, "rgb(50%, 0,
                    // 0)" yields 127.5, which ParseRgbFunc rounds to 128, and "rgba(255, 0, 0,
                    // 50%)" yields an alpha of 0.5.
                    vals.Add(vals.Count == 3 ? n / 100.0 : isRgb ? n * 255.0 / 100.0 : n);
                }
                else
                {
                    vals.Add(double.Parse(t, CultureInfo.InvariantCulture));
                }
            }

            return vals.ToArray();
        }

        /// <summary>
        /// Channels are rounded half up but not clamped. A plain fourth number such as 0.5 is used
        /// as the alpha directly.
        /// </summary>
        private static (int R, int G, int B, double A) ParseRgbFunc(string c)
        {
            var rgbArgs = ExtractFunctionArgs(c);
            var r = RoundToInt(rgbArgs[0]);
            var g = RoundToInt(rgbArgs[1]);
            var b = RoundToInt(rgbArgs[2]);
            var alpha = rgbArgs.Length >= 4 ? rgbArgs[3] : 1.0;
            return (r, g, b, alpha);
        }

        /// <summary>
        /// For example, hsl(120, 100%, 50%) gives s = 1 and l = 0.5, so q = 1 and p = 0. The red,
        /// green and blue hues land at 2/3, 1/3 and 0, which gives (0, 255, 0).
        /// </summary>
        private static (int R, int G, int B, double A) ParseHslFunc(string c)
        {
            var args = ExtractFunctionArgs(c);
            var hue = args[0]; // degrees
            var s = args[1] / 100.0;
            var l = args[2] / 100.0;
            var alpha = args.Length >= 4 ? args[3] : 1.0;
            var (rr, gg, bb) = Hsl2Rgb(hue, s, l);
            return (rr, gg, bb, alpha);
        }

        // h in [0,360)
        private static (int R, int G, int B) Hsl2Rgb(double h, double s, double l)
        {
            // The hue is turned from degrees into a fraction of a full turn.
            var hh = h / 360.0;
            double r, g, b;

            // Zero saturation means a gray whose three channels all equal the lightness.
            if (s == 0)
            {
                var gray = l;
                b = gray;
                g = gray;
                r = gray;
            }
            else
            {
                var q = l < 0.5 ? l * (1 + s) : l + s - (l * s);
                var p = (2 * l) - q;
                r = HueToRgb(p, q, hh + (1.0 / 3.0));
                g = HueToRgb(p, q, hh);
                b = HueToRgb(p, q, hh - (1.0 / 3.0));
            }

            // Each channel fraction from 0 to 1 is scaled to 0..255 and rounded half up.
            return (RoundToInt(r * 255), RoundToInt(g * 255), RoundToInt(b * 255));
        }

        /// <summary>
        /// Adding 0.5 and flooring rounds halves upward: 127.5 gives 128 and -0.5 gives 0.
        /// </summary>
        private static int RoundToInt(double a)
        {
            return (int)Math.Floor(a + 0.5);
        }

        /// <summary>
        /// The hue is shifted by at most one turn each way. The result then rises from p to q,
        /// holds at q, falls back, and stays at p.
        /// </summary>
        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0)
            {
                t += 1;
            }

            if (t > 1)
            {
                t -= 1;
            }

            if (t < 1.0 / 6.0)
            {
                return p + ((q - p) * 6 * t);
            }

            if (t < 1.0 / 2.0)
            {
                return q;
            }

            if (t < 2.0 / 3.0)
            {
                return p + ((q - p) * (2.0 / 3.0 - t) * 6);
            }

            return p;
        }
    }
}
