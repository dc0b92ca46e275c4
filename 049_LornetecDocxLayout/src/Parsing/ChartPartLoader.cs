/*
 * Turns a chart element's relationship attribute into the chart part it points at, and returns
 * that part with its style and colour-style parts, all taken from the story part's relationships.
 * Each unrecognised attribute adds a warning to the caller's diagnostics list. A missing or empty
 * id, a chartex target, and an unresolved or non-chart target each add a warning and return null.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Drawing;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Resolves a chart reference (<c>r:id</c>) to its chart part and the style
/// and colour parts it carries.  A dangling or missing reference yields no
/// parts and a warning.
/// </summary>
internal static class ChartPartLoader
{
    const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

    /// <summary>
    /// The chart part with its style and colour parts; nothing when the
    /// reference or the chart part is unreadable.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ChartParts? Load(OpenXmlElement chart, OpenXmlPart storyPart, string sourcePath, List<Diagnostic> diagnostics)
    {
        string? relationshipId = null;
        // Only an attribute in the relationships namespace with local name id is taken, and if
        // several match, the last one wins. Each other attribute is reported but does not stop the
        // load.
        foreach (var attribute in chart.GetAttributes())
        {
            if (attribute.NamespaceUri == RelationshipsNs && attribute.LocalName == "id")
                relationshipId = attribute.Value;
            else
                diagnostics.Add(Diagnostic.Warning with
                {
                    Code = "word-drawing-include-unknown", Message = $"Chart reference attribute `{attribute.NamespaceUri}:{attribute.LocalName}` was ignored.",
                    Source = new(sourcePath, Part: storyPart.Uri.OriginalString, Element: chart.LocalName, XPath: chart.XPath(), OuterXml: chart.OuterXml),
                });
        }

        // Null and empty ids both end here, so TryGetPartById is never called with an empty key.
        if (string.IsNullOrEmpty(relationshipId))
        {
            diagnostics.Add(Diagnostic.Warning with
            {
                Code = "word-drawing-include-unknown", Message = "Chart reference did not carry a relationship.",
                Source = new(sourcePath, Part: storyPart.Uri.OriginalString, Element: chart.LocalName, XPath: chart.XPath(), OuterXml: chart.OuterXml),
            });
            return null;
        }

        // A failed lookup leaves part null, so the switch falls through to its default warning.
        if (!storyPart.TryGetPartById(relationshipId, out var part))
            part = null;

        switch (part)
        {
            case ChartPart chartPart:
                return new(chartPart, chartPart.ChartStylePart, chartPart.ChartColorStylePart);
            // An extended chart part is recognised but not loaded, and it gets its own code,
            // distinct from the missing-part warning below.
            case ExtendedChartPart:
                diagnostics.Add(Diagnostic.Warning with
                {
                    Code = "drawing-chart-unsupported-part", Message = "Chartex geometry is not painted; showing no fallback.",
                    Source = new(sourcePath, Part: storyPart.Uri.OriginalString, Element: chart.LocalName, XPath: chart.XPath(), OuterXml: chart.OuterXml),
                });
                return null;
            // Reached for an unresolved id and for any resolved part that is neither kind of chart
            // part.
            default:
                diagnostics.Add(Diagnostic.Warning with
                {
                    Code = "word-drawing-relationship-missing", Message = "Chart drawing part was missing, invalid, or empty; showing no fallback.",
                    Source = new(sourcePath, Part: storyPart.Uri.OriginalString, Element: chart.LocalName, XPath: chart.XPath(), OuterXml: chart.OuterXml),
                });
                return null;
        }
    }
}
