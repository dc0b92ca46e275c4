using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Returns a table whose every row contributes exactly the layout slots its cells do.
/// 
/// A field's code and separator runs may sit in different cells of one row, in which case the
/// content between them belongs to no cell's DOM. Such content is placed as its own slot — a
/// row of it invents a slot of its own, outside the spacing model and the table-bounds clamp,
/// quietly displacing the rows beneath it; and a task checkbox in it loses its mark.
/// </summary>
internal static class FieldCodeCellSpan
{
    /// <summary>
    /// Compatibility mode and default spacing come in as delegates. The caller supplies the values
    /// and this class never stores them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static Table Expand(Table table, Func<int> compatibilityMode, Func<SpacingBetweenLines> defaultSpacing)
        => null;

    /// <summary>
    /// Source and clone are walked side by side. Paragraphs in paragraphsInCode fall between a code
    /// and its separator. ContentCell marks whether a unit has a cell of its own.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AddUnits(
        OpenXmlElement source, OpenXmlElement clone,
        HashSet<Paragraph> paragraphsInCode,
        List<(Paragraph Paragraph, bool ContentCell)> units)
    {
    }

    /// <summary>The end-of-row mark as Word composes it: no trailing spacing, and the
    /// document's line rule — which satellite generators lower as exact.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Paragraph RowEndLine(SpacingBetweenLines documentSpacing)
        => null;

    /// <summary>
    /// The two flags pick independently which side's spacing is removed.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DropSpacing(Paragraph paragraph, bool before, bool after)
    {
    }

    /// <remarks>
    /// Cells merged into ANOTHER cell's row present on that row too, but are not its rows:
    /// counting them would give the merge origin two rows and inflate the geometry the
    /// table measures, and this family module must match what Word and the satellites see.
    /// </remarks>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<TableCell> OwnCells(Table table)
        => null;

    /// <summary>Whether each row's last own cell is its last table cell. Stated for the
    /// rows being expanded — against a repeated one it is simply right, which is what a
    /// first-page generator computes too; but the in-cell gate must not look at it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool[] RowLastFlags(Table table, List<TableCell> cells)
        => null;

    /// <summary>Descendants of one table level: stops at a nested table, which is
    /// expanded — and measured — on its own.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static IEnumerable<T> Own<T>(OpenXmlElement scope, Table table) where T : OpenXmlElement
        => null;
}
