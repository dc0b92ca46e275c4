using System.Collections.Generic;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Performs table alignment on left and right document bodies, pairing tables and adding table pairs to
/// <see cref="PreAlignedElements"/> which are given special treatment in later passes.
/// </summary>
internal static class TableAlignmentPreprocessor
{
    /// <summary>
    /// Performs table alignment on the left and right document bodies, pairing tables and adding the alignments to
    /// <see cref="PreAlignedElements"/> which are given special treatment in later passes.
    /// </summary>
    /// <param name="leftBody">The body to align.</param>
    /// <param name="rightBody">The body to align.</param>
    public static void PreprocessAndAlignTables(XElement leftBody, XElement rightBody, ComparisonState state)
    {
        // When table comparison is off, no pairs are registered at all.
        if (!state.Config.CompareTables)
        {
            return;
        }

        TaTableAlignment tableAlignment = TableAligner.AlignTables(leftBody, rightBody);
        IReadOnlyList<TaTableMatch> alignments = tableAlignment.TableMatches;

        foreach (TaTableMatch alignment in alignments)
        {
            XElement leftTable = alignment.Left.Table;
            XElement rightTable = alignment.Right.Table;
            // One special character is reserved per pair, in match order, so the characters follow
            // the order of TableMatches.
            char specialCharacter = GetSpecialCharacter(state, leftTable, rightTable);
            state.PreAlignedElements.Add(specialCharacter, leftTable, rightTable);
        }
    }

    private static char GetSpecialCharacter(ComparisonState state, XElement leftTable, XElement rightTable)
    {
        // A composite table may only appear on the left. Right composite with left plain fails.
        Assert.That(
            leftTable.Name == rightTable.Name
                || (leftTable.Name == DR.compositeTable && rightTable.Name == XNames.W.tbl),
            "Table alignment must pair tables or left composite tables with right tables.");

        // The codec follows the left table's kind, so a composite-to-plain pair uses the composite
        // codec.
        return leftTable.Name == DR.compositeTable
            ? state.SpecialCharacterManager.GetNextSpecialCharacter<CompositeTableCodec>()
            : state.SpecialCharacterManager.GetNextSpecialCharacter<TableCodec>();
    }
}
