using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using log4net;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Ordering with a safe fallback.
/// </summary>
public static class VersionOrderingExtensions
{
    /// <summary>Bounds the document-property parse before version ordering falls back to filename.</summary>
    public static readonly TimeSpan PreparedPlanWait = TimeSpan.FromSeconds(2);

    /// <summary>Plans the grid, degrading to safe arrival ordering if the chain throws.</summary>
    public static MatchPlan PlanSafely(this IVersionOrdering ordering, IReadOnlyList<GridRow> grid,
        IReadOnlyList<IInputFile> incoming, MatchLicence licence, ILog log, string context,
        GridColumn? incomingColumn = null)
    {
        try
        {
            return ordering.Plan(grid, incoming, licence, incomingColumn);
        }
        catch (Exception ex)
        {
            log.Error($"Version ordering failed ({context}); appending in arrival order", ex);
            var list = grid.ToList();
            foreach (var file in incoming)
            {
                // Arrival order fills the first empty row before any new row is added. Files keep
                // the order they came in, and each file takes a different row.
                var freeSlot = list.FindIndex(r => r.IsEmpty);
                if (freeSlot >= 0)
                {
                    // Only Right puts the file in the right slot. A null column or Left puts it in
                    // the left slot, and the third slot flag is set only when a column was given.
                    list[freeSlot] = incomingColumn == GridColumn.Right
                        ? list[freeSlot] with { Right = new GridSlot(file, false, true) }
                        : list[freeSlot] with { Left = new GridSlot(file, false, incomingColumn.HasValue) };
                }
                else
                {
                    list.Add(incomingColumn == GridColumn.Right
                        ? new GridRow(GridSlot.Empty, new GridSlot(file, false, true))
                        : new GridRow(new GridSlot(file, false, incomingColumn.HasValue), GridSlot.Empty));
                }
            }
            // The incoming count is reported as the appended number, and confidence is Declined so
            // callers can tell this plan came from the fallback.
            return new MatchPlan(list, 0, incoming.Count, 0, OrderConfidence.Declined,
                $"Version ordering failed ({context}); appended in arrival order");
        }
    }

    /// <summary>
    /// Plans against properties parsed off-thread: awaits <see cref="IVersionOrdering.PrepareAsync"/> on
    /// *incoming* properties, repeating for files that appear while preparing (bounded by
    /// <see cref="PreparedPlanWait"/>; a slow or faulted parse falls back to filename version-ordering),
    /// then PlanSafely's the fresh grid and applies the plan.
    /// </summary>
    public static async Task<MatchPlan> PlanPreparedAsync(this IVersionOrdering ordering,
        Func<IReadOnlyList<GridRow>> capture, Action<IReadOnlyList<GridRow>, MatchPlan> apply, MatchLicence licence,
        ILog log, string context)
    {
        var started = Stopwatch.GetTimestamp();
        try
        {
            var refIdentity = new HashSet<IInputFile>(InputFileIdentity.Instance);
            while (true)
            {
                var incoming = new List<IInputFile>();
                // Each pass re-reads the grid and keeps only files not seen on an earlier pass, so
                // files added while a prepare call was running are prepared on the next pass and
                // none is prepared twice.
                foreach (var f in capture().SelectMany(r => new[] { r.Left.File, r.Right.File }).OfType<IInputFile>())
                {
                    if (refIdentity.Add(f))
                    {
                        incoming.Add(f);
                    }
                }
                var remaining = PreparedPlanWait - Stopwatch.GetElapsedTime(started);
                // The loop ends when a pass finds nothing new or the shared two-second budget is
                // used up. With 0.5 s elapsed, the next prepare call gets 1.5 s.
                if (incoming.Count == 0 || remaining <= TimeSpan.Zero)
                {
                    break;
                }
                // Each call gets only what is left of the budget. A timeout or fault lands in the
                // catch, and planning then goes ahead without document properties.
                await ordering.PrepareAsync(incoming, remaining);
            }
        }
        catch (Exception ex)
        {
            log.Warn($"Document properties unavailable ({context}); ordering by filename", ex);
        }
        // The grid is captured again after preparing, so the plan covers rows that changed while
        // properties were being parsed.
        var grid = capture();
        // No incoming files are passed, because every new file is already in the captured grid.
        // Planning orders what is there.
        var plan = ordering.PlanSafely(grid, Array.Empty<IInputFile>(), licence, log, context);
        apply(grid, plan);
        return plan;
    }

    /// <summary>
    /// Flat-list ordering with degradation, for callers that must always produce a usable list. NOTE the
    /// asymmetry with <see cref="PlanSafely"/>: a faulted *grid plan* is unusable, so it appends arrival order;
    /// a faulted *flat* ordering gives BACK ITS INPUT VERBATIM, because input is a legitimate usable list.
    /// </summary>
    public static FlatOrdering OrderFlatSafely(this IVersionOrdering ordering, IReadOnlyList<IInputFile> files,
        ILog log, string context, string? errorReasonFormat = null)
    {
        try
        {
            return ordering.OrderFlat(files);
        }
        catch (Exception ex)
        {
            log.Error($"Version ordering failed ({context}); using arrival order", ex);
            return new FlatOrdering(files, OrderConfidence.Declined, false,
                errorReasonFormat is null
                    ? $"Version ordering failed ({context}); using arrival order"
                    : string.Format(System.Globalization.CultureInfo.CurrentCulture, errorReasonFormat, ex.Message),
                null);
        }
    }

    /// <summary>
    /// Orders <paramref name="files"/> per <see cref="OrderFlatSafely"/>, returning the SAME list when ordering
    /// changes nothing, and a reordered copy otherwise. <see cref="OrderFlatSafely"/> never throws, so no outer
    /// try is needed.
    /// </summary>
    public static IList<IInputFile> OrderFlatOrArrival(this IVersionOrdering ordering, IList<IInputFile> files,
        ILog log, string context)
    {
        // Zero or one file cannot be reordered, so the caller's own list comes back unchanged.
        if (files.Count <= 1)
        {
            return files;
        }
        // A copy is passed, so the ordering never sees later changes to the caller's list.
        var flat = ordering.OrderFlatSafely(files.ToArray(), log, context);
        if (!flat.WasReordered)
        {
            // Returning the same instance lets callers use a reference check to see that nothing
            // moved.
            return files;
        }
        log.Info($"Version ordering applied ({context}): {flat.Reason}");
        var ordered = new List<IInputFile>(flat.Ordered.Count);
        foreach (var f in flat.Ordered)
        {
            ordered.Add(f);
        }
        return ordered;
    }
}

/// <summary>
/// Identity (<see cref="object.ReferenceEquals"/>) comparer for <see cref="IInputFile"/> membership and
/// deduplication.
/// </summary>
internal sealed class InputFileIdentity : IEqualityComparer<IInputFile>
{
    public static readonly InputFileIdentity Instance = new();

    /// <summary>
    /// Equality by reference means two distinct file objects with equal contents are both treated
    /// as new.
    /// </summary>
    public bool Equals(IInputFile? x, IInputFile? y) => ReferenceEquals(x, y);

    public int GetHashCode(IInputFile obj) => RuntimeHelpers.GetHashCode(obj);
}
