/*
 * Detects and optionally deletes custom XML parts attached either directly to the package or to
 * the workbook part. Both kinds are treated as one CustomXml entry with a single policy decision.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class CustomXml : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        if (doc.GetPartsOfType<CustomXmlPart>().Any() ||
            doc.WorkbookPart?.GetPartsOfType<CustomXmlPart>().Any() == true)
        {
            report.Add(new MetadataEntry.CustomXml());
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        var customParts = doc.GetPartsOfType<CustomXmlPart>().ToList();
        var workbookPart = doc.WorkbookPart;
        // With no workbook part, an empty list stands in, so the workbook deletion below never
        // runs against a null part.
        var workbookCustomParts = workbookPart?.GetPartsOfType<CustomXmlPart>().ToList()
            ?? new System.Collections.Generic.List<CustomXmlPart>();

        if (customParts.Count == 0 && workbookCustomParts.Count == 0)
        {
            return;
        }

        var key = new MetadataEntry.CustomXml();
        var action = policy.GetAction(report.Path, key);

        // ReSharper disable once ConvertIfStatementToSwitchStatement
        if (action is CleaningAction.Remove)
        {
            // Both lists were materialised earlier, so deleting parts does not disturb the
            // enumeration.
            customParts.ForEach(p => doc.DeletePart(p));
            workbookCustomParts.ForEach(p => workbookPart.DeletePart(p));
        }
        else if (action is CleaningAction.Preserve)
        {
        }
        else
        {
            // Throwing here skips the report entry, so only Remove and Preserve are ever recorded.
            throw new System.InvalidOperationException(
                $"Unexpected action for custom XML parts: {action.GetType().Name}");
        }

        report.Add(key, action);
    }
}
