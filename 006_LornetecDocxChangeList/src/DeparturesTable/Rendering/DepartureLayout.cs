namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// Orientation of the departures table. Chosen per classification by
/// <see cref="DeparturesCaseTableDenormalizer"/>; <see cref="DeparturesCaseTableWriter"/> reads
/// the per-classification value off the merged view.
/// </summary>
internal enum DepartureLayout
{
    /// <summary>One row per record (stackedHeaders, Design D).</summary>
    Inline,

    /// <summary>One column per record, one row per field value (stackedTallHeaders, Design C).</summary>
    Block,
}
