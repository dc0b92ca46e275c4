namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// Stable ids for the six departure-record fields. Used by the per-class field manifest
/// and by consumers that want to refer to a specific field by role rather than
/// by value (e.g. "the Departure Detail cell wants a custom header", "this class folds Page
/// because it's a single-page run").
/// </summary>
internal enum DepartureFieldId
{
    /// <summary>
    /// Members have implicit values 0 to 5 in declared order, so reordering them changes every
    /// numeric value.
    /// </summary>
    Page,
    DepartureId,
    Reference,
    Departure,
    ReviewNotes,
    CommercialImpact,
}
