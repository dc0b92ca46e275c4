using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Detects and cleans up custom UI definitions in a DOCX file.
/// Custom UI parts customize the ribbon and other UI elements of the Office file.
/// </summary>
internal class CustomUI : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        // Presence alone is reported; the number and content of the UI parts are not.
        if (doc.CustomUiParts.Any()) report.Add(new MetadataEntry.CustomUI());
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // Copied to a list because deleting parts while enumerating the live collection would
        // change it mid-loop.
        var uiParts = doc.CustomUiParts.ToList();
        if (uiParts.Any())
        {
            var entry = new MetadataEntry.CustomUI();
            // Only Remove acts; any other action, including a string replacement, leaves every UI
            // part in place and adds nothing to the report.
            if (policy.GetAction(report.Path, entry) is CleaningAction.Remove)
            {
                uiParts.ForEach(doc.DeletePart);
            }
        }
    }
}
