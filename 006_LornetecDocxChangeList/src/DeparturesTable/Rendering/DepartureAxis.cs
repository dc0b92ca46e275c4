namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// Whether a field is laid out along the row axis (one row per field value, vertically stacked
/// inside a single direction cell) or along the column axis (one column per field value, directions
/// as separate rows). Chosen per classification based on which dimension has the larger branching
/// factor for that class.
/// </summary>
internal enum DepartureAxis
{
    /// <summary>One row per field (stackedHeaders, Design D). Default; produces wider tables.</summary>
    Row,

    /// <summary>Each field gets its own column (stackedTallHeaders, Design C). Used for
    /// W<sub>B</sub> where the sparse review-notes / commercial-impact columns would be
    /// dead width in the wide orientation.</summary>
    Column,
}
