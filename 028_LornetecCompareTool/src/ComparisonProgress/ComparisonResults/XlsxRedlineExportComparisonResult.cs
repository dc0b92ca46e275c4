using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A workbook redline made for direct export; the distinct type alone tells handlers apart.
/// </summary>
public readonly record struct XlsxRedlineExportComparisonResult(
   PreprocessedComparisonContext Ctx,
   ExcelRedlineResponse ExcelRedlineResponse) : IComparisonResult;
