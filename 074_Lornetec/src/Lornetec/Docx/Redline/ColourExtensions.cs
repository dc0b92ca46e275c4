/*
 * Extension that turns a colour into clear shading, passing "auto" and the colour's hex RGB string
 * and leaving every other argument null.
 */
using System.Drawing;
using Color = System.Drawing.Color;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Redline
{
    internal static class ColourExtensions
    {
        public static Shd ToShading(this Color colour)
        {
            return new Shd(
                ShadingValue.Clear, "auto", null, null, null, colour.ToHexRgb(false), null, null, null);
        }
    }
}
