using Lornetec.Docx.Layout.Model;
namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The shared frame-tier resolver walk: a paragraph needing resolution is re-flowed with its
/// substituted inlines over a scratch context, and the rebuilt frame replaces the stamped one only
/// when every line keeps its abscissa, a line changes width only where it carries substituted text,
/// and the paragraph keeps its height. Anything else keeps its stamped copy, and a declined
/// substitution fires <see cref="OnSubstitutionDeclined"/>. Tables and footnote areas are walked
/// recursively.
/// </summary>
internal abstract class FrameReflowResolver(IBlockFlow flow, LayoutOptions options, LayoutContext ctx)
{
    private readonly LayoutContext _ctx = ctx;
    private int _depth;

    protected LayoutContext Context => _ctx;

    /// <summary>The per-block dispatch the fragment loops run once per fragment.</summary>
    public IReadOnlyList<BlockFrame> Resolve(IReadOnlyList<BlockFrame> blocks) =>
        FrameRewrite.List(blocks, Resolve);

    /// <summary>Whether this paragraph needs resolution at all.</summary>
    protected abstract bool NeedsResolution(ParagraphModel paragraph);

    /// <summary>
    /// The inlines with their substitutions applied, recording each substituted text; the input list
    /// itself when nothing changed.
    /// </summary>
    protected abstract IReadOnlyList<Inline> Substitute(
        IReadOnlyList<Inline> inlines, HashSet<string> substitutedTexts);

    /// <summary>Fires when a substitution is declined and the stamped frame is kept.</summary>
    protected virtual void OnSubstitutionDeclined(ParagraphFrame frame)
    {
    }

    private BlockFrame Resolve(BlockFrame block) => block switch
    {
        ParagraphFrame frame => ResolveParagraph(frame),
        TableFrame table => ResolveTable(table),
        FootnoteAreaFrame footnotes => ResolveNotes(footnotes),
        _ => block,
    };

    private ParagraphFrame ResolveParagraph(ParagraphFrame frame)
    {
        if (!NeedsResolution(frame.Paragraph))
            return frame;
        // Only a paragraph lying wholly in one fragment and carrying its flow band can be
        // re-flowed in place; a split paragraph is declined whole.
        if (frame.FlowBand is not { } band || !frame.IsFirstFragment || !frame.IsFinalFragment)
        {
            OnSubstitutionDeclined(frame);
            return frame;
        }

        HashSet<string> substitutedTexts = new(StringComparer.Ordinal);
        IReadOnlyList<Inline> resolved = Substitute(frame.Paragraph.Inlines, substitutedTexts);
        // No substitution changed anything, so the stamped frame stays and nothing is declined.
        if (ReferenceEquals(resolved, frame.Paragraph.Inlines))
            return frame;

        ParagraphModel resolvedParagraph = frame.Paragraph with { Inlines = resolved };
        // The scratch context lets the trial re-flow run without touching the live layout state;
        // the grid is copied so line pitch matches the original pass.
        LayoutContext scratch = _ctx.CreateScratch();
        scratch.ActiveGrid = _ctx.ActiveGrid;
        // The paragraph is re-flowed in the same band with its stamped Y as the content height,
        // inside one cell scope per table depth.
        IReadOnlyList<BlockFrame> built = FlowResumed(_depth,
            [resolvedParagraph], band, frame.Bounds.Y, scratch);
        // A rebuild that yields something other than one paragraph, or a different line count,
        // would shift its neighbours, so it is declined.
        if (built is not [ParagraphFrame { ParagraphLines: var lines } rebuilt] ||
            lines.Count != frame.ParagraphLines.Count)
        {
            OnSubstitutionDeclined(frame);
            return frame;
        }
        for (int i = 0; i < frame.ParagraphLines.Count; i++)
        {
            LayoutRect stamped = frame.ParagraphLines[i].Bounds;
            LayoutRect measured = lines[i].Bounds;
            // Lines keep their abscissas; a width change is accepted only on a line that carries
            // substituted text.
            if (Math.Abs(stamped.X - measured.X) > 1e-6 ||
                (Math.Abs(stamped.Width - measured.Width) > 1e-6 && !TouchesSubstitution(lines[i], substitutedTexts)))
            {
                OnSubstitutionDeclined(frame);
                return frame;
            }
        }
        // The paragraph must keep its height so the surrounding fragment stays as laid out.
        if (Math.Abs(frame.Bounds.Height - rebuilt.Bounds.Height) > 1e-6)
        {
            OnSubstitutionDeclined(frame);
            return frame;
        }
        // Example: stamped Y 120 and rebuilt Y 100 give deltaY 20, which moves every line down by
        // 20.
        double deltaY = frame.Bounds.Y - rebuilt.Bounds.Y;
        // The rebuilt paragraph is moved onto the stamped frame's position.
        return ((ParagraphFrame)PageVerticalAligner.TranslateY([rebuilt], deltaY)[0])
            with
        {
            // This flag depends on the paragraph's place in the story, which a lone re-flow cannot
            // know, so it is carried over from the stamped frame.
            IsFinalBlockInStory = frame.IsFinalBlockInStory,
        };
    }

