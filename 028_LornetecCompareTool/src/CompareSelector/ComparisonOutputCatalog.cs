using log4net;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using SelectorStrings = Lornetec.Culture.CompareSelector;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The comparison types, their display labels, and the settings representation. The labels reuse the strings
/// the desktop interface already uses for the comparison pickers.
/// </summary>
public static class ComparisonOutputCatalog
{
    /// <summary>
    /// Wire value for the "Remember last" choice of the default comparison output setting.
    /// </summary>
    public const string RememberLastWireValue = "rememberLast";

    /// <summary>
    /// Used only by the accessibility probe to record why a type was treated as unavailable.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(typeof(ComparisonOutputCatalog));

    /// <summary>
    /// Every comparison type in display order.
    /// </summary>
    public static IReadOnlyList<ComparisonOutput> All { get; } =
    [
        ComparisonOutput.Redline,
        ComparisonOutput.TrackChangesWord,
        ComparisonOutput.RedlineDocx,
        ComparisonOutput.Lornetec,
        ComparisonOutput.RedlineExcel,
        ComparisonOutput.RedlinePowerpoint,
        ComparisonOutput.DeparturesTable,
        ComparisonOutput.ChangedPages,
        ComparisonOutput.TextOnly,
        ComparisonOutput.NativeOffice
    ];

    /// <summary>
    /// Values outside the known cases fall back to the enum name, so a label is always returned.
    /// </summary>
    public static string Label(ComparisonOutput output)
        => output switch
        {
            ComparisonOutput.Redline => SelectorStrings.RedlineInLornetec,
            ComparisonOutput.TrackChangesWord => SelectorStrings.TrackedChangesInWord,
            ComparisonOutput.RedlineDocx => SelectorStrings.RedlineInWord,
            ComparisonOutput.Lornetec => SelectorStrings.SideBySide,
            ComparisonOutput.RedlineExcel => SelectorStrings.RedlineInExcel,
            ComparisonOutput.RedlinePowerpoint => SelectorStrings.RedlineInPpt,
            ComparisonOutput.DeparturesTable => SelectorStrings.DeparturesTable,
            ComparisonOutput.ChangedPages => SelectorStrings.RedlineChangedPages,
            ComparisonOutput.TextOnly => SelectorStrings.TextOnlyCompare,
            ComparisonOutput.NativeOffice => SelectorStrings.NativeInMsOffice,
            _ => output.ToString()
        };

    /// <summary>
    /// The stable wire form for a comparison settings document — a lower-camel-cased enum name, so
    /// <c>MsWordWithTrackedChanges</c> round-trips as <c>msWordWithTrackedChanges</c>.
    /// </summary>
    public static string ToWire(ComparisonOutput output)
    {
        string name = output.ToString();
        // Only the first character is lowered, so the name must be non-empty; "SideBySide" becomes
        // "sideBySide" and parses back because parsing ignores case.
        return char.ToLowerInvariant(name[0]) + name[1..];
    }

    /// <summary>
    /// Parses a persisted wire value. Requires a leading letter, so numeric values like "1" or "7"
    /// parse to nothing, and accepts only types listed in <see cref="All"/>.
    /// </summary>
    public static bool TryParse(string? value, out ComparisonOutput output)
    {
        // Callers get the enum default whenever this returns false.
        output = default;

        string? text = value?.Trim();
        // A leading letter rules out numeric strings, which Enum.TryParse would otherwise accept
        // as values.
        if (string.IsNullOrEmpty(text) || !char.IsLetter(text[0]))
        {
            return false;
        }

        // A multi-value setting like "Redline, TextOnlyCompare" is never a valid value even when each part
        // is a known type.
        if (text.Any(c => c == ',' || char.IsWhiteSpace(c)))
        {
            // Whitespace is rejected as well, so only a single bare name gets through after
            // trimming.
            return false;
        }

        // Enum.TryParse can succeed for names outside the catalog, so membership in All is checked
        // too.
        return Enum.TryParse(text, ignoreCase: true, out output)
               && All.Contains(output);
    }

    /// <summary>
    /// The comparison types available under <paramref name="features"/>, in catalog order.
    /// </summary>
    public static IEnumerable<ComparisonOutput> Accessible(LicensedFeatures features)
        => All.Where(output => IsAccessible(output, features));

    /// <summary>
    /// Probe for whether a comparison type is available, using <see cref="IsAccessible"/>. A failing probe
    /// treats the type as unavailable, logs why, and never throws.
    /// </summary>
    public static Func<ComparisonOutput, bool> AccessibilityProbe(LicensedFeatures features)
        => output =>
        {
            // Exceptions from the configuration or the licence are swallowed here, so enumerating
            // types in a picker does not abort.
            try
            {
                return IsAccessible(output, features);
            }
            catch (Exception ex)
            {
                _logger.Warn($"Could not determine whether comparison type {output} is available; treating it as unavailable.", ex);
                return false;
            }
        };

    /// <summary>
    /// True when the given comparison type is selectable in this product.
    /// </summary>
    /// <remarks>
    /// <see cref="ComparisonOutput.Redline"/> is unavailable when
    /// <see cref="FeatureConfigurationRegistry.RedlinePdfOutputEnabledSetting"/> is off. Otherwise the licensed
    /// features decide, falling back to the output accessibility registry when no features are given.
    /// </remarks>
    public static bool IsAccessible(ComparisonOutput output, LicensedFeatures? features)
    {
        // This configuration switch is checked before the licence and overrides it, so a licensed
        // Redline is still hidden when the switch is off.
        if (output == ComparisonOutput.Redline && !FeatureConfigurationRegistry.RedlinePdfOutputEnabledSetting.Value)
        {
            return false;
        }

        // A null features value defers to the global registry; a non-null one decides on its own,
        // even when it returns false.
        return features?.IsOutputAccessible(output)
               ?? OutputAccessibility.IsOutputAccessible(ComparisonOutputExtensions.ToDto(output));
    }
}
