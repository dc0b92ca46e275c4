using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A bookmark's decorated target page: the printed number plus the section's number format
/// captured at placement (so a roman-numeral page front matter renders its <c>PAGEREF</c> refs in
/// roman too). Internal to the layout assembly.
/// </summary>
/// <param name="Number">The page (<c>w:pgNumType/w:start</c> numbering) the bookmark landed on.</param>
/// <param name="Format">The section's <c>w:pgNumType/@w:fmt</c> at that page, or <c>null</c> (default: decimal).</param>
internal readonly record struct BookmarkPage(int Number, NumberFormat? Format);

/// <summary>
/// Second half of the layout engine's two-pass page cross-references: given each bookmark's
/// printed page, substitutes the deferred <see cref="PageRefDeferral"/>s with the decorated
/// numbers, reflowing the affected paragraphs.
/// </summary>
internal sealed class PageRefResolver(
    IReadOnlyDictionary<string, BookmarkPage> bookmarkPages, IBlockFlow flow,
    LayoutOptions options, LayoutContext ctx)
  : FrameReflowResolver(flow, options, ctx)
{
    // Only paragraphs with a run carrying a deferred page reference need resolution.
    protected override bool NeedsResolution(ParagraphModel paragraph)
    {
        // The first TextRun with a non-null PageRef is enough to send the paragraph for
        // resolution.
        foreach (Inline inline in paragraph.Inlines)
        {
            if (inline is TextRun { PageRef: not null })
            {
                return true;
            }
        }
        return false;
    }

    protected override IReadOnlyList<Inline> Substitute(IReadOnlyList<Inline> inlines, HashSet<string> substitutedTexts)
    {
        List<Inline>? result = null;
        for (int i = 0; i < inlines.Count; i++)
        {
            if (inlines[i] is TextRun run && run.PageRef is { } deferral)
            {
                // The list is allocated lazily and back-filled with the earlier inlines. When
                // there are no deferrals, the original list is returned unchanged.
                result ??= [.. inlines.Take(i)];
                // The deferral carries the instruction and switches verbatim.
                TextRun resolved = Rebuild(run, deferral);
                // Every resolved text is recorded, including cached text kept for a missing
                // bookmark.
                substitutedTexts.Add(resolved.Text);
                result.Add(resolved);
                continue;
            }
            result?.Add(inlines[i]);
        }

        return result ?? inlines;
    }

    private TextRun Rebuild(TextRun run, PageRefDeferral deferral)
    {
        if (!bookmarkPages.TryGetValue(deferral.BookmarkName, out BookmarkPage page))
        {
            // Clearing PageRef even on a miss keeps the run from being picked up as needing
            // resolution again.
            return run with { PageRef = null }; // no such bookmark → cached result stands
        }

        // The field's own instruction switches format the number. The captured section Format
        // applies as the fallback, and a null Format means decimal.
        string text = FieldSubstitution.FormatFieldNumber(deferral.Instruction, page.Number, page.Format);
        return run with { Text = text, PageRef = null };
    }
}
