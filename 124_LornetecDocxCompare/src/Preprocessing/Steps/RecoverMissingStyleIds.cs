using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

/// <summary>
/// Some docx don't have style ids, but only name so we try to recover them by
/// replacing the spaces in names and using those as ids.
/// </summary>
internal class RecoverMissingStyleIds : IProcessingStep
{
    public void Preprocess(DocxDocument document)
    {
        // We work on a clone of the style part as DocxPart.StylesPart.XRoot 
        // does not create a clone.
        var styles = document.MainDocxPart.StylesPart?.XRoot?.Clone();
        if (styles == null)
        {
            return;
        }

        // Ids already present are collected first so a derived id never clashes with one in use.
        var existingStyleIds = styles
            .Elements(W.style)
            .Select(e => e.Attribute(W.styleId)?.Value)
            .WhereNotNull()
            .ToHashSet();
        // The selection is copied to an array because elements are removed while looping.
        foreach (var styleElement in styles
            .Elements(W.style)
            .Where(e => string.IsNullOrEmpty(e.Attribute(W.styleId)?.Value))
            .ToArray())
            {
                var styleName = styleElement.Element(W.name)?.Attribute(W.val)?.Value;
                if (styleName == null)
                {
                    // A style with neither id nor name cannot be referenced, so it is dropped.
                    styleElement.Remove();
                    continue;
                }
                // Only spaces are removed; other characters of the name stay in the derived id.
                styleName = styleName.Replace(" ", string.Empty);

                if (existingStyleIds.Contains(styleName))
                {
                    // If the style id derived from the style name already exists
                    // just remove the style because there is no easy way to update
                    // references to that style. Docx files with the same style name
                    // defined twice are most likely invalid in the first place.
                    styleElement.Remove();
                    continue;
                }

                // Derived ids are not added to the set, so two nameless styles whose names give
                // the same id both keep it.
                styleElement.SetAttributeValue(W.styleId, styleName);
            }

        // The changed clone replaces the style part; styles without a usable id are gone from it.
        document.MainDocxPart.AddOrReplaceStylePart(styles);
    }

    public void Postprocess(DocxDocument document) { }
}
