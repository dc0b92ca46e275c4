/*
 * Decides whether a paragraph is an automatic heading: an empty paragraph whose primary style is
 * linked, through a numbering instance, to an abstract numbering definition whose level "0" text
 * has at least six characters. The set of matching style ids is built from the document's
 * numbering and style definitions on first use and then cached, so later changes to the document
 * are not reflected.
 */
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Processor.HeadingDetection;

internal class AutoHeadingDetector
{
    private readonly IReadOnlyDocxDocument document;
    private HashSet<string>? autoHeaderStyleNames;

    private HashSet<string> AutoHeaderStyleNames =>
        autoHeaderStyleNames ??= FindAutoHeadingStyleIds();

    public AutoHeadingDetector(IReadOnlyDocxDocument document)
    {
        this.document = document;
    }

    public bool IsAutoHeader(ParagraphProperties properties)
    {
        // Both conditions must hold, and the empty-text check runs first, so the style set is only
        // built once an empty paragraph is seen.
        return properties.TextLength == 0
            && AutoHeaderStyleNames.Contains(properties.PrimaryStyle);
    }

    private HashSet<string> FindAutoHeadingStyleIds()
    {
        var autoheadingNumberingIds = document
            .MainDocxPart
            .AbstractNumberingDefinitions
            .Values
            .Where(a =>
                {
                    var levelZero = a.Levels.GetOrDefault("0");
                    if (levelZero is null)
                        return false;

                    return levelZero.LevelText.Length >= 6;
                }
            )
            .Select(a => a.AbstractNumId)
            .ToList();

        // With no matching abstract definitions no style can match, so the numbering and style
        // scans are skipped.
        if(!autoheadingNumberingIds.Any())
            return [];

        var numberingDefinitions = document
            .MainDocxPart
            .NumberingDefinitions
            .ToDictionaryIgnoringDoubles(
                n => n.Key,
                n => n.Value.AbstractNumId
            );

        var styleDefinitions = document
            .MainDocxPart
            .StylesPartDefinitions
            .Definitions
            .Where(s =>
                {
                    if (s.ParagraphProperties == null)
                        return false;

                    if (!s.ParagraphProperties.TryGet<Format.Styles.NumPr>(out var numPr)
                        || numPr.NumId == null)
                    {
                        return false;
                    }

                    // A style's NumId is resolved to its abstract id through the numbering
                    // instances; an unknown NumId yields null and the style is dropped.
                    var abstractNumId = numberingDefinitions
                        .GetValueOrDefault(numPr.NumId);

                    return abstractNumId is not null
                        && autoheadingNumberingIds.Contains(abstractNumId);
                }
            )
            .Select(s => s.StyleId)
            .WhereNotNull()
            .ToHashSet();

        return styleDefinitions;
    }
}
