/*
 * Exposes the preprocessed comparison context that a comparison result carries.
 */
using Lornetec.CompareTool.ComparisonInputValidation;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

public interface IComparisonResult
{
    PreprocessedComparisonContext Ctx { get; }
}
