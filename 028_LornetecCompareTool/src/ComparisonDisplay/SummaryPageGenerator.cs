/*
 * Builds one summary-page request from the comparison id, its change summary and redline settings,
 * runs it through the runners service, and wraps the file path from the response as a temp file.
 * The blocking and async methods share CreateRequest and the same Skipped check.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Has the compare runner write the summary page of a Word comparison as a DOCX. No page is made
/// when the position is <see cref="NewPagePosition.Skipped"/>.
/// </summary>
public class SummaryPageGenerator
{
    private readonly IRunnersService _runnersService;

    public SummaryPageGenerator(IRunnersService runnersService)
    {
        _runnersService = runnersService;
    }

    public TempFile? PrepareSummaryDocx(
        NewPagePosition position,
        ComparisonId comparisonId,
        DocxComparisonSummary summary,
        RedlineSettings redlineSettings)
    {
        // Returns before any runner call is made, so callers must handle a null result.
        if (position == NewPagePosition.Skipped)
        {
            return null;
        }

        // Blocks the calling thread until the runner answers.
        var response = _runnersService.Run<DocxComparisonSummaryPageResponse>(
            CreateRequest(comparisonId, summary, redlineSettings));
        return TempFile.From(response.ResultFilePath);
    }

    public async Task<TempFile?> PrepareSummaryDocxAsync(
        NewPagePosition position,
        ComparisonId comparisonId,
        DocxComparisonSummary summary,
        RedlineSettings redlineSettings,
        CancellationToken cancellationToken = default)
    {
        if (position == NewPagePosition.Skipped)
        {
            return null;
        }

        // The token is passed on to the runner call; ConfigureAwait(false) keeps the continuation
        // off the caller's synchronization context.
        var response = await _runnersService.RunAsync<DocxComparisonSummaryPageResponse>(
            CreateRequest(comparisonId, summary, redlineSettings), cancellationToken).ConfigureAwait(false);
        return TempFile.From(response.ResultFilePath);
    }

    private static DocxComparisonSummaryPageRequest CreateRequest(
        ComparisonId comparisonId,
        DocxComparisonSummary summary,
        RedlineSettings redlineSettings)
    {
        // The request is keyed by the comparison id, explicitly converted to a ContextId.
        return new DocxComparisonSummaryPageRequest((ContextId)comparisonId)
        {
            Summary = summary,
            RedlineSettings = redlineSettings
        };
    }
}
