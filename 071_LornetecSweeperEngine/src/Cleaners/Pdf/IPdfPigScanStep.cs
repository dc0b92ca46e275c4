/*
 * A scan-only PDF step that works on a PdfPig PdfDocument, given a configuration and a report
 * builder.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using UglyToad.PdfPig;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal interface IPdfPigScanStep
    {
        void Scan(Config config, PdfDocument doc, FileScanBuilder report);
    }
}
