/*
 * Fills in missing deletion and insertion marks on a list of changes, then warns about any that
 * are still missing. A mark is placed beside a neighbouring change that is not ignored and has
 * rectangles in the relevant region: the right region for deletions and the left region for
 * insertions. The point is the bottom-right corner of the previous neighbour's last rectangle or
 * the bottom-left corner of the next neighbour's first rectangle. The static Add methods change
 * the changes in place, so CheckDelInsMarks only reports something useful when it is called after
 * them.
 */
using Lornetec.Monitoring;
using log4net;
using Lornetec.PDF.Compare.Changes;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare.Highlights;

public class DelInsMarkResolver
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(DelInsMarkResolver));
    private readonly TrackMessageUtils trackMessageUtils;

    private delegate DelInsMark ToDelInsMark(Change change);
    private delegate DelInsMark ToDelInsMarkWithDefault(int pageIndex, float[] point);
    private delegate RegionInformation GetRegion(Change change);
    
    /// <summary>
    /// Fallback anchor on page 0, used when no change in the list has rectangles in the relevant
    /// region and the previous change has no mark.
    /// </summary>
    private static readonly float[] defaultPoint = { 72, 82 };

    public DelInsMarkResolver(TrackMessageUtils trackMessageUtils)
    {
        this.trackMessageUtils = trackMessageUtils;
    }
    
    /// <summary>
    /// Changes are handled in list order and updated in place, so a mark just set on one change can
    /// be reused by the next change through its previous-neighbour lookup in GenericBuild.
    /// </summary>
    public static void AddDeletionMarks(IReadOnlyList<Change> changes)
    {
        foreach (var (change, i) in changes.SelectWithIndex())
        {
            if (change.DeletionMark != null)
                continue;

            if (!change.IsDelete && !change.IsReplace)
                continue;
            
            var deletionMark = BuildDeletionMark(changes, i);
            change.UpdateDeletionMark(deletionMark);
        }
    }

    public static void AddInsertionMarks(IReadOnlyList<Change> changes)
    {
        foreach (var (change, i) in changes.SelectWithIndex())
        {
            if (change.InsertionMark != null)
                continue;

            if (!change.IsInsert && !change.IsReplace)
                continue;

            var insertionMark = BuildInsertionMark(changes, i);
            change.UpdateInsertionMark(insertionMark);
        }
    }

    /// <summary>
    /// For a replacement that lacks both marks, the insertion key overwrites the deletion key, so
    /// each change logs and tracks at most one warning.
    /// </summary>
    public void CheckDelInsMarks(IReadOnlyList<Change> changes)
    {
        foreach (var change in changes)
        {
            string? messageKey = null;

            if (change.IsDelete || change.IsReplace)
            {
                if (change.DeletionMark == null)
                    messageKey = "ComparisonWarnDeletionMark";
            }

            if (change.IsInsert || change.IsReplace)
            {
                if (change.InsertionMark == null)
                    messageKey = "ComparisonWarnInsertionMark";
            }

            if (messageKey != null)
            {
                logger.Warn(messageKey);
                trackMessageUtils.WriteWarn(messageKey, null, true);
            }
        }
    }

    private static DeletionMark? BuildDeletionMark(IReadOnlyList<Change> c, int i) =>
        (DeletionMark?)GenericBuild(c, i, IsDeletionChange, c => c?.RightRegion, DeletionMark.From);

    private static InsertionMark? BuildInsertionMark(IReadOnlyList<Change> c, int i) =>
        (InsertionMark?)GenericBuild(c, i, IsInsertionChange, c => c?.LeftRegion, InsertionMark.From);

    private static DeletionMark? IsDeletionChange(Change? c) => c?.DeletionMark;

    private static InsertionMark? IsInsertionChange(Change? c) => c?.InsertionMark;
    
    private static DelInsMark? GenericBuild(
        IReadOnlyList<Change> c,
        int i,
        ToDelInsMark isFunc,
        GetRegion region,
        ToDelInsMarkWithDefault defaultFunc)
    {
        var previousChange = GetPreviousNonIgnoredChange(c, i);
        var nextChange = GetNextNonIgnoredChange(c, i);

        // When no change at all has rectangles in this region, the previous neighbour's existing
        // mark is reused; otherwise the default point on page 0 is used.
        if (IsAllIgnored(c, region))
        {
            return isFunc(previousChange) ?? defaultFunc(0, defaultPoint);
        }
        
        var previousIsMatchingCondition = IsMatchingCondition(previousChange, region);
        var nextisMatchingCondition = IsMatchingCondition(nextChange, region);

        // When neither neighbour has rectangles here, the previous neighbour's mark is reused,
        // translated by (5, 0). Otherwise the mark is anchored after the first later change that
        // has rectangles. If there is no such change, every check below fails and null is
        // returned.
        if (!previousIsMatchingCondition && !nextisMatchingCondition)
        {
            var currentChange = isFunc(previousChange);

            if (currentChange != null)
            {
                return currentChange.Translate(5,0);
            }
            
            var nextChangeRegion = GetNextChangeWithRegion(c, i, region);

            if (nextChangeRegion != null)
                return GetRightSideRegion(region(nextChangeRegion), defaultFunc);
        }
        
        // When both neighbours qualify, the candidate with the smaller X wins. For example, if the
        // previous change ends at X 300 and the next starts at X 120, the point at 120 is used.
        if (previousIsMatchingCondition && nextisMatchingCondition)
        {
            var deletionMark = GetRightSideRegion(region(previousChange!), defaultFunc);
            var insertionMark = GetLeftSideRegion(region(nextChange!), defaultFunc);
            return insertionMark.X < deletionMark.X ? insertionMark : deletionMark;
        }

        // When only one side qualifies, a neighbour whose IsMatch is false is preferred; the two
        // checks after this one cover neighbours whose IsMatch is true.
        if (previousIsMatchingCondition && !previousChange!.IsMatch)
        {
            return GetRightSideRegion(region(previousChange), defaultFunc);
        }

        if (nextisMatchingCondition && !nextChange!.IsMatch)
        {
            return GetLeftSideRegion(region(nextChange), defaultFunc);
        }
        
        if (!nextisMatchingCondition && previousIsMatchingCondition)
            return GetRightSideRegion(region(previousChange!), defaultFunc);

        if (nextisMatchingCondition)
            return GetLeftSideRegion(region(nextChange!), defaultFunc);

        return null;
    }
    
    private static Change? GetPreviousNonIgnoredChange(IReadOnlyList<Change> c, int i)
    {
        for (var j = i - 1; j >= 0; j--)
        {
            var change = c[j];
            
            if (!change.IsIgnored)
                return change;
        }

        return null;
    }
    
    private static Change? GetNextNonIgnoredChange(IReadOnlyList<Change> c, int i)
    {
        for (var j = i + 1; j < c.Count; j++)
        {
            var change = c[j];
            
            if (!change.IsIgnored)
                return change;
        }

        return null;
    }
    
    /// <summary>
    /// Unlike GetNextNonIgnoredChange, this keeps scanning past changes that have no rectangles in
    /// the region.
    /// </summary>
    private static Change? GetNextChangeWithRegion(IReadOnlyList<Change> c, int i, GetRegion region)
    {
        for (var j = i + 1; j < c.Count; j++)
        {
            var change = c[j];

            if (change.IsIgnored)
                continue;

            if (IsMatchingCondition(change, region))
                return change;
        }

        return null;
    }

    /// <summary>
    /// A change qualifies only if it is present, not ignored, and its region exists with at least
    /// one rectangle.
    /// </summary>
    private static bool IsMatchingCondition(Change? change, GetRegion c)
    {
        if (change == null || change.IsIgnored)
            return false;

        var reg = c(change);

        return reg is { Rectangles.Count: > 0 };
    }

    private static bool IsAllIgnored(IEnumerable<Change> c, GetRegion d) => c.All(change => !IsMatchingCondition(change, d));

    /// <summary>
    /// Uses the bottom-right corner of the last rectangle, on that region's page.
    /// </summary>
    private static DelInsMark GetRightSideRegion(RegionInformation c, ToDelInsMarkWithDefault d)
    {
        var final = c.Rectangles[^1];
        return d(c.PageIndex, [(float)final.Right, (float)final.Bottom])!;
    }

    private static DelInsMark GetLeftSideRegion(RegionInformation c, ToDelInsMarkWithDefault d)
    {
        var first = c.Rectangles[0];
        return d(c.PageIndex, [(float)first.Left, (float)first.Bottom])!;
    }
}
