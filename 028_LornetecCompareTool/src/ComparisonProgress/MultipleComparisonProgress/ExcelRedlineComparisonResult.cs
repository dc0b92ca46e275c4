/*
 * Immutable pairing of a preprocessed comparison context with its Excel redline response, as an
 * IComparisonResult.
 */
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

public readonly record struct ExcelRedlineComparisonResult(
    PreprocessedComparisonContext Ctx,
    ExcelRedlineResponse ExcelRedlineResponse) : IComparisonResult;
