using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using static Lornetec.Sweeper.Engine.Policies.CleaningAction;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Cleans the CustomUI parts of a docx file.
/// These parts usually contain the toolbar the file adds to the Office UI.
/// </summary>
internal class CustomUI : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var parts = doc.CustomUiParts;
        if (parts.Any())
        {
            report.Add(new MetadataEntry.CustomUI());
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // The parts are copied to a list so deleting them does not change the collection being
        // walked.
        var parts = doc.CustomUiParts.ToList();
        if (!parts.Any())
        {
            return;
        }

        var entry = new MetadataEntry.CustomUI();
        // Only Remove deletes the parts; any other action, string replacement included, leaves
        // them in place.
        if (policy.GetAction(report.Path, entry) is Remove)
        {
            parts.ForEach(doc.DeletePart);
        }
    }
}
