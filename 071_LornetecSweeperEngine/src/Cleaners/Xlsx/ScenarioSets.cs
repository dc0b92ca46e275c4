/*
 * Reports and removes whole scenarios blocks from worksheets, one for each worksheet that holds at
 * least one scenario. Each block becomes one Scenarios metadata entry with no details, and the
 * policy's action either keeps the block or removes it along with all of its scenarios.
 */
using Autofac;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Cleaners.Xlsx;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Handles removal of Excel scenario sets.
/// </summary>
internal sealed class ScenarioSets : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var scenario in EnumerateScenarios(doc))
        {
            report.Add(new MetadataEntry.Scenarios());
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx
    )
    {
        foreach (var scenario in EnumerateScenarios(doc))
        {
            var entry = new MetadataEntry.Scenarios();
            var action = policy.GetAction(report.Path, entry);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                // Remove and StringReplace both delete the block together with every scenario
                // inside it.
                case CleaningAction.Remove or CleaningAction.StringReplace:
                    scenario.Remove();
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Unexpected action for scenarios: {action.GetType().Name}"
                    );
            }

            report.Add(entry, action);
        }
    }

    private static IEnumerable<Scenarios> EnumerateScenarios(SpreadsheetDocument doc)
    {
        // Only the first scenarios block of each worksheet is considered, and a block with no
        // Scenario children is neither reported nor removed.
        return doc.WorkbookPart?.WorksheetParts
                .Select(ws => ws.Worksheet?.Elements<Scenarios>().FirstOrDefault())
                .Where(s => s is not null && s.Elements<Scenario>().Any())
                .Select(s => s!)
            ?? Enumerable.Empty<Scenarios>();
    }
}
