/*
 * Comparison result holding only the preprocessed context, with no runner response attached.
 */
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public readonly record struct NativeOfficeComparisonResult(PreprocessedComparisonContext Ctx) : IComparisonResult;
}
