namespace Lornetec.CompareTool.ComparisonDisplay;

/// <summary>
/// What a shell tab shows.
/// </summary>
public enum TabKind
{
    Unknown,
    CompareSelector,
    Comparing,
    BulkComparing,
    DirectExport,
    SideBySide,
    Redline,
    CombinedTable,
    Settings,
    WebFrame,
}
