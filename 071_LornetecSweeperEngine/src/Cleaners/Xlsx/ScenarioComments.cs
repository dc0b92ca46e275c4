/*
 * Reports and cleans the comment text on each scenario in every worksheet's scenarios blocks. Scan
 * and Clean use the same enumeration and skip scenarios whose comment is null or empty, so only
 * non-empty comments are reported or passed to the policy. The policy's action then keeps the
 * comment, removes it, or replaces its text.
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
/// Handles removal of comments from Excel scenarios.
/// </summary>
internal sealed class ScenarioComments : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (Scenario scenario in EnumerateScenarios(doc))
        {
            string? comment = scenario.Comment?.Value;
            if (!string.IsNullOrEmpty(comment))
            {
                // A scenario without a name is reported under an empty name rather than skipped.
                string name = scenario.Name?.Value ?? string.Empty;
                report.Add(new MetadataEntry.ScenarioComment(name, comment));
            }
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx
    )
    {
        // The scenarios are collected up front, so the edits made in the loop happen after the
        // walk over the element tree has finished.
        foreach (Scenario scenario in EnumerateScenarios(doc).ToList())
        {
            string? comment = scenario.Comment?.Value;
            if (!string.IsNullOrEmpty(comment))
            {
                string name = scenario.Name?.Value ?? string.Empty;
                var entry = new MetadataEntry.ScenarioComment(name, comment);
                var action = policy.GetAction(report.Path, entry);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        break;

                    case CleaningAction.Remove:
                        // Setting Comment to null drops the attribute, but the scenario and its
                        // name stay in place.
                        scenario.Comment = null;
                        break;

                    case CleaningAction.StringReplace replace:
                        // The replacement text overwrites the comment.
                        scenario.Comment = replace.Value;
                        break;

                    default:
                        throw new InvalidOperationException(
                            $"Unexpected action for scenario comments: {action.GetType().Name}"
                        );
                }

                report.Add(entry, action);
            }
        }
    }

    private static IEnumerable<Scenario> EnumerateScenarios(SpreadsheetDocument doc)
    {
        // If there is no workbook part, or a worksheet part has no loaded Worksheet, this gives an
        // empty sequence instead of null.
        return doc.WorkbookPart?.WorksheetParts
                .SelectMany(ws => ws.Worksheet?.Elements<Scenarios>()
                    .SelectMany(s => s.Elements<Scenario>())
                    ?? Array.Empty<Scenario>())
            ?? Array.Empty<Scenario>();
    }
}
