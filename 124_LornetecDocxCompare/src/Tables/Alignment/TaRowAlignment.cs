/*
 * Bundles the tables kept for row matching, keyed by id, with the matched row pairs between them.
 */
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.DataStructures;

namespace Lornetec.Docx.Compare.Tables.Alignment
{
    internal sealed record TaRowAlignment(
        DictList<string, TaBodyTable> LeftTables,
        DictList<string, TaBodyTable> RightTables,
        IReadOnlyList<TaRowMatch> RowMatches);
}
