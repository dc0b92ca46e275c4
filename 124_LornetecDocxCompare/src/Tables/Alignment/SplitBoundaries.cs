using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Maps table ids to the valid row split boundaries within those tables.
/// </summary>
internal sealed class SplitBoundaries
{
    private readonly Dictionary<string, HashSet<int>> _boundariesByTableId;

    /// <summary>
    /// Creates a new split boundary map from a table id to the valid row boundaries within that table.
    /// </summary>
    public SplitBoundaries(Dictionary<string, HashSet<int>> boundariesByTableId)
    {
        _boundariesByTableId = boundariesByTableId;
    }

    /// <summary>
    /// Returns whether the specified table can be split after the given row index.
    /// </summary>
    public bool CanSplitAfter(string tableId, int rowIndex)
    {
        // An unknown table id yields false rather than throwing.
        return _boundariesByTableId.TryGetValue(tableId, out HashSet<int>? boundaries)
            && boundaries.Contains(rowIndex);
    }
}
