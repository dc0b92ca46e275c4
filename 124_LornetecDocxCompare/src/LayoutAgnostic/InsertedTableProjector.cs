/*
 * Turns right-side paragraph units that come from table cells into tracked-inserted table content
 * in the target document. InsertRightOnlyUnits first tries to add whole rows next to an existing
 * row, and otherwise hands over to InsertUnitsPreservingTables. That method splits the units into
 * runs of table and non-table units. For each table run it tries, in order, importing whole source
 * tables, adding rows of one table, building a new table, and finally flattening the run into body
 * paragraphs. Each step returns the element that the next run is anchored after, which keeps the
 * runs in source order. Every row and cell that is imported or built gets content marks from the
 * revision markup factory.
 */
using Lornetec.Docx.Schema;

using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal sealed class InsertedTableProjector
{
    // Row layout properties that are dropped from rows carrying only part of
    // their source row's cells.
    private static readonly HashSet<XName> RowLayoutElements = new()
    {
        XNames.W.trHeight,
        XNames.W.tblHeader,
        XNames.W.gridBefore,
        XNames.W.gridAfter,
        XNames.W.wBefore,
        XNames.W.wAfter,
    };

    /// <summary>
    /// Collaborators shared by every method: markup makes the row, cell and paragraph marks,
    /// paragraphs builds cell paragraphs and the flattened fallback, tablePropertySources picks row
    /// and cell property sources, and media imports subtrees and rewrites styles.
    /// </summary>
    private readonly RevisionMarkupFactory markup;
    private readonly InsertedParagraphProjector paragraphs;
    private readonly TablePropertySourceMap tablePropertySources;
    private readonly MediaImporter media;

    public InsertedTableProjector(
        RevisionMarkupFactory markup,
        InsertedParagraphProjector paragraphs,
        TablePropertySourceMap tablePropertySources,
        MediaImporter media)
    {
        this.markup = markup;
        this.paragraphs = paragraphs;
        this.tablePropertySources = tablePropertySources;
        this.media = media;
    }

    public XElement InsertRightOnlyUnits(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        // The row path applies only when IsTableRowInsert holds and GetAnchorRow finds a row
        // beside one of the neighbouring paragraphs. Otherwise TryInsertRows returns null and the
        // general path runs.
        return TryInsertRows(rightUnits, previousParagraph, nextParagraph)
            ?? InsertUnitsPreservingTables(rightUnits, previousParagraph, nextParagraph);
    }

    public XElement InsertUnitsPreservingTables(
        IReadOnlyList<ParagraphUnit> units,
        XElement? previousParagraph,
        XElement? nextParagraph,
        bool preserveParagraphSpacing = true)
    {
        // Holds the element returned by the last run. If units is empty, the loop never runs and
        // the null-forgiving return yields null.
        XElement? current = null;
        var index = 0;

        while (index < units.Count)
        {
            // Example: units T,T,P,T (T in a table cell, P not) are processed as three runs of 2,
            // 1 and 1 units, and each run is anchored after the previous run's result.
            var tableRun = units
                .Skip(index)
                .TakeWhile(unit => unit.TableCell is not null)
                .ToList();
            if (tableRun.Count > 0)
            {
                // The first run is anchored after previousParagraph and each later run after the
                // element returned by the run before it.
                var anchor = current ?? previousParagraph;
                // Whole-table import succeeds only when the run covers every non-empty paragraph
                // of its source tables. Otherwise rows of a single table are tried.
                var inserted = TryInsertTables(tableRun, anchor, nextParagraph)
                    ?? TryInsertRowsAsNewTable(tableRun, anchor, nextParagraph);
                if (inserted is null)
                {
                    // Neither a whole-table nor a row projection fits, so the
                    // rows are inserted into the body as plain paragraphs. This
                    // degradation is reported distinctly so it stays visible.
                    foreach (var group in tableRun.GroupBy(unit => (unit.TableCell!.TableKey, unit.TableCell.RowIndex)))
                    {
                        LaAlignmentDiagnostics.Observer?.ContentRowFlattenedToBody(
                            group.Key.TableKey,
                            group.Key.RowIndex);
                    }

                    inserted = paragraphs.InsertParagraphs(tableRun, anchor, nextParagraph, preserveParagraphSpacing);
                }

                current = inserted;
                index += tableRun.Count;
                continue;
            }

            // This run is never empty, because the unit at index has no TableCell. The index
            // therefore always advances.
            var plainRun = units
                .Skip(index)
                .TakeWhile(unit => unit.TableCell is null)
                .ToList();
            current = paragraphs.InsertParagraphs(plainRun, current ?? previousParagraph, nextParagraph, preserveParagraphSpacing);
            index += plainRun.Count;
        }

        return current!;
    }

    private XElement? TryInsertRows(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        // Returns null so that InsertRightOnlyUnits falls through to InsertUnitsPreservingTables.
        return IsTableRowInsert(rightUnits)
            ? InsertRows(rightUnits, previousParagraph, nextParagraph)
            : null;
    }

    public XElement? InsertRows(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        // Anchor to the row containing the previous paragraph, and fall back to
        // the row containing the next one.
        var (anchorRow, useAfter) = GetAnchorRow(previousParagraph, nextParagraph);
        // Neither neighbouring paragraph sits inside a row, so callers move on to their next
        // strategy.
        if (anchorRow is null)
        {
            return null;
        }

        // With no units, no row is created and the anchor row stands in as the result.
        var structuralRow = InsertRowsAsStructuralInserts(rightUnits, anchorRow, useAfter) ?? anchorRow;

        // Climbs from the row to the element directly under w:body, normally the enclosing table,
        // so the next run anchors after the table and not inside it.
        return GetBodyLevelElement(structuralRow);
    }

    public XElement? InsertRowsAtRow(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement anchorRow,
        bool insertAfter)
    {
        // Entry point for callers that already hold the row to insert beside.
        return InsertRowsAsStructuralInserts(rightUnits, anchorRow, insertAfter);
    }

    private XElement? InsertRowsAsStructuralInserts(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement anchorRow,
        bool insertAfter)
    {
        XElement? current = null;
        var anchor = (Node: anchorRow, InsertAfter: insertAfter);

        // Rows are added in ascending RowIndex. Example: anchor R with insertAfter false and row
        // groups 3 and 5 places row 3 before R and row 5 after row 3, giving 3, 5, R.
        foreach (var rowGroup in rightUnits.GroupBy(unit => unit.TableCell!.RowIndex).OrderBy(group => group.Key))
        {
            // After the first row, anchor.Node is the row just created. Later rows therefore copy
            // their cell layout from the previous new row, not from the original anchor.
            var row = CreateRow(rowGroup.ToList(), anchor.Node);
            if (anchor.InsertAfter)
            {
                anchor.Node.AddAfterSelf(row);
            }
            else
            {
                anchor.Node.AddBeforeSelf(row);
            }

            // Every row after the first goes directly after the one before it.
            anchor = (row, true);
            current = row;
        }

        return current;
    }

    // Rows of a single table are placed next to an existing row when one is
    // available; otherwise they are projected as a brand-new inserted table.
    private XElement? TryInsertRowsAsNewTable(
        IReadOnlyList<ParagraphUnit> tableRun,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        // Only rows that all come from the same table are handled here.
        if (!AllFromSameTable(tableRun))
        {
            return null;
        }

        // Rows beside an existing row are preferred, and a new table is built only when no anchor
        // row exists.
        return InsertRows(tableRun, previousParagraph, nextParagraph)
            ?? InsertRowsAsNewTable(tableRun, previousParagraph, nextParagraph);
    }

    private XElement? InsertRowsAsNewTable(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        // Borrow the table properties and grid from the source table so the new
        // table keeps its look.
        var sourceTable = rightUnits
            .Select(unit => unit.SourceParagraph?
                .Ancestors()
                .FirstOrDefault(a => a.Name == XNames.W.tbl))
            .FirstOrDefault(table => table is not null);
        // The source table's first row serves as the template for rows whose units have no source
        // row of their own.
        var templateRow = sourceTable?.Elements(XNames.W.tr).FirstOrDefault();
        if (sourceTable is null || templateRow is null)
        {
            // Without a source table and a template row, no table can be built and the caller
            // flattens the run.
            return null;
        }

        // Uses the body-level ancestor so that the table lands beside the enclosing block and not
        // inside a cell. It falls back to the paragraph itself when no ancestor sits directly
        // under w:body.
        var anchorBeforeTable = previousParagraph?.Ancestors()
            .FirstOrDefault(a => a.Parent is { Name: var n } && n == XNames.W.body)
            ?? previousParagraph;

        // The next paragraph is used only when there is no previous anchor, and the table then
        // goes before it.
        var anchorAfterTable = anchorBeforeTable is null
            ? nextParagraph?.Ancestors()
                .FirstOrDefault(a => a.Parent is { Name: var n } && n == XNames.W.body)
                ?? nextParagraph
            : null;

        if (anchorBeforeTable is null && anchorAfterTable is null)
        {
            return null;
        }

        // A missing w:tblPr or w:tblGrid becomes an empty element of that name.
        var tableProperties = CloneProperty(sourceTable.Element(XNames.W.tblPr), XNames.W.tblPr);
        media.Styles.Rewrite(tableProperties);
        var newTable = new XElement(
            XNames.W.tbl,
            tableProperties,
            CloneProperty(sourceTable.Element(XNames.W.tblGrid), XNames.W.tblGrid));

        // One row per RowIndex, in ascending order, each built by CreateNewTableRow.
        foreach (var rowGroup in rightUnits.GroupBy(unit => unit.TableCell!.RowIndex).OrderBy(group => group.Key))
        {
            newTable.Add(CreateNewTableRow(rowGroup.ToList(), templateRow));
        }

        if (anchorBeforeTable is not null)
        {
            anchorBeforeTable.AddAfterSelf(newTable);
        }
        else
        {
            anchorAfterTable.AssertNotNull().AddBeforeSelf(newTable);
        }

        return GetBodyLevelElement(newTable);
    }

    /// <summary>
    /// Imports the source row when a unit's paragraph lies in one. Otherwise it builds a row from
    /// the template. The diagnostics flag is true only for the built row.
    /// </summary>
    private XElement CreateNewTableRow(IReadOnlyList<ParagraphUnit> units, XElement templateRow)
    {
        var sourceRow = units
            .Select(unit => unit.SourceParagraph?
                .Ancestors()
                .FirstOrDefault(a => a.Name == XNames.W.tr))
            .FirstOrDefault(row => row is not null);

        if (sourceRow is null)
        {
            var row = CreateRow(units, templateRow);
            // Here the layout elements are removed unconditionally, whereas CreateRow keeps them
            // for rows that pass IsTableRowInsert.
            row.Element(XNames.W.trPr)?
                .Elements()
                .Where(element => RowLayoutElements.Contains(element.Name))
                .ToArray()
                .Remove();
            LaAlignmentDiagnostics.Observer?.PartialSliceRowProjected(units[0].TableCell!.TableKey, true);
            return row;
        }

        var importedRow = media.ImportContentSubtree(sourceRow);
        MarkImportedRowInsertedOnly(importedRow);
        LaAlignmentDiagnostics.Observer?.PartialSliceRowProjected(units[0].TableCell!.TableKey, false);

        // Cells of the source row that carry no inserted unit keep only their
        // paragraph properties.
        var insertedCellIndexes = units.Select(unit => unit.TableCell!.CellIndex).ToHashSet();
        // Example: with CellCount 4 and units in cells 0 and 2, cells 1 and 3 keep the row's shape
        // but lose everything except w:pPr in their paragraphs. CellCount is read from the first
        // unit.
        if (insertedCellIndexes.Count < units[0].TableCell!.CellCount)
        {
            // Cell positions are counted from zero among the w:tc children, matching CellIndex.
            foreach (var (cell, cellIndex) in importedRow.Elements(XNames.W.tc).SelectWithIndex(0))
            {
                if (insertedCellIndexes.Contains(cellIndex))
                {
                    continue;
                }

                foreach (var paragraph in cell.Elements(XNames.W.p))
                {
                    paragraph.Elements().Where(element => element.Name != XNames.W.pPr).ToArray().Remove();
                }
            }
        }

        return importedRow;
    }

    /// <summary>
    /// Returns null unless the units map exactly onto whole source tables. It throws when there is
    /// no paragraph to anchor to.
    /// </summary>
    private XElement? TryInsertTables(
        IReadOnlyList<ParagraphUnit> rightUnits,
        XElement? previousParagraph,
        XElement? nextParagraph)
    {
        var sourceTables = GetInsertedSourceTables(rightUnits);
        if (sourceTables.Count == 0)
        {
            return null;
        }

        var anchorBeforeTable = previousParagraph?.Ancestors()
            .FirstOrDefault(a => a.Parent is { Name: var n } && n == XNames.W.body)
            ?? previousParagraph;

        var anchorAfterTable = anchorBeforeTable is null
            ? nextParagraph?.Ancestors()
                .FirstOrDefault(a => a.Parent is { Name: var n } && n == XNames.W.body)
                ?? nextParagraph
            : null;

        if (anchorBeforeTable is null && anchorAfterTable is null)
        {
            throw new DocxCompareException("Cannot project inserted table without an anchor.");
        }

        // The break is taken from the before-anchor before any table is added, so that it can be
        // put back after the new tables.
        var break0 = SectionBreakRelocator.TakeBreak(anchorBeforeTable);

        // Each source table is imported only once.
        var visitedTables = new HashSet<XElement>();
        XElement? newTable = null;
        foreach (var sourceTable in sourceTables)
        {
            // Distinct source tables are each imported, even when their normalized text is
            // identical.
            if (!visitedTables.Add(sourceTable))
            {
                continue;
            }

            var importedTable = ImportTableSubtree(sourceTable);
            if (anchorBeforeTable is not null)
            {
                anchorBeforeTable.AddAfterSelf(importedTable);
            }
            else
            {
                anchorAfterTable.AssertNotNull().AddBeforeSelf(importedTable);
            }

            // Later tables are chained after the one just imported, which keeps the source order.
            anchorBeforeTable = importedTable;
            newTable = importedTable;
        }

        // A section break taken from the anchor moves to a new paragraph after
        // the inserted tables.
        if (break0 is not null && newTable is not null)
        {
            var breakParagraph = new XElement(XNames.W.p);
            newTable.AddAfterSelf(breakParagraph);
            SectionBreakRelocator.AttachBreak(breakParagraph, break0);
            // Returning the break paragraph makes the next run anchor after it, so the section
            // break still follows the inserted content.
            return breakParagraph;
        }

        return newTable;
    }

    private static XElement GetBodyLevelElement(XElement element)
    {
        // Returns the element itself when neither it nor any ancestor sits directly under w:body.
        return element.AncestorsAndSelf().FirstOrDefault(a => a.Parent is { Name: var n } && n == XNames.W.body) ?? element;
    }

    private XElement ImportTableSubtree(XElement table)
    {
        var imported = media.ImportContentSubtree(table);
        foreach (var row in imported.Elements(XNames.W.tr))
        {
            // The row marks are applied after the import, so they sit on the imported copy.
            MarkImportedRowInsertedOnly(row);
        }

        return imported;
    }

    // Marks an imported row and its cells as inserted content, and strips
    // numbering and untrusted run formatting from its paragraphs.
    private void MarkImportedRowInsertedOnly(XElement row)
    {
        // Any ins or del already on the row is replaced by one content row mark, so the row
        // records only this insertion.
        var trPr = row.GetOrCreateElementInWmlOrder(XNames.W.trPr, XNames.W.CT_Row);
        trPr.Elements(XNames.W.ins).Remove();
        trPr.Elements(XNames.W.del).Remove();
        trPr.Add(markup.CreateContentRowMark());

        foreach (var cell in row.Elements(XNames.W.tc))
        {
            // A missing w:tcPr is created and then added as the cell's first child, because tcPr
            // leads a cell.
            var tcPr = cell.Element(XNames.W.tcPr) ?? new XElement(XNames.W.tcPr);
            tcPr.Elements(XNames.W.cellIns).Remove();
            tcPr.Elements(XNames.W.cellDel).Remove();
            tcPr.Add(markup.CreateContentCellMark());
            if (tcPr.Parent is null)
            {
                cell.AddFirst(tcPr);
            }
        }

        // Walk every paragraph in the row, skipping text box content.
        foreach (var paragraph in EnumerateParagraphs(row))
        {
            var paragraphProperties = paragraph.Element(XNames.W.pPr);
            // Numbering is removed from imported paragraphs.
            paragraphProperties?.Elements(XNames.W.numPr).ToArray().Remove();
            foreach (var runProperties in EnumerateRuns(paragraph))
            {
                if (runProperties.Element(XNames.W.rPr) is { } rPr)
                {
                    // When Simplify returns null, the run's w:rPr is removed entirely.
                    if (TrustedRunProperties.Simplify(rPr) is { } trustedRunProperties)
                    {
                        rPr.ReplaceWith(trustedRunProperties);
                    }
                    else
                    {
                        rPr.Remove();
                    }
                }
            }

            markup.MarkParagraphContentInPlace(paragraph);
        }
    }

    private static IReadOnlyList<XElement> EnumerateParagraphs(XElement root)
    {
        // The result is materialized into an array so that callers can change the tree while
        // iterating.
        return root.Descendants(null, static e => e.Name != XNames.W.txbxContent)
            .Where(static e => e.Name == XNames.W.p)
            .ToArray();
    }

    private static IReadOnlyList<XElement> EnumerateRuns(XElement root)
    {
        return root.Descendants(null, static e => e.Name != XNames.W.txbxContent)
            .Where(static e => e.Name == XNames.W.r)
            .ToArray();
    }

    /// <summary>
    /// Returns an empty list unless every unit has a cell and a source paragraph inside a table,
    /// and each table's non-empty paragraphs are all among the units. Tables come in order of first
    /// appearance among the units.
    /// </summary>
    private static IReadOnlyList<XElement> GetInsertedSourceTables(IReadOnlyList<ParagraphUnit> rightUnits)
    {
        if (rightUnits.Count == 0 || rightUnits.Any(unit => unit.TableCell is null || unit.SourceParagraph is null))
        {
            return Array.Empty<XElement>();
        }

        var grouped = rightUnits
            .Select(unit => (Unit: unit, Table: unit.SourceParagraph.AssertNotNull().Ancestors().FirstOrDefault(a => a.Name == XNames.W.tbl)))
            .Where(item => item.Table is not null)
            .GroupBy(item => item.Table.AssertNotNull())
            .ToList();

        // The sum check fails when any unit's paragraph had no w:tbl ancestor.
        if (grouped.Count == 0 || grouped.Sum(group => group.Count()) != rightUnits.Count)
        {
            return Array.Empty<XElement>();
        }

        var orderedTables = new List<XElement>();
        foreach (var group in grouped)
        {
            var units = group.Select(item => item.Unit.SourceParagraph.AssertNotNull()).ToHashSet();
            // Paragraphs whose normalized text is empty need no matching unit. Example: a table
            // with three non-empty paragraphs and only two units makes the whole result empty.
            var paragraphs = group.Key.Descendants(XNames.W.p)
                .Where(paragraph => !string.IsNullOrEmpty(GetNormalizedText(paragraph)))
                .ToList();
            if (!paragraphs.All(units.Contains))
            {
                return Array.Empty<XElement>();
            }

            orderedTables.Add(group.Key);
        }

        return orderedTables;
    }

    private static string GetNormalizedText(XElement element)
    {
        // Joins all w:t values of the element before normalizing, so text split across runs
        // compares as one string.
        return ParagraphTextNormalizer.Normalize(
            element.Descendants(XNames.W.t)
                .Select(t => t.Value)
                .StringConcat());
    }

    private static bool AllFromSameTable(IReadOnlyList<ParagraphUnit> units)
    {
        // An empty list counts as not from the same table.
        return units.Count > 0 &&
               units.All(unit => unit.TableCell!.TableKey == units[0].TableCell!.TableKey);
    }

    internal static bool IsTableRowInsert(IReadOnlyList<ParagraphUnit> rightUnits)
    {
        // Example: a row group with CellCount 3 and units in cells 0, 1 and 1 has only 2 distinct
        // cells, so it is not a full row insert. CellCount is read from the first unit of each row
        // group.
        if (rightUnits.Count == 0 ||
            rightUnits.Any(unit => unit.TableCell is null))
        {
            return false;
        }

        var tableKey = rightUnits[0].TableCell!.TableKey;
        return !rightUnits.Any(unit => unit.TableCell!.TableKey != tableKey)
               && rightUnits.GroupBy(unit => unit.TableCell!.RowIndex).All(group =>
                   group.Select(unit => unit.TableCell!.CellIndex).Distinct().Count() == group.First().TableCell!.CellCount);
    }

    private static (XElement? Node, bool UseAfter) GetAnchorRow(XElement? previousParagraph, XElement? nextParagraph)
    {
        // The row around the previous paragraph is preferred, with insertion after it. Otherwise
        // the row around the next paragraph is used, with insertion before it. Otherwise the
        // result is (null, true).
        var previous = previousParagraph?.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tr);
        if (previous is not null)
        {
            return (previous, true);
        }

        var next = nextParagraph?.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tr);
        return next is not null ? (next, false) : (null, true);
    }

    private XElement CreateRow(IReadOnlyList<ParagraphUnit> units, XElement anchorRow)
    {
        var anchorCells = anchorRow.Elements(XNames.W.tc).ToList();
        // Example: units with CellCount 3 beside an anchor row of 4 cells give 4 cells. The fourth
        // cell gets no units and takes its properties from anchor cell 3.
        var cellCount = System.Math.Max(units.Max(unit => unit.TableCell!.CellCount), anchorCells.Count);
        var rowProperties = CloneProperty(
            (tablePropertySources.GetRowPropertySource(units) ?? anchorRow).Element(XNames.W.trPr),
            XNames.W.trPr);
        rowProperties.Elements(XNames.W.ins).Remove();
        rowProperties.Elements(XNames.W.del).Remove();
        // Partial rows lose their height, header and grid or width offsets, which belonged to the
        // full source row.
        if (!IsTableRowInsert(units))
        {
            rowProperties.Elements().Where(element => RowLayoutElements.Contains(element.Name)).ToArray().Remove();
        }

        rowProperties.Add(markup.CreateContentRowMark());

        var row = new XElement(XNames.W.tr, rowProperties);
        for (var index = 0; index < cellCount; index++)
        {
            var cellUnits = units.Where(unit => unit.TableCell!.CellIndex == index).ToList();
            // The cell property source is taken from the map, then from the anchor cell at the
            // same index, and otherwise is null, which yields a bare w:tcPr.
            row.Add(CreateCell(cellUnits, tablePropertySources.GetCellPropertySource(units, index) ??
                                         anchorCells.ElementAtOrDefault(index)));
        }

        return row;
    }

    private XElement CreateCell(IReadOnlyList<ParagraphUnit> units, XElement? anchorCell)
    {
        // Inherit the anchor cell's properties, but not its own ins/del markers.
        var cellProperties = CloneProperty(anchorCell?.Element(XNames.W.tcPr), XNames.W.tcPr);
        cellProperties.Elements(XNames.W.cellIns).Remove();
        cellProperties.Elements(XNames.W.cellDel).Remove();
        cellProperties.Add(markup.CreateContentCellMark());

        var cell = new XElement(XNames.W.tc, cellProperties);
        // An empty cell still gets one paragraph, because a w:tc must contain at least one
        // paragraph.
        if (units.Count == 0)
        {
            var paragraphProperties = anchorCell?.Elements(XNames.W.p).FirstOrDefault()?.Element(XNames.W.pPr);
            var paragraph = new XElement(XNames.W.p);
            if (paragraphProperties is not null)
            {
                var cloned = CloneProperty(paragraphProperties, XNames.W.pPr);
                cloned.Elements(XNames.W.numPr).Remove();
                // The style rewrite is applied only when media reports the source properties as
                // content.
                if (media.IsContent(paragraphProperties))
                {
                    media.Styles.Rewrite(cloned);
                }

                paragraph.Add(cloned);
            }

            cell.Add(paragraph);
            return cell;
        }

        cell.Add(units.Select(unit => paragraphs.CreateInsertedParagraph(unit, 0, true)));
        return cell;
    }

    private static XElement CloneProperty(XElement? property, XName name)
    {
        // The XElement copy constructor makes a deep copy. A missing property becomes an empty
        // element with the given name.
        var clone = property is null ? new XElement(name) : new XElement(property);
        // DR.uuid attributes are stripped from the clone and all its descendants, so the copy does
        // not carry the source element's uuid values.
        clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
        return clone;
    }
}
