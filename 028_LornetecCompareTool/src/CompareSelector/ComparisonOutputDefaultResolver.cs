using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Resolves the default comparison output from the layers in <see cref="ComparisonOutputDefaults"/>, strongest
/// first: the administrator's value (enforced, or suggested while the user has no explicit value of their own),
/// then the user's default. A layer whose output is not accessible is passed over and listed as skipped.
/// </summary>
public static class ComparisonOutputDefaultResolver
{
    public static ComparisonOutputDefaultResolution Resolve(
        ComparisonOutputDefaults defaults,
        Func<ComparisonOutput, bool> isAccessible)
    {
        var skipped = new List<string>();

        if (defaults.AdminValue is { } adminValue)
        {
            bool enforced = defaults.AdminStrategy == AdminComparisonOutputStrategy.Enforce;
            var adminLayer = enforced ? ComparisonOutputDefaultLayer.AdminEnforced : ComparisonOutputDefaultLayer.AdminSuggested;

            // A suggestion gives way to a value the user chose; an enforced value does not.
            if (enforced || !defaults.UserHasExplicitValue)
            {
                if (isAccessible(adminValue))
                {
                    return new ComparisonOutputDefaultResolution(
                        adminValue, adminLayer, enforced ? "enforced" : "suggested", defaults, skipped);
                }

                skipped.Add(adminLayer.ToString());
            }
        }

        if (isAccessible(defaults.UserValue))
        {
            return new ComparisonOutputDefaultResolution(
                defaults.UserValue,
                ComparisonOutputDefaultLayer.UserDefault,
                defaults.UserHasExplicitValue ? "explicit" : "default",
                defaults,
                skipped);
        }

        skipped.Add(ComparisonOutputDefaultLayer.UserDefault.ToString());

        // No layer gave an accessible output: the first accessible one in display order, or the user's value
        // when none is accessible at all.
        ComparisonOutput fallback = ComparisonOutputCatalog.All.Where(isAccessible).DefaultIfEmpty(defaults.UserValue).First();
        return new ComparisonOutputDefaultResolution(
            fallback, ComparisonOutputDefaultLayer.UserDefault, "fallback", defaults, skipped);
    }
}
