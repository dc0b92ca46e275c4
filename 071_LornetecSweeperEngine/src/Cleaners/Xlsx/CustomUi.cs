/*
 * Reports and optionally deletes the package's custom ribbon UI parts. It records a single
 * CustomUI entry however many such parts exist. Clean asks the policy once and deletes every part
 * only when the action is Remove; any other action is recorded and leaves the parts in place.
 */
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

internal sealed class CustomUi : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        if (HasCustomUi(doc))
        {
            report.Add(new MetadataEntry.CustomUI());
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        if (!HasCustomUi(doc))
        {
            return;
        }

        var key = new MetadataEntry.CustomUI();
        var action = policy.GetAction(report.Path, key);

        if (action is CleaningAction.Remove)
        {
            // The parts are copied to a list first, because deleting them while enumerating the
            // live part collection would change it under the loop.
            foreach (var part in doc.GetPartsOfType<CustomUIPart>().ToList())
            {
                doc.DeletePart(part);
            }
        }

        report.Add(key, action);
    }

    private static bool HasCustomUi(SpreadsheetDocument doc)
    {
        return doc.GetPartsOfType<CustomUIPart>().Any();
    }
}
