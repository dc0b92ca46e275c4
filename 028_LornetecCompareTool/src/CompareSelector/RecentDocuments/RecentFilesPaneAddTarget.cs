namespace Lornetec.CompareTool.CompareSelector.RecentDocuments;

/// <summary>
/// Where a file picked in the recent files pane is added.
/// </summary>
public enum RecentFilesPaneAddTarget
{
    Left,
    Right,
    Timeline,
}
