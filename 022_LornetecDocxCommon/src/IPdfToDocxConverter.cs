/*
 * Declares converting a PDF at one path into a DOCX at another, with line-number stripping off by
 * default.
 */
namespace Lornetec.Docx.Common;

public interface IPdfToDocxConverter
{
   void ConvertFileToDocx(
      string originalFilePath,
      string outputFilePath,
      bool stripLineNumbers = false,
      CancellationToken cancellationToken = default);
}
