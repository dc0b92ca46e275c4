/*
 * Combines a left container, a right container and the document defaults one property at a time,
 * and yields only the properties whose result is non-null. Each triple from
 * StylePropertyContainer.Zip is routed by the type of its first non-null member: toggle properties
 * pick one value, while other properties are combined through StyleProperty.Merge.
 */
namespace Lornetec.Docx.Model.Styles;

using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard;
using Properties;
using PropertyContainers;

internal static class StylePropertyMergingExtensions
{
    public static IEnumerable<StyleProperty> Merge(
        this StylePropertyContainer left,
        StylePropertyContainer right,
        StylePropertyContainer docDefaults,
        MergeMethod mergingMethod)
    {
        foreach (var tuple in StylePropertyContainer.Zip(left, right, docDefaults))
        {
            var (a, b, c) = tuple;
            // For toggle properties specifically, there's this weird custom logic:
            // https://learn.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.onofftype#remarks
            StyleProperty? mergedProperty = (a ?? b ?? c) switch
            {
                ToggleProperty =>
                    Merge(a as ToggleProperty, b as ToggleProperty, c as ToggleProperty, mergingMethod),
                _ => Merge(a, b, c, mergingMethod),
            };
            if (mergedProperty is { })
            {
                yield return mergedProperty;
            }
        }
    }

    private static StyleProperty? Merge(
        ToggleProperty? a,
        ToggleProperty? b,
        ToggleProperty? c,
        MergeMethod mergingMethod)
    {
        // Toggles are never combined within a chain or for direct styling: the right value wins
        // and the left value is the fallback. Across chains, each side first falls back to the
        // default. For example, with only right and default set, the result is Merge(default,
        // right).
        return mergingMethod switch
        {
            MergeMethod.WithinStyleChain or MergeMethod.DirectStyling => b ?? a,
            MergeMethod.AcrossStyleChain => Merge(a ?? c, b ?? c),
            _ => throw new ArgumentOutOfRangeException(nameof(mergingMethod)),
        };
    }

    private static StyleProperty? Merge(
        StyleProperty? a,
        StyleProperty? b,
        StyleProperty? c,
        MergeMethod mergingMethod)
    {
        return mergingMethod switch
        {
            MergeMethod.WithinStyleChain or MergeMethod.DirectStyling => Merge(a, b),
            MergeMethod.AcrossStyleChain => Merge(Merge(c, a), b),
            _ => throw new ArgumentOutOfRangeException(nameof(mergingMethod)),
        };
    }

    private static StyleProperty? Merge(StyleProperty? a, StyleProperty? b)
    {
        return a is not null && b is not null ? a.Merge(b) : a ?? b;
    }
}
