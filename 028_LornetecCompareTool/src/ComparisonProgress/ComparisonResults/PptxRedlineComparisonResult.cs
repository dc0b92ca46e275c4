using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// A presentation redline made for the viewer. The viewer PDF is null when it was not made (the
/// redline alone is shown then).
/// </summary>
public readonly record struct PptxRedlineComparisonResult : IComparisonResult
{
   public PptxRedlineComparisonResult(
      PreprocessedComparisonContext ctx,
      PowerPointRedlineResponse powerPointRedlineResponse,
      PptxViewerPdfResponse? viewerResponse)
   {
      Ctx = ctx;
      PowerPointRedlineResponse = powerPointRedlineResponse;
      ViewerPdfResponse = viewerResponse;
   }

   public PreprocessedComparisonContext Ctx { get; init; }

   public PowerPointRedlineResponse PowerPointRedlineResponse { get; init; }

   public PptxViewerPdfResponse? ViewerPdfResponse { get; init; }

   public void Deconstruct(
      out PreprocessedComparisonContext ctx,
      out PowerPointRedlineResponse powerPointRedlineResponse,
      out PptxViewerPdfResponse? viewerPdfResponse)
   {
      ctx = Ctx;
      powerPointRedlineResponse = PowerPointRedlineResponse;
      viewerPdfResponse = ViewerPdfResponse;
   }
}
