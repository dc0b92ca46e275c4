using System.Drawing;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Colour transforms of DrawingML (ECMA-376 Part 1, 20.1.2.3). Alpha is kept by every transform.
    /// </summary>
    public static partial class ColourUtils
    {
        /// <summary>
        /// 20.1.2.3.34: a tint of f is f of the input colour combined with (1 - f) white, mixed in
        /// linear light; 1 leaves the colour unchanged and 0 gives white.
        /// </summary>
        public static Color Tint(this Color color, double factor) =>
            MapLinear(color, c => c * factor + (1 - factor));

        /// <summary>
        /// 20.1.2.3.31: a shade of f is f of the input colour combined with (1 - f) black, mixed in
        /// linear light; 1 leaves the colour unchanged and 0 gives black.
        /// </summary>
        public static Color Shade(this Color color, double factor) =>
            MapLinear(color, c => c * factor);

        /// <summary>
        /// 20.1.2.3.8: the sRGB gamma shift of the input, i.e. the channels are taken as linear
        /// values and encoded with the sRGB transfer function (so the colour gets lighter).
        /// </summary>
        public static Color Gamma(this Color color) =>
            Map(color, c => LinearToSrgb(c));

        /// <summary>
        /// 20.1.2.3.18: the inverse sRGB gamma shift, i.e. the channels are decoded from sRGB to
        /// linear values (so the colour gets darker).
        /// </summary>
        public static Color InverseGamma(this Color color) =>
            Map(color, c => SrgbToLinear(c));

        /// <summary>
        /// 20.1.2.3.7: the complement, which mixed with the input gives a grey: each channel
        /// becomes max + min - channel, so red (255,0,0) gives cyan (0,255,255).
        /// </summary>
        public static Color Complement(this Color color)
        {
            int sum = Math.Max(color.R, Math.Max(color.G, color.B)) + Math.Min(color.R, Math.Min(color.G, color.B));
            return Color.FromArgb(color.A, sum - color.R, sum - color.G, sum - color.B);
        }

        /// <summary>
        /// 20.1.2.3.17: the inverse, each channel becoming 255 - channel.
        /// </summary>
        public static Color Inverse(this Color color) =>
            Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);

        /// <summary>
        /// 20.1.2.3.9: the greyscale of the input, by luminance weights.
        /// </summary>
        public static Color Grayscale(this Color color) => color.ToGreyscale();

        private static Color MapLinear(Color color, Func<double, double> linearMap) =>
            Map(color, c => LinearToSrgb(linearMap(SrgbToLinear(c))));

        private static Color Map(Color color, Func<double, double> map) =>
            Color.FromArgb(
                color.A,
                (map(color.R / 255d) * 255).ClampToByte(),
                (map(color.G / 255d) * 255).ClampToByte(),
                (map(color.B / 255d) * 255).ClampToByte());

        private static double SrgbToLinear(double c) =>
            c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);

        private static double LinearToSrgb(double c) =>
            c <= 0.0031308 ? c * 12.92 : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
    }
}
