namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// How a field is laid out in the rendered departures table body.
/// </summary>
internal enum DepartureFieldKind
{
    /// <summary>
    /// Field is suppressed from body cells; its extracted value still appears in the header
    /// band. Used, e.g., for Depart where every row has one by construction.
    /// </summary>
    HeaderOnly,

    /// <summary>
    /// One flat string per row; the cell renders as a single paragraph. Adjacent rows may
    /// be merged across the field when the rest of their key is identical (uniform-across-run).
    /// </summary>
    Scalar,

    /// <summary>
    /// One paragraph per <c>RuleGroup</c>; the cell renders as a stack of paragraphs. Each
    /// paragraph may carry its own uniform-merged vMerge range.
    /// </summary>
    Rich,
}
