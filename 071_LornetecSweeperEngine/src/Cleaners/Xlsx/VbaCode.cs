/*
 * Detects and removes the workbook's VBA project part. Scan records one entry when the workbook
 * part holds a VbaProjectPart. Clean asks the policy about that same entry, deletes the part for
 * Remove or StringReplace, and leaves it for Preserve.
 */
using DocumentFormat.OpenXml.Packaging;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// XLSX step that removes VBA / macros parts.
/// </summary>
internal sealed class VbaCode : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        if (doc.WorkbookPart?.VbaProjectPart is null)
        {
            return;
        }

        report.Add(new MetadataEntry.VbaCode("VBA project present"));
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        if (doc.WorkbookPart?.VbaProjectPart is not VbaProjectPart vbaProjectPart)
        {
            return;
        }

        MetadataEntry historyItem = new MetadataEntry.VbaCode("VBA project present");
        CleaningAction action = policy.GetAction(report.Path, historyItem);

        // The entry is recorded before the action is applied, so it appears even when the action
        // is unsupported and the method throws.
        report.Add(historyItem, action);

        if (action is CleaningAction.Preserve)
        {
            return;
        }

        if (action is CleaningAction.Remove || action is CleaningAction.StringReplace)
        {
            doc.WorkbookPart.DeletePart(vbaProjectPart);
            return;
        }

        throw new System.InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
    }
}