    // Cell content is resolved one nesting level deeper, so its re-flow runs inside as many
    // cell-content scopes as the table depth.
    private TableFrame ResolveTable(TableFrame table)
    {
        IReadOnlyList<RowFrame> rows = FrameRewrite.List(table.Rows, row =>
        {
            IReadOnlyList<CellFrame> cells = FrameRewrite.List(row.Cells, cell =>
            {
                // The depth goes up only while cell blocks are resolved; finally restores it even
                // when a resolver throws.
                _depth++;
                try
                {
                    IReadOnlyList<BlockFrame> blocks = Resolve(cell.Blocks);
                    return ReferenceEquals(blocks, cell.Blocks) ? cell : cell with { Blocks = blocks };
                }
                finally
                {
                    _depth--;
                }
            });
            return ReferenceEquals(cells, row.Cells) ? row : row with { Cells = cells };
        });
        return ReferenceEquals(rows, table.Rows) ? table : table with { Rows = rows };
    }

    private FootnoteAreaFrame ResolveNotes(FootnoteAreaFrame footnotes)
    {
        IReadOnlyList<FootnoteEntryFrame> notes = FrameRewrite.List(footnotes.Notes, entry =>
        {
            IReadOnlyList<BlockFrame> blocks = Resolve(entry.Blocks);
            return ReferenceEquals(blocks, entry.Blocks) ? entry : entry with { Blocks = blocks };
        });
        return ReferenceEquals(notes, footnotes.Notes) ? footnotes : footnotes with { Notes = notes };
    }

    // Flows the blocks inside one cell-content scope per nesting level.
    private IReadOnlyList<BlockFrame> FlowResumed(int depth, IReadOnlyList<DocumentBlock> blocks,
        (double Top, double Height) band, double contentHeight, LayoutContext ctx)
    {
        // At depth zero the paragraph flows directly; each deeper level adds one cell-content
        // scope around the call.
        if (depth <= 0)
            return flow.Flow(blocks, band.Top, band.Height, contentHeight,
                Context.Document.DefaultTabStop, options, ctx).Frames;
        using LayoutContext.CellContentScope content = ctx.PushCellContent();
        return FlowResumed(depth - 1, blocks, band, contentHeight, ctx);
    }

    private static bool TouchesSubstitution(LineFrame line, HashSet<string> substitutedTexts)
    {
        foreach (RunFrame run in line.Runs)
        {
            // The match is on whole run text, so a substituted text split across runs or merged
            // with other text is not recognised.
            if (substitutedTexts.Contains(run.Text))
                return true;
        }
        return false;
    }
}
