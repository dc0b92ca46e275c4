using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A side-by-side PDF comparison with the context it ran with.
/// </summary>
public readonly record struct SideBySidePdfComparisonResult(
   PreprocessedComparisonContext Ctx,
   PdfCompareResponse Response) : IComparisonResult;
