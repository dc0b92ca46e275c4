using Lornetec.Docx.Compare.LayoutAgnostic.Runners;
using Lornetec.Docx.Compare.Preprocessing.Steps;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Removes <i>artificial</i> Definitive-paragraph section breaks from the merged body. A run of such
/// breaks lying between two matched anchor paragraphs is trimmed only when each break is followed by a
/// flow break, no ordinary unmatched content lies in the gap, and the corresponding span of the
/// Revised content carries no page-level break of its own.
/// </summary>
static class ArtificialBreakTrimmer
{
    public static void Trim(
        XElement structureBody,
        XElement contentBody,
        ComparedParagraphSequence sequence)
    {
        var leftMap = MapUnitsToGroups(sequence, g => g.Left);
        var rightMap = MapUnitsToGroups(sequence, g => g.Right);

        var mergedBreakParagraphs = IndexContent(structureBody).breakParagraphs;
        var (contentParagraphIndex, contentBreakParagraphs) = IndexContent(contentBody);

        var trims = new List<(XElement Definitive, XElement Revised)>();
        Anchor? openStart = null;
        var pending = new List<(XElement Definitive, XElement Revised)>();

        void CloseGap()
        {
            openStart = null;
            pending.Clear();
        }

        void EmitPending(Anchor? end)
        {
            // A gap is checked only once it has both a start anchor and at least one pending
            // break; the first anchor merely opens a gap.
            if (openStart is { } start && pending.Count > 0)
            {
                ConvertGap(start, end, pending, contentBody, rightMap, contentParagraphIndex, contentBreakParagraphs, trims);
            }

            // The end anchor becomes the start of the next gap, so consecutive gaps share their
            // boundary anchor.
            openStart = end;
            pending.Clear();
        }

        foreach (var block in structureBody.Elements())
        {
            if (block.Name == W.p)
            {
                // Matched paragraphs never count as ordinary content here; only unmatched ones can
                // close the gap.
                if (leftMap.TryGetValue(block, out var anchor))
                {
                    // Only a non-blank paragraph that has content on the Revised side may end the open
                    // gap and start the next one.
                    if (!IsBlankAddition(anchor.Unit) && anchor.Group.Right.Count > 0)
                    {
                        EmitPending(anchor);
                    }
                }
                else if (IsOrdinaryContent(block, leftMap))
                {
                    // Unmatched real content between anchors means the breaks are not leftovers,
                    // so the gap is abandoned.
                    CloseGap();
                }

                var breakParagraph = block.Element(W.pPr)?.Element(W.sectPr);
                if (breakParagraph is null)
                {
                    continue;
                }

                // A break whose following section is missing from the index, or is not a flow
                // break, ends the gap, so the pending breaks before it are dropped rather than
                // trimmed.
                if (!mergedBreakParagraphs.TryGetValue(breakParagraph, out var nextSection) ||
                    !SectionBreakSemantics.IsFlowBreak(nextSection))
                {
                    CloseGap();
                }
                else
                {
                    pending.Add((breakParagraph, nextSection));
                }
            }
            else if (block.Name == W.sectPr)
            {
                // The body's final sectPr closes the last gap with no end anchor; ConvertGap then
                // measures the Revised span up to the content body's own final sectPr.
                EmitPending(default);
                break;
            }
            else if (block.Name.IsAnyOf(MarkupClass.BlockElement))
            {
                // Any other block element, such as a table, also abandons the current gap.
                CloseGap();
            }
        }

        foreach (var (definitive, revised) in trims)
        {
            // Runner references are copied only when the pair cannot simply become continuous, so
            // the Revised section keeps every reference type the Definitive break supplied.
            if (!SectionBreakSemantics.IsConvertibleToContinuous(definitive, revised))
            {
                CopyRunnerReferences(definitive, revised);
            }

            SectionBreakSemantics.TrimBreak(definitive, revised);
        }
    }

