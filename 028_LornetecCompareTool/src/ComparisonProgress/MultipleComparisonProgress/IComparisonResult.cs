/*
 * Exposes the preprocessed comparison context that a comparison result carries.
 */
namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public interface IComparisonResult
    {
        PreprocessedComparisonContext Ctx { get; }
    }
}
