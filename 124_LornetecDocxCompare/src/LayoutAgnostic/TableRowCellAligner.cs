using Lornetec.Docx.Processor;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

// Aligns the cells of one row, by longest common subsequence.
internal static class TableRowCellAligner
{
    // A matched pair of cell groups, one from each row.
    internal readonly record struct CellCorrespondence(
        IReadOnlyList<ParagraphUnit> StructureUnits,
        IReadOnlyList<ParagraphUnit> ContentUnits);

    // Align two rows cell-by-cell. Rows with the same number of cells pair up by position; otherwise the cells
    // are aligned with a longest common subsequence, and unmatched cells are attached to a neighbouring pair.
    public static IReadOnlyList<CellCorrespondence> Align(IReadOnlyList<ParagraphUnit> structure,
        IReadOnlyList<ParagraphUnit> content)
    {
        var structureCells = ToCells(structure);
        var contentCells = ToCells(content);

        // When both rows have the same number of cells, align cell by cell.
        if (structureCells.Count == contentCells.Count)
        {
            return Enumerable.Range(0, structureCells.Count)
                .Select(i => new CellCorrespondence(structureCells[i], contentCells[i]))
                .ToList();
        }

        return AlignCells(structureCells, contentCells);
    }

    // Group a row's units into cells, ordered by column index.
    static IReadOnlyList<IReadOnlyList<ParagraphUnit>> ToCells(IReadOnlyList<ParagraphUnit> units) =>
        units.GroupBy(unit => unit.TableCell.CellIndex)
            .OrderBy(cell => cell.Key)
            .Select(cell => (IReadOnlyList<ParagraphUnit>)cell.ToList())
            .ToList();

    // Longest common subsequence over the cells. Cells that share text pair up; anything without a
    // counterpart is attached to a neighbouring pair. With no pairs at all, both rows form one correspondence.
    static IReadOnlyList<CellCorrespondence> AlignCells(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> structureCells,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> contentCells)
    {
        var pairs = CalculateCellMatches(structureCells, contentCells);
        if (pairs.Count == 0)
        {
            // With no shared text anywhere, no split can be justified, so every cell of both rows
            // goes into one correspondence.
            return [new CellCorrespondence(
                structureCells.SelectMany(c => c).ToList(),
                contentCells.SelectMany(c => c).ToList())];
        }

        var result = new List<CellCorrespondence>();
        int structureSegmentStart = 0;
        int contentSegmentStart = 0;

        // Unpaired cells before a matched pair are attached to that pair.
        foreach ((int structureIndex, int contentIndex) in pairs)
        {
            // Example: pairs (1,0) and (3,2) over 4 and 3 cells give structure cells 0–1 with
            // content cell 0, then structure 2–3 with content 1–2.
            result.Add(new CellCorrespondence(
                StructureUnits: CellsIn(structureCells, structureSegmentStart, structureIndex + 1),
                ContentUnits: CellsIn(contentCells, contentSegmentStart, contentIndex + 1)));
            // Each pair is strictly after the previous one on both sides, so these starts only
            // move forward and no cell lands in two correspondences.
            structureSegmentStart = structureIndex + 1;
            contentSegmentStart = contentIndex + 1;
        }

        // Unpaired cells at the tail are attached to the last matched pair.
        if (structureSegmentStart < structureCells.Count || contentSegmentStart < contentCells.Count)
        {
            // Pairs is non-empty here, so result holds at least one entry and result[^1] exists.
            var last = result[^1];
            result[result.Count - 1] = new CellCorrespondence(
                StructureUnits: last.StructureUnits.Concat(
                    CellsIn(structureCells, structureSegmentStart, structureCells.Count)).ToList(),
                ContentUnits: last.ContentUnits.Concat(
                    CellsIn(contentCells, contentSegmentStart, contentCells.Count)).ToList());
        }

        return result;
    }

    // Units of a half-open range of cells.
    static IReadOnlyList<ParagraphUnit> CellsIn(IReadOnlyList<IReadOnlyList<ParagraphUnit>> cells,
        int startIndex, int endIndex) =>
        Enumerable.Range(startIndex, endIndex - startIndex).SelectMany(i => cells[i]).ToList();

    // Longest common subsequence over the cells (weighted by their text). Returns the
    // (structureIndex, contentIndex) pairs that are part of the subsequence, in order.
    static IReadOnlyList<(int, int)> CalculateCellMatches(
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> structureCells,
        IReadOnlyList<IReadOnlyList<ParagraphUnit>> contentCells)
    {
        int structureCount = structureCells.Count;
        int contentCount = contentCells.Count;

        // Weight all cell combinations once.
        var weights = new long[structureCount, contentCount];
        for (int i = 0; i < structureCount; i++)
        {
            string text = StringJoin(structureCells[i]);
            for (int j = 0; j < contentCount; j++)
            {
                weights[i, j] = ParagraphSimilarity.MatchingChars(text, StringJoin(contentCells[j]));
            }
        }

        // The extra row and column of zeros are the base case for empty prefixes, so i-1 and j-1
        // are always in range.
        var lcsTable = new long[structureCount + 1, contentCount + 1];
        for (int i = 1; i <= structureCount; i++)
        {
            for (int j = 1; j <= contentCount; j++)
            {
                // A zero-weight diagonal must not count as a match, otherwise cells sharing no
                // text could pair up and split unrelated cells.
                lcsTable[i, j] = weights[i - 1, j - 1] > 0
                    ? System.Math.Max(lcsTable[i - 1, j - 1] + weights[i - 1, j - 1],
                        System.Math.Max(lcsTable[i - 1, j], lcsTable[i, j - 1]))
                    : System.Math.Max(lcsTable[i - 1, j], lcsTable[i, j - 1]);
            }
        }

        var pairs = new List<(int, int)>();
        int structurePos = structureCount;
        int contentPos = contentCount;
        while (structurePos > 0 && contentPos > 0)
        {
            // Taking a pair only when it reproduces the table value keeps the walk on an optimal
            // path; a pair with zero weight is never taken, so every returned pair shares text.
            if (weights[structurePos - 1, contentPos - 1] > 0
                && lcsTable[structurePos, contentPos] ==
                   lcsTable[structurePos - 1, contentPos - 1] + weights[structurePos - 1, contentPos - 1])
            {
                pairs.Add((structurePos - 1, contentPos - 1));
                structurePos--;
                contentPos--;
            }
            else if (lcsTable[structurePos - 1, contentPos] >= lcsTable[structurePos, contentPos - 1])
            {
                structurePos--;
            }
            else
            {
                contentPos--;
            }
        }

        // Pairs were collected from the bottom-right corner backwards, so reversing puts them in
        // ascending order for both indices, which the segment walk in AlignCells relies on.
        pairs.Reverse();
        return pairs;
    }

    // Text of a cell, for scoring.
    static string StringJoin(IReadOnlyList<ParagraphUnit> cell) =>
        cell.Select(unit => unit.Text).StringJoin(" ");
}
