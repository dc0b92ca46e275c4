/*
 * Finds sheets whose state is hidden or very hidden and reports or deletes them. Clean removes
 * each chosen Sheet entry from the workbook and deletes the worksheet part its relationship id
 * points to. If anything was removed, it then marks the calculation chain as stale on the shared
 * cleaning context and saves the workbook XML. Preserved sheets are kept but still reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    internal sealed class HiddenSheets : IStep
    {
        public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
        {
            foreach (var sheet in EnumerateHiddenSheets(doc))
            {
                string? name = sheet.Name?.Value;
                report.Add(new MetadataEntry.HiddenSheet(name));
            }
        }

        public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
        {
            WorkbookPart? wbPart = doc.WorkbookPart;
            if (wbPart?.Workbook?.Sheets is null)
            {
                return;
            }

            // Set by any removal; it gates the calc-chain flag and the single save after the loop.
            bool removedAny = false;

            // Listed up front because removing Sheet elements while enumerating Sheets.Elements
            // would change the sequence being read.
            foreach (var sheet in EnumerateHiddenSheets(doc).ToList())
            {
                var entry = new MetadataEntry.HiddenSheet(sheet.Name?.Value);
                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        // Preserved.
                        break;
                    case CleaningAction.Remove:
                    case CleaningAction.StringReplace:
                        // The relationship id is read off the Sheet before it is detached. An
                        // empty or missing id skips part deletion, so only the Sheet entry is
                        // removed.
                        string? rid = sheet.Id?.Value;
                        sheet.Remove();

                        // Drop the orphaned workbook relationship and part so the sheet name can't
                        // still be found via workbook rels or [Content_Types].xml.
                        if (!string.IsNullOrEmpty(rid))
                        {
                            var part = wbPart.Parts.FirstOrDefault(p => p.RelationshipId == rid).OpenXmlPart;
                            if (part is not null)
                            {
                                wbPart.DeletePart(part);
                            }
                        }

                        removedAny = true;
                        break;
                    default:
                        throw new InvalidOperationException(
                            "Unexpected action for hidden sheets: " + action.GetType().Name);
                }

                report.Add(entry, action);
            }

            // Skipped when nothing was removed, so an all-preserve pass leaves the workbook part
            // and the context flag untouched.
            if (removedAny)
            {
                // Excel will rebuild on open; safer than leaving a chain that references removed sheets.
                ctx.CalcChainDirty = true;
                wbPart.Workbook.Save();
            }
        }

        private static IEnumerable<Sheet> EnumerateHiddenSheets(SpreadsheetDocument doc)
        {
            var sheets = doc.WorkbookPart?.Workbook?.Sheets;
            if (sheets is null)
            {
                return Enumerable.Empty<Sheet>();
            }

            // Sheets with no state attribute or a visible state count as shown and are skipped.
            return sheets.Elements<Sheet>()
                .Where(sheet =>
                    sheet.State?.Value == SheetStateValues.Hidden
                    || sheet.State?.Value == SheetStateValues.VeryHidden);
        }
    }
}
