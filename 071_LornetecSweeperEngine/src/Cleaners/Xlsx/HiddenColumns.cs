/*
 * Finds the col entries in every worksheet's cols blocks that are marked hidden or have a width of
 * zero or less, then reports or unhides them. Scan and Clean share EnumerateHiddenColumns and
 * TryColumnRef, and both skip a column whose range cannot be named. Clean deletes an entry that
 * carries nothing beyond its range; otherwise it clears the hidden and collapsed flags and repairs
 * a non-positive width. Cols blocks emptied by these deletions are removed afterwards.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx;

/// <summary>
/// Unhides hidden columns in each worksheet's <c>&lt;cols&gt;</c> block.
/// Each <c>&lt;col&gt;</c> element may carry a <c>hidden</c> attribute, or a
/// zero/negative <c>width</c>, indicating that the column is excluded from
/// display.  Any cells in the hidden range are intentionally <em>not</em>
/// removed — only the column metadata is changed.
/// </summary>
internal sealed class HiddenColumns : IStep
{
    public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
    {
        // Each matching column with a usable Min becomes one entry, keyed by its column name or
        // name range.
        foreach (var column in EnumerateHiddenColumns(doc))
        {
            if (TryColumnRef(column, out var columnRef))
            {
                report.Add(new MetadataEntry.HiddenColumn(columnRef));
            }
        }
    }

    public void Clean(
        IPolicy policy,
        SpreadsheetDocument doc,
        FileCleaningBuilder report,
        XlsxCleaningContext ctx)
    {
        // Parents of deleted col entries are checked once at the end, so a block is removed only
        // after all its columns have been handled.
        var changed = new HashSet<Columns>();

        // ToList takes a snapshot of the matches first, because ApplyRemove may detach col
        // elements from the tree being enumerated.
        foreach (var column in EnumerateHiddenColumns(doc).ToList())
        {
            if (!TryColumnRef(column, out var columnRef))
            {
                continue;
            }

            var entry = new MetadataEntry.HiddenColumn(columnRef);
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                case CleaningAction.Remove:
                // A column has no text to replace, so StringReplace is handled the same as Remove
                // and unhides the column.
                case CleaningAction.StringReplace:
                    ApplyRemove(column, changed);
                    break;

                default:
                    throw new InvalidOperationException(
                        "Unexpected action for hidden columns: "
                        + action.GetType().Name);
            }

            report.Add(entry, action);
        }

        foreach (var cols in changed)
        {
            // A cols block that still holds any col entry stays; only blocks left empty are
            // dropped.
            if (!cols.Elements<Column>().Any())
            {
                cols.Remove();
            }
        }
    }

    // -----------------------------------------------------------------------
    // Helpers
    // -----------------------------------------------------------------------

    private static void ApplyRemove(Column column, HashSet<Columns> changed)
    {
        // A hidden column with a width of zero or less is never trivial, because its Width is set,
        // so it is unhidden in place rather than deleted.
        if (IsTrivialColumn(column))
        {
            // Nothing beyond its span — remove and remember the parent.
            if (column.Parent is Columns parent)
            {
                changed.Add(parent);
            }
            column.Remove();
            return;
        }

        // Unhide by clearing hidden flags, preserve width.
        column.Hidden = null;
        column.Collapsed = null;

        // For example, a col spanning 3 to 5 with hidden set and width 0 keeps its span and style,
        // and gets the sheet's defaultColumnWidth, or the fixed fallback when the sheet has none.
        if (column.Width is null || column.Width.Value <= 0)
        {
            // No usable width — fall back to worksheet default or a fixed fallback.
            var defaultWidth = GetSheetDefaultWidth(column);
            if (defaultWidth is not null)
            {
                column.Width = defaultWidth.Value;
                column.CustomWidth = false;
            }
            else
            {
                column.Width = 8.43;
                column.CustomWidth = true;
            }
        }
    }

    /// <summary>
    /// True when the column element contributes nothing beyond its span.
    /// </summary>
    private static bool IsTrivialColumn(Column column) =>
        column.Width is null
        && (column.CustomWidth is null || !column.CustomWidth.Value)
        && column.Style is null
        && (column.OutlineLevel is null || column.OutlineLevel.Value == 0)
        && (column.BestFit is null || !column.BestFit.Value)
        && (column.Phonetic is null || !column.Phonetic.Value);

    private static double? GetSheetDefaultWidth(Column column)
    {
        // Walks up to the owning Worksheet and reads defaultColumnWidth from its sheetFormatPr, if
        // there is one.
        var sheetFormat = column.Ancestors<Worksheet>().FirstOrDefault()
                                  ?.GetFirstChild<SheetFormatProperties>();

        var value = sheetFormat?.DefaultColumnWidth?.Value;
        // Zero, negative, infinite and NaN values all fail this test, so the caller uses the fixed
        // width instead.
        if (value is { } width && width > 0 && !double.IsInfinity(width))
        {
            return width;
        }

        return null;
    }

    private static IEnumerable<Column> EnumerateHiddenColumns(SpreadsheetDocument doc) =>
        doc.WorkbookPart?.WorksheetParts
                         .SelectMany(ws => ws.Worksheet?.Elements<Columns>()
                                          ?? Enumerable.Empty<Columns>())
                         .SelectMany(cols => cols.Elements<Column>())
                         .Where(c => c.Hidden?.Value == true
                                     || (c.Width is not null && c.Width.Value <= 0))
        ?? Enumerable.Empty<Column>();

    private static bool TryColumnRef(Column column, out string columnRef)
    {
        // The out value must be assigned on every path; callers ignore it when false is returned.
        columnRef = string.Empty;

        var min = column.Min?.Value ?? 0u;
        // A missing or zero Min cannot name a column, so such entries are neither reported nor
        // cleaned.
        if (min == 0u)
        {
            return false;
        }

        // A missing Max is treated as a span of one column.
        var max = column.Max?.Value ?? min;

        var firstColumnName = SheetRefs.ToColumnName(min);
        var lastColumnName = SheetRefs.ToColumnName(max);

        // For example, Min 3 and Max 5 give the two converted names joined by a colon, while equal
        // names collapse to one.
        columnRef = firstColumnName == lastColumnName
            ? firstColumnName
            : firstColumnName + ":" + lastColumnName;
        return true;
    }
}
