/*
 * Extension helpers turn DrawingML-style attribute text into colour channel factors: percentages
 * and hexadecimal bytes become doubles, and AsByte scales a factor back to a byte.
 */
using System.Globalization;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Format.Colours;

internal static class ColourDefinitionExtensions
{
    public static bool TryParsePercentage(this string? value, out double factor)
    {
        factor = 0;

        if (value is null)
        {
            return false;
        }

        int percentPos;

        if ((percentPos = value.IndexOf("%", StringComparison.OrdinalIgnoreCase)) < 0)
        {
            return false;
        }

        // Only the text before the first '%' is parsed, with invariant culture, so "50%" gives 50
        // and then a factor of 0.5.
        if (!double.TryParse(value[..percentPos], NumberStyles.Float, CultureInfo.InvariantCulture,
                out double percentage))
        {
            return false;
        }

        factor = percentage / 100;

        return true;
    }

    public static bool TryParseHex(this string value, out double factor)
    {
        factor = 0;

        if (value is null)
        {
            return false;
        }

        try
        {
            // The value is clamped to 0..255 before scaling, so "80" gives 128/255, about 0.502.
            factor = (Convert.ToInt64(value, 16) switch
            {
                < 0 => 0
                ,
                > 255 => 255
                ,
                var b => b
            }) /
                     255.0;

            return true;
        }
        catch
        {
            return false;
        }
    }

    public static byte AsByte(this double factor) => (255d * factor).ClampToByte();
}
