/*
 * Declares conversion of plain text, from a file or from raw bytes, into a PDF written to an
 * output path.
 */
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

public interface ITextToPdfConverter
{
    public void GeneratePdfForTxtFile(FilePath originalFile, FilePath outputFilePath, string fontFamily = "Calibri", Directory? workingDir = null);
    public void GeneratePdfForTxtFile(byte[] inputBytes, FilePath outputFilePath, string fontFamily = "Calibri", Directory? workingDir = null);
}
