/*
 * Status shown for one row of a bulk comparison list.
 */
namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public enum BulkRowStatus
{
    InProgress,
    Failed,
    NoChanges,
    Ready
}
