using System.Drawing;

namespace Lornetec.Utilities.NetStandard
{
    public static partial class ColourUtils
    {
        /// <summary>
        /// True when the squared RGB distance of the two colours, dR² + dG² + dB², is at most
        /// <paramref name="threshold"/> (0 for equal colours, 195075 for black against white).
        /// Alpha is ignored.
        /// </summary>
        public static bool AreIndistinguishable(Color a, Color b, int threshold)
        {
            var dr = a.R - b.R;
            var dg = a.G - b.G;
            var db = a.B - b.B;
            return dr * dr + dg * dg + db * db <= threshold;
        }

        /// <summary>
        /// WCAG 2 relative luminance of the colour, from 0 (black) to 1 (white). Alpha is ignored.
        /// </summary>
        public static double Luminance(Color color) => RelativeLuminance(color);
    }
}
