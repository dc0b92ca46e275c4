using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using ElraVan.WebHost.ComparisonViewer.Transport;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// Prepares the side-by-side view of a redline comparison on demand and caches the result
/// per comparison.
/// </summary>
public sealed class RedlineSideBySideViewPreparation : IDisposable
{
    /// <summary>
    /// Creates the preparation.
    /// </summary>
    /// <param name="layOut">
    /// Lays out the side-by-side documents.
    /// </param>
    /// <param name="viewerFiles">
    /// Registers the files of the side-by-side viewer.
    /// </param>
    public RedlineSideBySideViewPreparation(LayOut layOut, RedlineSideBySideViewerFiles viewerFiles)
    {
        _layOut = layOut;
        _viewerFiles = viewerFiles;
    }

    /// <summary>
    /// Lays out the side-by-side documents of a redline.
    /// </summary>
    /// <param name="redline">
    /// The redline comparison result.
    /// </param>
    /// <param name="changeList">
    /// The change list of the redline.
    /// </param>
    /// <param name="documents">
    /// The view documents of the redline, if any.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancels the layout.
    /// </param>
    public delegate Task<RedlineSideBySideResponse> LayOut(
        DocxRedlineComparisonResult redline,
        DocxRedlineChangeListResponse changeList,
        RedlineViewDocuments? documents,
        CancellationToken cancellationToken);

    private readonly LayOut _layOut;

    private readonly RedlineSideBySideViewerFiles _viewerFiles;

    private readonly CancellationTokenSource _cts = new();

    private readonly object _lock = new();

    /// <summary>
    /// Pairs the comparison id with its preparation task; null until the first request.
    /// </summary>
    private (string LocationId, Task<SideBySideViewLinks> Task)? _prepared;

    /// <summary>
    /// Prepares the side-by-side view of a redline, reusing a running or finished preparation
    /// of the same comparison.
    /// </summary>
    /// <param name="result">
    /// The comparison result.
    /// </param>
    /// <returns>
    /// The links of the side-by-side view.
    /// </returns>
    public Task<SideBySideViewLinks> PrepareAsync(IComparisonResult result)
    {
        if (result is not DocxRedlineComparisonResult redline)
        {
            // Returned as a faulted task rather than thrown, so callers see every failure through
            // the task.
            return Task.FromException<SideBySideViewLinks>(
                new NotSupportedException("Only a redline has a side-by-side view to prepare"));
        }

        // A faulted or canceled preparation is not reused.
        var locationId = redline.Ctx.Id.Value;
        lock (_lock)
        {
            // Only one preparation is kept; a request for another comparison replaces it, and the
            // replaced task keeps running until it ends or the preparation is disposed.
            if (_prepared is var (id, task) && id == locationId && !task.IsFaulted
                                           && !task.IsCanceled)
            {
                return task;
            }

            // Started under the lock, so concurrent requests for the same comparison share one
            // task instead of laying out twice.
            var current = PrepareFirstAsync(redline, _cts.Token);
            _prepared = (locationId, current);
            return current;
        }
    }

    /// <summary>
    /// The temp location id of the side-by-side view of a redline.
    /// </summary>
    /// <param name="redline">
    /// The redline comparison result.
    /// </param>
    /// <returns>
    /// The temp location id.
    /// </returns>
    public static string TempLocationId(DocxRedlineComparisonResult redline) =>
        $"{redline.Ctx.Id.Value}/side-by-side";

    /// <inheritdoc />
    public void Dispose()
    {
        // A second dispose returns here, so the token source is not canceled or disposed twice.
        if (_cts.IsCancellationRequested)
        {
            return;
        }

        // Cancels every running preparation, since all of them share this token.
        _cts.Cancel();
        _cts.Dispose();
    }

    /// <summary>
    /// Waits for the change list and view documents of a redline, lays out the side-by-side view
    /// and registers its files.
    /// </summary>
    /// <param name="redline">
    /// The redline comparison result.
    /// </param>
    /// <param name="token">
    /// Cancels the preparation.
    /// </param>
    private async Task<SideBySideViewLinks> PrepareFirstAsync(DocxRedlineComparisonResult redline, CancellationToken token)
    {
        // Throws inside the async method, so the failure reaches the caller as a faulted task,
        // which the next request does not reuse.
        if (!RedlineViewRouting.HasView(redline))
        {
            throw new NotSupportedException("This redline was not compared for its side-by-side view");
        }

        var changeList = await redline.ChangeListGenerationTask.WaitAsync(token).ConfigureAwait(false);

        // A redline without view documents lays out with null documents instead of waiting.
        var documentsTask = redline.ViewDocumentsTask;
        var documents = documentsTask != null
            ? await documentsTask.WaitAsync(token).ConfigureAwait(false)
            : null;

        // Checked again after the awaits, so a dispose that came during the wait stops the work
        // before layout starts.
        token.ThrowIfCancellationRequested();
        var response = await _layOut(redline, changeList, documents, token).ConfigureAwait(false);

        // Keeps a canceled preparation from registering viewer files after its layout finished.
        token.ThrowIfCancellationRequested();
        // Files are registered under the comparison id with a "/side-by-side" suffix, e.g.
        // "42/side-by-side" for id 42.
        var links = _viewerFiles.Register(response, TempLocationId(redline));

        // The data and scroll map links are always the registered ones; each pdf link is replaced
        // only when the laid-out pdf is the view document itself.
        return new SideBySideViewLinks
        {
            Data = links.Data,
            ScrollMap = links.ScrollMap,
            Original = RegisterThreePaneDocument(
                response.LeftPdfPath,
                documents?.Left,
                DocxComparisonResultResourceType.OriginalDocument,
                links.OriginalPdf),
            Modified = RegisterThreePaneDocument(
                response.RightPdfPath,
                documents?.Right,
                DocxComparisonResultResourceType.ModifiedDocument,
                links.ModifiedPdf),
        };

        // A pdf that is the view document itself is registered as a three-pane document.
        string RegisterThreePaneDocument(
            FilePath pdfPath,
            FilePath? shared,
            DocxComparisonResultResourceType resourceType,
            string link)
            => !pdfPath.Equals(shared)
                ? link
                : _viewerFiles.RegisterThreePaneDocument(resourceType, redline.Ctx.Id.Value, pdfPath);
    }
}
