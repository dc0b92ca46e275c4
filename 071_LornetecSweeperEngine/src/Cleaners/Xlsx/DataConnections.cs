/*
 * Handles the workbook's connections parts. Scan reports one DataConnections entry when some part
 * holds at least one Connection element. Clean acts whenever any connections part exists: it
 * applies one policy action to every part, deleting them all on Remove, leaving them on Preserve
 * and throwing otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class DataConnections : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        if (HasDataConnections(doc))
        {
            report.Add(new MetadataEntry.DataConnections());
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        var cps = DataConnectionsParts(doc).ToList();

        if (cps.Count == 0)
        {
            return;
        }

        var key = new MetadataEntry.DataConnections();
        var action = policy.GetAction(report.Path, key);

        // ReSharper disable once ConvertIfStatementToSwitchStatement
        if (action is CleaningAction.Remove)
        {
            foreach (var cp in cps)
            {
                // The parts came from the workbook part, so it is present whenever this loop runs.
                doc.WorkbookPart?.DeletePart(cp);
            }
        }
        else if (action is CleaningAction.Preserve)
        {
        }
        else
        {
            throw new System.InvalidOperationException(
                $"Unexpected action for data connections: {action.GetType().Name}");
        }

        report.Add(key, action);
    }

    private static bool HasDataConnections(SpreadsheetDocument doc)
    {
        // A part whose Connections root is missing or empty does not count.
        return DataConnectionsParts(doc).Any(p => p.Connections?.Elements<DocumentFormat.OpenXml.Spreadsheet.Connection>().Any() == true);
    }

    private static IEnumerable<ConnectionsPart> DataConnectionsParts(SpreadsheetDocument doc)
    {
        // A document without a workbook part yields an empty sequence.
        return doc.WorkbookPart?.GetPartsOfType<ConnectionsPart>() ?? [];
    }
}
