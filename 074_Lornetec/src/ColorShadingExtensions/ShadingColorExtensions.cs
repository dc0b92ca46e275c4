/*
 * Turns a System.Drawing color into a clear-pattern shading, passing "auto" and the color's hex
 * RGB string to the shading constructor.
 */
using System.Drawing;
using Color = System.Drawing.Color;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace ColorShadingExtensions
{
	internal static class ShadingColorExtensions
	{
		public static Shd ToShading(this Color fill)
		{
			return new Shd(ShadingValue.Clear, "auto", null, null, null, fill.ToHexRgb(false), null, null, null);
		}
	}
}
