/*
 * Turns runs whose effective run properties have caps active into literal upper-case text and
 * drops the caps element set directly on those runs. A scan of the content parts and the styles
 * part for any w:caps element comes first, so documents without caps skip the per-run effective
 * property lookup.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Utils;

internal static class StyleUtils
{
    public static void ReplaceCapsStyleWithUpperCaseLetters(DocxDocument document)
    {
        if (DocumentContainsNoCapsProperties(document))
            return;
        var cache = document.MainDocxPart.EffectiveStyleDefinitionsCache;
        foreach (var run in document.MainDocxPart.XRoot!.Descendants(XNames.W.r))
            if (cache.GetEffectiveRunProperties(run).TryGet<Caps>(out var caps)
                && caps.IsActive)
            {
                // Caps inherited from a style is not removed here; only a caps element on the
                // run's own properties is.
                run.Element(XNames.W.rPr)
                    ?.Element(XNames.W.caps)
                    ?.Remove();
                foreach (var t in run.Elements(XNames.W.t))
                    t.Value = t.Value.ToUpperInvariant();
            }
    }

    private static bool DocumentContainsNoCapsProperties(IReadOnlyDocxDocument document)
    {
        // Parts without an XML root, including a null styles part, are filtered out before
        // searching.
        return !document.ContentParts
            .Concat([document.MainDocxPart.StylesPart])
            .Where(
                part => part?.XRoot is
                {
                }
            )
            .SelectMany(
                part => part.AssertNotNull().XRoot!
                    .Descendants(XNames.W.caps)
            )
            .Any();
    }
}
