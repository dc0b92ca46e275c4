using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lornetec.CompareTool.Services.VersionOrdering;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// Writes grid arrangements onto a <see cref="ObservableCollection{FilePair}"/> of rows and
/// keeps one level of undo for the last arrangement written.
/// </summary>
public sealed class GridArrangementController
{
    private readonly ObservableCollection<FilePair> _rows;
    private readonly Func<FilePair> _newRow;

    private IReadOnlyList<GridRow>? _snapshot;

    /// <summary>
    /// The placement revision of every side recorded after the last apply. Undo is only
    /// offered while the sides still carry these revisions.
    /// </summary>
    private IReadOnlyList<(SideViewModel Side, long Revision)>? _appliedStamp;

    /// <summary>
    /// Whether the pending undo step was recorded for a sort.
    /// </summary>
    public bool UndoesSort { get; private set; }

    /// <summary>Whether a snapshot is pending and the rows are unchanged since it was recorded.</summary>
    public bool CanUndo => _snapshot != null
        && _appliedStamp != null
        && AppliedStampOf().SequenceEqual(_appliedStamp);

    public GridArrangementController(ObservableCollection<FilePair> rows, Func<FilePair> newRow)
    {
        _rows = rows;
        _newRow = newRow;
    }

    /// <summary>
    /// The arrangement of the current rows, with the file, lock and column constraint of
    /// both sides.
    /// </summary>
    public IReadOnlyList<GridRow> Capture() => _rows.Select(p => new GridRow(
            new GridSlot(p.LeftSide.File, p.LeftSide.IsUserPlaced, p.LeftSide.IsColumnConstrained),
            new GridSlot(p.RightSide.File, p.RightSide.IsUserPlaced, p.RightSide.IsColumnConstrained)
        ))
        .ToList();

    /// <summary>
    /// Writes an arrangement onto the rows, adding rows as needed and clearing rows beyond
    /// the arrangement. Records the snapshot that an undo returns to: the pending one while
    /// it still applies, otherwise <paramref name="undoTo"/>.
    /// </summary>
    public void Apply(IReadOnlyList<GridRow> arrangement, IReadOnlyList<GridRow>? undoTo, bool isSort = false)
    {
        // The current rows are first padded with any files the arrangement holds that they lack,
        // so a write that only adds newly placed files still counts as unchanged and keeps the
        // pending undo.
        var unchanged = SameArrangement(arrangement, AddMissingFiles(Capture(), arrangement));

        // An undo step survives when nothing moved, or when a non-sort rearrangement follows a
        // sort; in that case undo still returns to the state before the sort rather than to
        // undoTo.
        var undoable = CanUndo && (unchanged || (undoTo != null && UndoesSort && !isSort));
        var basis = undoable ? _snapshot : undoTo;
        var sort = isSort && !unchanged;

        // A sort snapshot stays a sort snapshot when carried forward, so files placed since are
        // added back keeping their pairs.
        var treatAsSort = (undoable && UndoesSort) || sort;

        // No undo is recorded when the basis, padded with the new files, already equals the new
        // arrangement, since undoing would change nothing.
        var hasUndo = basis != null && !SameArrangement(arrangement, AddMissingFiles(basis, arrangement, treatAsSort));

        Render(arrangement);

        _snapshot = hasUndo ? basis : null;
        // The stamp is taken after Render so the revisions it records are the ones Render
        // produced; any later placement bumps a revision and disables CanUndo.
        _appliedStamp = AppliedStampOf();
        UndoesSort = hasUndo && treatAsSort;
    }

    /// <summary>
    /// Restores the pending snapshot while it is still current. Returns whether anything
    /// was undone.
    /// </summary>
    public bool Undo()
    {
        if (!CanUndo || _snapshot is not { } snapshot) return false;

        // Read before Forget, which resets UndoesSort.
        var wasSort = UndoesSort;
        Forget();

        // Files placed since the snapshot are kept by adding them to it.
        Render(AddMissingFiles(snapshot, Capture(), keepPairs: wasSort));
        return true;
    }

