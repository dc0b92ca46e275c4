/*
 * Reports and cleans the footer text of each worksheet in an XLSX package. Scan and Clean both
 * draw from EnumerateFooterElements, which walks the worksheet parts and takes each sheet's first
 * HeaderFooter element. It yields every non-empty odd, even and first footer, with a location
 * built from the sheet name found through the workbook relationship ID. Clean asks the policy for
 * an action per footer and edits that element in place. It then drops any tracked HeaderFooter
 * left with no children and saves each changed worksheet once at the end.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    /// <summary>
    ///     Handles footer text in worksheets.
    /// </summary>
    internal sealed class Footers : IStep
    {
        public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
        {
            // Scan only adds report entries and never edits or saves the document.
            foreach (var (_, _, textElement, location) in EnumerateFooterElements(doc))
            {
                report.Add(new MetadataEntry.Footer(location, textElement.Text));
            }
        }

        public void Clean(
            IPolicy policy,
            SpreadsheetDocument doc,
            FileCleaningBuilder report,
            XlsxCleaningContext ctx)
        {
            // A set, so a worksheet with several edited footers is saved only once.
            var partsToSave = new HashSet<WorksheetPart>();
            // Records the owning part of each HeaderFooter, so the empty-element pass below knows
            // which part to save.
            var worksheetByHeaderFooter = new Dictionary<HeaderFooter, WorksheetPart>();

            // ToList collects every footer from the unmodified tree before any element is removed
            // or rewritten.
            foreach (var (worksheetPart, headerFooter, textElement, location) in EnumerateFooterElements(doc).ToList())
            {
                // One HeaderFooter can yield up to three footers, all from the same part, so the
                // first mapping is enough.
                if (!worksheetByHeaderFooter.ContainsKey(headerFooter))
                {
                    worksheetByHeaderFooter[headerFooter] = worksheetPart;
                }

                // The entry holds the text as found, before this loop changes it.
                var entry = new MetadataEntry.Footer(location, textElement.Text);
                var action = policy.GetAction(report.Path, entry);

                switch (action)
                {
                    case CleaningAction.Preserve:
                        // Keep the footer text.
                        break;

                    case CleaningAction.Remove:
                        // Only this footer leaf is removed; its HeaderFooter may still hold
                        // headers or other footers.
                        textElement.Remove();
                        partsToSave.Add(worksheetPart);
                        break;

                    case CleaningAction.StringReplace sr:
                        textElement.Text = sr.Value;
                        partsToSave.Add(worksheetPart);
                        break;

                    default:
                        // An unknown action aborts the step, and earlier edits stay unsaved
                        // because saving happens only after the loop.
                        throw new System.InvalidOperationException($"Unexpected action for footers: {action.GetType().Name}");
                }

                report.Add(entry, action);
            }

            // Remove empty header footers
            foreach (var (headerFooter, worksheetPart) in worksheetByHeaderFooter)
            {
                // A HeaderFooter is removed only when nothing is left in it, for example after all
                // its footers were removed and it had no headers.
                if (headerFooter.ChildElements.Count == 0)
                {
                    headerFooter.Remove();
                    partsToSave.Add(worksheetPart);
                }
            }

            foreach (var part in partsToSave)
            {
                // Saves each changed worksheet part once, after all edits are applied.
                part.Worksheet.AssertNotNull().Save();
            }
        }

        /// <summary>
        ///     Enumerates footer text elements with their locations.
        /// </summary>
        private static IEnumerable<(WorksheetPart worksheetPart, HeaderFooter headerFooter, OpenXmlLeafTextElement textElement, string location)>
            EnumerateFooterElements(SpreadsheetDocument doc)
        {
            var workbookPart = doc.WorkbookPart;
            if (workbookPart == null)
            {
                yield break;
            }

            // Build sheet name lookup
            var sheetNames = BuildSheetNamesByRelId(workbookPart);

            foreach (var worksheetPart in workbookPart.WorksheetParts)
            {
                var sheetName = GetSheetName(workbookPart, sheetNames, worksheetPart);

                // Worksheet.HeaderFooter is an OpenXmlElement in OpenXML SDK
                var headerFooter = worksheetPart.Worksheet?.Elements<HeaderFooter>().FirstOrDefault();
                if (headerFooter == null)
                {
                    continue;
                }

                foreach (var (textElement, elementName) in EnumerateHeaderFooterElements(headerFooter))
                {
                    // Footers with missing or empty text are neither reported nor cleaned, so
                    // their HeaderFooter is never tracked for removal.
                    if (string.IsNullOrEmpty(textElement.Text))
                    {
                        continue;
                    }

                    // For sheet "Sales" this gives "Sales:oddFooter"; with no known name it is
                    // just "oddFooter".
                    var location = string.IsNullOrEmpty(sheetName)
                        ? elementName
                        : $"{sheetName}:{elementName}";

                        yield return (worksheetPart, headerFooter, textElement, location);
                    }
                }
            }

        /// <summary>
        ///     Enumerates header/footer text elements (OddFooter, EvenFooter, FirstFooter).
        /// </summary>
        private static IEnumerable<(OpenXmlLeafTextElement textElement, string name)>
            EnumerateHeaderFooterElements(HeaderFooter headerFooter)
        {
            // Yields in the fixed order odd, even, first; header elements are never yielded.
            if (headerFooter.OddFooter != null)
            {
                yield return (headerFooter.OddFooter, "oddFooter");
            }
            if (headerFooter.EvenFooter != null)
            {
                yield return (headerFooter.EvenFooter, "evenFooter");
            }
            if (headerFooter.FirstFooter != null)
            {
                yield return (headerFooter.FirstFooter, "firstFooter");
            }
        }

        /// <summary>
        ///     Builds a mapping of relationship ID to sheet name.
        /// </summary>
        private static Dictionary<string, string> BuildSheetNamesByRelId(WorkbookPart workbookPart)
        {
            var result = new Dictionary<string, string>();
            var sheets = workbookPart.Workbook?.Sheets;
            if (sheets == null)
            {
                return result;
            }

            foreach (var sheet in sheets.Elements<Sheet>())
            {
                // Sheets without a relationship ID are skipped; for a repeated ID the last sheet's
                // name wins.
                var relId = sheet.Id?.Value;
                if (!string.IsNullOrEmpty(relId))
                {
                    result[relId] = sheet.Name?.Value;
                }
            }

            return result;
        }

        /// <summary>
        ///     Gets the sheet name for a worksheet part.
        /// </summary>
        private static string GetSheetName(
            WorkbookPart workbookPart,
            Dictionary<string, string> sheetNames,
            WorksheetPart worksheetPart)
        {
            // Returns null when the ID is not in the lookup, and the location then falls back to
            // the bare element name.
            var relId = workbookPart.GetIdOfPart(worksheetPart);
            return sheetNames.TryGetValue(relId, out var name) ? name : null;
        }
        }
    }
