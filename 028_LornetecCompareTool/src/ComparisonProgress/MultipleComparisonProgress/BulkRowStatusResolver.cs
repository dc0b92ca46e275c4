using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CustomControls.DisplayStep;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    /// <summary>
    /// Resolves the status of a single bulk progress row based on
    /// the comparison's execution steps and its final result.
    /// </summary>
    public static class BulkRowStatusResolver
    {
        /// <summary>
        /// Determines the visual status of a bulk comparison row.
        /// </summary>
        /// <param name="steps">Execution steps of the comparison.</param>
        /// <param name="result">Comparison result, if available.</param>
        /// <returns>The resolved bulk row status.</returns>
        public static BulkRowStatus Resolve(
            IReadOnlyList<DisplayStep> steps,
            IComparisonResult result)
        {
            // A single failed step marks the whole row failed, even while other steps are still
            // running.
            if (steps.Any(s => s.IsFailed))
                return BulkRowStatus.Failed;

            // With no steps, All is true, so an empty list is treated as finished rather than in
            // progress.
            if (!steps.All(s => s.IsSucceeded))
                return BulkRowStatus.InProgress;

            // NoChanges applies only to this result type; any other or null result with all steps
            // succeeded is Ready.
            if (result is DocxRedlineChangedPagesComparisonResult { FoundNoChanges: true })
                return BulkRowStatus.NoChanges;

            return BulkRowStatus.Ready;
        }
    }
}
