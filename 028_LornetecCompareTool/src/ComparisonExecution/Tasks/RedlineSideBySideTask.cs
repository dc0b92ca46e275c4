/*
 * Builds a side-by-side redline view request from a DOCX comparison's outputs and its change list,
 * sends it to a runner and returns the runner's response as a task. Run passes the tracked runner
 * call from RunInternal to SetResult. RunInternal checks cancellation and both source paths. It
 * then reads the free-text font once and uses it for the DOCX config and for any original-PDF
 * paths. When RedlineViewDocuments is given, it decides for each side whether that side's file is
 * sent as an original PDF or as an already rendered PDF.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Telemetry;
using Lornetec.Docx.Compare.Config;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

/// <summary>Creates the interactive side-by-side redline view.</summary>
public sealed class RedlineSideBySideTask : ComparisonTaskBase<RedlineSideBySideResponse>
{
  public delegate RedlineSideBySideTask Factory(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken);

  private static readonly ILog _log = LogManager.GetLogger(typeof(RedlineSideBySideTask));

  private readonly PreprocessedComparisonContext _context;
  private readonly CancellationToken _cancellationToken;
  private readonly IRunnersService _runnersService;
  /// <summary>
  /// Used only to read FreeTextFont for each request.
  /// </summary>
  private readonly IDesktopSettingsProvider _desktopSettingsProvider;

  public RedlineSideBySideTask(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken,
    IRunnersService runnersService,
    IDesktopSettingsProvider desktopSettingsProvider)
  {
    _context = context;
    _cancellationToken = cancellationToken;
    _runnersService = runnersService;
    _desktopSettingsProvider = desktopSettingsProvider;
  }

  /// <summary>Maps to the <see cref="ComparisonStep.DocxCompare"/> timing bucket.</summary>
  public override ComparisonStep Name => ComparisonStep.DocxCompare;

  /// <summary>Builds the view from the comparison's outputs and runs it, with the already-rendered
  /// PDF paths when supplied (null renders them fresh from the originals).</summary>
  public Task<RedlineSideBySideResponse> Run(
    DocxCompareResponse compared,
    DocxRedlineChangeListResponse changeList,
    RedlineViewDocuments documents = null)
  {
    return SetResult(RunInternal(compared, changeList, documents));
  }

  private Task<RedlineSideBySideResponse> RunInternal(
    DocxCompareResponse compared, DocxRedlineChangeListResponse changeList, RedlineViewDocuments documents)
  {
    // This and the source-path check below both throw synchronously, because RunInternal is not
    // async, so neither failure reaches SetResult.
    _cancellationToken.ThrowIfCancellationRequested();

    // The view needs both sources; a failed comparison or missing source cannot be viewed.
    if (compared.LeftSourcePath is null || compared.RightSourcePath is null)
    {
      throw RedlineViewRouting.NotComparedForView();
    }

    var freeTextFont = _desktopSettingsProvider.FreeTextFont;
    // Of the built config, only CommentOptions is used in the request.
    var config = DocxRevisionTask.BuildDocxConfig(_context, freeTextFont);
    // Each side's PDF fields follow documents. When documents is null, PdfFilePath comes from
    // OriginalPdf and the rendered path stays null; otherwise exactly one of the two is set. For
    // example, LeftIsOriginalPdf true gives LeftPdfFilePath = documents.Left and
    // LeftRenderedPdfFilePath = null, and false swaps them. The null case needs LeftInput and
    // RightInput to be set, as the null-forgiving operators assume. Without documents,
    // ShowComments is false.
    var request = new RedlineSideBySideRequest(_context.Id)
    {
      RevisionFilePath = compared.RevisionDocxFilePath,
      LeftSourcePath = compared.LeftSourcePath,
      RightSourcePath = compared.RightSourcePath,
      ChangeListPath = changeList.ChangeListPath,
      TokenProvenancePath = changeList.TokenProvenancePath,
      CommentOptions = config.CommentOptions,
      LeftPdfFilePath = documents is null
        ? RedlineViewDocumentsTask.OriginalPdf(_context, freeTextFont, _context.LeftInput!, _context.Left) : documents.LeftIsOriginalPdf ? documents.Left : null,
      RightPdfFilePath = documents is null
        ? RedlineViewDocumentsTask.OriginalPdf(_context, freeTextFont, _context.RightInput!, _context.Right) : documents.RightIsOriginalPdf ? documents.Right : null,
      LeftRenderedPdfFilePath = documents is not null && !documents.LeftIsOriginalPdf ? documents.Left : null,
      RightRenderedPdfFilePath = documents is not null && !documents.RightIsOriginalPdf ? documents.Right : null,
      ShowComments = documents?.ShowComments ?? false
    };
    return _runnersService
      .RunAsync<RedlineSideBySideResponse>(request, _cancellationToken)
      .WithTracking(TrackingContextFactory.ForComparisonTask(_log, _context, StatisticsEventName.RedlineSideBySide));
  }
}

/// <summary>Display documents and view flags for the side-by-side DOCX redline-view path.</summary>
/// <param name="ShowComments">Whether comments are built into the left and right PDFs.</param>
public sealed record RedlineViewDocuments(
  FilePath Left,
  FilePath Right,
  bool LeftIsOriginalPdf,
  bool RightIsOriginalPdf,
  bool ShowComments);
