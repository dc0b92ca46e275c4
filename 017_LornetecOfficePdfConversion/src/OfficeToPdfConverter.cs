/*
 * Picks a converter for an Office file by its extension and runs its Validate with the given
 * paths, password and optional cancellation token. Presentations go to the shared Aspose slides
 * converter, Word-handled files to the injected DOCX-to-PDF converter, and Excel workbooks or
 * range selections to the Aspose cells converter. Any other extension throws
 * NotImplementedException.
 */
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.Aspose.Words;
using Lornetec.Docx.Common;
using Lornetec.Office.PowerPoint;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using System.Threading;

namespace Lornetec.OfficePdfConversion
{
    public sealed class OfficeToPdfConverter
    {
        private readonly AsposeXlsxConverter asposeXlsxConverter;

        private readonly AsposePptxConverter asposePptxConverter;

        private readonly IDocxToPdfConverter docxToPdfConverter;

        public OfficeToPdfConverter(
            IDocxToPdfConverter docxToPdfConverter,
            AsposeXlsxConverter asposeXlsxConverter,
            AsposePptxConverter asposePptxConverter)
        {
            this.docxToPdfConverter = docxToPdfConverter;
            this.asposeXlsxConverter = asposeXlsxConverter;
            this.asposePptxConverter = asposePptxConverter;
        }

        public void Validate(
            string originalFilePath,
            string outputFilePath,
            string password,
            CancellationToken? cancellationToken = default)
        {
            // A converter that is IDisposable and created per call is disposed after the call;
            // the injected converters are shared and are left alive.
            var converter = GetConverter(originalFilePath);
            try
            {
                converter.Validate(originalFilePath, outputFilePath, password, cancellationToken);
            }
            finally
            {
                // Reference checks keep the three shared converters alive. Only an instance
                // created inside GetConverter, such as a PowerPointApi, is disposed, and only if
                // it implements IDisposable.
                if (!ReferenceEquals(converter, docxToPdfConverter)
                    && !ReferenceEquals(converter, asposeXlsxConverter)
                    && !ReferenceEquals(converter, asposePptxConverter))
                {
                    (converter as System.IDisposable)?.Dispose();
                }
            }
        }

        private IOfficeFileConverter GetConverter(FilePath filePath)
        {
            // Word is tested first, so a path that matches several checks goes to the DOCX-to-PDF
            // converter.
            if (filePath.IsHandledByWord())
            {
                return docxToPdfConverter;
            }
            if (filePath.IsPowerPointPresentation())
            {
                return new PowerPointApi();
            }
            if (filePath.IsExcelWorkbook() || filePath.HasExcelRangeSelectionExtension())
            {
                return asposeXlsxConverter;
            }

            // Thrown before Validate reaches its try block, so nothing needs disposing.
            throw new System.NotImplementedException("Unknown office file extension.");
        }

        /// <summary>
        /// Catches presentations on the string path and returns the shared asposePptxConverter.
        /// Only other paths are converted to FilePath and checked again.
        /// </summary>
        private IOfficeFileConverter GetConverter(string filePath) =>
            filePath.IsPowerPointPresentation()
                ? asposePptxConverter
                : GetConverter((FilePath)filePath);
    }
}
