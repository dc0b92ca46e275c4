/*
 * Reports the comment attached to each workbook defined name and, when cleaning, keeps, drops or
 * rewrites that comment as the policy decides. Scan and Clean walk the same sequence from
 * GetDefinedNames, and both skip names whose comment is null or empty, so only comments with text
 * are reported or touched. Clean asks the policy for one action per name, applies it to the
 * element in place, then records the entry together with that action.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using JetBrains.Annotations;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Removes comments (annotations) on defined names.
/// </summary>
[UsedImplicitly]
internal sealed class DefinedNameComments : IStep
{

    public void Scan(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var definedName in GetDefinedNames(doc))
        {
            var comment = definedName.Comment?.Value;
            if (string.IsNullOrEmpty(comment)) continue;

            // A defined name without a Name attribute still has its comment reported, under an
            // empty name.
            var name = definedName.Name?.Value ?? string.Empty;
            report.Add(new MetadataEntry.DefinedNameComment(name, comment!));
        }
    }

    public void Clean(
        IPolicy policy,
        DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        // The sequence is copied into a list before any element is edited inside the loop.
        foreach (var definedName in GetDefinedNames(doc).ToList())
        {
            var comment = definedName.Comment?.Value;
            if (string.IsNullOrEmpty(comment)) continue;

            var name = definedName.Name?.Value ?? string.Empty;
            var meta = new MetadataEntry.DefinedNameComment(name, comment!);
            var action = policy.GetAction(report.Path, meta);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                    // Setting the attribute property to null drops the comment attribute from the
                    // element entirely.
                    definedName.Comment = null;
                    break;
                case CleaningAction.StringReplace replace:
                    definedName.Comment = replace.Value;
                    break;
                default:
                    // Only Preserve, Remove and StringReplace are meaningful here, so any other
                    // action throws instead of silently leaving the comment as it was.
                    throw new InvalidOperationException(
                        $"Unexpected action for defined name comments: {action.GetType().Name}");
            }

            // Recorded after the edit and for Preserve too, so the report lists every commented
            // name the policy was asked about.
            report.Add(meta, action);
        }
    }

    private static IEnumerable<DefinedName> GetDefinedNames(DocumentFormat.OpenXml.Packaging.SpreadsheetDocument doc)
    {
        // Any missing link from document to defined-names element yields an empty sequence, so
        // both passes do nothing on such a workbook.
        var definedNames = doc.WorkbookPart?.Workbook?.DefinedNames;
        return definedNames is not null
            ? definedNames.Elements<DefinedName>()
            : [];
    }
}
