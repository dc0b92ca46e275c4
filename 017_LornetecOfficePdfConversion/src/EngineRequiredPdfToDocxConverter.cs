/*
 * Serves as the PDF-to-DOCX converter whose ConvertFileToDocx ignores every argument, cancellation
 * token included, and always throws InvalidOperationException, so no file is written.
 */
using Lornetec.Docx.Common;
using System.Threading;

namespace Lornetec.OfficePdfConversion
{
    public sealed class EngineRequiredPdfToDocxConverter : IPdfToDocxConverter
    {
        public void ConvertFileToDocx(
            string originalFilePath,
            string outputFilePath,
            bool stripLineNumbers = false,
            CancellationToken cancellationToken = default)
        {
            throw new System.InvalidOperationException("The request carries no PDF-to-Word engine.");
        }
    }
}
