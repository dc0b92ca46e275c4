namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// How field results — the cached results of PAGE and REF fields — are
/// sourced for a layout: recalculated, or taken from the document's cached
/// field results as-is, even where the current values differ.
/// </summary>
public enum FieldUpdateMode
{
    /// <summary>
    /// Recalculate field results.
    /// </summary>
    Recalculate,

    /// <summary>
    /// Use the cached field results as saved, even where they are stale.
    /// </summary>
    CachedResults,
}
