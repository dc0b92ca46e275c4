/*
 * Reports each workbook defined name with its formula text and, when cleaning, keeps, deletes or
 * rewrites it as the policy decides. Scan and Clean read the same sequence from GetDefinedNames
 * and skip names whose Name attribute is null or empty. Clean applies the chosen action to the
 * element first and then records the entry with that action.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using JetBrains.Annotations;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Removes defined names, which can contain references to hidden sheets or defined macro functions.
/// </summary>
[UsedImplicitly]
internal sealed class DefinedNames : IStep
{

    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var definedName in GetDefinedNames(doc))
        {
            var name = definedName.Name?.Value;
            if (string.IsNullOrEmpty(name)) continue;

            // InnerText of a defined name is the formula or reference it stands for, such as a
            // sheet range, and is reported alongside the name.
            report.Add(new MetadataEntry.DefinedName(name, definedName.InnerText));
        }
    }

    public void Clean(
        IPolicy policy,
        DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        // The list is required because Remove detaches elements from the parent being iterated,
        // which would disturb a live enumeration.
        foreach (var definedName in GetDefinedNames(doc).ToList())
        {
            var name = definedName.Name?.Value;
            if (string.IsNullOrEmpty(name)) continue;

            var meta = new MetadataEntry.DefinedName(name, definedName.InnerText);
            var action = policy.GetAction(report.Path, meta);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                    // The whole element goes, so the name itself disappears from the workbook, not
                    // only its formula.
                    definedName.Remove();
                    break;
                case CleaningAction.StringReplace replace:
                    // Only the formula text is replaced; the name and its other attributes stay.
                    definedName.Text = replace.Value;
                    break;
                default:
                    throw new InvalidOperationException(
                        $"Unexpected action for defined names: {action.GetType().Name}");
            }

            report.Add(meta, action);
        }
    }

    private static IEnumerable<DefinedName> GetDefinedNames(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc)
    {
        var definedNames = doc.WorkbookPart?.Workbook?.DefinedNames;
        return definedNames is not null
            ? definedNames.Elements<DefinedName>()
            : [];
    }
}
