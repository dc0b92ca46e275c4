namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Which selector panel is shown: one pair, many files, or a version timeline.
/// </summary>
public enum ComparisonSelectorMode
{
    Single,
    Bulk,
    Timeline,
}
