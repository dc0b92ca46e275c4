using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A presentation redline made for direct export.
/// </summary>
public readonly record struct PptxRedlineExportComparisonResult(
   PreprocessedComparisonContext Ctx,
   PowerPointRedlineResponse PowerPointRedlineResponse) : IComparisonResult;
