/*
 * Finds the non-empty odd, even and first-page header strings in each worksheet's first
 * headerFooter element, then reports them or applies the policy's action to each one. Both Scan
 * and Clean get their strings from GetHeaderFooterElements, which labels each string with its
 * sheet name (looked up through workbook relationship ids) and its leg name. Clean removes or
 * rewrites strings, drops any headerFooter left with no children, and saves each changed worksheet
 * once.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Strips header text from each worksheet's
/// <c>&lt;headerFooter&gt;</c> element. Header strings on xlsx can
/// interpolate filenames, sheet names, page numbers, and (rarely) the
/// document title.
/// </summary>
internal sealed class Headers : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        // Scan only reads, so it can use the lazy sequence directly; each non-empty header string
        // becomes one report entry under its sheet-qualified category.
        foreach ((_, _, var leaf, var category) in GetHeaderFooterElements(doc))
        {
            report.Add(new MetadataEntry.Header(category, leaf.Text));
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        // This is a set, so a worksheet touched by several legs is saved only once at the end.
        var dirtyWorksheets = new HashSet<WorksheetPart>();
        // Each headerFooter that yielded at least one leg is kept here with its worksheet, as a
        // candidate for removal after all legs have been handled.
        var emptyHeaderFooters = new Dictionary<HeaderFooter, WorksheetPart>();

        // ToList takes a snapshot of the lazy enumeration before any leaf is removed, so the tree
        // is not changed while it is still being walked.
        foreach ((var part, var hf, var leaf, var category) in GetHeaderFooterElements(doc).ToList())
        {
            if (!emptyHeaderFooters.ContainsKey(hf))
            {
                emptyHeaderFooters[hf] = part;
            }
            var entry = new MetadataEntry.Header(category, leaf.Text);
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.Remove:
                    leaf.Remove();
                    dirtyWorksheets.Add(part);
                    break;
                case CleaningAction.StringReplace replace:
                    leaf.Text = replace.Value;
                    dirtyWorksheets.Add(part);
                    break;
                default:
                    // Only Preserve, Remove and StringReplace are accepted; any other action
                    // throws before it is reported.
                    throw new InvalidOperationException("Unexpected action for headers: " + action.GetType().Name);
            }
            report.Add(entry, action);
        }

        // This runs after every leg is handled, so a headerFooter is dropped only if nothing is
        // left under it, including footer strings or empty header legs that were skipped.
        foreach (var (hf, part) in emptyHeaderFooters)
        {
            if (hf.ChildElements.Count == 0)
            {
                // All legs removed; drop the now-empty element.
                hf.Remove();
                dirtyWorksheets.Add(part);
            }
        }

        foreach (var part in dirtyWorksheets)
        {
            part.Worksheet.AssertNotNull().Save();
        }
    }

    private static IEnumerable<(WorksheetPart Part, HeaderFooter HeaderFooter, OpenXmlLeafTextElement Leaf, string Category)> GetHeaderFooterElements(
        SpreadsheetDocument doc)
    {
        var wbPart = doc.WorkbookPart;
        if (wbPart is null)
        {
            yield break;
        }

        var sheetNames = GetSheetNames(wbPart);

        foreach (var wsPart in wbPart.WorksheetParts)
        {
            var sheetName = GetSheetName(wbPart, sheetNames, wsPart);
            // Only the first headerFooter in a worksheet is examined; a worksheet without one, or
            // with no loaded Worksheet, yields nothing.
            var hf = wsPart.Worksheet?.Elements<HeaderFooter>().FirstOrDefault();
            if (hf is null)
            {
                continue;
            }

            foreach ((var leaf, var leg) in GetLegs(hf))
            {
                // Empty or missing header text is neither reported nor cleaned.
                if (string.IsNullOrEmpty(leaf.Text))
                {
                    continue;
                }
                // For example, a sheet named Sales gives Sales:oddHeader, while a part whose sheet
                // name is unknown or empty gives just oddHeader.
                var category = !string.IsNullOrEmpty(sheetName) ? sheetName + ":" + leg : leg;
                yield return (wsPart, hf, leaf, category);
            }
        }
    }

    private static IEnumerable<(OpenXmlLeafTextElement Leaf, string Leg)> GetLegs(HeaderFooter headerFooter)
    {
        // The odd, even and first-page header strings of a <headerFooter>.
        if (headerFooter.OddHeader is not null)
        {
            yield return (headerFooter.OddHeader, "oddHeader");
        }
        if (headerFooter.EvenHeader is not null)
        {
            yield return (headerFooter.EvenHeader, "evenHeader");
        }
        if (headerFooter.FirstHeader is not null)
        {
            yield return (headerFooter.FirstHeader, "firstHeader");
        }
    }

    /// <summary>
    /// Maps each sheet's relationship id to its display name; sheets with no id are left out, and
    /// if an id repeats, the last name wins.
    /// </summary>
    private static Dictionary<string, string?> GetSheetNames(WorkbookPart wb)
    {
        var result = new Dictionary<string, string?>();
        var sheets = wb.Workbook?.Sheets;
        if (sheets is null)
        {
            return result;
        }

        foreach (var sheet in sheets.Elements<Sheet>())
        {
            var rid = sheet.Id?.Value;
            if (rid is not null && rid.Length > 0)
            {
                result[rid] = sheet.Name?.Value;
            }
        }

        return result;
    }

    private static string? GetSheetName(
        WorkbookPart wb,
        Dictionary<string, string?> sheetNames,
        WorksheetPart worksheetPart)
    {
        // The part's relationship id within the workbook links it back to its Sheet entry; a part
        // with no matching Sheet gets null.
        var relId = wb.GetIdOfPart(worksheetPart);
        return sheetNames.TryGetValue(relId, out var name) ? name : null;
    }
}
