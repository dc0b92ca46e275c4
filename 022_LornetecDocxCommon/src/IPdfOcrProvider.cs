using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.Common;

/// <summary>
/// A interface for OCRing PDFs.
/// </summary>
public interface IPdfOcrProvider
{
   /// <summary>
   /// Converts a scanned PDF into a searchable one using optical character recognition (OCR).
   /// </summary>
   /// <param name="scannedPdf">The path to the scanned PDF.</param>
   /// <param name="searchablePdf">
   /// The path to store the produced searchable PDF at.
   /// </param>
   /// <param name="cancellationToken">
   /// The cancellation token to use in canceling the PDF process.
   /// </param>
   void ConvertFileToSearchablePdf(
      FilePath scannedPdf,
      FilePath searchablePdf,
      CancellationToken cancellationToken);
}
