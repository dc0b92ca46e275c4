/*
 * Finds rows that won't show, either flagged hidden or given a custom height of zero or less, and
 * reports or unhides them. Each row is labelled with its sheet name and row number, and the sheet
 * names are resolved through a relationship-id map of the workbook's sheets. Clean lists the rows
 * first and asks the policy about each one. For Remove or StringReplace it strips the hiding
 * attributes in place. Every row found is reported with its action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    internal sealed class HiddenRows : IStep
    {
        public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
        {
            foreach (var r in EnumerateHiddenRows(doc))
            {
                report.Add(new MetadataEntry.HiddenRows(r.Label));
            }
        }

        public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
        {
            foreach (var r in EnumerateHiddenRows(doc).ToList())
            {
                var entry = new MetadataEntry.HiddenRows(r.Label);
                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        // Preserved.
                        break;
                    case CleaningAction.Remove:
                    case CleaningAction.StringReplace:
                        ClearHiddenFlags(r.Row);
                        break;
                    default:
                        throw new InvalidOperationException(
                            "Unexpected action for hidden rows: " + action.GetType().Name);
                }

                report.Add(entry, action);
            }
        }

        /// <summary>
        /// Keeps the row but returns it to default height. For example, ht="0" with
        /// customHeight="1" loses both attributes, while a positive custom height is left as it is.
        /// </summary>
        private static void ClearHiddenFlags(Row row)
        {
            row.Hidden = null;

            // A zero or negative custom height also keeps the row invisible, so drop it as well.
            if (row.Height is { Value: <= 0 })
            {
                row.Height = null;
                row.CustomHeight = null;
            }
        }

        private static IEnumerable<HiddenRowInfo> EnumerateHiddenRows(SpreadsheetDocument doc)
        {
            var wbPart = doc.WorkbookPart;
            if (wbPart?.Workbook?.Sheets is null)
            {
                return Enumerable.Empty<HiddenRowInfo>();
            }

            // Built once per call and shared by every worksheet lookup below.
            var sheetNameByWorksheetRelId = SheetRefs.BuildSheetNamesByRelId(wbPart);

            return wbPart.WorksheetParts.SelectMany(worksheetPart =>
            {
                if (worksheetPart.Worksheet is null)
                {
                    return Enumerable.Empty<HiddenRowInfo>();
                }

                string sheetName = SheetRefs.GetSheetName(wbPart, sheetNameByWorksheetRelId, worksheetPart, "Sheet");

                return worksheetPart.Worksheet.Descendants<Row>()
                    .Where(IsEffectivelyHidden)
                    .Select(row => new HiddenRowInfo(row, BuildRowLabel(sheetName, row)));
            });
        }

        /// <summary>
        /// A zero height only counts when CustomHeight is set, so ht="0" without customHeight is
        /// not reported unless the Hidden flag is also on.
        /// </summary>
        private static bool IsEffectivelyHidden(Row r)
        {
            if (r.Hidden?.Value ?? false)
            {
                return true;
            }

            // A row with a zero or negative custom height is invisible even without the Hidden flag.
            bool heightHidden = (r.Height is { Value: <= 0 }) &&
                                (r.CustomHeight?.Value ?? false);

            return heightHidden;
        }

        /// <summary>
        /// Rows without an r index get only the quoted sheet name, since there's no number to
        /// qualify. Otherwise row 5 is formatted with the invariant culture as "5" and qualified
        /// with the sheet name.
        /// </summary>
        private static string BuildRowLabel(string sheetName, Row r)
        {
            uint? rowIndex = r.RowIndex?.Value;
            if (rowIndex is null)
            {
                return SheetRefs.QuoteSheetName(sheetName);
            }

            string rowRef = rowIndex.Value.ToString(CultureInfo.InvariantCulture);
            return SheetRefs.QualifiedRef(sheetName, rowRef);
        }

        private sealed record class HiddenRowInfo(Row Row, string Label);
    }
}