    /// <summary>
    /// The rows of <paramref name="grid"/> without trailing empty rows, with every file of
    /// <paramref name="source"/> that <paramref name="grid"/> does not hold as often put into
    /// the first empty row or appended. With <paramref name="keepPairs"/> a row whose two
    /// files are both missing is added as a whole.
    /// </summary>
    private static IReadOnlyList<GridRow> AddMissingFiles(
        IReadOnlyList<GridRow> grid,
        IReadOnlyList<GridRow> source,
        bool keepPairs = false)
    {
        // Counts each file by identity so a file held twice in the grid must appear twice in
        // source before neither copy counts as missing.
        var remaining = grid
            .SelectMany(r => new[] { r.Left.File, r.Right.File })
            .OfType<IInputFile>()
            .GroupBy(f => f, InputFileIdentity.Instance)
            .ToDictionary(g => g.Key, g => g.Count(), InputFileIdentity.Instance);
        // Trailing empty rows are dropped so missing files fill inner gaps first and are then
        // appended right after the last used row.
        var result = grid.Take(Trimmed(grid)).ToList();

        foreach (var row in source)
        {
            var leftMissing = IsMissing(row.Left);
            var rightMissing = IsMissing(row.Right);
            // After a sort a pair whose files are both new is kept together instead of being split
            // into two half-filled rows.
            if (keepPairs && leftMissing && rightMissing)
            {
                Place(row);
            }
            else
            {
                // For a column-constrained file the empty slot sits on the left and the file
                // stays on the right.
                if (leftMissing) Place(new GridRow(row.Left, GridSlot.Empty));
                if (rightMissing)
                {
                    Place(row.Right.IsColumnConstrained
                        ? new GridRow(GridSlot.Empty, row.Right)
                        : new GridRow(row.Right, GridSlot.Empty));
                }
            }
        }

        return result;

        bool IsMissing(GridSlot slot)
        {
            if (slot.File is not { } f) return false;
            // A count of zero means every copy in the grid was already matched, so this extra
            // occurrence is missing.
            if (!remaining.TryGetValue(f, out var count) || count == 0) return true;
            remaining[f] = count - 1;
            return false;
        }

        void Place(GridRow added)
        {
            var at = result.FindIndex(r => r.IsEmpty);
            if (at >= 0) result[at] = added;
            else result.Add(added);
        }
    }

    /// <summary>
    /// Drops the stored snapshot. Called when the rows changed outside the controller,
    /// where an undo would reinstate rows that are no longer there.
    /// </summary>
    public void Forget()
    {
        _snapshot = null;
        _appliedStamp = null;
        UndoesSort = false;
    }

    /// <summary>
    /// Only the rows up to the last non-empty one are stamped, so trailing empty rows added or
    /// removed do not invalidate undo.
    /// </summary>
    private IReadOnlyList<(SideViewModel Side, long Revision)> AppliedStampOf() =>
        _rows.Take(Trimmed(Capture()))
            .SelectMany(p => new[] { p.LeftSide, p.RightSide })
            .Select(s => (s, s.PlacementRevision))
            .ToList();

    private static int Trimmed(IReadOnlyList<GridRow> grid)
    {
        var n = grid.Count;
        while (n > 0 && grid[n - 1].IsEmpty) n--;
        return n;
    }

    /// <summary>
    /// Whether both arrangements hold the same slots, ignoring trailing empty rows.
    /// </summary>
    private static bool SameArrangement(IReadOnlyList<GridRow> a, IReadOnlyList<GridRow> b)
    {
        if (Trimmed(a) != Trimmed(b)) return false;
        // Zip stops at the shorter list; with equal trimmed counts, that covers exactly the used
        // rows of both.
        return a.Take(Trimmed(a)).Zip(b, (x, y) =>
            SlotEquals(x.Left, y.Left) && SlotEquals(x.Right, y.Right)).All(s => s);
    }

    /// <summary>
    /// Files are compared by reference here, unlike the identity comparer used when counting
    /// missing files.
    /// </summary>
    private static bool SlotEquals(GridSlot a, GridSlot b) =>
        ReferenceEquals(a.File, b.File) && a.IsLocked == b.IsLocked && a.IsColumnConstrained == b.IsColumnConstrained;

    private void Render(IReadOnlyList<GridRow> arrangement)
    {
        while (_rows.Count < arrangement.Count) _rows.Add(_newRow());

        for (var i = 0; i < arrangement.Count; i++)
        {
            ApplySide(_rows[i].LeftSide, arrangement[i].Left);
            ApplySide(_rows[i].RightSide, arrangement[i].Right);
        }

        // Rows beyond the arrangement are emptied, not removed, so the row count never shrinks.
        for (var i = arrangement.Count; i < _rows.Count; i++)
        {
            ApplySide(_rows[i].LeftSide, GridSlot.Empty);
            ApplySide(_rows[i].RightSide, GridSlot.Empty);
        }
    }

    private static void ApplySide(SideViewModel side, GridSlot slot)
    {
        side.File = slot.File;
        side.IsUserPlaced = slot.IsLocked;
        side.IsColumnConstrained = slot.IsColumnConstrained;
    }
}
