using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

// --- Adjacent same-format table joining -------------------------------------

/// <summary>
/// Word can split one long table into several physical TABLEs that look identical.
/// They are joined back into one logical table before rendering.
///
/// Conditions:
///   - the tables are directly adjacent siblings; anything else between them stops
///     the chain.
///   - the continuation holds only table structure (tblPr, tblGrid, rows) and
///     contentless markers.
///   - identical w:tblPr apart from borders, table look and accessibility text.
///   - no floating-table positioning on either table.
///   - when the first table has a table style, every border side it defines is also
///     defined by the continuation.
///   - identical w:tblGrid column widths, or, without grids, the same padded column
///     count.
/// Everything else stays a separate table.
/// </summary>
internal static class AdjacentTableJoin
{
    /// <summary>
    /// Returns the joined table and how many later TABLEs were folded into it
    /// (0 for a table with no join candidate, handled without cloning). When
    /// anything joins, the result is a clone of the first table with the later
    /// tables' children, other than tblPr and tblGrid, appended to it; appended
    /// rows receive the merged borders as row-level table property exceptions.
    /// </summary>
    internal static (Table Table, int AbsorbedTables) Join(Table first)
    {
        // Walk the directly following sibling tables while each can chain after
        // the previous one.
        var continuations = new List<Table>();
        var previous = first;
        foreach (var sibling in first.ElementsAfter())
        {
            if (sibling is not Table next)
            {
                break;
            }

            // The check compares each table with the one directly before it, not with the first
            // table, so every link in the chain must hold on its own.
            if (!CanChainAfter(previous, next))
            {
                break;
            }

            continuations.Add(next);
            previous = next;
        }

        if (continuations.Count == 0)
        {
            // With nothing to join, the original element is returned as is, not a copy.
            return (first, 0);
        }

        // The source tables stay unchanged; the caller receives a detached copy with the
        // continuation rows appended.
        var joined = (Table)first.CloneNode(true);
        var firstBorders = first.GetFirstChild<TableProperties>()?.TableBorders;

        foreach (var continuation in continuations)
        {
            var continuationBorders = continuation.GetFirstChild<TableProperties>()?.TableBorders;
            // Each continuation is merged with the first table's borders, not with the previous
            // continuation's, since the joined table keeps the first table's tblPr.
            var resolvedBorders = MergeBordersForJoinedRows(firstBorders, continuationBorders);
            foreach (var child in continuation.ChildElements)
            {
                // Joining requires identical tblPr/tblGrid, so the continuation's own
                // ones add nothing. Ignored markup passes through untouched.
                if (child is TableProperties or TableGrid)
                {
                    continue;
                }

                var cloned = child.CloneNode(true);
                if (cloned is TableRow row && resolvedBorders is not null)
                {
                    PreserveCollapsedBordersForJoinedRow(row, resolvedBorders);
                }

                // Appending in document order keeps the continuations' rows in their original
                // sequence after the first table's rows.
                joined.AppendChild(cloned);
            }
        }

        return (joined, continuations.Count);
    }

    private static bool CanChainAfter(Table a, Table b)
    {
        var propertiesA = a.GetFirstChild<TableProperties>();
        var propertiesB = b.GetFirstChild<TableProperties>();

        // A floating table (w:tblpPr) anchors its own position - joining would move
        // the anchor. Checked by raw presence of the element.
        if (propertiesA?.TablePositionProperties is not null || propertiesB?.TablePositionProperties is not null)
        {
            return false;
        }

        // Identical tblPr, not counting borders, table look and accessibility text.
        if (!string.Equals(TablePropertyFingerprint(propertiesA), TablePropertyFingerprint(propertiesB), StringComparison.Ordinal))
        {
            return false;
        }

        // The continuation may hold only table structure and contentless markers.
        if (b.ChildElements.Any(NotOuterJoinSeparator))
        {
            return false;
        }

        // With a table style on the first table, every border side it defines must
        // also be defined by the continuation.
        if (propertiesA?.TableStyle is not null &&
            EnumerateResolvedBorderPropertyElements(propertiesA.TableBorders)
                .Except(EnumerateResolvedBorderPropertyElements(propertiesB?.TableBorders))
                .Any())
        {
            return false;
        }

        var gridA = a.GetFirstChild<TableGrid>();
        var gridB = b.GetFirstChild<TableGrid>();
        // If only one table has a grid, the two tables never join.
        if (gridA is not null || gridB is not null)
        {
            // Grids must both be present with identical column widths.
            return gridA is not null && gridB is not null && GridFingerprint(gridA).SequenceEqual(GridFingerprint(gridB));
        }

        // This runs only when neither table has a grid. Two tables without rows both count 0 and
        // match.
        return MaxPaddedColumnCount(a) == MaxPaddedColumnCount(b);
    }

