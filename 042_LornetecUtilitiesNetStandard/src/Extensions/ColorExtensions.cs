using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

using Lornetec.Utilities.NetStandard.Diagnostics;

using static System.Math;

namespace Lornetec.Utilities.NetStandard.Extensions;

public static class ColorExtensions
{
    public static Color WithAlpha(this Color color, double alpha)
    {
        Assert.That(alpha >= 0 && alpha <= 1, "Invalid alpha given.");
        // Scales 0..1 to a byte. Multiplying by 256 and capping at 255 maps 1.0 to 255 and 0.5 to
        // 128.
        return WithAlpha(color, (byte)Min(alpha * 256, 255));
    }

    public static Color WithAlpha(this Color color, byte alpha) => Color.FromArgb(alpha, color.R, color.G, color.B);

    public static Color InterpolateTo(this Color baseColor, Color interpolateTo, double interpolateBy) =>
        Color.FromArgb(
            Interpolate(baseColor.A, interpolateTo.A, interpolateBy),
            Interpolate(baseColor.R, interpolateTo.R, interpolateBy),
            Interpolate(baseColor.G, interpolateTo.G, interpolateBy),
            Interpolate(baseColor.B, interpolateTo.B, interpolateBy)
        );

    /// <summary>
    /// t is not clamped, so values outside 0..1 extrapolate and are then clipped to 0..255.
    /// Example: a=0, b=200, t=0.25 gives 50.
    /// </summary>
    private static byte Interpolate(byte a, byte b, double t) =>
        (byte)((int)Round(a * (1 - t) + (b * t))).ClipBetween(0, 255);

    /// <summary>
    /// Color already has an instance ToArgb returning int, and member-call syntax picks that one,
    /// so this unsigned version is reached only through a static call.
    /// </summary>
    public static uint ToArgb(this Color color) =>
        ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;

