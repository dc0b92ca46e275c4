/*
 * Finds cells whose font color and fill color resolve to the same RGB value, so their content does
 * not stand out against the background, and either reports them or cleans them according to
 * policy. Scan and Clean each build a WorkbookStyles snapshot of the stylesheet. They then pass
 * every cell of every worksheet through the same three filters: the cell holds a value or an
 * inline string, its style resolves to colors, and the two colors match. Clean also asks the
 * policy for an action on each matching cell and records that action in the report.
 */
namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml.Packaging;

internal sealed class ObfuscatedText : IStep
{
    /// <summary>
    /// Index-based view of the stylesheet lists, so a cell's StyleIndex can be resolved to its font
    /// and fill without walking the XML again for each cell.
    /// </summary>
    private sealed class WorkbookStyles
    {
        private readonly IReadOnlyList<CellFormat> _cellFormats;
        private readonly IReadOnlyList<Font> _fonts;
        private readonly IReadOnlyList<Fill> _fills;

        private WorkbookStyles(IReadOnlyList<CellFormat> cellFormats, IReadOnlyList<Font> fonts, IReadOnlyList<Fill> fills)
        {
            _cellFormats = cellFormats;
            _fonts = fonts;
            _fills = fills;
        }

        /// <summary>
        /// Returns null when the stylesheet, or any one of its cell format, font or fill lists, is
        /// missing; callers then skip the whole workbook.
        /// </summary>
        public static WorkbookStyles? From(SpreadsheetDocument doc)
        {
            Stylesheet? sheet = doc.WorkbookPart?.WorkbookStylesPart?.Stylesheet;
            if (sheet == null)
            {
                return null;
            }

            List<CellFormat>? cellFormats = sheet.CellFormats?.Elements<CellFormat>().ToList();
            List<Font>? fonts = sheet.Fonts?.Elements<Font>().ToList();
            List<Fill>? fills = sheet.Fills?.Elements<Fill>().ToList();

            if (cellFormats == null || fonts == null || fills == null)
            {
                return null;
            }

            return new WorkbookStyles(cellFormats, fonts, fills);
        }

        /// <summary>
        /// Resolves styleIndex to a cell format, then its FontId and FillId to entries in the font
        /// and fill lists, with either id defaulting to 0 when absent. Returns false, with both
        /// colors null, for a missing style or any out-of-range index, e.g. StyleIndex 7 when only
        /// 5 cell formats exist. Only RGB attributes are read, so theme or indexed colors come back
        /// as null.
        /// </summary>
        public bool TryGetColors(UInt32Value? styleIndex, out string? fontColor, out string? backgroundColor)
        {
            fontColor = null;
            backgroundColor = null;

            if (styleIndex == null)
            {
                return false;
            }

            if (styleIndex.Value >= _cellFormats.Count)
            {
                return false;
            }

            CellFormat cellFormat = _cellFormats[(int)styleIndex.Value];
            uint fontId = cellFormat.FontId?.Value ?? 0;
            uint fillId = cellFormat.FillId?.Value ?? 0;

            if (fontId >= _fonts.Count || fillId >= _fills.Count)
            {
                return false;
            }

            Font font = _fonts[(int)fontId];
            Fill fill = _fills[(int)fillId];
            fontColor = font.Color?.Rgb?.Value;
            backgroundColor = GetFillColor(fill);
            return true;
        }

        /// <summary>
        /// Prefers the pattern fill's foreground color over its background color, so fgColor
        /// FFFF0000 with bgColor FF000000 yields FFFF0000.
        /// </summary>
        private static string? GetFillColor(Fill fill)
        {
            PatternFill? pattern = fill.PatternFill;
            return pattern?.ForegroundColor?.Rgb?.Value ?? pattern?.BackgroundColor?.Rgb?.Value;
        }
    }

    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        WorkbookStyles? styles = WorkbookStyles.From(doc);
        if (styles == null)
        {
            return;
        }

        foreach (Cell cell in GetCells(doc))
        {
            if (!HasTextContent(cell) ||
                !styles.TryGetColors(cell.StyleIndex, out string? fontColor, out string? backgroundColor) ||
                !HasMatchingOpaqueColors(fontColor, backgroundColor))
            {
                continue;
            }

            report.Add(new MetadataEntry.ObfuscatedText(cell.CellReference?.Value));
        }
    }

    public void Clean(IPolicy policy, SpreadsheetDocument doc, FileCleaningBuilder report, XlsxCleaningContext ctx)
    {
        WorkbookStyles? styles = WorkbookStyles.From(doc);
        if (styles == null)
        {
            return;
        }

        foreach (Cell cell in GetCells(doc))
        {
            if (!HasTextContent(cell) ||
                !styles.TryGetColors(cell.StyleIndex, out string? fontColor, out string? backgroundColor) ||
                !HasMatchingOpaqueColors(fontColor, backgroundColor))
            {
                continue;
            }

            var entry = new MetadataEntry.ObfuscatedText(cell.CellReference?.Value);
            CleaningAction action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                    // A removed formula leaves the calculation chain pointing at a plain cell.
                    ctx.CalcChainDirty |= cell.CellFormula != null;
                    ClearCellContent(cell);
                    break;

                case CleaningAction.StringReplace stringReplace:
                    ReplaceWithDefaultString(cell, stringReplace.Value);
                    break;

                default:
                    throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
            }

            // Every match is recorded with the action the policy chose, Preserve included.
            report.Add(entry, action);
        }
    }

    /// <summary>
    /// Lazily yields the cells of all worksheet parts; it is empty when there is no workbook part,
    /// and a part without a worksheet contributes nothing.
    /// </summary>
    private static IEnumerable<Cell> GetCells(SpreadsheetDocument doc) =>
        doc.WorkbookPart?.WorksheetParts.SelectMany(ws => ws.Worksheet?.Descendants<Cell>() ?? Enumerable.Empty<Cell>()) ?? Enumerable.Empty<Cell>();

    private static bool HasTextContent(Cell cell) =>
        cell.CellValue != null || cell.InlineString != null;

    /// <summary>
    /// Both colors must be non-empty and equal ignoring case, so FFFFFFFF and ffffffff match, while
    /// a null font color never matches.
    /// </summary>
    private static bool HasMatchingOpaqueColors(string? fontColor, string? backgroundColor) =>
        !string.IsNullOrEmpty(fontColor) &&
        !string.IsNullOrEmpty(backgroundColor) &&
        string.Equals(fontColor, backgroundColor, StringComparison.OrdinalIgnoreCase);

    private static void ClearCellContent(Cell cell)
    {
        cell.RemoveAllChildren<CellFormula>();
        cell.RemoveAllChildren<CellValue>();
        cell.RemoveAllChildren<InlineString>();
        // The type attribute is cleared so the emptied cell no longer declares a value type.
        cell.DataType = null;
    }

    private static void ReplaceWithDefaultString(Cell cell, string value)
    {
        cell.RemoveAllChildren<InlineString>();
        cell.CellValue = new CellValue(value);
        // Marking the cell with the string type keeps the replacement text from being read as a
        // number or a shared-string index.
        cell.DataType = CellValues.String;
    }
}
