/*
 * Makes style display names unique. When styles share a w:name, each one's styleId is appended to
 * the name, except for a style whose styleId equals the name with spaces removed, compared
 * case-insensitively. The method edits a copy of the styles root and then replaces the part.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing;

internal static class StyleCleaner
{
    public static void EnsureUniqueStyleNames(DocxDocument document)
    {
        // A missing styles part or root leaves the document unchanged.
        if (document.MainDocxPart.StylesPart?.XRoot?.Clone() is not XElement styles)
        {
            return;
        }

        // Styles without a name are grouped under null and skipped.
        var duplicateStyles = styles.Elements(XNames.W.style)
            .GroupBy(static e => e.Element(XNames.W.name)?.Attribute(XNames.W.val)?.Value)
            .Where(static g => g.Count() > 1 && g.Key != null);

        foreach (var styleGroup in duplicateStyles)
        {
            // For example, "Heading 1" normalizes to "heading1". Styleid "Heading1" keeps its
            // name, while "Heading10" becomes "Heading 1 Heading10".
            var normalizedStyleName = styleGroup.Key!.Replace(" ", string.Empty).ToLowerInvariantQuiet();

            foreach (var style in styleGroup)
            {
                var xStyleId = style.Attribute(XNames.W.styleId).AssertNotNull().Value;
                if (!string.Equals(xStyleId, normalizedStyleName, StringComparison.OrdinalIgnoreCase))
                {
                    var nameVal = style.Element(XNames.W.name).AssertNotNull().Attribute(XNames.W.val).AssertNotNull();
                    nameVal.Value = $"{nameVal.Value} {xStyleId}";
                }
            }
        }

        document.MainDocxPart.AddOrReplaceStylePart(styles);
    }
}
