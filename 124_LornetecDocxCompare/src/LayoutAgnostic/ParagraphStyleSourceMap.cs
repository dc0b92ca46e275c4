/*
 * Chooses paragraph properties and font run properties for paragraphs inserted on the right side
 * of a comparison. The constructor flattens every group's right-hand units into one ordered
 * sequence and records where each source paragraph first appears in it. It also maps the
 * right-hand paragraphs of one-to-many or many-to-one groups to that group's first left-hand
 * paragraph. GetStyleSource walks outward from an inserted paragraph's position to the nearest
 * compatible neighbour that has such a mapping and the same formatting signature, and returns that
 * left-hand paragraph. GetInsertedParagraphProperties then turns it, or the inserted paragraph's
 * own style and justification, into a cleaned pPr copy.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Maps inserted paragraphs to source paragraphs whose visible formatting should be inherited.
/// </summary>
internal sealed class ParagraphStyleSourceMap
{
    /// <summary>
    /// Right-hand units of all groups, in group order; every index used by the anchor search refers
    /// to this list.
    /// </summary>
    private readonly IReadOnlyList<ParagraphUnit> sequence;
    /// <summary>
    /// Maps a right-hand paragraph to the left-hand paragraph whose formatting it may inherit; only
    /// paragraphs listed here can serve as anchors.
    /// </summary>
    private readonly IReadOnlyDictionary<XElement, XElement> spaceSourceParagraphs;
    private readonly IReadOnlyDictionary<XElement, int> sourceParagraphIndices;
    private readonly ContentStyleMap contentStyles;

    public ParagraphStyleSourceMap(ComparedParagraphSequence sequence, ContentStyleMap contentStyles)
    {
        this.contentStyles = contentStyles;

        this.sequence = sequence.Groups.SelectMany(group => group.Right).ToList();
        spaceSourceParagraphs = GetSpaceReplacementSourceParagraphs(sequence);
        // Built from the flattened list, so it must run after this.sequence is assigned.
        sourceParagraphIndices = GetSourceParagraphIndices(this.sequence);
    }

    private static IReadOnlyDictionary<XElement, int> GetSourceParagraphIndices(IReadOnlyList<ParagraphUnit> sequence)
    {
        var indices = new Dictionary<XElement, int>();

        for (var i = 0; i < sequence.Count; i++)
        {
            if (sequence[i].SourceParagraph is { } source)
            {
                // TryAdd keeps the first position when the same paragraph element appears in
                // several units.
                indices.TryAdd(source, i);
            }
        }

        return indices;
    }

    public XElement? GetStyleSource(ParagraphUnit insertedUnit)
    {
        var insertedParagraph = insertedUnit.SourceParagraph;

        if (insertedParagraph is null)
        {
            return null;
        }

        // A paragraph that is not among the right-hand units has no position to search from, so no
        // source is chosen.
        if (!sourceParagraphIndices.TryGetValue(insertedParagraph, out var index))
        {
            return null;
        }

        var insertedSignature = GetFormattingSignature(insertedParagraph);

        // Anchor order: outside tables the earlier paragraphs (nearest first), then the later ones;
        // inside a table cell the later paragraphs first, then the earlier ones.
        IEnumerable<int> earlierCandidates = Enumerable.Range(0, index).Reverse();
        // For a sequence of 5 and index 2, the earlier candidates are 1, 0 and the later ones are
        // 3, 4; at index 0 the earlier set is empty. The count is never negative because index is
        // always below sequence.Count.
        IEnumerable<int> laterCandidates = Enumerable.Range(index + 1, sequence.Count - index - 1);

        if (insertedUnit.TableCell is null)
        {
            return FindStyleSource(insertedUnit, insertedSignature, earlierCandidates)
                   ?? FindStyleSource(insertedUnit, insertedSignature, laterCandidates);
        }

        return FindStyleSource(insertedUnit, insertedSignature, laterCandidates)
               ?? FindStyleSource(insertedUnit, insertedSignature, earlierCandidates);
    }

    public static XElement? GetParagraphPropertiesWithoutNumbering(XElement paragraph)
    {
        var props = paragraph.Element(XNames.W.pPr);
        if (props is null) return null;

        // Works on a deep copy, so the caller's paragraph keeps its numbering and markers.
        var pPrWithoutNumbering = new XElement(props);

        // Strip the numbering wherever it is nested, and as a direct child. Each selection is
        // snapshotted (.ToArray()) before removal.
        pPrWithoutNumbering.Descendants(XNames.W.numPr).ToArray().Remove();

        pPrWithoutNumbering.Elements(XNames.W.numPr).ToArray().Remove();

        // Strip the comparison's own uuid markers.
        pPrWithoutNumbering.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();

        // An empty result returns null so callers can omit pPr entirely.
        return pPrWithoutNumbering.HasElements || pPrWithoutNumbering.HasAttributes
            ? pPrWithoutNumbering
            : null;
    }

    public static XElement? GetInsertionParagraphProperties(
        XElement paragraph,
        bool structureFromPdf,
        bool preserveParagraphSpacing)
    {
        // Starts from a numbering-free copy, so the removals below never touch the source
        // paragraph.
        var props = GetParagraphPropertiesWithoutNumbering(paragraph);
        if (props is null) return null;

        // Drop properties that are not visible formatting.
        var nonStylingPPrChildren = props.Elements()
            .Where(e => e.Name.IsAnyOf(XNames.W.sectPr, XNames.W.pageBreakBefore, XNames.W.framePr,
                XNames.W.keepNext, XNames.W.outlineLvl, XNames.W.pPrChange, XNames.W.divId))
            .ToArray();

        nonStylingPPrChildren.Remove();

        var rPr = props.Element(XNames.W.rPr);

        if (rPr is not null)
        {
            // Revision markers inside the paragraph mark's run properties are also dropped, which
            // leaves only its formatting.
            var revisedStyleNonStylingRunChildren = rPr
                .Elements()
                .Where(e => e.Name.IsAnyOf(XNames.W.ins, XNames.W.del, XNames.W.moveFrom, XNames.W.moveTo, XNames.W.rPrChange))
                .ToArray();

            revisedStyleNonStylingRunChildren.Remove();
        }

        // Paragraph spacing is trimmed only for structure recovered from PDF.
        if (structureFromPdf)
        {
            TrimParagraphSpacing(props, preserveParagraphSpacing);
        }

        return props.HasElements || props.HasAttributes ? props : null;
    }

    public XElement? GetInsertedParagraphProperties(ParagraphUnit insertedUnit, XElement? styleSource, bool structureFromPdf, bool preserveParagraphSpacing)
    {
        if (styleSource is not null)
        {
            // When a style source is found, it supplies its full cleaned properties and the
            // inserted paragraph's own pPr is ignored.
            return GetInsertionParagraphProperties(styleSource, structureFromPdf, preserveParagraphSpacing);
        }

        var insertedProps = insertedUnit.SourceParagraph?.Element(XNames.W.pPr);
        if (insertedProps is null) return null;

        // Without a style source, keep only the paragraph's own style and justification.
        var props = new XElement(XNames.W.pPr,
            insertedProps.Elements()
                .Where(e => e.Name.IsAnyOf(XNames.W.pStyle, XNames.W.jc))
                .Select(CopyWithoutUuid));

        contentStyles.Rewrite(props);

        // The new pPr has no attributes of its own, so checking for child elements alone decides
        // whether anything was kept.
        return props.HasElements ? props : null;
    }

    private static void TrimParagraphSpacing(XElement props, bool preserveParagraphSpacing)
    {
        var spacing = props.Element(XNames.W.spacing);
        if (spacing is null)
        {
            return;
        }

        if (!preserveParagraphSpacing)
        {
            spacing.Remove();
            return;
        }

        // With spacing preserved, only line height is removed and the before and after values
        // stay: before=120, line=240, lineRule=auto leaves just before=120.
        spacing.Attributes().Where(a => a.Name.IsAnyOf(XNames.W.line, XNames.W.lineRule)).ToArray().Remove();

        // If the line settings were its only attributes, the now empty element is removed too.
        if (!spacing.HasAttributes)
        {
            spacing.Remove();
        }
    }

    public static XElement? GetFontRunProperties(XElement? paragraph)
    {
        // Picks the direct child run with the most text characters and skips runs without text.
        // OrderByDescending is stable, so a tie goes to the earlier run. Runs of 3 and 10
        // characters give the 10-character run.
        var run = paragraph?.Elements(XNames.W.r)
            .Where(run => run.Descendants(XNames.W.t).Any(text => text.Value.Length > 0))
            .OrderByDescending(run => run.Descendants(XNames.W.t).Sum(text => text.Value.Length))
            .FirstOrDefault();

        var runProps = run?.Element(XNames.W.rPr);

        // If the run has no rPr, or an empty one, the paragraph mark's run properties are used
        // instead.
        if (!HasElements(runProps))
        {
            runProps = paragraph?.Element(XNames.W.pPr)?.Element(XNames.W.rPr);
        }

        if (runProps is null) return null;

        // Only font face and sizes are copied, as new elements, so the result is detached from the
        // paragraph.
        var fontProperties = new XElement(XNames.W.rPr,
            runProps.Elements()
                .Where(element => element.Name.IsAnyOf(
                    XNames.W.rFonts,
                    XNames.W.sz,
                    XNames.W.szCs))
                .Select(element => new XElement(element)));

        return fontProperties.HasElements ? fontProperties : null;
    }

    private XElement? FindStyleSource(
        ParagraphUnit insertedUnit,
        string insertedSignature,
        IEnumerable<int> indexCandidates)
    {
        foreach (var i in indexCandidates)
        {
            var candidate = sequence[i];

            if (!IsCompatibleStyleAnchor(insertedUnit, candidate))
            {
                continue;
            }

            // A candidate counts only if it was mapped to a left-hand paragraph and its signature
            // equals the inserted paragraph's signature. The mapped left-hand paragraph is
            // returned, not the candidate.
            if (candidate.SourceParagraph is { } source
                && spaceSourceParagraphs.TryGetValue(source, out var styleSource)
                && GetFormattingSignature(source) == insertedSignature)
            {
                return styleSource;
            }
        }

        return null;
    }

    private static bool IsCompatibleStyleAnchor(ParagraphUnit insertedUnit, ParagraphUnit candidate)
    {
        // Outside tables any neighbour qualifies, including paragraphs that sit in table cells.
        if (insertedUnit.TableCell is null)
        {
            return true;
        }

        // Inside a table the anchor must be in the same table and have the same cell index.
        return candidate.TableCell is not null
               && candidate.TableCell.TableKey == insertedUnit.TableCell.TableKey
               && candidate.TableCell.CellIndex == insertedUnit.TableCell.CellIndex;
    }

    // The paragraph's style id when it has one, otherwise its properties without numbering.
    private static string GetFormattingSignature(XElement paragraph)
    {
        var pStyleId = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.pStyle)
            ?.Attribute(XNames.W.val)?.Value;

        // The prefix keeps a style id apart from serialized XML, which begins with '<'. Paragraphs
        // with no remaining properties all share the empty signature, so they match each other.
        return !string.IsNullOrEmpty(pStyleId)
            ? $"pStyle:{pStyleId}"
            : GetParagraphPropertiesWithoutNumbering(paragraph)?.ToString(SaveOptions.DisableFormatting) ?? "";
    }

    /// <summary>
    /// Returns false for null as well as for an element that has no children.
    /// </summary>
    private static bool HasElements(XElement? xElement) => xElement?.Elements().Any() == true;

    private static XElement CopyWithoutUuid(XElement element)
    {
        var copy = new XElement(element);

        copy.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();

        return copy;
    }

    /// <summary>
    /// Maps each right-hand paragraph of a group that has paragraphs on both sides, and a single
    /// paragraph on at least one side, to the group's first left-hand paragraph.
    /// </summary>
    private static IReadOnlyDictionary<XElement, XElement> GetSpaceReplacementSourceParagraphs(
        ComparedParagraphSequence sequence)
    {
        var spaceSourceParagraphs = new Dictionary<XElement, XElement>();

        foreach (var group in sequence.Groups.Where(g => g.Left.Count > 0 && g.Right.Count > 0))
        {
            // Skips groups that have several paragraphs on both sides. A 1-to-3 group maps all
            // three right-hand paragraphs to the one left paragraph, and a 3-to-1 group maps the
            // single right paragraph to the first of the three.
            if (group.Left.Count != 1 && group.Right.Count != 1)
            {
                continue;
            }

            var source = group.Left[0].SourceParagraph;

            if (source is null)
            {
                continue;
            }

            var insertedParagraphs = group.Right
                .Select(unit => unit.SourceParagraph)
                .WhereNotNull();

            foreach (var insertedParagraph in insertedParagraphs)
            {
                // The indexer overwrites, so a paragraph that appears in several groups keeps the
                // last group's source.
                spaceSourceParagraphs[insertedParagraph] = source;
            }
        }

        return spaceSourceParagraphs;
    }
}
