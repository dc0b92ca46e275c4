/*
 * Immutable pairing of a preprocessed comparison context with the PowerPoint redline response, as
 * an IComparisonResult.
 */
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public readonly record struct PptxRedlineForExportComparisonResult(
    PreprocessedComparisonContext Ctx,
    PowerPointRedlineResponse PowerPointRedlineResponse
) : IComparisonResult;
