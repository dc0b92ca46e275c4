using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Merges a w:runInWithNext paragraph chain (ECMA-376 17.3.2.24; CT_P 17.3.1.33) into the chain's FIRST
/// paragraph: the following links' inlines are appended (a leading numbering label and its tabs
/// stripped), and the chain's last paragraph supplies the mark properties — spacing after,
/// keepWithNext, contextual spacing and the mark's run formatting.
/// </summary>
internal static class RunInParagraphMerger
{
    /// <summary>
    /// Returns <paramref name="blocks"/> with each run-in chain collapsed into one paragraph, then
    /// contextual spacing collapsed and paragraph borders resolved.
    /// </summary>
    public static IReadOnlyList<DocumentBlock> Merge(
        IReadOnlyList<DocumentBlock> blocks,
        NumberingDefinitions? numbering = null,
        bool htmlParagraphAutoSpacing = true)
    {
        return ParagraphBorderResolver.Resolve(
            ContextualSpacingCollapser.Collapse(Chain(blocks), numbering, htmlParagraphAutoSpacing));
    }

    private static IReadOnlyList<DocumentBlock> Chain(IReadOnlyList<DocumentBlock> blocks)
    {
        bool hasChain = false;
        // A quick scan returns the input list unchanged when there is no chain to merge, so no
        // copy is made.
        for (int i = 0; i + 1 < blocks.Count; i++)
        {
            // A run-in flag on the last block, or before a non-paragraph block, does not form a
            // chain and the paragraph stays as it is.
            if (blocks[i] is ParagraphModel { Properties.RunInWithNext: true }
                && blocks[i + 1] is ParagraphModel)
            {
                hasChain = true;
                break;
            }
        }

        if (!hasChain)
        {
            return blocks;
        }

        var result = new List<DocumentBlock>(blocks.Count);
        int index = 0;
        while (index < blocks.Count)
        {
            if (blocks[index] is ParagraphModel p
                && p.Properties is { RunInWithNext: true }
                && index + 1 < blocks.Count
                && blocks[index + 1] is ParagraphModel)
            {
                var inlines = new List<Inline>(p.Inlines);
                List<string>? bookmarkStarts = null;
                bool carriesSectionBreak = p.CarriesSectionBreak;
                int next = index + 1;
                ParagraphModel last;
                do
                {
                    last = (ParagraphModel)blocks[next];
                    // The head's own inlines keep their numbering label; only the appended links
                    // lose it, so the merged paragraph shows one label.
                    inlines.AddRange(StripLeadingTabs(last.Inlines));
                    if (last.BookmarkStarts.Count > 0)
                    {
                        // Materialize on the first link holding starts; the head's starts come first.
                        bookmarkStarts ??= [.. p.BookmarkStarts];
                        bookmarkStarts.AddRange(last.BookmarkStarts);
                    }

                    // A link's section break travels with the merged paragraph.
                    carriesSectionBreak |= last.CarriesSectionBreak;
                    next++;
                }
                while (last.Properties.RunInWithNext && next < blocks.Count && blocks[next] is ParagraphModel);

                // Spacing before and the other paragraph properties stay with the head; only the
                // properties that belong at the end of the paragraph come from the last link.
                var properties = p.Properties with
                {
                    RunInWithNext = false,
                    SpacingAfter = last.Properties.SpacingAfter,
                    AfterAutospacing = last.Properties.AfterAutospacing,
                    ContextualSpacing = last.Properties.ContextualSpacing,
                    KeepWithNext = last.Properties.KeepWithNext,
                };

                result.Add(p with
                {
                    Properties = properties,
                    Inlines = inlines,
                    MarkRunProperties = last.MarkRunProperties,
                    MarkDirectBold = last.MarkDirectBold,
                    MarkInsideFieldCode = last.MarkInsideFieldCode,
                    BookmarkStarts = bookmarkStarts ?? p.BookmarkStarts,
                    CarriesSectionBreak = carriesSectionBreak,
                    IsSectionMark = false,
                });
                // Every block the chain used is consumed, so no link is emitted again on its own.
                index = next;
            }
            else
            {
                result.Add(blocks[index]);
                index++;
            }
        }

        return result;
    }

    private static IReadOnlyList<Inline> StripLeadingTabs(IReadOnlyList<Inline> inlines)
    {
        if (inlines is not { Count: >= 1 }
            || inlines[0] is not (TextRun { IsNumberingLabel: true } or ImageRunModel { IsNumberingLabel: true }))
        {
            return inlines;
        }

        var label = inlines[0].SourcePath;
        int start = 0;
        // Label runs and runs sharing the label's source path are dropped up to the first
        // unrelated run; for example, label, tab and text become just text.
        while (start < inlines.Count && IsChainTab(inlines[start], label))
        {
            start++;
        }

        var stripped = new List<Inline>();
        stripped.AddRange(inlines.Skip(start));
        return stripped;
    }

    private static bool IsChainTab(Inline inline, string label)
    {
        if (inline is TextRun { IsNumberingLabel: true } or ImageRunModel { IsNumberingLabel: true })
        {
            return true;
        }

        // Runs sharing the label's source path (such as its separator tab) go with the label.
        return label.Length > 0 && inline.SourcePath == label;
    }
}
