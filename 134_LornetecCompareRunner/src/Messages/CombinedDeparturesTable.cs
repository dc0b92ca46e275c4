namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Output formats for combined departures tables.
/// </summary>
public enum CombinedDeparturesTableFormat
{
    /// <summary>
    /// Word document output.
    /// </summary>
    Docx,
    /// <summary>
    /// Excel workbook output.
    /// </summary>
    Xlsx,
    /// <summary>
    /// JSON output.
    /// </summary>
    Json
}

/// <summary>
/// Which combined mode to run. <see cref="OneToMany" /> emits one departures section per changed document;
/// <see cref="Timeline" /> emits one section per timeline entry.
/// </summary>
public enum CombinedDeparturesTableMode
{
    /// <summary>
    /// Departures of every revision relative to a base document.
    /// </summary>
    OneToMany,
    /// <summary>
    /// Departures along the timeline of revisions.
    /// </summary>
    Timeline,
}
