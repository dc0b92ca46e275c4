/*
 * Finds, for a row or cell on the right side of a paragraph comparison, a left-side table row or
 * cell element that can supply its properties. The constructor flattens the right units of every
 * group into one ordered list and indexes that list by source paragraph. It also pairs right rows
 * and cells with left ones. Lookups scan that list outward from the given units and return the
 * left element paired with the first suitable neighbour.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal sealed class TablePropertySourceMap
{
    private readonly IReadOnlyList<ParagraphUnit> rightUnits;
    /// <summary>
    /// Units without a source paragraph are left out, and a repeated paragraph would make
    /// ToDictionary throw.
    /// </summary>
    private readonly IReadOnlyDictionary<XElement, int> rightUnitIndexBySourceParagraph;
    private readonly IReadOnlyDictionary<XElement, XElement> leftRowByRightRow;
    private readonly IReadOnlyDictionary<XElement, XElement> leftCellByRightCell;

    public TablePropertySourceMap(ComparedParagraphSequence sequence)
    {
        rightUnits = sequence.Groups.SelectMany(group => group.Right).ToList();
        rightUnitIndexBySourceParagraph = rightUnits
            .SelectWithIndex()
            .Where(item => item.Item1.SourceParagraph != null)
            .ToDictionary(
                item => item.Item1.SourceParagraph!,
                item => item.Item2);
        (leftRowByRightRow, leftCellByRightCell) = BuildPropertySourceMaps(sequence);
    }

    public XElement? GetRowPropertySource(IReadOnlyList<ParagraphUnit> rowUnits)
    {
        // rowUnits must be non-empty and its first unit must have a table cell; that cell's table
        // key limits the search to the same table.
        var tableKey = rowUnits[0].TableCell!.TableKey;

        return FindPropertySource(rowUnits, unit => unit.TableCell?.TableKey == tableKey,
            unit => GetSourceRow(unit.SourceParagraph), leftRowByRightRow);
    }

    public XElement? GetCellPropertySource(IReadOnlyList<ParagraphUnit> rowUnits, int cellIndex)
    {
        var tableKey = rowUnits[0].TableCell!.TableKey;

        // Neighbours must also share the cell index.
        return FindPropertySource(rowUnits,
            unit => unit.TableCell?.TableKey == tableKey && unit.TableCell.CellIndex == cellIndex,
            unit => GetSourceCell(unit.SourceParagraph), leftCellByRightCell);
    }

    private static (IReadOnlyDictionary<XElement, XElement>, IReadOnlyDictionary<XElement, XElement>)
        BuildPropertySourceMaps(ComparedParagraphSequence sequence)
    {
        var rowMap = new Dictionary<XElement, XElement>();
        var cellMap = new Dictionary<XElement, XElement>();
        foreach (var group in sequence.Groups.Where(group => group.Left.Count > 0 && group.Right.Count > 0))
        {
            // Groups are paired only when one side holds a single unit, and the left side always
            // contributes its first unit; one left paragraph against three right ones maps all
            // three right rows and cells to that left row and cell.
            if (group.Left.Count == 1 || group.Right.Count == 1)
            {
                var leftParagraph = group.Left[0].SourceParagraph;
                if (leftParagraph != null)
                {
                    var leftRow = GetSourceRow(leftParagraph);
                    var leftCell = GetSourceCell(leftParagraph);
                    foreach (var rightParagraph in group.Right.Select(unit => unit.SourceParagraph).WhereNotNull())
                    {
                        var rightRow = GetSourceRow(rightParagraph);
                        // The first pairing for a right row or cell is kept, and later groups do
                        // not overwrite it.
                        if (leftRow != null && rightRow != null && !rowMap.ContainsKey(rightRow)) { rowMap.Add(rightRow, leftRow); }
                        var rightCell = GetSourceCell(rightParagraph);
                        if (leftCell != null && rightCell != null && !cellMap.ContainsKey(rightCell)) { cellMap.Add(rightCell, leftCell); }
                    }
                }
            }
        }
        return (rowMap, cellMap);
    }

    private XElement? FindPropertySource(IReadOnlyList<ParagraphUnit> units, Func<ParagraphUnit, bool> predicate,
        Func<ParagraphUnit, XElement?> getRightPropertySource, IReadOnlyDictionary<XElement, XElement> map)
    {
        var indices = units.Select(unit => unit.SourceParagraph).WhereNotNull()
            .Select(GetRightUnitIndex).Where(index => index.HasValue).Select(index => index!.Value)
            .ToList();

        // None of the units is in the right list, so there is no position to search from.
        if (indices.Count == 0)
        {
            return null;
        }

        // The units' own span is skipped: with 10 right units at indices 3 and 4, the forward pass
        // checks 5 to 9, and only if it finds nothing does the backward pass check 2, 1, 0.
        return FindPropertySourceInRange(predicate, getRightPropertySource, map,
                   Enumerable.Range(indices.Max() + 1, rightUnits.Count - indices.Max() - 1))
               ?? FindPropertySourceInRange(predicate, getRightPropertySource, map,
                   Enumerable.Range(0, indices.Min()).Reverse());
    }

    private XElement? FindPropertySourceInRange(Func<ParagraphUnit, bool> predicate, Func<ParagraphUnit, XElement?> getRightPropertySource,
        IReadOnlyDictionary<XElement, XElement> map, IEnumerable<int> indices)
    {
        // The first unit that passes the predicate and whose right element is in the map ends the
        // search.
        foreach (var paragraphUnit in indices.Select(GetRightUnit).Where(predicate))
        {
            var rightSource = getRightPropertySource(paragraphUnit);
            if (rightSource != null && map.TryGetValue(rightSource, out var leftSource))
            {
                return leftSource;
            }
        }
        return null;
    }

    public static XElement? GetSourceRow(XElement? paragraph)
    {
        if (paragraph == null)
        {
            return null;
        }

        // This is the nearest enclosing w:tr, or null outside a table row.
        return paragraph.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tr);
    }

    public static XElement? GetSourceCell(XElement? paragraph)
    {
        if (paragraph == null)
        {
            return null;
        }

        return paragraph.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tc);
    }

    private int? GetRightUnitIndex(XElement paragraph)
    {
        return rightUnitIndexBySourceParagraph.TryGetValue(paragraph, out var value) ? value : null;
    }
    private ParagraphUnit GetRightUnit(int index)
    {
        return rightUnits[index];
    }
}
