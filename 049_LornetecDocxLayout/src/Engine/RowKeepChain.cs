using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Tracks a chain of keep-with-next table rows on a paginating lay. The chain opens at the
/// first row of a keep run and records the fragment progress there, so a keep that cannot be
/// satisfied on the current fragment can retreat to the chain start or defer the table.
/// </summary>
internal sealed class RowKeepChain
{
    internal enum KeepRetreat
    {
        Dissolved,
        EndFragmentAtChainStart,
        DeferTable,
    }

    /// <summary>
    /// An immutable chain OPEN at <paramref name="ChainStartRow"/> with the
    /// checkpoint restoring the chain-start fragment — the only state the retreat
    /// ever reads back.
    /// </summary>
    private readonly record struct OpenChain(
        int ChainStartRow,
        TableFragmentProgress.Checkpoint Fragment);

    private TableModel table;
    private bool consultsRowBreaks;
    private OpenChain? open;

    public RowKeepChain(TableModel table, bool consultsRowBreaks)
    {
        this.table = table;
        this.consultsRowBreaks = consultsRowBreaks;
    }

    /// <summary>
    /// Whether this lay runs a chain at all: only lays that apply keep rules, split rows,
    /// paginate into a finite height and are not laying out cell content do.
    /// </summary>
    internal static RowKeepChain For(
        TableModel table, LayoutOptions options, bool allowRowSplitting,
        double availableHeight, LayoutContext ctx) =>
        new(
            table,
            consultsRowBreaks: options.ApplyKeepRules
                && allowRowSplitting
                && double.IsFinite(availableHeight)
                && ctx.CellContentDepth == 0);

    internal bool ConsultsRowBreaks => consultsRowBreaks;

    /// <summary>Whether a keep-with-next chain is open.</summary>
    internal bool IsOpen => open is not null;

    /// <summary>
    /// Valid only while the chain is open; reading it on a closed chain throws.
    /// </summary>
    internal int ChainStartRow => open!.Value.ChainStartRow;

    /// <summary>Whether the row's first-cell paragraph starts a new page.</summary>
    internal bool ForcesPageStart(int rowIndex) =>
        ControlParagraph(rowIndex)?.PageBreakBefore ?? false;

    internal bool KeepsWithNext(int rowIndex) =>
        ControlParagraph(rowIndex)?.KeepWithNext ?? false;

    /// <summary>
    /// Opens the chain at a keep run's first row — idempotent. The caller hands the
    /// progress at the first row of the run, so the checkpoint restores the
    /// chain-start fragment.
    /// </summary>
    internal void OpenIfClosed(int rowIndex, TableFragmentProgress progress)
    {
        // Only the consulting lay maintains the chain.
        if (!consultsRowBreaks)
        {
            throw new InvalidOperationException(
                "A keep-with-next chain cannot be opened on a lay that does not consult row "
                + "break flags (RowKeepChain.ConsultsRowBreaks is false): the retreat sites "
                + "read KeepsWithNext and FragmentSatisfiesKeep off IsOpen alone. Gate the "
                + "call on ConsultsRowBreaks.");
        }

        // A second call while open keeps the first checkpoint, so the chain start is always the
        // earliest row of the current keep run.
        if (open is null)
        {
            open = new OpenChain(rowIndex, progress.Capture());
        }
    }

    internal void Close() => open = null;

    /// <summary>
    /// The keep retreat from the chain's own checkpoint: dissolves the chain when it started
    /// the fragment on an empty page, otherwise restores the chain-start progress and either
    /// ends the fragment there or defers the table.
    /// </summary>
    internal KeepRetreat Retreat(TableFragmentProgress progress, bool pageHasContent)
    {
        // Callers must open the chain before retreating; a closed chain throws on this access.
        var chain = open!.Value;
        var fragment = chain.Fragment;
        if (fragment.PlacedBody == 0 && !pageHasContent)
        {
            Close();
            return KeepRetreat.Dissolved;
        }

        // Restoring rewinds the progress to the chain start, which discards the rows placed after
        // it in this fragment.
        progress.Restore(fragment);
        fragment = chain.Fragment;
        // Rows placed before the chain start mean the fragment can end there and the chain can
        // move on; none placed means the table itself has to go to the next page.
        return fragment.PlacedBody != 0
            ? KeepRetreat.EndFragmentAtChainStart
            : KeepRetreat.DeferTable;
    }

    /// <summary>A fragment satisfies the keep once any of its cells holds at least two lines.</summary>
    internal static bool FragmentSatisfiesKeep(RowFrame fragment)
    {
        foreach (var cell in fragment.Cells)
        {
            // A single-line cell cannot be split, so two lines in one cell are the least content
            // that leaves something to keep the next row with.
            if (cell.Lines.Count >= 2)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The properties of the row's first cell's first paragraph, which control the row's flags.</summary>
    private ParagraphProperties? ControlParagraph(int rowIndex)
    {
        var cells = table.Rows[rowIndex].Cells;
        // A row with no cells, or one whose first cell does not begin with a paragraph, has no
        // flags, so both flag queries return false.
        return cells is { Count: >= 1 }
            && cells[0] is { Blocks: [ParagraphModel paragraph, ..] }
            ? paragraph.Properties
            : null;
    }
}