    /// <summary>
    /// Checks one closed gap against the Revised content: the gap's pending breaks are recorded as
    /// trims when the corresponding Revised span can be located and carries no page-level break
    /// (unless the gap starts and ends within the same group).
    /// </summary>
    static void ConvertGap(
        Anchor start,
        Anchor? end,
        IReadOnlyList<(XElement, XElement)> pending,
        XElement contentBody,
        IReadOnlyDictionary<XElement, Anchor> unitMap,
        IReadOnlyDictionary<XElement, int> paragraphIndex,
        IReadOnlyDictionary<XElement, XElement> breakParagraphs,
        List<(XElement, XElement)> trims)
    {
        var closesPair = end is { } e && start.Group == e.Group;

        // When the gap opens and closes inside one group, the span runs from that group's first
        // Right paragraph to its last; otherwise it runs from the last Right paragraph of the
        // start group to the first of the end group.
        var startParagraph = !closesPair ? start.Group.Right[^1].SourceParagraph : start.Group.Right[0].SourceParagraph;
        var endParagraph = end is { } f
            ? (!closesPair ? f.Group.Right[0].SourceParagraph : f.Group.Right[^1].SourceParagraph)
            : contentBody.Element(W.sectPr);

        if (startParagraph is null || endParagraph is null)
        {
            return;
        }

        var (valid, breaks) = GapSpan(startParagraph, endParagraph, unitMap, paragraphIndex, breakParagraphs);
        if (!valid)
        {
            return;
        }

        // Between two different groups, any page-level break in the Revised span means the boundary
        // is real there, so the gap is left intact.
        if (!closesPair && breaks > 0)
        {
            return;
        }

        trims.AddRange(pending);
    }

    /// <summary>
    /// Locates a span in an indexed body from <paramref name="startAnchor"/> up to (not including)
    /// <paramref name="endAnchor"/> and counts its page-level breaks, or returns <c>valid: false</c>
    /// when a boundary cannot be located, the span is reversed, or it holds a non-paragraph block or
    /// ordinary unmatched content.
    /// </summary>
    static (bool valid, int breaks) GapSpan(
        XElement startAnchor,
        XElement endAnchor,
        IReadOnlyDictionary<XElement, Anchor> mergedUnitToGroup,
        IReadOnlyDictionary<XElement, int> paragraphIndex,
        IReadOnlyDictionary<XElement, XElement> breakParagraphs)
    {
        if (!paragraphIndex.TryGetValue(startAnchor, out var from) ||
            !paragraphIndex.TryGetValue(endAnchor, out var to) ||
            to < from)
        {
            return (false, 0);
        }

        // A span that starts and ends on the same paragraph is empty and holds no breaks.
        if (ReferenceEquals(startAnchor, endAnchor))
        {
            return (true, 0);
        }

        // The start anchor's own break is counted, while the end anchor is excluded, matching the
        // half-open span.
        var count = HasBreak(startAnchor, mergedUnitToGroup, breakParagraphs) ? 1 : 0;
        foreach (var sibling in startAnchor.ElementsAfterSelf())
        {
            if (ReferenceEquals(sibling, endAnchor))
            {
                break;
            }

            // Non-paragraph children that are not block elements, such as bookmarks, are skipped;
            // a table or other block invalidates the span.
            if (sibling.Name != W.p)
            {
                if (sibling.Name.IsAnyOf(MarkupClass.BlockElement))
                {
                    return (false, 0);
                }

                continue;
            }

            if (HasBreak(sibling, mergedUnitToGroup, breakParagraphs))
            {
                count++;
            }

            if (!mergedUnitToGroup.ContainsKey(sibling) &&
                IsOrdinaryContent(sibling, mergedUnitToGroup))
            {
                // Unmatched content inside the span means it is not a single flow section.
                return (false, 0);
            }
        }

        return (true, count);
    }

    /// <summary>
    /// Whether a paragraph carries a page-level section break: it has a <c>sectPr</c>, is not a
    /// Revised-only unit, and the following section is not continuous.
    /// </summary>
    static bool HasBreak(
        XElement paragraph,
        IReadOnlyDictionary<XElement, Anchor> unitMap,
        IReadOnlyDictionary<XElement, XElement> breakParagraphs)
    {
        var sectionBreak = paragraph.Element(W.pPr)?.Element(W.sectPr);
        if (sectionBreak is null)
        {
            return false;
        }

        // A paragraph that exists only on the Revised side cannot carry a real boundary from the
        // Definitive document, so its break is not counted.
        if (unitMap.TryGetValue(paragraph, out var anchor) && anchor.Group.Left.Count == 0)
        {
            return false;
        }

        // A break with no indexed successor counts as page-level, so an unlocatable section can
        // never let a gap through.
        return !breakParagraphs.TryGetValue(sectionBreak, out var nextSection) ||
               !SectionBreakSemantics.IsContinuous(nextSection);
    }