    private static string TablePropertyFingerprint(TableProperties? properties)
    {
        if (properties is not null)
        {
            // Children are sorted, so two tblPr that differ only in element order give the same
            // fingerprint. For example, jc then tblW matches tblW then jc.
            return string.Join("\n", properties.ChildElements
                .Where(child => child is not (TableBorders or DocumentFormat.OpenXml.Wordprocessing.TableLook or TableCaption or TableDescription))
                .Select(child => child.OuterXml)
                .Order(StringComparer.Ordinal));
        }

        // Without tblPr the fingerprint is empty, so a table without tblPr chains only with
        // another table whose tblPr holds nothing but ignored children.
        return string.Empty;
    }

    private static IEnumerable<string> GridFingerprint(TableGrid grid)
        => grid.Elements<GridColumn>().Select(column => column.Width?.InnerText ?? string.Empty);

    private static IEnumerable<string> EnumerateResolvedBorderPropertyElements(TableBorders? borders)
        => borders?.ChildElements.Select(BorderPropertyIdentity).OfType<string>() ?? [];

    private static TableBorders? MergeBordersForJoinedRows(
        TableBorders? baseBorders,
        TableBorders? continuationBorders)
    {
        var resolved = continuationBorders is null
            ? new TableBorders()
            : (TableBorders)continuationBorders.CloneNode(true);

        var present = EnumerateResolvedBorderPropertyElements(continuationBorders).ToHashSet(StringComparer.Ordinal);
        foreach (var child in baseBorders?.ChildElements ?? default)
        {
            var name = BorderPropertyIdentity(child);
            // A side the first table defines but the continuation does not is set
            // explicitly to nil.
            if (name is not null && child is BorderType border && present.Add(name))
            {
                // The shallow clone keeps the element's kind (top, start, insideV, ...) and its
                // side. Clearing every attribute drops colour, size and spacing, so nil is the
                // only value left.
                var cleared = (BorderType)border.CloneNode(false);
                cleared.ClearAllAttributes();
                cleared.Val = BorderValues.Nil;
                resolved.AppendChild(cleared);
            }
        }

        // Null means there is no border to carry, so the rows of that continuation are left
        // untouched.
        return resolved.HasChildren ? resolved : null;
    }

    private static string? BorderPropertyIdentity(OpenXmlElement element) => element switch
    {
        TopBorder => "top",
        LeftBorder or StartBorder => "left",
        BottomBorder => "bottom",
        RightBorder or EndBorder => "right",
        InsideHorizontalBorder => "insideH",
        InsideVerticalBorder => "insideV",
        _ => null,
    };

    private static void PreserveCollapsedBordersForJoinedRow(TableRow row, TableBorders rowBorders)
    {
        var properties = row.GetFirstChild<TablePropertyExceptions>();
        if (properties is null)
        {
            // Insert rather than append: TblPrEx must still precede every cell.
            properties = new TablePropertyExceptions();
            row.PrependChild(properties);
        }

        var rowPropertyBorders = properties.TableBorders;
        if (rowPropertyBorders is null)
        {
            // Each row gets its own clone because one resolvedBorders instance serves every row of
            // the same continuation.
            properties.AppendChild((TableBorders)rowBorders.CloneNode(true));
            return;
        }

        // Sides the row already sets in its own tblPrEx take precedence over the merged table
        // borders.
        var present = EnumerateResolvedBorderPropertyElements(rowPropertyBorders).ToHashSet(StringComparer.Ordinal);
        foreach (var child in rowBorders.ChildElements)
        {
            var name = BorderPropertyIdentity(child);
            // Add only the border sides this row does not already define.
            if (name is not null && present.Add(name))
            {
                rowPropertyBorders.AppendChild(child.CloneNode(true));
            }
        }
    }

    // True for a continuation child that is neither table structure nor a
    // contentless marker; any such child blocks the join.
    private static bool NotOuterJoinSeparator(OpenXmlElement child)
    {
        if (child is TableProperties or TableGrid or TableRow)
        {
            // Structure elements are allowed here. Only tblPr and tblGrid are dropped when
            // joining, while rows are appended.
            return false;
        }

        return !OoxmlMarkup.IsContentlessMarker(child);
    }

    /// <summary>
    /// The widest padded grid span over the table's rows, 0 for a table without rows.
    /// </summary>
    private static int MaxPaddedColumnCount(Table table) => table
        .Elements<TableRow>()
        .Select(row => TableGridWalk.WalkRow(row, "", null).ColumnSpan)
        .DefaultIfEmpty(0)
        .Max();
}
