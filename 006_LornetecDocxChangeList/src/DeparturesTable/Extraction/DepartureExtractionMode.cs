namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

/// <summary>
/// How <see cref="DepartureExtractor"/> emits grid-agnostic departure candidates.
/// </summary>
public enum DepartureExtractionMode
{
    /// <summary>
    /// Per-anchor paragraph edits attributed to their nearest paragraph anchor — the historical
    /// default behaviour.
    /// </summary>
    Standard = 0,

    /// <summary>
    /// One candidate per aggregation anchor, with the operation list spanning the whole
    /// body-cell content stack. Designed for a single grid that represents the entire document
    /// and lets the classifier group rows by richness in a single pass.
    /// </summary>
    CombinedAggregationCandidates = 1,
}
