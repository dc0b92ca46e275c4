using System;
using System.Linq;
using Lornetec.Docx.Layout.Units;
using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Derives the outer-shadow extent of a glyph run's ink from the
/// DrawingML text-effect shadow Word writes as the newer-Office
/// <c>w14:shadow</c> element.
/// </summary>
internal static class RunShadowReader
{
    /// <summary>
    /// Returns the additive outer-shadow descent for a run in points, or null
    /// when the run carries no shadow effect. The larger of twice the blur
    /// radius and the downward offset is scaled by a calibration coefficient
    /// of 0.345.
    /// </summary>
    internal static double? ReadShadowLineDescent(OpenXmlElement properties)
    {
        var shadow = properties.ChildElements.FirstOrDefault(e =>
            e.LocalName == "shadow" && e.NamespaceUri == "http://schemas.microsoft.com/office/word/2010/wordml");
        if (shadow is null)
        {
            return null;
        }

        double attribute(string name)
        {
            // Attributes must be in the w14 namespace; a missing or unparsable one counts as 0.
            var raw = shadow.GetAttributes().FirstOrDefault(a =>
                a.LocalName == name && a.NamespaceUri == "http://schemas.microsoft.com/office/word/2010/wordml").Value;
            return OoxmlMeasure.TryParseNumber(raw, out var value) ? value : 0d;
        }

        var blurPt = UnitConversions.EmusToPoints(attribute("blurRad"));
        var distancePt = UnitConversions.EmusToPoints(attribute("dist"));
        // dir is in sixtieths of a degree, e.g. 5400000 is 90 degrees, pointing straight down, so
        // sin gives the full distance.
        var directionAngle = attribute("dir") / 60_000d * Math.PI / 180d;
        // Upward offsets give a negative sine and are clamped to 0, so only downward shadow adds
        // descent.
        var verticalOffset = Math.Max(0d, distancePt * Math.Sin(directionAngle));
        // Example: blur 2 pt and a 3 pt downward offset give 0.345 times 4, about 1.38 pt.
        return 0.345 * Math.Max(2d * blurPt, verticalOffset);
    }
}
