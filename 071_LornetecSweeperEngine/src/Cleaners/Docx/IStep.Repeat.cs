using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

//
// Cleaners all for modular actions against the document, in the
// order stated here.
//
internal interface IStep
{
    /// <summary>
    /// Steps run in a fixed order, and Scan must only report, never modify the document.
    /// </summary>
    void Scan(DocxDocument doc, FileScanBuilder report);

    /// <param name="policy">The policy in force, needed by the bulk text replacement step's placeholder expansion.</param>
    void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report);
}
