/*
 * Decides whether two WordprocessingML tables are similar enough to diff and, if so, builds a
 * revised table from the cell alignment returned by the table diff library. CompareTables first
 * applies text-overlap and grid heuristics. It then runs the alignment and turns its left and
 * right cell arrays into a grid of DiffCell operations through GetDiffCells. GetDiffRows groups
 * those cells into DiffRows, and a revised column grid is computed before DiffTable serialises
 * everything with the comparison state. The composite overload skips the heuristics and the width
 * resizing, and reuses the right grid unless columns were deleted. The remaining public helpers
 * rewrite width and layout markup on an already revised table element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Tables.Composite;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.TableDiff;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Extensions = Lornetec.Xml.XLinqExtensions;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.Docx.Compare.Tables;

internal static class TableComparer
{
    /// <summary>
    /// Chooses how ColSpanOf resolves a position where the left and right spans differ. Contiguous
    /// is used for plain tables and for composite tables whose columns were inserted or deleted;
    /// Independent is used for composite tables without column changes.
    /// </summary>
    private enum MergeBehavior
    {
        Contiguous,
        Independent
    }

    /// <summary>
    /// Compares two tables cell by cell when their text or their grids are similar enough.
    /// </summary>
    /// <returns>Comparison result or null if both tables are empty or if contextual diff heuristics say parent tables are too different.</returns>
    public static XElement? CompareTables(Table left, Table right, ComparisonState state)
    {
        // eqLength is the amount of text the two tables share; relativeLength divides it by the
        // shorter table's text. The comparison is abandoned only when all three tests hold:
        // relative overlap under 0.1, eqLength under 500, and grids that do not overlap. For
        // example, 0.05 overlap with 200 matched characters and different column counts returns
        // null.
        var (eqLength, relativeLength) = CompareTextualWidth(left, right);

        // These heuristics are quite arbitrary, but arrived at somewhat empirically using a diff tool.
        if (relativeLength < 0.1f && eqLength < 500 && !GridsSignificantlyOverlap(left.TblGrid, right.TblGrid))
            return null;

        // Single throws unless exactly one end-of-cell special character is registered; that
        // character is handed to the alignment as the blank marker.
        var blankChar = state.SpecialCharacterManager.GetSpecialCharactersForType<TableEndOfCellCodec>().Single();

        // The result maps revision rows and columns to left and right indices, lists inserted and
        // deleted rows and columns, and holds left and right cell arrays of the same shape.
        var result = Lornetec.TableDiff.TableComparer.CompareTables(left, right, blankChar);

        // Rejects the pair when the deleted columns are too wide a share of the table; see
        // ShouldCompareTables.
        if (!ShouldCompareTables(result, left, right))
            return null;

        var diffCells = GetDiffCells(result, MergeBehavior.Contiguous);

        // The rebuilt-column test is applied only when little text matched; with eqLength of 500
        // or more the table is compared even if most columns changed.
        if (eqLength < 500 && ShouldReverseCellDiff(diffCells, result))
            return null;

        // ToList runs the lazy iterator once, so DiffTable receives finished rows.
        var diffRows = GetDiffRows(left, right, result, diffCells).ToList();

        // Only the right document's compatibility settings decide whether the grid may be shrunk
        // to the text band.
        var autofitIsUnsafe = AutofitIsUnsafe(state.RightDocument.MainDocxPart.Settings?.XRoot);

        // Null when no width revision is warranted; DiffTable.From receives that null unchanged.
        var newGrid = GetRevisedColWidths(left, right, result, diffCells, autofitIsUnsafe);

        var diffTable = DiffTable.From(left, right, diffRows, newGrid);

        return diffTable.ToXElement(state);
    }

    public static XElement? CompareTables(CompositeTable left, Table right, ComparisonState state)
    {
        // The left part must already be set on the part context; AssertNotNull enforces this
        // before the composite view is built.
        var leftPart = state.PartContext.LeftPart.AssertNotNull();

        // The view presents the composite table as a plain table, both for the alignment and for
        // row lookups in GetDiffRows.
        var leftView = CompositeTableView.From(left, state.XElementCodec, leftPart);
        var blankChar = state.SpecialCharacterManager.GetSpecialCharactersForType<TableEndOfCellCodec>().Single();

        var result = Lornetec.TableDiff.TableComparer.CompareTables(leftView, right, blankChar);
        // Without inserted or deleted columns, spans follow the right table (Independent);
        // otherwise the smaller span wins.
        var mergeBehavior = HasColumnChanges(result) ? MergeBehavior.Contiguous : MergeBehavior.Independent;
        var diffCells = GetDiffCells(result, mergeBehavior);

        var diffRows = GetDiffRows(leftView, right, result, diffCells).ToList();

        // The right grid is cloned as is, or omitted entirely when any column was deleted.
        var revisedGridElement = ReconstructTblGrid(result, right.TblGrid);
        // The second argument is false, matching the plain path when the grid was not shrunk to
        // the text band.
        var revisedGrid = revisedGridElement is null ? null : new RevisionTableGrid(revisedGridElement, false);

        var diffTable = DiffTable.FromComposite(right, diffRows, revisedGrid);

        return diffTable.ToXElement(state);
    }

    /// <summary>
    /// True only when both grids exist, have the same column count, and the summed absolute
    /// per-column difference is below 20% of the wider grid. For example, [3000, 3000] against
    /// [2500, 3500] gives a difference of 1000 against a limit of 0.2 × 6000 = 1200, so the grids
    /// overlap.
    /// </summary>
    private static bool GridsSignificantlyOverlap(TableGrid? a, TableGrid? b)
    {
        var origGrid = a?.ColumnWidthsInTwips;
        var revisedGrid = b?.ColumnWidthsInTwips;

        if (origGrid is null || revisedGrid is null) return false;

        if (origGrid.Count != revisedGrid.Count) return false;

        var dif = Enumerable.Zip(origGrid, revisedGrid).Sum(pairs => System.Math.Abs(pairs.First - pairs.Second));
        var maxWidth = System.Math.Max(origGrid.Sum(), revisedGrid.Sum());

        return dif < 0.2f * maxWidth;
    }

    private static (int eqLength, double relativeLength) CompareTextualWidth(ITable left, ITable right)
    {
        // Each table becomes one string, with rows separated by newlines and each row's text runs
        // joined by spaces.
        var origTextLines = TextLinesFor(left);
        var revisedTextLines = TextLinesFor(right);

        // EqLength from the suffix automaton measures the text shared by the two strings.
        var stats = SuffixAutomaton.GetDiffStats(origTextLines, revisedTextLines);
        // Relative to longest possible match. If there's none, we could get an NaN (div by zero).
        var relativeLength = (double)stats.EqLength / System.Math.Min(origTextLines.Length, revisedTextLines.Length);

        return (stats.EqLength, relativeLength);
    }

    /// <summary>
    /// Cast&lt;Row&gt; throws if any row of the table is not a Row. Only w:t text is collected, so
    /// tabs, breaks and other run content are ignored.
    /// </summary>
    private static string TextLinesFor(ITable table) => table.Rows.Cast<Row>()
        .Select(row => row.XElement
            .Descendants(XNames.W.t)
            .Select(x => x.Value)
            .StringJoin(" "))
        .StringJoin("\n");

    /// <summary>Add a wrapper element that records the previous properties of a run or paragraph or equivalent.</summary>
    public static void AddStyleChange(IReadOnlyXElement? prev, XElement revised, XName name, XName changeName,
        ComplexTypeReference parentComplexType, ComparisonState state)
    {
        // The properties element is created in schema order under the revised element. The
        // previous element's properties, or an empty element when prev or its properties are
        // missing, become the content of the change element.
        var mirrorProps = revised.GetOrCreateElementInWmlOrder(name, parentComplexType);
        var prevProps = prev?.Element(name) ?? new XElement(name);

        // The change element is built first but attached inside the revised properties only when
        // the two property sets differ after normalisation. Equal properties therefore leave the
        // created properties element without a change record.
        var elementToInsert = new XElement(changeName, state.ConfigHelper.GetRevisionAttributes(), prevProps);

        if (!DocxUtils.IsEqualUpToNormalisation(mirrorProps, prevProps))
            mirrorProps.Add(elementToInsert);
    }

    /// <summary>
    /// The deleted width is summed from the left grid through RevisionToLeftColMap; a missing left
    /// grid counts as 0. The total is the right grid width plus the deleted width. For example, a
    /// right width of 6000 with 3000 deleted gives a total of 9000, and 3000 ≤ 3600 passes. With
    /// 5000 deleted the total is 11000, and 5000 &gt; 4400 fails. Without a right grid the total is
    /// null and the comparison goes ahead.
    /// </summary>
    private static bool ShouldCompareTables(DiffTableResult result, Table leftParent, Table rightParent)
    {
        // These heuristics are quite arbitrary, but arrived at somewhat empirically using a diff tool.

        var deletedWidthTwips = result.DeletedColIndices
            .Select(deletedCol => result.RevisionToLeftColMap[deletedCol])
            .Select(leftColIx => leftParent.TblGrid?.ColumnWidthsInTwips[leftColIx] ?? 0)
            .Sum();

        var rightGrid = rightParent.TblGrid;
        var totalWidth = rightGrid?.TableWidthTwips + deletedWidthTwips;
        if (totalWidth == null) return true;

        return deletedWidthTwips <= 0.39999998f * totalWidth;
    }

    /// <summary>
    /// A column counts as rebuilt when any row that is neither inserted nor deleted has a non-Match
    /// operation in it. An HMerge or HSplit that continues the same operation from the column to
    /// its left does not count. With 5 columns, 3 rebuilt columns exceed 2.5 and the caller gives
    /// up on the table.
    /// </summary>
    private static bool ShouldReverseCellDiff(CellArray<DiffCell> diffCells, DiffTableResult result)
    {
        // If more than half the columns are rebuilt, we want to label them all as rebuilt.

        int rebuiltColumns = 0;
        for (int c = 0; c < diffCells.ColCount; c++)
            if (Enumerable.Range(0, diffCells.RowCount)
                .Where(r => !result.DeletedRowIndices.Contains(r) && !result.InsertedRowIndices.Contains(r))
                .Any(r =>
                {
                    // Null positions are either absorbed into a neighbour or empty on both sides,
                    // so they count as unchanged.
                    var operation = diffCells[r, c]?.Operation;
                    return operation switch
                    {
                        null or CellOperation.Match => false,
                        CellOperation.HMerge when c > 0 && diffCells[r, c - 1]?.Operation ==
                                                 CellOperation.HMerge => false,
                        CellOperation.HSplit when c > 0 && diffCells[r, c - 1]?.Operation ==
                                                  CellOperation.HSplit => false,
                        _ => true
                    };
                }))
                rebuiltColumns++;

        return rebuiltColumns > 0.5f * diffCells.ColCount;
    }

    /// <summary>
    /// Get the new width of each grid column.
    /// We take the max of the LHS and RHS widths, and then maybe rescale them to fit within the maximum width of the "parent".
    /// </summary>
    /// <returns>The list of width to assign to each column of the revised grid, or null if no revision is warranted/affordable</returns>
    private static RevisionTableGrid? GetRevisedColWidths(Table leftTable, Table rightTable, DiffTableResult result,
        CellArray<DiffCell> diffCells, bool autofitIsUnsafe)
    {
        // Without a right grid there is nothing to rewrite.
        if (rightTable.TblGrid == null) return null;

        // Widths are null when the column does not exist on that side
        List<(int? revisionLeft, int? revisionRight)> widths = Enumerable.Range(0, result.ColCount)
            .Select(col => (
                LastKnownWidthBy(result.RevisionToLeftColMap, leftTable.TblGrid, col),
                LastKnownWidthBy(result.RevisionToRightColMap, rightTable.TblGrid, col))).ToList();

        // The requested width sums, per revision column, the larger of its left and right widths,
        // with a missing side counting 0. For example, columns (2000, 2500) and (3000, none)
        // request 2500 + 3000 = 5500.
        var originalGridWidth = rightTable.TblGrid.TableWidthTwips;
        var requestedGridWidth = widths.Sum(w => System.Math.Max(w.revisionLeft ?? 0, w.revisionRight ?? 0));

        // Oversized means wider than both the right table's own width and the 10800 twips floor.
        var gridIsOverSized = requestedGridWidth > System.Math.Max(originalGridWidth, 10800); // 10800 twips = 7.5 inches
        // An oversized grid is shrunk only when the autofit settings make that necessary;
        // otherwise the original grid is kept.
        if (gridIsOverSized && !autofitIsUnsafe) return null;

        var targetGridWidth = requestedGridWidth;
        if (gridIsOverSized)
        {
            // Shrink the modified columns to fit within the banding of the parent table.
            if (rightTable.TextBandTwips is not { } textBandTwips) return null;
            // Shrinking targets the larger of the original width and the text band minus the left
            // indent. Without a known text band, no revision is made.
            targetGridWidth = System.Math.Max(originalGridWidth, textBandTwips - GetLeftIndent(rightTable.XElement));
        }

        // When the grid is not oversized, the target equals the requested width.
        // ResolveColumnWidths then grows every column fully to the larger of its two widths:
        // (3000, 2000) becomes 3000.
        var revisedColWidths = ResolveColumnWidths(widths, targetGridWidth);

        if (gridIsOverSized)
        {
            // After shrinking, any column whose width is missing or not positive rejects the
            // revision.
            if (revisedColWidths.Any(width => width is null or <= 0)) return null;
        }

        // The right grid element is cloned so that its attributes survive, and its children are
        // replaced by new gridCol elements; a null width yields a gridCol without a width.
        var revisedGridElement = rightTable.TblGrid.XElement.Clone();
        revisedGridElement.ReplaceAll(revisedColWidths.Select(CreateGridCol));
        var revisedGrid = TableGrid.From(revisedGridElement);

        if (!gridIsOverSized && CausesTightColumn(diffCells, revisedGrid))
            // If we didn't shrink the table to within the bounds of its parent, we want to keep column widths
            // "sympathetic", so that our added columns don't take us over the text band width.
            // But in this case, we found a tiny column, which looks bad, so we should reject the tweak.
            return null;

        // The flag records whether the grid was shrunk to the text band.
        return new RevisionTableGrid(revisedGridElement, gridIsOverSized);
    }

    /// <summary>
    /// False when there is no compat element or growAutofit converts to false. Otherwise true
    /// unless the last compatibilityMode setting parses as an integer above 14. For example,
    /// growAutofit with mode 15 is safe, while mode 14 or a missing mode is unsafe.
    /// </summary>
    internal static bool AutofitIsUnsafe(IReadOnlyXElement? settings)
    {
        var compat = settings?.Element(XNames.W.compat);
        if (compat is null || Conversions.CtOnOffToBool(compat.Element(XNames.W.growAutofit)) == false)
            return false;

        return !(int.TryParse(compat.Elements(XNames.W.compatSetting)
                .LastOrDefault(setting => setting.Attribute(XNames.W.name)?.Value == "compatibilityMode")?.Attribute(XNames.W.val)?.Value,
            NumberStyles.Integer, CultureInfo.InvariantCulture, out var compatibilityMode) && compatibilityMode > 14);
    }

    internal static IReadOnlyList<int?> ResolveColumnWidths(IReadOnlyList<(int? before, int? after)> sourceWidths, int maximumTableWidth)
    {
        // Each column starts from its after width, falling back to the before width. Its growth
        // potential is how much wider the before width is, never negative.
        var afterWidths = sourceWidths.Select(w => w.after ?? w.before).ToList();
        var increasePotential = sourceWidths.Select(w => System.Math.Max(0, w.before.GetValueOrDefault() - (w.after ?? w.before.GetValueOrDefault()))).ToList();

        // For example, columns (3000, 2000) and (1000, 2000) with a maximum of 4500 give after
        // widths [2000, 2000], 500 of needed width, potentials [1000, 0], and a factor of 0.5. The
        // result is [2500, 2000].
        var neededWidth = maximumTableWidth - afterWidths.Sum(w => w ?? 0);
        if (neededWidth < 0)
            // We can't actually fit these columns on the page without being louder about not fitting the original design.
            // The best we can do is not add more width ad infinitum.
            return NormalizeOverflows(afterWidths, maximumTableWidth);

        var totalIncreasePotential = increasePotential.Sum();
        // With no potential to grow, the after widths are returned even if they sum below the
        // maximum.
        if (totalIncreasePotential == 0) return afterWidths;

        var scalingFactor = System.Math.Min(1d, (double)neededWidth / totalIncreasePotential);

        // The int cast truncates, so the sum can fall a few twips short of the maximum; null
        // widths stay null.
        return afterWidths.Select((width, i) => width == null ? width : width + (int)(increasePotential[i] * scalingFactor)).ToList();
    }

    /// <summary>
    /// Shrink any columns above maximum width evenly, so none go over the target limit. Best effort.
    /// The cells in this scenario will likely be left overflowing the parent table, so probably best avoided.
    /// </summary>
    private static IReadOnlyList<int?> NormalizeOverflows(IReadOnlyList<int?> widths, int maximumTableWidth)
    {
        // Each width is scaled with long arithmetic and floor division, then the shortfall from
        // flooring is handed out one twip at a time. Columns with the largest remainders go first,
        // and ties go to the lower index. For example, [5000, 5000, 5000] at 10000 scales to 3333
        // each, a deficit of 1, giving [3334, 3333, 3333].
        var totalWidth = widths.Sum(w => w ?? 0);
        // When every width is null or zero there is nothing to scale, and the input is returned.
        if (totalWidth <= 0) return widths;

        var scaledWidths = widths.Select(w => w is null ? null : (int?)((long)w.Value * maximumTableWidth / totalWidth)).ToList();

        var deficit = maximumTableWidth - scaledWidths.Sum(w => w ?? 0);

        var growthCandidateIndexes = Enumerable.Range(0, widths.Count)
            .Where(i => scaledWidths[i] != null)
            .OrderByDescending(i => (long)(widths[i] ?? 0) * maximumTableWidth % totalWidth) // Hare-Niemeyer approach to even allocation
            .ThenBy(i => i)
            .Take(System.Math.Max(0, deficit));
        foreach (var i in growthCandidateIndexes)
            scaledWidths[i] = scaledWidths[i] + 1;

        return scaledWidths;
    }

    private static XElement CreateGridCol(int? width)
    {
        var element = new XElement(XNames.W.gridCol);

        if (width is not null)
            element.Add(new XAttribute(XNames.W.w, width));

        return element;
    }

    /// <summary>
    /// The right grid is copied verbatim only when no column was deleted; otherwise no grid is
    /// supplied.
    /// </summary>
    private static XElement? ReconstructTblGrid(DiffTableResult diffTableResult, TableGrid? rightGrid)
    {
        if (rightGrid is null || diffTableResult.DeletedColIndices.Any()) return null;

        return rightGrid.XElement.Clone();
    }

    private static bool HasColumnChanges(DiffTableResult result)
    {
        return result.DeletedColIndices.Any() || result.InsertedColIndices.Any();
    }

    private static int? LastKnownWidthBy(IDictionary<int, int> map, TableGrid? sourceGrid, int col)
    {
        // Null when the revision column has no counterpart on that side or that side has no grid.
        if (!map.TryGetValue(col, out var baseIx)) return null;

        return sourceGrid?.ColumnWidthsInTwips[baseIx];
    }

    /// <summary>
    /// "Too tight" really means narrow, but when you have such a column, then it's causing large amounts of
    /// white space within the cell. This detects whether the result would include such a column, and what kind of cell it contains.
    /// </summary>
    private static bool CausesTightColumn(CellArray<DiffCell> diffCells, TableGrid grid)
    {
        // Detects a cell that spans fewer than 2 columns, has content on either side, and lands on
        // a grid column under 250 twips wide. The cell's position in its row is used as the grid
        // column index, and indices past the grid are ignored.
        foreach (var row in diffCells.ToList())
        foreach (var (cell, ix) in row.SelectWithIndex())
        {
            if (cell?.EffectiveColSpan < 2 &&
                (cell.LeftParent.IsContentBearing() || cell.RightParent.IsContentBearing()) &&
                grid.ColumnWidthsInTwips.Count > ix && grid.ColumnWidthsInTwips[ix] < 250)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Missing cells count as empty.
    /// </summary>
    private static bool IsContentBearing(this Cell? cell) => cell is not null && !cell.IsEmpty;

    /// <returns>A fully-materialized representation of how a row has changed, so we can visit it later to serialize.</returns>
    private static IEnumerable<DiffRow> GetDiffRows(ITable leftTable, Table rightTable, DiffTableResult result,
        CellArray<DiffCell> diffCells)
    {
        // Yields one DiffRow per revision row, lazily. Deleted rows take only the left row and
        // inserted rows only the right row, each through its index map; all other rows take both.
        foreach (var (cells, rIx) in diffCells.ToList().SelectWithIndex())
        {
            var composedCells = DescendantsForRowCells(cells);

            if (result.DeletedRowIndices.Contains(rIx))
            {
                // The direct cast throws if the left row is not a Row, while the as casts below
                // yield null instead.
                var leftRow = (Row)leftTable.Rows[result.RevisionToLeftRowMap[rIx]];
                yield return DiffRow.From(leftRow, null, RowOperation.Delete, composedCells);
            }
            else if (result.InsertedRowIndices.Contains(rIx))
            {
                var rightRow = rightTable.Rows[result.RevisionToRightRowMap[rIx]] as Row;
                yield return DiffRow.From(null, rightRow, RowOperation.Insert, composedCells);
            }
            else
            {
                var leftRow = leftTable.Rows[result.RevisionToLeftRowMap[rIx]] as Row;
                var rightRow = rightTable.Rows[result.RevisionToRightRowMap[rIx]] as Row;
                yield return DiffRow.From(leftRow, rightRow, RowOperation.Match, composedCells);
            }
        }
    }

    /// <summary>
    /// Null positions are skipped, and each real cell receives the number of unclaimed positions
    /// before it. After a cell of span s, the offset restarts at 1 - s, so the s - 1 positions it
    /// covers bring the offset back to 0. For example, [A (span 2), null, null, B] gives A an
    /// offset of 0 and B an offset of 1.
    /// </summary>
    private static IEnumerable<DiffCell> DescendantsForRowCells(IEnumerable<DiffCell> cells)
    {
        var offset = 0;
        foreach (var cell in cells)
        {
            if (cell is null)
            {
                offset++;
                continue;
            }

            yield return cell.WithOffset(offset);
            offset = 1 - cell.EffectiveColSpan;
        }
    }

    private static CellArray<DiffCell> GetDiffCells(DiffTableResult result, MergeBehavior mergeBehavior)
    {
        // Positions stay null when both sides are absent, dummy or blank, or when the cell was
        // folded into the cell to its left.
        var cells = new DiffCell[result.RowCount, result.ColCount];
        foreach (var (r, c) in Enumerable.Range(0, result.RowCount).Product(Enumerable.Range(0, result.ColCount)))
        {
            var leftCell = result.LeftCells[r, c] as Cell;
            var rightCell = result.RightCells[r, c] as Cell;

            // A DummyCell sits at a position covered by a neighbouring span, and a BlankCell is
            // the placeholder for an inserted or deleted position.
            var leftIsDummy = leftCell is DummyCell;
            var rightIsDummy = rightCell is DummyCell;
            var leftIsBlank = leftCell is BlankCell;
            var rightIsBlank = rightCell is BlankCell;

            if ((leftCell is null | leftIsDummy | leftIsBlank) && (rightCell is null | rightIsDummy | rightIsBlank))
                continue;

            // The span is worked out before the operation because absorption and merging add it to
            // a neighbour's span.
            var revisedColSpan = ColSpanOf(result, r, c, mergeBehavior);

            // A missing or blank left side means the right cell is new: a row insert when the
            // whole row was inserted, otherwise a cell insert.
            if (leftCell is null | leftIsBlank)
            {
                // an inserted LHS cell (blank) indicates that this is an inserted column
                if (result.InsertedRowIndices.Contains(r))
                    cells[r, c] = DiffCell.From(null, rightCell, CellOperation.RowInsert, revisedColSpan);
                else
                {
                    Assert.That(leftIsBlank || result.InsertedColIndices.Contains(c), "leftIsBlank || result.InsertedColIndices.Contains(cIx)");

                    var operation = rightCell!.ColSpan > 1
                        ? CellOperation.CellInsert
                        : CellOperation.CellInsert;
                    cells[r, c] = DiffCell.From(null, rightCell, operation, revisedColSpan);
                }

                continue;
            }

            // Before recording a deletion, an empty left cell is folded into a matched neighbour
            // whose right side grew wider and holds content. The neighbour's span grows by this
            // position's span.
            if (rightCell is null && leftCell!.IsEmpty)
            {
                // An empty deleted cell next to a widened, matched cell is absorbed into that cell.
                var aboveIx = c - 1;
                var detent = aboveIx >= 0 ? cells[r, aboveIx] : null;
                if (detent is { Operation: CellOperation.Match } &&
                    detent.LeftParent.ColSpan < detent.RightParent.ColSpan && !detent.RightParent.IsEmpty)
                {
                    cells[r, aboveIx] = detent with { EffectiveColSpan = detent.EffectiveColSpan + revisedColSpan };
                    continue;
                }
            }

            // A missing or blank right side means a deletion: a row delete for deleted rows,
            // otherwise a cell delete, asserted to lie in a deleted column unless blank.
            if (rightCell is null | rightIsBlank)
            {
                if (result.DeletedRowIndices.Contains(r))
                    cells[r, c] = DiffCell.From(leftCell, null, CellOperation.RowDelete, revisedColSpan);
                else
                {
                    Assert.That(rightIsBlank || result.DeletedColIndices.Contains(c), "rightIsBlank || result.DeletedColIndices.Contains(cIx)");

                    var operation = leftCell!.ColSpan > 1
                        ? CellOperation.CellDelete
                        : CellOperation.CellDelete;
                    cells[r, c] = DiffCell.From(leftCell, null, operation, revisedColSpan);
                }
            }
            // HSplit/HMerge encode our knowledge of how colspans should be treated
            else if (leftIsDummy)
            {
                // The left side is covered by a span while the right has its own cell, so the
                // right table split the cell. The new HSplit cell is folded into the cell to its
                // left when MergeCells allows it.
                var cell = DiffCell.From(null, rightCell, CellOperation.HSplit, revisedColSpan);
                if (c > 0)
                {
                    var mergedCell = MergeCells(cells[r, c - 1], cell);
                    if (mergedCell != null)
                    {
                        cells[r, c - 1] = mergedCell;
                        continue;
                    }
                }

                cells[r, c] = cell;
            }
            else if (rightIsDummy)
            {
                // The mirror case: the right side is covered by a span, so the right table merged
                // cells that are separate on the left.
                var cell = DiffCell.From(leftCell, null, CellOperation.HMerge, revisedColSpan);
                if (c > 0)
                {
                    var mergedCell = MergeCells(cells[r, c - 1], cell);
                    if (mergedCell != null)
                    {
                        cells[r, c - 1] = mergedCell;
                        continue;
                    }
                }

                cells[r, c] = cell;
            }
            else
            {
                // Real cells on both sides are paired as a match, whatever their content.
                cells[r, c] = DiffCell.From(leftCell, rightCell, CellOperation.Match, revisedColSpan);
            }
        }

        return new CellArray<DiffCell>(cells);
    }

    /// <summary>
    /// Returns the combined cell that replaces the cell to the left, or null when the two cells
    /// must stay separate. Because only the previous position is checked, merges chain across a row
    /// one position at a time.
    /// </summary>
    private static DiffCell? MergeCells(DiffCell? previous, DiffCell next)
    {
        if (previous is null)
            return null;

        if (IsSplitThenMerge(previous, next))
            return previous with { LeftParent = next.LeftParent, Operation = CellOperation.Match };

        if (IsMergeThenSplit(previous, next))
            return previous with { RightParent = next.RightParent, Operation = CellOperation.Match };

        if (AbsorbsEmptyCell(previous, next))
            return previous with { EffectiveColSpan = previous.EffectiveColSpan + next.EffectiveColSpan };

        return null;
    }

    /// <summary>
    /// A split followed by a merge whose span is exactly one less cancels out into a Match that
    /// pairs the previous right parent with the next left parent.
    /// </summary>
    private static bool IsSplitThenMerge(DiffCell previous, DiffCell next)
    {
        return previous.Operation == CellOperation.HSplit && next.Operation == CellOperation.HMerge &&
               previous.EffectiveColSpan - 1 == next.EffectiveColSpan;
    }

    private static bool IsMergeThenSplit(DiffCell previous, DiffCell next)
    {
        return previous.Operation == CellOperation.HMerge && next.Operation == CellOperation.HSplit &&
               previous.EffectiveColSpan - 1 == next.EffectiveColSpan;
    }

    /// <summary>
    /// A matched cell whose right side is wider than its left side and holds content absorbs a
    /// following cell whose left side is empty.
    /// </summary>
    private static bool AbsorbsEmptyCell(DiffCell previous, DiffCell next)
    {
        if (previous.Operation != CellOperation.Match)
            return false;

        if (previous.LeftParent.ColSpan >= previous.RightParent.ColSpan)
            return false;

        return !previous.RightParent.IsEmpty && next.LeftParent.IsEmpty;
    }

    /// <summary>
    /// Works out the most appropriate colspan for a diff cell result from the lengths of its left and right cells.
    /// With contiguous merging the smaller of the two lengths is taken, otherwise the right one.
    /// </summary>
    private static int ColSpanOf(DiffTableResult result, int r, int c, MergeBehavior mergeBehavior)
    {
        // Each side's length is measured only when a real Cell sits at the position, and the
        // method throws when neither does. For example, a left length of 2 and a right length of 3
        // give 2 under Contiguous and 3 under Independent.
        int? reversedRightColSpan = result.RightCells[r, c] is Cell ? LengthOf(r, c, result.RightCells, result.LeftCells) : null;
        int? reversedLeftColSpan = result.LeftCells[r, c] is Cell ? LengthOf(r, c, result.LeftCells, result.RightCells) : null;
        if (reversedRightColSpan == null && reversedLeftColSpan == null)
            throw new DocxCompareException("shouldn't have both cells null!");

        if (reversedLeftColSpan == null)
            return reversedRightColSpan!.Value;
        if (reversedRightColSpan == null)
            return reversedLeftColSpan.Value;

        return mergeBehavior == MergeBehavior.Contiguous
            ? System.Math.Min(reversedLeftColSpan.Value, reversedRightColSpan.Value)
            : reversedRightColSpan.Value;
    }

    /// <returns>The length of a cell in terms of its non-merging operations along the x axis.</returns>
    private static int LengthOf(int row, int col, CellArray<ICell?> cells, CellArray<ICell?> otherSide)
    {
        // Walks right from the cell, counting positions. Dummy positions decrement cells2Skip and
        // are counted, and a real cell stops the walk. A null position is counted while cells2Skip
        // is still positive. Once it reaches zero, a null position ends the walk if the other side
        // has a cell there. For example, [A (span 1), null, B] returns 2.
        var cell = (Cell)cells[row, col]!;
        var otherColsUsed = 0;

        var nextCol = col;
        var cells2Skip = cell.ColSpan;
        while (true)
        {
            otherColsUsed++;
            nextCol++;
            if (nextCol == cells.ColCount) return otherColsUsed;
            switch (cells[row, nextCol])
            {
                case DummyCell:
                    cells2Skip--;
                    continue;
                case not null:
                    return otherColsUsed;
            }

            if (cells2Skip > 0) continue;

            if (otherSide[row, nextCol] is not null)
                return otherColsUsed;
        }
    }

    /// <summary>Fixes the table layout and sets explicit widths taken from the table grid.</summary>
    public static void PinGrid(XElement revisedTable)
    {
        // Fixes the layout on the table and on every row-level exception, so that row overrides
        // cannot undo it.
        var tblPr = revisedTable.GetOrCreateElementInWmlOrder(XNames.W.tblPr, XNames.W.CT_Tbl);
        var layout = tblPr.GetOrCreateElementInWmlOrder(XNames.W.tblLayout, XNames.W.CT_TblPr);
        layout.SetAttributeValue(XNames.W.type, "fixed");

        foreach (var layoutOverride in Extensions.Elements(revisedTable.Elements(XNames.W.tr), XNames.W.tblPrEx)
                     .Elements(XNames.W.tblLayout))
            layoutOverride.SetAttributeValue(XNames.W.type, "fixed");

        var grid = TableGrid.From(revisedTable.Element(XNames.W.tblGrid));
        // Without a grid, every width sum below is 0.
        var gridColWidthsTwips = (IReadOnlyList<int>?)grid?.ColumnWidthsInTwips ?? Array.Empty<int>();

        // Only twips or untyped table widths are set to the full grid sum; percentage and auto
        // widths are left alone.
        foreach (var width in ValuesHavingOwnWidths(revisedTable))
        {
            var type = width.Attribute(XNames.W.type)?.Value;
            if (type is null or "dxa")
                SetTwipsWidth(width, gridColWidthsTwips.Sum());
        }

        // Cell widths follow grid positions: wBefore covers the gridBefore columns, each tcW
        // covers its span starting after the earlier cells, and wAfter covers the gridAfter
        // columns. For example, grid [1000, 2000, 3000] with gridBefore 1 and one cell of span 2
        // gives wBefore 1000 and tcW 5000. wBefore and wAfter are updated only when present, while
        // tcW is created when missing.
        foreach (var row in revisedTable.Elements(XNames.W.tr))
        {
            var rPr = row.Element(XNames.W.trPr);
            var gridBefore = CellUtils.GetGridBefore(row);
            SetTwipsWidth(rPr?.Element(XNames.W.wBefore), SumColWidths(0, gridBefore));
            foreach (var cell in row.Elements(XNames.W.tc))
            {
                var gridSpan = System.Math.Max(1, CellUtils.GetColSpan(cell));
                SetTwipsWidth(cell.GetOrCreateElementInWmlOrder(XNames.W.tcPr, XNames.W.CT_Tc)
                    .GetOrCreateElementInWmlOrder(XNames.W.tcW, XNames.W.CT_TcPr), SumColWidths(gridBefore, gridSpan));
                gridBefore += gridSpan;
            }

            SetTwipsWidth(rPr?.Element(XNames.W.wAfter), SumColWidths(gridBefore, CellUtils.GetGridAfter(row)));
        }

        // Negative spans and indices beyond the grid add nothing.
        int SumColWidths(int start, int span) => Enumerable.Range(start, System.Math.Max(0, span))
            .Where(i => i < gridColWidthsTwips.Count)
            .Sum(i => gridColWidthsTwips[i]);
    }

    public static void CapTableWidthDemand(XElement revisedTable, int textBandTwips)
    {
        // The budget is the text band minus the table's left indent; a budget of zero or less
        // leaves every width untouched.
        var budgetTwips = textBandTwips - GetLeftIndent(revisedTable);

        if (budgetTwips <= 0) return;

        foreach (var width in ValuesHavingOwnWidths(revisedTable))
        {
            // Only twips or untyped widths above the budget are lowered to it, and narrower widths
            // are kept.
            var type = width.Attribute(XNames.W.type)?.Value;
            if (type == null || type == "dxa")
            {
                var widthValue = width.AttributeIntegerValue(XNames.W.w);
                if (widthValue > budgetTwips)
                    SetTwipsWidth(width, budgetTwips);
            }
        }
    }

    /// <summary>
    /// Collects the table-level tblW and each row exception's tblW.
    /// </summary>
    private static IEnumerable<XElement> ValuesHavingOwnWidths(XElement table)
    {
        // This doesn't include <w:tcW> which has to be updated whenever the grid is updated
        return table.Elements(XNames.W.tblPr)
            .Concat(table.Elements(XNames.W.tr).Elements(XNames.W.tblPrEx))
            .Elements(XNames.W.tblW);
    }

    private static void SetTwipsWidth(XElement? element, int twips)
    {
        // Setting the type to dxa makes the value read as twips even if the element previously
        // held another unit.
        element?.SetAttributeValue(XNames.W.w, twips);
        element?.SetAttributeValue(XNames.W.type, "dxa");
    }

    private static int GetLeftIndent(IReadOnlyXElement table)
    {
        var tblPr = table.Element(XNames.W.tblPr);

        // Centred, right and end justification yield 0, so the indent does not reduce the width
        // budget for such tables.
        var j = tblPr?.Element(XNames.W.jc)?.Attribute(XNames.W.val)?.Value;
        if (j == "center" || j == "right" || j == "end")
            return 0;

        // We can only handle dxa values here: https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.tableindentvalues
        var tblInd = tblPr?.Element(XNames.W.tblInd);
        // Indents in units other than twips are treated as 0.
        var type = tblInd?.Attribute(XNames.W.type)?.Value;
        if (type != null && type != "dxa")
            return 0;

        return tblInd?.AttributeIntegerValue(XNames.W.w) ?? 0;
    }

    //https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.tablelayoutvalues?view=openxml-2.8.1

    public static void AdjustTableCellWidths(XElement revisedTable)
    {
        // Layout elements are removed from the table and from every row exception only when some
        // layout is Fixed and some cell width is a percentage, both matched case-insensitively.
        // The table then returns to the default autofit layout.
        if (!revisedTable.AnyWidthValuesAreFixed())
            return;
        revisedTable.Element(XNames.W.tblPr)?.Element(XNames.W.tblLayout)?.Remove();
        Extensions.Elements(revisedTable.Elements(XNames.W.tr), XNames.W.tblPrEx)
            .Elements(XNames.W.tblLayout).Remove();
    }

    /// <summary>
    /// Both conditions must hold: some tblLayout in tblPr or a row exception has type Fixed, and
    /// some cell tcW has type Pct.
    /// </summary>
    private static bool AnyWidthValuesAreFixed(this XElement table)
    {
        return Extensions.Attributes(Extensions.Elements(table.Elements(XNames.W.tblPr).Concat(Extensions.Elements(table.Elements(XNames.W.tr),
                        XNames.W.tblPrEx)),
                    XNames.W.tblLayout), XNames.W.type)
            .Select(type => type.Value)
            .Any(type => type.EqualIgnoringCase("Fixed")) &&
               Extensions.Attributes(Extensions.Elements(Extensions.Elements(Extensions.Elements(table.Elements(XNames.W.tr),
                            XNames.W.tc),
                        XNames.W.tcPr),
                    XNames.W.tcW), XNames.W.type)
                   .Select(attr => attr.Value)
                   .Any(type => type.EqualIgnoringCase("Pct"));
    }
}
