/*
 * Builds the revision document's styles part by starting from the right document's styles and
 * appending the styles whose id appears only in the left document. If the left document has no
 * styles part, nothing is written. A missing right styles part is replaced by a default template.
 * Namespace declarations from both inputs are merged into the result before it is added to, or
 * replaces, the revision styles part.
 */
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format.Templates;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts;

internal static class StylesPartComparer
{
    public static void MergeStylesParts(ComparisonState state)
    {
        var left = state.LeftDocument.MainDocxPart.StylesPart?.XRoot;
        if (left is null)
        {
            return;
        }

        var right = state.RightDocument.MainDocxPart.StylesPart?.XRoot
                    ?? DefaultTemplates.DefaultStylesPart.GetXElement();


        var result = ComputeMergedStyles(left, right, state);

        DocxUtils.MergeNamespaceDeclarations(left, right, result);
        state.RevisionDocument.MainDocxPart.AddOrReplaceStylePart(result);
    }

    private static string? GetStyleId(IReadOnlyXElement s) => s.Attribute(XNames.W.styleId)?.Value;

    private static XElement ComputeMergedStyles(IReadOnlyXElement left, IReadOnlyXElement right, ComparisonState state)
    {
        var result = right.Clone();

        // Styles without a styleId are left out of these lookups, and when an id repeats only its
        // first element is kept.
        var leftStyles = left.Elements(XNames.W.style)
            .Where(s => GetStyleId(s) is not null)
            .GroupBy(s => s.Attribute(XNames.W.styleId)!.Value)
            .ToDictionary(group => group.Key, group => group.First());

        var rightStyles = right.Elements(XNames.W.style)
            .Where(s => GetStyleId(s) is not null)
            .GroupBy(s => s.Attribute(XNames.W.styleId)!.Value)
            .ToDictionary(group => group.Key, group => group.First());

        List<string> styleIdsThatArePresentInBoth = leftStyles.Keys.Intersect(rightStyles.Keys).ToList();

        // For example, left ids {A, B} and right ids {B, C} give the right's B and C followed by
        // the left's A; a style present in both keeps the right version.
        foreach (var id in leftStyles.Keys.Except(styleIdsThatArePresentInBoth))
        {
            var style = leftStyles[id];
            result.Add(style);
        }

        return result;
    }
}
