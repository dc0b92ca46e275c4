/*
 * Helpers that convert colours between WPF, System.Drawing, brushes and hex strings. They also
 * flatten semi-transparent colours onto white. ProcessMarkupSettings and ToMarkupSchemeColor both
 * use RemoveAlpha, so markup scheme colours end up opaque. Transparent white acts as the "no
 * colour" value that maps to null.
 */
using System.Drawing;
using System.Globalization;
using System.Windows.Media;
using Lornetec.CompareRunner;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace Lornetec.CompareTool.SettingsUi
{
    public static class WpfColorExtensions
    {
        /// <summary>
        /// Transparent white acts as the "no colour" value; ToMarkupSchemeColor maps it to null.
        /// </summary>
        public static Color EmptyColor => Color.FromArgb(0, 255, 255, 255);
        
        /// <summary>
        /// Changes the given scheme in place and returns the same instance; only the text-deletion
        /// colours are flattened onto white.
        /// </summary>
        public static MarkupScheme ProcessMarkupSettings(this MarkupScheme settings)
        {
            if (settings.TextDeletion is null)
                return settings;
            if (settings.TextDeletion.TextColor is not null)
                settings.TextDeletion.TextColor = RemoveAlpha(settings.TextDeletion.TextColor.Value.ToColor(), Colors.White).ToColor();
            if (settings.TextDeletion.HighlightColour is not null)
                settings.TextDeletion.HighlightColour = RemoveAlpha(settings.TextDeletion.HighlightColour.Value.ToColor(), Colors.White).ToColor();
            return settings;
        }

        public static Color RemoveAlpha(Color foreground, Color background)
        {
            if (foreground.A == 255)
                return foreground;
            // Blends linearly by alpha, and the byte cast truncates. Example: foreground A=51, R=0
            // on a white background gives a fraction of 0.2, so R = 0*0.2 + 255*0.8 = 204.
            double fractionColorUsed = foreground.A / 255.0;
            double backgroundFractionUsed = 1 - fractionColorUsed;
            Color colorWithoutAlpha = Color.FromArgb(255, (byte)(foreground.R * fractionColorUsed + background.R * backgroundFractionUsed), (byte)(foreground.G * fractionColorUsed + background.G * backgroundFractionUsed), (byte)(foreground.B * fractionColorUsed + background.B * backgroundFractionUsed));
            return colorWithoutAlpha;
        }

        public static System.Drawing.Color? ToMarkupSchemeColor(this Color color)
        {
            // Checked before flattening, because flattening transparent white would give opaque
            // white rather than "no colour".
            if (color == EmptyColor)
                return null;
            var withoutAlpha = RemoveAlpha(color, Colors.White).ToColor();
            return withoutAlpha == System.Drawing.Color.Empty ? null : withoutAlpha;
        }

        /// <summary>
        /// Copies all four channels, so converting to System.Drawing and back keeps the same ARGB
        /// values.
        /// </summary>
        public static Color ToColor(this System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        
        public static System.Drawing.Color ToColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
        
        public static Brush ToBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Drops alpha and uses two uppercase hex digits per channel; for example R=18, G=52, B=86
        /// gives "#123456".
        /// </summary>
        public static string ToHexRgb(this Color c)
        {
            return "#"
                   + ByteToHex(c.R)
                   + ByteToHex(c.G)
                   + ByteToHex(c.B);
        }

        /// <summary>
        /// Puts alpha first, as "#AARRGGBB".
        /// </summary>
        public static string ToHexArgb(this Color c)
        {
            return "#"
                   + ByteToHex(c.A)
                   + ByteToHex(c.R)
                   + ByteToHex(c.G)
                   + ByteToHex(c.B);
        }

        /// <summary>
        /// Expects "#RRGGBB". The first character is skipped without being checked, a string
        /// shorter than seven characters throws, and the resulting colour is always fully opaque.
        /// </summary>
        public static Color FromHexRgb(string hexRgb)
        {
            return Color.FromRgb(
                byte.Parse(hexRgb.AsSpan(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(hexRgb.AsSpan(3, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                byte.Parse(hexRgb.AsSpan(5, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        private static string ByteToHex(byte b)
        {
            return b.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
