/*
 * A DocxViewerPdfTask is built over a default Word-pair context with a runners service whose every
 * call fails. Running it on a redline path must throw, and FullOrPreviewViewerPdfTask must also
 * fault. A comparison waiting for the first viewer PDF then gets the runner's error.
 */
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.DocumentPreparation;
using RequestBase = Lornetec.DesktopCommunicationUtils.Messages.RequestBase;
using ResponseBase = Lornetec.DesktopCommunicationUtils.Messages.ResponseBase;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The viewer PDF of a Word redline, which the comparison awaits before it shows its result.
/// </summary>
public class ViewerPdfTaskTests
{
    [Fact]
    public async Task A_failed_full_render_fails_the_first_pdf_wait()
    {
        var context = new PreprocessedComparisonContext(
            new ValidatedFileWithMetadata(new FilePath("/d/a.docx"), []), new LocalInputFile("/d/a.docx"),
            new ValidatedFileWithMetadata(new FilePath("/d/b.docx"), []), new LocalInputFile("/d/b.docx"),
            ComparisonLaunchSettings.Default());
        // The using declaration disposes the task when the fact ends, even after the expected
        // exceptions.
        using var task = new DocxViewerPdfTask(context, CancellationToken.None, new FailingRunners(), TempFileFactory.ForSession());

        // The runner's InvalidOperationException comes out of Run with its type unchanged.
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.Run(new FilePath("/d/redline.docx"), new DocxViewerPdfOptions()));

        // WaitAsync caps the wait at ten seconds. If the PDF task never completed, a
        // TimeoutException would fail this exact-type assertion instead of hanging the run.
        await Assert.ThrowsAsync<InvalidOperationException>(() => task.FullOrPreviewViewerPdfTask.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// RunAsync returns an already faulted task and Run throws synchronously, both with
    /// InvalidOperationException, so either call path fails the same way. The pool and dispose
    /// members do nothing.
    /// </summary>
    private sealed class FailingRunners : IRunnersService
    {
        public void StartPools(RunnerConfig runnerConfig) { }
        public void Reload(RunnerConfig config) { }
        public Task<TResponse> RunAsync<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
            => Task.FromException<TResponse>(new InvalidOperationException("runner failed"));
        public TResponse Run<TResponse>(RequestBase request, CancellationToken cancellationToken = default) where TResponse : ResponseBase
            => throw new InvalidOperationException("runner failed");
        public void Dispose() { }
    }
}
