using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

//
// Cleaners all for modular actions against the document, in the
// order stated here.
//
internal interface IStep
{
    /// <summary>
    /// The context carries state shared between steps during one workbook clean.
    /// </summary>
    void Scan(SpreadsheetDocument doc, FileScanBuilder report);

    /// <param name="policy">The policy in force, needed by the bulk text replacement step's placeholder expansion.</param>
    void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx);
}
