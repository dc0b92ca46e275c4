namespace Lornetec.Docx.Compare.LayoutAgnostic;

using System;
using System.Threading;

// Structural-decision observation. Off by default: the ambient observer is null.
// Nothing in this file affects a compare's output.

/// <summary>Observes structural alignment decisions without changing them.</summary>
internal interface ILaAlignmentObserver
{
    /// <summary>A compare was aligned.</summary>
    void CompareAligned()
    {
    }

    /// <summary>Fused rows were coalesced, absorbing
    /// <paramref name="absorbedCells"/> cells.</summary>
    void FusedRowsCoalesced(string tableKey, int absorbedCells)
    {
    }

    /// <summary>A row pairing over positions <paramref name="chunkStart"/>..<paramref name="chunkEnd"/>
    /// of row <paramref name="row"/> was planned, and accepted or rejected.</summary>
    void RowPairingPlanned(int row, int chunkStart, int chunkEnd, bool accepted)
    {
    }

    /// <summary>A crossing match was recovered for row <paramref name="rowIndex"/>.</summary>
    void CrossingMatchRecovered(string tableKey, int rowIndex)
    {
    }

    /// <summary>A left or right (<paramref name="rightFragment"/>) fragment was absorbed.</summary>
    void FragmentAbsorbed(string tableKey, bool rightFragment)
    {
    }

    /// <summary>A content row was coalesced, with <paramref name="scavengedCells"/>
    /// scavenged cells.</summary>
    void ContentRowCoalesced(string tableKey, int rowIndex, int scavengedCells)
    {
    }

    /// <summary>A segment was replaced by its columnar form.</summary>
    void ColumnarSegmentReplaced(int groupCount)
    {
    }

    /// <summary>A partial-slice row was projected, rebuilt or cloned.</summary>
    void PartialSliceRowProjected(string tableKey, bool rebuilt)
    {
    }

    /// <summary>A content row was flattened to body content.</summary>
    void ContentRowFlattenedToBody(string tableKey, int rowIndex)
    {
    }

    /// <summary>A structure row's edge was invalidated against a content row.</summary>
    void RowEdgeInvalidated(string structureTableKey, int structureRowIndex, int contentRowIndex)
    {
    }

    /// <summary>Row residue of <paramref name="cells"/> cells was gathered into its table.</summary>
    void RowResidueGathered(string tableKey, int rowIndex, int cells)
    {
    }

    /// <summary>Fragments of one row were reunited.</summary>
    void RowFragmentsReunited(string tableKey, int rowIndex, int cells)
    {
    }
}

/// <summary>Ambient observer plumbing; one observer per measured compare.</summary>
internal static class LaAlignmentDiagnostics
{
    /// <summary>
    /// AsyncLocal keeps the observer per asynchronous flow, so parallel compares each see only the
    /// observer installed on their own path, and tasks started inside a scope inherit it.
    /// </summary>
    private static readonly AsyncLocal<ILaAlignmentObserver?> sObserver = new();

    /// <summary>
    /// Null whenever no scope is active; callers must tolerate a null observer, which is the
    /// default state.
    /// </summary>
    public static ILaAlignmentObserver? Observer => sObserver.Value;

    /// <summary>Installs <paramref name="observer"/> until the returned scope ends.</summary>
    public static IDisposable Begin(ILaAlignmentObserver observer)
    {
        // The previous observer is captured so nested scopes restore the outer one rather than
        // clearing it.
        var previous = sObserver.Value;
        sObserver.Value = observer;
        return new Scope(previous);
    }

    /// <summary>
    /// Disposing restores the observer seen at Begin, so scopes must end in reverse order of their
    /// beginning; disposing out of order reinstalls a stale observer.
    /// </summary>
    private sealed class Scope : IDisposable
    {
        private readonly ILaAlignmentObserver? mPrevious;

        public Scope(ILaAlignmentObserver? previous) => mPrevious = previous;

        /// <summary>
        /// Disposing twice only writes the same previous value again, so a double dispose is
        /// harmless.
        /// </summary>
        public void Dispose() => sObserver.Value = mPrevious;
    }
}

/// <summary>Observer that counts events, safe for parallel use.</summary>
internal sealed class CountingLaAlignmentObserver : ILaAlignmentObserver
{
    /// <summary>
    /// Every counter is written only through Interlocked, so concurrent compares sharing one
    /// observer never lose increments.
    /// </summary>
    private int mComparesAligned;
    private int mFusedRowBatches;
    private int mFusedCellsAbsorbed;
    private int mRowPairingsAccepted;
    private int mRowPairingsRejected;
    private int mCrossingMatchesRecovered;
    private int mRightFragmentsAbsorbed;
    private int mLeftFragmentsAbsorbed;
    private int mContentRowsCoalesced;
    private int mCellsScavenged;
    private int mColumnarReplacements;
    private int mPartialSliceRowsCloned;
    private int mPartialSliceRowsRebuilt;
    private int mContentRowsFlattened;
    private int mRowEdgesInvalidated;
    private int mRowResidueGatherings;
    private int mRowResidueCells;
    private int mRowsReunited;

    /// <summary>
    /// Reads are plain field reads; a value read while compares still run may already be stale.
    /// </summary>
    public int ComparesAligned => mComparesAligned;

    public int FusedRowBatches => mFusedRowBatches;

    public int FusedCellsAbsorbed => mFusedCellsAbsorbed;

    public int RowPairingsAccepted => mRowPairingsAccepted;

    public int RowPairingsRejected => mRowPairingsRejected;

