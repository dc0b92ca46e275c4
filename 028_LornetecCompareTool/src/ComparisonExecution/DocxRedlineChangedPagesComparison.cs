using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution;

/// <summary>
/// Redline Docx comparison that produces a redline Pdf and only keeps the pages that changed.
/// </summary>
/// <remarks>
/// The process here is: <br />
/// 1. Create the internal revision Docx<br />
/// 2. Take the internal revision Docx and create the markup Redline Docx file<br />
/// 3. Collect the Change List from the redline base Docx<br />
/// 4. Convert the Redline Docx and the Change List into a Pdf with <see cref="DocxRedlinePdfTask"/><br />
/// 5. If any pages changed, take only those pages from the Pdf with <see cref="DocxRedlinePdfFilterPagesTask"/>.
/// </remarks>
public sealed class DocxRedlineChangedPagesComparison(PreprocessedComparisonContext context, CancellationToken cancellationToken, DocxRevisionTask.Factory revisionTaskFactory, DocxRedlineTask.Factory redlineTaskFactory, DocxRedlinePdfTask.Factory redlinePdfTaskFactory, DocxChangeListTask.Factory changeListTaskFactory, DocxRedlinePdfFilterPagesTask.Factory changedPagesTaskFactory) : ComparisonBase<DocxRedlineChangedPagesComparisonResult>(context)
{
    #region Initialization

    /// <summary>
    /// Autofac supplies the task factories; callers provide only the context and token.
    /// </summary>
    public delegate DocxRedlineChangedPagesComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

    private readonly CancellationToken _cancellationToken = cancellationToken;

    /// <summary>
    /// Every task is created once per comparison with the same context and token, so cancelling the
    /// token reaches all steps.
    /// </summary>
    private readonly DocxRevisionTask _revisionTask = revisionTaskFactory(context, cancellationToken);
    private readonly DocxRedlineTask _redlineTask = redlineTaskFactory(context, cancellationToken);
    private readonly DocxRedlinePdfTask _redlinePdfTask = redlinePdfTaskFactory(context, cancellationToken);
    private readonly DocxChangeListTask _changeListTask = changeListTaskFactory(context, cancellationToken);
    private readonly DocxRedlinePdfFilterPagesTask _changedPagesTask = changedPagesTaskFactory(context, cancellationToken);

    #endregion
    #region ComparisonBase implementation

    protected override async Task<DocxRedlineChangedPagesComparisonResult> PerformCompare()
    {
        NotifyStart(_revisionTask);
        var revisionResponse = await _revisionTask.Run().ConfigureAwait(false);
        var revisionFilePath = revisionResponse.RevisionDocxFilePath.AssertNotNull();

        // Cancellation is checked explicitly only between the revision and redline steps; later
        // steps rely on the token passed to each task.
        _cancellationToken.ThrowIfCancellationRequested();

        // Revision lines are stripped from the profile's markup scheme before the redline step;
        // the profile itself is left as is.
        var settings = Context.RedlineProfile.RedlineMarkupScheme.WithoutRevisionLines();
        NotifyStart(_redlineTask);
        var redlineResponse = await _redlineTask.Run(revisionFilePath, settings).ConfigureAwait(false);
        var redlineFilePath = redlineResponse.RedlineBaseFilePath.AssertNotNull();
        var redlinedFilePath = redlineResponse.RedlineFilePath.AssertNotNull();

        // The change list is read from the redline base file, not the marked-up redline, and must
        // finish before the Pdf step because its file is an input there. This step sends no start
        // notification.
        var changeListResponse = await _changeListTask.Run(redlineFilePath).ConfigureAwait(false);
        var changeListFilePath = changeListResponse.ChangeListPath;

        NotifyStart(_redlinePdfTask);
        var redlinePdfResponse = await _redlinePdfTask.Run(redlinedFilePath, changeListFilePath).ConfigureAwait(false);

        FilterPdfPagesResponse? changedPagesResponse = null;
        // The page filter runs only when the change list reports changed pages; otherwise the
        // result carries a null filter response and the full redline Pdf is not trimmed.
        if (changeListResponse.ChangedPageIndices.Count > 0)
        {
            NotifyStart(_changedPagesTask);
            changedPagesResponse = await _changedPagesTask.Run(redlinePdfResponse.RedlinePdfFilePath.AssertNotNull(), changeListResponse.ChangedPageIndices);
        }

        return new DocxRedlineChangedPagesComparisonResult(Context, revisionResponse, changedPagesResponse);
    }

    #endregion
}