    /// <summary>
    /// Casting to byte keeps the low 8 bits of each shifted value, which reverses the packing done
    /// by the uint ToArgb.
    /// </summary>
    public static Color ColorFromArgb(this uint argb) =>
        Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);

    public static string ToHexRgb(this Color c, bool leadingHash = true)
        => (leadingHash ? "#" : "") + HexWrite(c.R) + HexWrite(c.G) + HexWrite(c.B);
    internal static string HexWrite(byte b) => b.ToString("X2", CultureInfo.InvariantCulture);

    public static Color Increment(this Color color)
    {
        // This calls the unsigned ToArgb above, so the comparisons and arithmetic are on
        // uint.
        var colorArgb = ColorExtensions.ToArgb(color);
        return colorArgb == uint.MaxValue ? color : (colorArgb + 1).ColorFromArgb();
    }
    public static Color Decrement(this Color color)
    {
        var colorArgb = color.ToArgb();
        return colorArgb == 0 ? color : Color.FromArgb(colorArgb - 1);
    }

    /// <summary>
    /// Squared distance ranks colours in the same order as the true distance, so NearestNeighbour
    /// avoids the square root. Alpha is ignored.
    /// </summary>
    private static double Distance2(Color a, Color b)
    {
        int dr = a.R - b.R;
        int dg = a.G - b.G;
        int db = a.B - b.B;
        return dr * dr + dg * dg + db * db;
    }

    /// <summary>
    /// Calculates the distance between two colors.
    /// </summary>
    /// <param name="color"> Source color.</param>
    /// <param name="other"> Target color.</param>
    /// <returns><![CDATA[The Euclidean distance between the RGB components:
    /// sqrt((r2 - r1)^2 + (g2 - g1)^2 + (b2 - b1)^2)
    /// ]]></returns>
    public static double DistanceTo(this Color color, Color other) => Sqrt(Distance2(color, other));

    /// <summary>
    /// Find closest match for colors.
    /// </summary>
    public static Color NearestNeighbour(this Color color, IEnumerable<Color> palette) =>
        palette.ArgMin(c => Distance2(color, c));

    public static bool IsSameRgb(this Color color, Color other)
    {
        // Alpha may be different but RGB must be equal
        if (color.IsEmpty || other.IsEmpty)
        {
            // Only equals if both are empty
            return color.IsEmpty && other.IsEmpty;
        }

        return color.R == other.R && color.G == other.G && color.B == other.B;
    }

    public static bool IsHex(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        // Every '#' is removed before matching and the pattern accepts an empty string, so text
        // made only of '#' counts as hex.
        Regex isHex = new("^[0-9A-Fa-f]*$");
        return isHex.IsMatch(text.Replace("#", string.Empty));
    }

    public static Color ToGreyscale(this Color color)
    {
        //This function sets each color to be equal, giving greyscale.
        //R*0.2989 + G*0.587 + B*0.114
        //Human eyes are most receptive to green colors so green colors are weighted higher.The following linear formula was discovered that will convert standard RGB colors (sR, sG, sB) into Brightness, that is greyscale value.
        //Another method that is often used is to simply take the average of the three colors, however because human eyes are naturally more receptive to certain colors, mainly green, you can convert your colors to the greyscale using the following calculation:
        if (color == Color.Empty)
            return color;
        // The cast truncates. Example: (100,150,200) gives 140.74, which becomes 140. Alpha is
        // kept.
        int newColor = (int)(0.2989 * color.R + 0.587 * color.G + 0.114 * color.B);
        return Color.FromArgb(color.A, newColor, newColor, newColor);
    }

    /// <summary>
    /// Takes any color and gives a corresponding lighter/heavier value.
    /// This is done by multiplying the difference between the current color and 255 by the factor.
    /// </summary>
    /// <param name="color">The color to work on.</param>
    /// <param name="factor">The lightning value, 1 = no change 0 = white</param>
    public static Color Lighten(this Color color, double factor)
    {
        Color lightenedColor = color;
        var lightenedColorR = Add(color.R);
        var lightenedColorB = Add(color.B);
        var lightenedColorG = Add(color.G);

        return Color.FromArgb(
            lightenedColor.A,
            lightenedColorR,
            lightenedColorG,
            lightenedColorB);

        // A factor of 1 keeps the channel and 0 gives 255. With factor 0.5 a channel of 100
        // becomes 255-77=178. The factor is not checked; a result outside 0..255 makes
        // Color.FromArgb throw.
        int Add(int n) => 255 - (int)(factor * (255 - n));
    }

    /// <summary>
    /// Parse a hexadecimal numerical string representation of the color.
    /// The numerical RGB components of the color are represented as pairs of hexadecimal digits. The format of the
    /// hexadecimal RGB representation is '#RRGGBB', where the color is represented with a leading hash ('#') followed
    /// by the hexadecimal digits for the red, green, and blue components. A '#RGB' form is also supported where the
    /// components are single hexadecimal digits, and no alpha component is available.
    /// If the input string does not conform to either of the supported hexadecimal formats then a empty color is
    /// returned and the result of calling the function is false.
    /// </summary>
    /// <param name="colorValue"> A string with a hexadecimal color value.</param>
    /// <param name="color"> The out argument containing the parsed color.</param>
    /// <returns> False if the input string could not be parsed.</returns>
    public static bool TryParseColor(string? colorValue, out Color color)
    {
        color = Color.Empty;
        if (string.IsNullOrWhiteSpace(colorValue))
        {
            return false;
        }

        try
        {
            if (colorValue.StartsWith("#", StringComparison.Ordinal))
            {
                var hex = (colorValue.Length - 1) 
                    switch
                    {
                        // The '#RGBA' and '#RRGGBBAA' forms drop their alpha digits, so a hex
                        // parse always yields an opaque colour.
                        3 or 6 => colorValue,   // '#RGB', '#RRGGBB'         
                        4 => colorValue[..4],       // '#RGBA'
                        8 => colorValue[..7],       // '#RRGGBBAA'
                        _ => null,
                    };
                
                return hex != null && TryParseHexRgb(hex, out color);
            }

            if (colorValue.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                int openBracket = colorValue.IndexOf('(');
                int closeBracket = colorValue.IndexOf(')');
                if (openBracket < 0 || closeBracket <= openBracket)
                {
                    return false;
                }

                var split = colorValue.Substring(openBracket + 1, closeBracket - openBracket - 1)
                    .Split(',');
                if (split.Length < 3)
                {
                    return false;
                }

                // int.Parse throws on non-numeric parts and Color.FromArgb throws outside 0..255;
                // the catch below turns both into false. Parts after the third are ignored.
                var red = int.Parse(split[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                var blue = int.Parse(split[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
                var green = int.Parse(split[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);

                color = Color.FromArgb(red, blue, green);
                return true;
            }

            // Color named, e.g. "red"
            color = Color.FromName(colorValue);
            // An unknown name still yields a named colour with all components zero, so the alpha
            // check is what rejects it. Transparent is rejected too.
            return color.IsNamedColor && color.A != 0;
        }
        catch
        {
            // ignored
        }

        return false;
    }

    public static bool TryParseHexRgb(string s, out Color color)
    {
        color = Color.Empty;
        // Only the '#RGB' and '#RRGGBB' forms are accepted here.
        if (s.Length is not (4 or 7) || s[0] != '#') return false;

        // The short form doubles each digit: "#F80" becomes "FF8800". AllowHexSpecifier takes no
        // prefix, so the '#' is cut off first.
        if (!int.TryParse(s.Length == 4 ? new(new[] { s[1], s[1], s[2], s[2], s[3], s[3] }) : s[1..],
                NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v)) return false;
        color = Color.FromArgb(v >> 16 & 0xFF, v >> 8 & 0xFF, v & 0xFF);
        return true;
    }
}