    public int CrossingMatchesRecovered => mCrossingMatchesRecovered;

    public int RightFragmentsAbsorbed => mRightFragmentsAbsorbed;

    public int LeftFragmentsAbsorbed => mLeftFragmentsAbsorbed;

    public int ContentRowsCoalesced => mContentRowsCoalesced;

    public int CellsScavenged => mCellsScavenged;

    public int ColumnarReplacements => mColumnarReplacements;

    public int PartialSliceRowsCloned => mPartialSliceRowsCloned;

    public int PartialSliceRowsRebuilt => mPartialSliceRowsRebuilt;

    public int ContentRowsFlattened => mContentRowsFlattened;

    public int RowEdgesInvalidated => mRowEdgesInvalidated;

    public int RowResidueGatherings => mRowResidueGatherings;

    public int RowResidueCells => mRowResidueCells;

    public int RowsReunited => mRowsReunited;

    /// <summary>
    /// Counted but not shown by Describe, which reports only alignment decisions.
    /// </summary>
    public void CompareAligned() =>
            Interlocked.Increment(ref mComparesAligned);

    public void FusedRowsCoalesced(string tableKey, int absorbedCells)
    {
        Interlocked.Increment(ref mFusedRowBatches);
        // Adds the cell count as given; a negative count would lower the total, and very large
        // totals wrap on int overflow.
        Interlocked.Add(ref mFusedCellsAbsorbed, absorbedCells);
    }

    public void RowPairingPlanned(int row, int chunkStart, int chunkEnd, bool accepted)
    {
        // Every planned pairing lands in exactly one of the two counters, so their sum is the
        // number planned.
        if (accepted)
            Interlocked.Increment(ref mRowPairingsAccepted);
        else
            Interlocked.Increment(ref mRowPairingsRejected);
    }

    public void CrossingMatchRecovered(string tableKey, int rowIndex) =>
            Interlocked.Increment(ref mCrossingMatchesRecovered);

    public void FragmentAbsorbed(string tableKey, bool rightFragment)
    {
        if (rightFragment)
            Interlocked.Increment(ref mRightFragmentsAbsorbed);
        else
            Interlocked.Increment(ref mLeftFragmentsAbsorbed);
    }

    public void ContentRowCoalesced(string tableKey, int rowIndex, int scavengedCells)
    {
        Interlocked.Increment(ref mContentRowsCoalesced);
        // Scavenged cells accumulate separately from the row count, so one coalesced row can add
        // many cells.
        Interlocked.Add(ref mCellsScavenged, scavengedCells);
    }

    /// <summary>
    /// The group count is ignored; only the number of replacements is kept.
    /// </summary>
    public void ColumnarSegmentReplaced(int groupCount) =>
            Interlocked.Increment(ref mColumnarReplacements);

    public void PartialSliceRowProjected(string tableKey, bool rebuilt)
    {
        if (rebuilt)
            Interlocked.Increment(ref mPartialSliceRowsRebuilt);
        else
            Interlocked.Increment(ref mPartialSliceRowsCloned);
    }

    public void ContentRowFlattenedToBody(string tableKey, int rowIndex) =>
            Interlocked.Increment(ref mContentRowsFlattened);

    public void RowEdgeInvalidated(string structureTableKey, int structureRowIndex, int contentRowIndex) =>
            Interlocked.Increment(ref mRowEdgesInvalidated);

    public void RowResidueGathered(string tableKey, int rowIndex, int cells)
    {
        Interlocked.Increment(ref mRowResidueGatherings);
        Interlocked.Add(ref mRowResidueCells, cells);
    }

    /// <summary>
    /// The cell count is ignored here, unlike RowResidueGathered, which totals its cells.
    /// </summary>
    public void RowFragmentsReunited(string tableKey, int rowIndex, int cells) =>
            Interlocked.Increment(ref mRowsReunited);

    /// <summary>One line naming the nonzero counters, or "clean".</summary>
    public string Describe()
    {
        // Counters are read without Interlocked, so a description taken during a compare may mix
        // values from different moments.
        var parts = new System.Collections.Generic.List<string>();
        void Add(string name, int value, string? suffix = null)
        {
            // Zero counters are omitted, so a suffix appears only with its nonzero head:
            // fusedRows=2(5c) appears, while absorbed cells with no batches do not.
            if (value > 0)
                parts.Add($"{name}={value}{suffix}");
        }
        Add("fusedRows", mFusedRowBatches, $"({mFusedCellsAbsorbed}c)");
        Add("pairingsAccepted", mRowPairingsAccepted);
        Add("pairingsRejected", mRowPairingsRejected);
        Add("recovered", mCrossingMatchesRecovered);
        Add("rightFragments", mRightFragmentsAbsorbed);
        Add("leftFragments", mLeftFragmentsAbsorbed);
        Add("coalescedRows", mContentRowsCoalesced, $"({mCellsScavenged} scavenged)");
        Add("columnar", mColumnarReplacements);
        Add("clonedRows", mPartialSliceRowsCloned);
        Add("rebuiltRows", mPartialSliceRowsRebuilt);
        Add("flattenedRows", mContentRowsFlattened);
        Add("rowEdgesInvalidated", mRowEdgesInvalidated);
        Add("rowResidueGathered", mRowResidueGatherings, $"({mRowResidueCells}c)");
        Add("rowsReunited", mRowsReunited);
        // "clean" means every reported counter is zero, ComparesAligned aside.
        return parts.Count == 0 ? "clean" : string.Join(" ", parts);
    }
}
