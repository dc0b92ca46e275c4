/*
 * Decides whether a w:pict element is a watermark. It must sit in a header part and contain a VML
 * shape whose id contains "watermark" or whose style contains "position:absolute", ignoring case.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Utils;

internal static class WatermarkUtils
{
    public static bool IsWatermarkPict(this IReadOnlyXElement pict, IReadOnlyDocxPart part)
    {
        // By definition, watermarks in Word are <v:shape> or <v:shaperect> in the Header part
        var isInHeader = part.XRoot?.Name == XNames.W.hdr;
        if (!isInHeader)
            return false;
        var shape = pict.Element(XNames.VML.shape);
        if (shape == null)
            return false;
        var id = shape.Attribute(XNames.VMLUnprefixed.id);
        if (id?.Value.ContainsIgnoringCase("watermark") == true)
            return true;
        var style = shape.Attribute(XNames.VMLUnprefixed.style);
        // A missing style attribute yields false.
        return style?.Value.ContainsIgnoringCase("position:absolute") == true;
    }
}
