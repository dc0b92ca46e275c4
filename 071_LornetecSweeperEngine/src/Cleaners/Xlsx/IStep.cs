/*
 * A spreadsheet step whose Clean, unlike in the other formats, also takes an XlsxCleaningContext
 * passed in by the caller.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    internal interface IStep
    {
        void Scan(SpreadsheetDocument doc, FileScanBuilder report);
        void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx);
    }
}
