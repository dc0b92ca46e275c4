using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A workbook redline made for the viewer.
/// </summary>
public readonly record struct XlsxRedlineComparisonResult(
   PreprocessedComparisonContext Ctx,
   ExcelRedlineResponse ExcelRedlineResponse) : IComparisonResult;
