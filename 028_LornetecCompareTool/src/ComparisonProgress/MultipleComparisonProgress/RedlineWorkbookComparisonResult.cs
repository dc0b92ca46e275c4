/*
 * Pairs a preprocessed context with an Excel redline response, as a type distinct from
 * ExcelRedlineComparisonResult.
 */
namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public readonly record struct RedlineWorkbookComparisonResult(
    PreprocessedComparisonContext Ctx,
    Lornetec.CompareRunner.Messages.ExcelRedlineResponse ExcelRedlineResponse
) : IComparisonResult;