    /// <summary>
    /// Copies into <paramref name="revised"/> every runner reference of <paramref name="definitive"/>
    /// whose type it does not already have.
    /// </summary>
    static void CopyRunnerReferences(XElement definitive, XElement revised)
    {
        foreach (var kind in RunnerSectionModel.RunnerKinds)
        {
            foreach (var reference in definitive.Elements(kind))
            {
                var type = reference.Attribute(W.type)?.Value ?? RunnerSectionModel.DefaultType;
                // A reference with no type attribute is compared as the default type, so an
                // untyped reference and an explicit default match.
                if (revised.Elements(kind).All(r => (r.Attribute(W.type)?.Value ?? RunnerSectionModel.DefaultType) != type))
                {
                    revised.InsertInWmlOrder(new XElement(reference), W.CT_SectPr);
                }
            }
        }
    }

    /// <summary>
    /// Indexes a compared body's elements in document order: each element's position, and each break
    /// paragraph's corresponding <c>sectPr</c> (grouped content maps a break paragraph's mark to the
    /// <i>following</i> section's properties, so a body's final sectPr is paired by ordinal).
    /// </summary>
    static (Dictionary<XElement, int> index, Dictionary<XElement, XElement> breakParagraphs)
        IndexContent(XElement body)
    {
        var paragraphIndex = new Dictionary<XElement, int>();
        var order = new List<XElement>();

        foreach (var element in body.Elements())
        {
            // The index holds every body element, not only paragraphs, so the positions compared
            // in GapSpan are element ordinals.
            paragraphIndex[element] = paragraphIndex.Count;

            if (element.Name == W.sectPr)
            {
                order.Add(element);
            }
            else if (element.Name == W.p && element.Element(W.pPr)?.Element(W.sectPr) is { } breakSection)
            {
                order.Add(breakSection);
            }
        }

        var breakParagraphs = new Dictionary<XElement, XElement>();
        // The pairing is by ordinal, so a body with N breaks plus a final sectPr yields N entries,
        // each break mapped to the next section's properties; the final sectPr has no successor
        // and is never a key.
        for (var i = 0; i + 1 < order.Count; i++)
        {
            breakParagraphs[order[i]] = order[i + 1];
        }

        return (paragraphIndex, breakParagraphs);
    }

    /// <summary>
    /// Inverts a group mapping: the source paragraph of every unit on the selected side of every group
    /// maps to that unit and its group (the first occurrence wins).
    /// </summary>
    static Dictionary<XElement, Anchor> MapUnitsToGroups(
        ComparedParagraphSequence sequence,
        Func<ParagraphGroup, IReadOnlyList<ParagraphUnit>> side)
    {
        var map = new Dictionary<XElement, Anchor>();
        foreach (var group in sequence.Groups)
        {
            foreach (var unit in side(group))
            {
                if (unit.SourceParagraph is { } paragraph)
                {
                    // TryAdd keeps the first unit for a paragraph that appears in several units or
                    // groups.
                    map.TryAdd(paragraph, new Anchor(unit, group));
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Empty text counts as blank, since All is true on an empty sequence.
    /// </summary>
    static bool IsBlankAddition(ParagraphUnit unit) =>
        unit.Text.All(char.IsWhiteSpace);

    /// <summary>
    /// A paragraph whose content survives: one with non-blank text, or with a drawing or picture that
    /// holds an image or a textbox with unmatched non-blank text. Blank filler paragraphs do not count.
    /// </summary>
    static bool IsOrdinaryContent(XElement paragraph, IReadOnlyDictionary<XElement, Anchor> unitMap)
    {
        if (paragraph.ParagraphText().Any(t => t.Value.Any(c => !char.IsWhiteSpace(c))))
        {
            return true;
        }

        // Without any drawing or picture, a paragraph whose text is all whitespace is filler.
        if (!paragraph.Descendants(W.drawing).Any() && !paragraph.Descendants(W.pict).Any())
        {
            return false;
        }

        return paragraph.Descendants(A.blip).Any() ||
               paragraph.Descendants(VML.imagedata).Any() ||
               paragraph.Descendants(W.txbxContent).SelectMany(t => t.Descendants(W.p)).Any(p =>
                   !unitMap.ContainsKey(p) &&
                   p.ParagraphText().Any(t => t.Value.Any(c => !char.IsWhiteSpace(c))));
    }

    /// <param name="Unit">The compared side's paragraph unit at this position.</param>
    /// <param name="Group">The compared group the unit belongs to.</param>
    readonly record struct Anchor(ParagraphUnit Unit, ParagraphGroup Group);
}
