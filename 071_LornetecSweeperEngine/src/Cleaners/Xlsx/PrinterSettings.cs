/*
 * Finds printer settings parts attached to worksheet parts of a spreadsheet package, reports them
 * when scanning, and when cleaning asks the policy about each one and deletes it unless it is
 * preserved. Scan and Clean use the same lazy enumeration, which pairs each matching child part
 * with its owning worksheet part and a sheet name looked up in the workbook's sheet list, so both
 * passes build the same identifiers.
 */
using Autofac;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Cleaners;
using Lornetec.Sweeper.Engine.Cleaners.Xlsx;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Handles removal of printer settings parts from xlsx packages.
/// </summary>
internal sealed class PrinterSettings : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        foreach (var (sheetName, part) in EnumeratePrinterSettingsParts(doc))
        {
            // The identifier is the sheet name, a colon and the part URI; if no sheet entry
            // matched, the name is empty and the identifier is only the URI.
            var identifier = string.IsNullOrEmpty(sheetName)
                ? part.OpenXmlPart.Uri.ToString()
                : $"{sheetName}:{part.OpenXmlPart.Uri}";
            report.Add(new MetadataEntry.PrinterSettings(identifier));
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx
    )
    {
        // The enumeration is copied to a list first because deleting parts while the lazy iterator
        // is still walking ws.Parts would change the collection being enumerated.
        foreach (var (sheetName, part, worksheetPart) in EnumeratePrinterSettings(doc).ToList())
        {
            var identifier = string.IsNullOrEmpty(sheetName)
                ? part.OpenXmlPart.Uri.ToString()
                : $"{sheetName}:{part.OpenXmlPart.Uri}";
            var entry = new MetadataEntry.PrinterSettings(identifier);

            var action = policy.GetAction(report.Path, entry);

            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                // StringReplace is handled the same as Remove, so the whole part is deleted.
                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    worksheetPart.TryDeletePart(part.OpenXmlPart);
                    break;

                default:
                    throw new InvalidOperationException(
                        $"Unexpected action for printer settings: {action.GetType().Name}"
                    );
            }

            report.Add(entry, action);
        }
    }

    private static IEnumerable<(string sheetName, IdPartPair part)> EnumeratePrinterSettingsParts(
        SpreadsheetDocument doc
    ) => EnumeratePrinterSettings(doc).Select(t => (t.sheetName, t.part));

    private static IEnumerable<(string sheetName, IdPartPair part, WorksheetPart worksheetPart)> EnumeratePrinterSettings(
        SpreadsheetDocument doc
    )
    {
        var workbookPart = doc.WorkbookPart;

        // Without a sheet list nothing is yielded, even if worksheet parts exist.
        if (workbookPart?.Workbook?.Sheets is null)
        {
            yield break;
        }

        foreach (
            var ws in workbookPart.WorksheetParts.ToList()
        )
        {
            // The name comes from the Sheet whose Id matches this worksheet part's relationship
            // id; no match or no name gives an empty string.
            var sheetName =
                workbookPart
                    .Workbook!.Sheets!.OfType<DocumentFormat.OpenXml.Spreadsheet.Sheet>()
                    .FirstOrDefault(s =>
                        s.Id?.Value == workbookPart.GetIdOfPart(ws)
                    )
                    ?.Name
                    ?.Value
                ?? string.Empty;

            foreach (
                var part in ws.Parts.Where(p =>
                    IsPrinterSettings(p.OpenXmlPart)
                )
            )
            {
                yield return (sheetName, part, ws);
            }
        }
    }

    /// <summary>
    /// The match is a case-insensitive substring test on the part's content type.
    /// </summary>
    private static bool IsPrinterSettings(OpenXmlPart part) =>
        part.ContentType.Contains(
            "printerSettings",
            StringComparison.OrdinalIgnoreCase
        );
}
