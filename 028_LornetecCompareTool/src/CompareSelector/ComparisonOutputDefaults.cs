using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The inputs to default comparison output resolution, captured in one immutable value.
/// </summary>
public sealed record ComparisonOutputDefaults(
    ComparisonOutput? AdminValue,
    AdminComparisonOutputStrategy AdminStrategy,
    ComparisonOutput UserValue,
    bool UserHasExplicitValue,
    ComparisonOutputStrategy UserStrategy)
{
    /// <summary>
    /// Captures the defaults from a settings provider.
    /// </summary>
    public static ComparisonOutputDefaults From(IDesktopSettingsProvider provider)
        => new(
            provider.AdminDefaultComparisonOutput,
            provider.AdminDefaultComparisonOutputStrategy,
            provider.DefaultComparisonOutput,
            provider.HasExplicitDefaultComparisonOutput,
            provider.DefaultComparisonOutputStrategy);
}
