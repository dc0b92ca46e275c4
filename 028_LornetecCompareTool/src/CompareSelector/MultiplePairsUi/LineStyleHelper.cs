/*
 * Sets the LineStyle of each row of a pair list from a bulk compare mode, which is either passed
 * in or derived from the rows. One-to-many gives every row both arrows. One-to-one and custom draw
 * an arrow for each side that holds a file, and join the rows from the first to the last non-empty
 * one with vertical connectors. None leaves the styles as they were.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

public static class LineStyleHelper
{
    public static void UpdateLineStyles(IList<FilePair> filePairs, BulkCompareMode? selectedMode = null)
    {
        var mode = selectedMode ?? filePairs.ToBulkCompareMode();
        switch (mode)
        {
            case BulkCompareMode.OneToMany:
                UpdateLineStylesForPairInverted(filePairs);
                break;
            case BulkCompareMode.Custom:
            case BulkCompareMode.OneToOne:
                UpdateLineStylesForPair(filePairs);
                break;
            case BulkCompareMode.None:
            default:
                return;
        }
    }

    private static void UpdateLineStylesForPairInverted(IList<FilePair> filePairs)
    {
        foreach (var filePair in filePairs)
        {
            filePair.LineStyle = LineStyle.LeftArrow | LineStyle.RightArrow;
        }
    }

    private static void UpdateLineStylesForPair(IList<FilePair> filePairs)
    {
        // The vertical connectors run from the first to the last non-empty row; leading and
        // trailing empty rows get none.
        var firstUsable = filePairs.TakeWhile(p => p.IsEmpty).Count();
        // For rows [empty, A, B, empty], firstUsable is 1 and lastUsable is 4 - 1 - 1 = 2, so row
        // 1 gets only Down and row 2 only Up. With every row empty, lastUsable is -1 and no row
        // gets a connector.
        var lastUsable = filePairs.Count - filePairs.Reverse().TakeWhile(p => p.IsEmpty).Count() - 1;

        foreach (var (filePair, index) in filePairs.SelectWithIndex())
        {
            var lineStyle = LineStyle.None;

            if (filePair.LeftSide.File != null) lineStyle |= LineStyle.LeftArrow;
            if (filePair.RightSide.File != null) lineStyle |= LineStyle.RightArrow;

            if (firstUsable <= index && index < lastUsable) lineStyle |= LineStyle.Down;
            if (firstUsable < index && index <= lastUsable) lineStyle |= LineStyle.Up;

            filePair.LineStyle = lineStyle;
        }
    }
}
