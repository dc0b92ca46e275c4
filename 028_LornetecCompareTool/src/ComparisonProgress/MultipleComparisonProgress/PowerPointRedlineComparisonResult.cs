/*
 * Immutable value pairing a comparison's launch context with its PowerPoint redline response.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;


namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public readonly record struct PowerPointRedlineComparisonResult(ComparisonLaunchContext Ctx, PowerPointRedlineResponse PowerPointRedlineResponse) : IComparisonResult;
}
