/*
 * Routes PDF conversion requests either to DocxLayout or to a fallback converter passed in at
 * construction. Inputs with a non-empty password or a path that is not a DOCX go to the fallback.
 * DOCX inputs go to ConvertDocxToPdf. Validate is always handed to the fallback. When tracked
 * revisions must be accepted, CreateAcceptedCopy writes them out to a temp DOCX, and LogResult
 * summarises a layout run in the shared logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Docx.Common;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Format;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Rendering;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.DocxLayoutWrapper
{
  /// <summary>
  /// IDocxToPdfConverter that delegates inputs that DocxLayout does not implement
  /// and lets DocxLayout render the rest.
  /// </summary>
  public sealed partial class DocxLayoutDocxToPdfConverter : IDocxToPdfConverter
  {
    /// <summary>
    /// Static logger shared by all instances; LogResult writes to it.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DocxLayoutDocxToPdfConverter));

    /// <summary>
    /// Renderer options DocxLayout consumers run with. Sets
    /// <see cref="PdfRenderingOptions.HonorVmlTextDecoration"/>.
    /// </summary>
    private static readonly PdfRenderingOptions RenderOptions = PdfRenderingOptions.Default with
    {
      HonorVmlTextDecoration = true,
    };

    /// <summary>
    /// Fallback converter that receives every Validate call and every input this class does not
    /// route to DocxLayout.
    /// </summary>
    private readonly IDocxToPdfConverter _otherInputsConverter;
    /// <summary>
    /// Source of the temp files that CreateAcceptedCopy writes accepted revisions into.
    /// </summary>
    private readonly ITempFileFactory _tempFileFactory;

    public DocxLayoutDocxToPdfConverter(IDocxToPdfConverter otherInputsConverter, ITempFileFactory tempFileFactory)
    {
      _otherInputsConverter = otherInputsConverter;
      _tempFileFactory = tempFileFactory;
    }

    public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null)
    {
      _otherInputsConverter.Validate(originalFilePath, outputFilePath, password, cancellationToken);
    }

    public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "")
    {
      // A null password counts as no password, so only a non-empty password forces the fallback.
      if (!string.IsNullOrEmpty(password) || !originalFilePath.IsDocx())
      {
        _otherInputsConverter.ConvertFileToPdf(originalFilePath, outputPdfFilePath, password);
        return;
      }

      // This overload has no redline settings, so it always shows comments, passes 0 pages and no
      // cancellation token.
      ConvertDocxToPdf(originalFilePath, outputPdfFilePath, null, true, 0, null);
    }

    public void ConvertFileToPdf(
      string originalFilePath,
      string outputPdfFilePath,
      RedlineSettings redlineSettings,
      bool showComments = true,
      int pagesCount = 0,
      CancellationToken? cancellationToken = null,
      PdfCommentDisplayHint commentDisplayHint = default)
    {
      // Only the path decides routing here; commentDisplayHint reaches only the fallback and is
      // not passed to ConvertDocxToPdf.
      if (!originalFilePath.IsDocx())
      {
        _otherInputsConverter.ConvertFileToPdf(
          originalFilePath,
          outputPdfFilePath,
          redlineSettings,
          showComments,
          pagesCount,
          cancellationToken,
          commentDisplayHint);
        return;
      }

      ConvertDocxToPdf(originalFilePath, outputPdfFilePath, redlineSettings, showComments, pagesCount, cancellationToken);
    }

    /// <summary>
    /// DocxLayout has no redline-acceptance pass, so when revisions need accepting,
    /// accept them up front by writing a temp DOCX with the in-place acceptor and hand
    /// that to DocxLayout.
    /// </summary>
    private DisposableTempFile? CreateAcceptedCopy(string docxPath, bool acceptRevisions)
    {
      // A null result means no copy was written and nothing needs disposing.
      if (!acceptRevisions)
      {
        return null;
      }

      using DocxDocument document = DocxDocument.Open(docxPath);
      // A document without tracked revisions also returns null, which avoids an unneeded temp
      // write.
      if (!TrackedRevisionHelper.HasTrackedRevisions(document))
      {
        return null;
      }

      InPlaceRevisionAcceptor.AcceptRevisionsInPlace(document, preserveAcceptedComments: true);

      // The temp file takes the source's file name, so "report.docx" yields a temp "report.docx".
      DisposableTempFile tempFile = _tempFileFactory.FromFileName(Path.GetFileName(docxPath)).AsDisposable();
      // On success the caller owns the temp file and must dispose it. If the save fails, the temp
      // file is disposed before the rethrow. The opened document is disposed by using in both
      // cases.
      try
      {
        document.SaveAs(tempFile.FilePath);
        return tempFile;
      }
      catch
      {
        tempFile.Dispose();
        throw;
      }
    }

    private static void LogResult(LayoutResult result, int requestedPages, TimeSpan elapsed)
    {
      // Diagnostics are grouped by severity and code and counted, so code C appearing three times
      // at severity S becomes "S:Cx3".
      IEnumerable<string> diagnostics = result.Diagnostics.GroupBy(d => (d.Severity, d.Code)).Select(g => $"{g.Key.Severity}:{g.Key.Code}x{g.Count()}");
      // F0 rounds the elapsed time to whole milliseconds.
      Logger.Info($"DocxLayout rendered {result.Pages.Count} of {requestedPages} pages in {elapsed.TotalMilliseconds:F0} ms; " + $"diagnostics [{string.Join(", ", diagnostics)}]");
    }
  }
}
