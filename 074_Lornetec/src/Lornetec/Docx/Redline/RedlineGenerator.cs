/*
 * Builds a redline document from a revision-tracked docx in stages. It opens and prepares the
 * model, formats its revisions and saves the result as a base file, optionally draws revised-line
 * marks into a second file, then strips all revision markers and saves the final output. Each
 * saved file goes to a path from the injected temp file factory. The result reports the base and
 * final paths and whether revised-line drawing succeeded, was not applicable or failed.
 * Cancellation is checked between stages, not within them.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Redline.RevisionLines;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Model;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Preparation;


namespace Lornetec.Docx.Redline;

public class RedlineGenerator
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(RedlineGenerator));
    private readonly RevisionLineDrawer _revisionLineDrawer;
    private readonly ITempFileFactory _tempFileFactory;

    public RedlineGenerator(RevisionLineDrawer revisionLineDrawer,
        ITempFileFactory tempFileFactory)
    {
        _revisionLineDrawer = revisionLineDrawer;
        _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// The in-memory base model is passed on, so when no revised-line file is produced the final
    /// output is built from it without reopening the saved base. The using block disposes it after
    /// the final save.
    /// </summary>
    public RedlineResult GenerateRedline(
        FilePath revisionFilePath,
        RedlineSettings settings,
        CancellationToken? cancellationToken = null)
    {
        using (var model = GenerateRedlineBase(revisionFilePath, settings))
        {
            if (cancellationToken != null)
            {
                cancellationToken.Value.ThrowIfCancellationRequested();
            }

            // The base must be saved first because the revised-line drawer reads from a file path,
            // not from the model.
            var redlineBasePath = _tempFileFactory.FromFileName("redline-base.docx").FilePath;
            model.Save(redlineBasePath);

            return GenerateRedlineFromBase(redlineBasePath, model, settings, cancellationToken);
        }
    }

    /// <summary>
    /// Starts from a base saved earlier. With no model in hand, the base file is reopened unless a
    /// revised-line file is produced.
    /// </summary>
    public RedlineResult GenerateRedlineFromBase(FilePath redlineBase,
        RedlineSettings settings,
        CancellationToken? cancellationToken = null)
    {
        return GenerateRedlineFromBase(redlineBase, null, settings, cancellationToken);
    }

    private RedlineResult GenerateRedlineFromBase(FilePath redlineBase, DocxModel redlineBaseModel,
        RedlineSettings settings, CancellationToken? cancellationToken)
    {
        var (rvlLineFilePath, evaluatedRevLineStatus) =
            TryGenerateRevisedLines(redlineBase, settings.RevisedLine, cancellationToken);

        // Picks the model in this order: the revised-line output, else the caller's base model,
        // else a fresh open of the base file. The using declarations dispose only the models
        // opened here; a model passed in stays with its caller.
        using var rvlLineDocxModel = rvlLineFilePath is null
            ? null
            : DocxModel.Open(rvlLineFilePath);

        using var fileOpenedModel = rvlLineDocxModel is null && redlineBaseModel is null
            ? DocxModel.Open(redlineBase)
            : null;

        var model = rvlLineDocxModel ?? redlineBaseModel ?? fileOpenedModel;
        if (cancellationToken != null)
        {
            cancellationToken.Value.ThrowIfCancellationRequested();
        }

        // This changes whichever model was chosen, so on the GenerateRedline path the caller's
        // base model is altered after its file has already been saved.
        SetRevisionsToNull(model!);

        var redlinePath = _tempFileFactory.FromFileName("redline.docx").FilePath;
        model!.Save(redlinePath);

        return new RedlineResult(redlineBase, redlinePath, evaluatedRevLineStatus);
    }

    private (FilePath? RvlLineFilePath, RevisedLineStatus EvaluatedRevLineStatus)
        TryGenerateRevisedLines(
            FilePath redlineBase,
            RedlineRevisedLineStyle revisedLineStyle,
            CancellationToken? cancellationToken)
    {
        // When no mark is configured, no file is produced and the status reports NotApplicable.
        if (revisedLineStyle.Mark == WordMarkupRevisedLineMark.None)
        {
            return (null, RevisedLineStatus.NotApplicable);
        }

        var rvlLineFilePath =
            _tempFileFactory.FromFileName("redline-base-rvl.docx").FilePath;
        try
        {
            cancellationToken?.ThrowIfCancellationRequested();
            _revisionLineDrawer.AddRevisionLines(redlineBase,
                revisedLineStyle, rvlLineFilePath);

            cancellationToken?.ThrowIfCancellationRequested();
            return (rvlLineFilePath, RevisedLineStatus.Success);
        }
        catch (Exception ex)
        {
            // Any exception in the try block is logged and becomes a Failed status with no file,
            // including one from the cancellation checks there, and the redline then continues
            // from the base without revised lines.
            s_log.Error("An exception was hit in the RevisionLineDrawer", ex);
            return (null, RevisedLineStatus.Failed);
        }
    }

    /// <summary>
    /// Preparation runs before revision formatting. The caller owns the returned model and must
    /// dispose it.
    /// </summary>
    public static DocxModel GenerateRedlineBase(FilePath revisionFilePath, RedlineSettings settings)
    {
        var model = DocxModel.Open(revisionFilePath);
        DocumentPreparer.Prepare(model);

        FormatRevisions(model, settings);

        return model;
    }

    private static void FormatRevisions(DocxModel model, RedlineSettings settings)
    {
        var revisionFormatter = new RevisionFormatter(settings, model);
        revisionFormatter.FormatRevisions();
    }

    /// <summary>
    /// Runs after revision formatting has turned changes into visible styling, so the saved output
    /// keeps that styling but carries no tracked-change markers.
    /// </summary>
    public static void SetRevisionsToNull(DocxModel document)
    {
        foreach (var contentContainer in document.ContentPartRoots)
        {
            RemoveRevisionsSinceAllRevisionsAccepted(contentContainer);
        }
    }

    private static void RemoveRevisionsSinceAllRevisionsAccepted(DocxContentContainer contentContainer)
    {
        // The descendants are copied to an array first because move range markers are removed
        // while the loop runs.
        foreach (var docxContent in contentContainer.DescendantsAndSelf().ToArray())
        {
            if (docxContent is IRevisionPropagator revisable)
            {
                revisable.SetRevision(null);
            }

            // The interface checks and the switch below are independent, so one element can have
            // its revision cleared by more than one of them.
            if (docxContent is IStyledRunContent styled)
            {
                styled.Style = styled.Style with { Revision = null };
            }

            switch (docxContent)
            {
                case Paragraph para:
                    para.ClearAllRevisions();
                    break;
                case Table table:
                    table.Style = table.Style with { Revision = null };
                    break;
                case TableRow tableRow:
                    tableRow.Style = tableRow.Style with { Revision = null };
                    break;
                case TableCell cell:
                    cell.Style = cell.Style with { Revision = null };
                    break;
                // Move range boundary markers are removed from the tree rather than cleared.
                case MoveFromRangeStart:
                case MoveFromRangeEnd:
                case MoveToRangeStart:
                case MoveToRangeEnd:
                    docxContent.Remove();
                    break;
            }
        }
    }
}
