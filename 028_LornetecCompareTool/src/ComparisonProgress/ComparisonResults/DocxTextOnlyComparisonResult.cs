/*
 * Pairs the preprocessed context with its DOCX compare response in an immutable value.
 */
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

public readonly record struct DocxTextOnlyComparisonResult(
   PreprocessedComparisonContext Ctx,
   DocxCompareResponse Response) : IComparisonResult;
