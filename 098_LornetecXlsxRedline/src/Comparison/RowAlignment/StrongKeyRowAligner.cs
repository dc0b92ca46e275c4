/*
 * Aligns worksheet rows by a key column. StrongKeyColumnSelector picks the column pair, and
 * KeySequenceAligner then aligns that pair's per-row values, with empty values treated as blank
 * and ordinal comparison. When no column qualifies, the result is false with an empty alignment.
 */
using System;
using System.Collections.Generic;
using Aspose.Cells;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment;

internal static class StrongKeyRowAligner
{
    public static bool TryAlignRows(Worksheet left, Worksheet right, IReadOnlyList<MaybePair> colAlignments, out IReadOnlyList<MaybePair> rowAlignments)
    {
        if (!StrongKeyColumnSelector.TrySelect(left, right, colAlignments, out var selectedColumn))
        {
            rowAlignments = Array.Empty<MaybePair>();
            return false;
        }

        return KeySequenceAligner.TryAlign(
            selectedColumn.Value.LeftValues,
            selectedColumn.Value.RightValues,
            string.IsNullOrEmpty,
            out rowAlignments,
            StringComparer.Ordinal,
            false);
    }
}
