namespace Lornetec.CompareTool.Exporters.FileGeneration;

/// <summary>
/// Which extra pages and changes a generated export file includes.
/// </summary>
public record ExportOptions
{
    /// <summary>
    /// Whether to include the cover page in the generated file.
    /// </summary>
    public bool IncludeCoverPage { get; init; }

    /// <summary>
    /// Whether to include the summary page in the generated file.
    /// </summary>
    public bool IncludeSummaryPage { get; init; }

    /// <summary>
    /// Whether to include all changes or only changed pages.
    /// </summary>
    public bool IncludeAllChanges { get; init; }

    /// <summary>
    /// Whether to include the changed pages first page (single document mode).
    /// </summary>
    public bool IncludeChangedPagesFirstPage { get; init; }
}
