/*
 * After the viewer PDF has been made for a background Word redline job, exporting the redline PDF
 * must still produce a rendering with comments shown. PdfWritingRunners records each
 * DocxRedlineToPdfRequest and writes a small file at the requested output path, so the tasks find
 * an output without a real runner. Both task factories share that runner, so the last recorded
 * request belongs to the export.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.DocumentPreparation;
using RequestBase = Lornetec.DesktopCommunicationUtils.Messages.RequestBase;
using ResponseBase = Lornetec.DesktopCommunicationUtils.Messages.ResponseBase;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The on-demand viewer and export PDFs of a background Word redline job.
/// </summary>
public class DocxRedlineEnhancementServiceTests
{
    [Fact]
    public async Task A_redline_pdf_export_after_the_viewer_opened_is_rendered_with_comments()
    {
        // Both sides are local .docx files, compared with the default launch settings.
        var context = new PreprocessedComparisonContext(
            new ValidatedFileWithMetadata(new FilePath("/d/a.docx"), []), new LocalInputFile("/d/a.docx"),
            new ValidatedFileWithMetadata(new FilePath("/d/b.docx"), []), new LocalInputFile("/d/b.docx"),
            ComparisonLaunchSettings.Default());
        var runners = new PdfWritingRunners();
        var temp = TempFileFactory.ForSession();
        // The viewer and redline PDF tasks are built with the same runner and temp file factory,
        // so every rendering request lands in the one list.
        var service = new DocxRedlineEnhancementService(
            (c, t) => new DocxViewerPdfTask(c, t, runners, temp), null!,
            (c, t) => new DocxRedlinePdfTask(c, t, runners, temp), null!, null!, null!);
        // The redline generation is already complete and gives the redline and base .docx paths.
        var result = new DocxRedlineComparisonResult(context, null!, RedlineDocxGenerationTask: Task.FromResult(
            new DocxRedlineResponse("r", context.Id) { RedlineFilePath = "/d/redline.docx", RedlineBaseFilePath = "/d/base.docx" }));
        var job = new BackgroundComparisonJob { ComparisonResult = result };

        await service.EnhanceForViewer(result, job);
        await service.EnhanceForExport(result, ArtifactIdentifiers.RedlinePdf, job);

        // The last request is the export's, and it must ask for comments to be shown.
        Assert.True(runners.Requests[^1].ShowComments);
    }

    private sealed class PdfWritingRunners : IRunnersService
    {
        public List<DocxRedlineToPdfRequest> Requests { get; } = [];
        public void StartPools(RunnerConfig runnerConfig) { }
        public void Reload(RunnerConfig config) { }
        public Task<TResponse> RunAsync<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
            => Task.FromResult(Run<TResponse>(request, cancellationToken));
        public TResponse Run<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
        {
            // The cast expects only PDF requests, so any other request type would throw
            // InvalidCastException.
            var pdfRequest = (DocxRedlineToPdfRequest)request;
            Requests.Add(pdfRequest);
            // Writing the file makes the requested output exist on disk.
            File.WriteAllText(pdfRequest.OutputPdfPath!.ToString(), "%PDF");
            // The cast goes through ResponseBase because a concrete response cannot be cast
            // straight to the generic TResponse.
            return (TResponse)(ResponseBase)new DocxRedlineToPdfResponse(pdfRequest) { PdfFilePath = pdfRequest.OutputPdfPath! };
        }
        public void Dispose() { }
    }
}
