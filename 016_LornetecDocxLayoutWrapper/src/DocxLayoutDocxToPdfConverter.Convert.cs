using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Rendering.Pdf;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.DocxLayoutWrapper
{
  public sealed partial class DocxLayoutDocxToPdfConverter
  {
    /// <summary>
    /// Parses the DOCX, lays it out and renders the pages to PDF. Without redline settings the
    /// tracked revisions are accepted first (DocxLayout renders the accepted view); a positive
    /// page count renders only that many leading pages.
    /// </summary>
    private void ConvertDocxToPdf(
      string docxPath,
      string outputPdfPath,
      RedlineSettings? redlineSettings,
      bool showComments,
      int pagesCount,
      CancellationToken? cancellationToken)
    {
      CancellationToken token = cancellationToken ?? CancellationToken.None;
      Stopwatch stopwatch = Stopwatch.StartNew();
      using DisposableTempFile? acceptedCopy = CreateAcceptedCopy(docxPath, acceptRevisions: redlineSettings is null);
      string sourcePath = acceptedCopy is null ? docxPath : acceptedCopy.FilePath;

      DocumentModel document = new DocxParser().Parse(sourcePath);
      token.ThrowIfCancellationRequested();
      LayoutResult result = new LayoutEngine().Layout(document);
      if (pagesCount > 0 && result.Pages.Count > pagesCount)
      {
        result = result with { Pages = result.Pages.Take(pagesCount).ToArray() };
      }

      token.ThrowIfCancellationRequested();
      new PdfRenderer().Render(result, outputPdfPath, RenderOptions, token);
      LogResult(result, pagesCount, stopwatch.Elapsed);
    }
  }
}
