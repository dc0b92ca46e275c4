/*
 * Comparison result bundling the preprocessed context with both the PowerPoint redline response
 * and the viewer PDF response.
 */
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public readonly record struct PptxRedlineForViewerComparisonResult(
    PreprocessedComparisonContext Ctx,
    PowerPointRedlineResponse PowerPointRedlineResponse,
    PptxViewerPdfResponse ViewerPdfResponse
) : IComparisonResult;
