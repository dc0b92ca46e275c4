namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Where the default comparison output came from, strongest first.
/// </summary>
public enum ComparisonOutputDefaultLayer
{
    AdminEnforced,
    AdminSuggested,
    UserDefault,
}
