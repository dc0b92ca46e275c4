namespace Lornetec.Docx.Common;

/// <summary>
/// An interface for a class that converts a .doc or a .docx to a PDF.
/// </summary>
public interface IOfficeFileConverter
{
   /// <summary>
   /// Validates a file conversion based on specified paths.
   /// </summary>
   /// <param name="originalFilePath">Original document file path.</param>
   /// <param name="outputFilePath">Output document file path.</param>
   /// <param name="password">A password.</param>
   /// <param name="cancellationToken">Cancellation token.</param>
   void Validate(
      string originalFilePath,
      string outputFilePath,
      string password,
      CancellationToken? cancellationToken = null);

   /// <summary>
   /// Converts a file from one format to another based on specified paths.
   /// </summary>
   /// <param name="originalFilePath">Original document file path</param>
   /// <param name="outputPdfFilePath">Output pdf document file path</param>
   /// <param name="password">A password; defaults to an empty string.</param>
   void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "");
}
