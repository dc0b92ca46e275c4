/*
 * Reports and edits two values on each worksheet's sheet properties element: the code name and the
 * tab colour. Scan and Clean both walk the sheets through EnumerateSheetProperties, which follows
 * each Sheet entry's relationship id to its worksheet part. The two values are handled
 * independently, each with its own policy lookup and report entry, so one can be kept while the
 * other is removed. FormatTabColor turns a colour into text so it can be reported and matched like
 * a code name.
 */
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// XLSX step that removes worksheet code name and tab colour.
/// </summary>
internal sealed class WorksheetProperties : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        // Both values become WorksheetProperty entries, and the tabColor prefix from
        // FormatTabColor is what tells a colour apart from a code name.
        foreach ((string sheetName, SheetProperties sheetProperties) in EnumerateSheetProperties(doc))
        {
            string? codeName = sheetProperties.CodeName?.Value;
            // A code name that is absent or empty yields no entry.
            if (!string.IsNullOrEmpty(codeName))
            {
                report.Add(new MetadataEntry.WorksheetProperty(sheetName, codeName));
            }

            TabColor? tabColorElement = sheetProperties.TabColor;
            if (tabColorElement is not null)
            {
                string colorValue = FormatTabColor(tabColorElement);
                report.Add(new MetadataEntry.WorksheetProperty(sheetName, colorValue));
            }
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        // ToList finishes the sheet walk before any properties element is changed.
        foreach ((string sheetName, SheetProperties sheetProperties) in EnumerateSheetProperties(doc).ToList())
        {
            string? codeName = sheetProperties.CodeName?.Value;

            if (!string.IsNullOrEmpty(codeName))
            {
                MetadataEntry historyItem = new MetadataEntry.WorksheetProperty(sheetName, codeName);
                CleaningAction action = policy.GetAction(report.Path, historyItem);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        // leaves code name unchanged
                        break;
                    case CleaningAction.Remove:
                        // Setting null drops the codeName attribute from the element.
                        sheetProperties.CodeName = null;
                        break;
                    case CleaningAction.StringReplace replace:
                        // StringReplace writes its replacement text as the new code name.
                        sheetProperties.CodeName = replace.Value;
                        break;
                    default:
                        throw new System.InvalidOperationException($"Unexpected action for worksheet properties: {action.GetType().Name}");
                }

                // The entry is recorded only after the switch, so an action that throws leaves no
                // entry for this value.
                report.Add(historyItem, action);
            }

            TabColor? tabColor = sheetProperties.TabColor;
            if (tabColor is not null)
            {
                string colorValue = FormatTabColor(tabColor);
                MetadataEntry historyItem = new MetadataEntry.WorksheetProperty(sheetName, colorValue);
                CleaningAction action = policy.GetAction(report.Path, historyItem);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        // leaves colour unchanged
                        break;
                    case CleaningAction.Remove:
                        sheetProperties.TabColor = null;
                        break;
                    // Tab colours can only be kept or dropped, so a replacement string is
                    // rejected.
                    case CleaningAction.StringReplace:
                        throw new System.InvalidOperationException("Replacing worksheet tab colors is not supported.");
                    default:
                        throw new System.InvalidOperationException($"Unexpected action for worksheet properties: {action.GetType().Name}");
                }

                report.Add(historyItem, action);
            }
        }
    }

    /// <summary>
    /// Lazily yields pairs of sheet name and properties element. A sheet is skipped when it has no
    /// relationship id, when the id points to something other than a worksheet part (such as a
    /// chart sheet), or when its worksheet has no sheet properties.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<(string SheetName, SheetProperties SheetProperties)> EnumerateSheetProperties(SpreadsheetDocument doc)
    {
        WorkbookPart? workbookPart = doc.WorkbookPart;
        if (workbookPart?.Workbook?.Sheets is null)
        {
            yield break;
        }

        foreach (Sheet sheet in workbookPart.Workbook.Sheets.OfType<Sheet>())
        {
            string? relId = sheet.Id?.Value;
            if (string.IsNullOrEmpty(relId))
            {
                continue;
            }

            if (workbookPart.GetPartById(relId) is not WorksheetPart worksheetPart)
            {
                continue;
            }

            SheetProperties? sheetProperties = worksheetPart.Worksheet?.SheetProperties;
            if (sheetProperties is null)
            {
                continue;
            }

            // A sheet without a name attribute is reported under an empty name.
            string sheetName = sheet.Name?.Value ?? string.Empty;
            yield return (sheetName, sheetProperties);
        }
    }

    /// <summary>
    /// Picks the first colour attribute present, in the order rgb, theme, indexed. For example,
    /// Theme 4 with no Rgb gives tabColor:theme-4, an Rgb value wins over any Theme, and a colour
    /// with none of the three gives plain tabColor.
    /// </summary>
    private static string FormatTabColor(TabColor colorElement)
    {
        if (colorElement.Rgb?.Value is not null)
        {
            return $"tabColor:{colorElement.Rgb.Value}";
        }
        if (colorElement.Theme?.Value is not null)
        {
            return $"tabColor:theme-{colorElement.Theme.Value}";
        }
        if (colorElement.Indexed?.Value is not null)
        {
            return $"tabColor:indexed-{colorElement.Indexed.Value}";
        }
        return "tabColor";
    }
}
