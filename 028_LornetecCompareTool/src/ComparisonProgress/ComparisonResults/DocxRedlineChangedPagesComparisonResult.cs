using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A Word redline PDF cut down to its changed pages. The page filter only runs when the change list
/// reports changed pages, so a null <see cref="ChangedPagesResponse"/> means no changes were found.
/// </summary>
public readonly record struct DocxRedlineChangedPagesComparisonResult(
   PreprocessedComparisonContext Ctx,
   DocxCompareResponse DocxCompareResponse,
   FilterPdfPagesResponse? ChangedPagesResponse) : IComparisonResult
{
   public bool FoundNoChanges => ChangedPagesResponse is null;
}
