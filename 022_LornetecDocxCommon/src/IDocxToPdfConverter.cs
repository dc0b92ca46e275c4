using Lornetec.Docx.Common.Settings;

namespace Lornetec.Docx.Common;

/// <summary>
/// An interface for a class that converts a DOCX to a PDF.
/// </summary>
public interface IDocxToPdfConverter : IOfficeFileConverter
{
   /// <summary>
   /// Converts a DOCX at a given path into a PDF at another.
   /// </summary>
   /// <param name="originalFilePath">The path to the DOCX to convert.</param>
   /// <param name="outputPdfFilePath">
   /// The path to convert the DOCX to (the produced PDF).
   /// </param>
   /// <param name="redlineSettings">
   /// The settings to use when displaying revisions.
   /// </param>
   /// <param name="showComments">Indicates whether to show comments.</param>
   /// <param name="pagesCount">Specifies how much pages from document will be rendered. Value is read only once by conversion process and may affect in decreasing the memory usage.</param>
   /// <param name="cancellationToken">If set, the cancellation token to use to cancel the conversion.</param>
   /// <param name="commentDisplayHint">
   /// Specifies where comments should be displayed in the generated PDF.
   /// See <see cref="PdfCommentDisplayHint"/>.
   /// </param>
   void ConvertFileToPdf(
      string originalFilePath,
      string outputPdfFilePath,
      RedlineSettings redlineSettings,
      bool showComments = true,
      int pagesCount = 0,
      CancellationToken? cancellationToken = null,
      PdfCommentDisplayHint commentDisplayHint = PdfCommentDisplayHint.Default);
}
