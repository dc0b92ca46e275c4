using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Helper class to parse and adjust PersistedViewerValues from JSON string format.
/// </summary>
public class PersistedViewerValuesHelper
{
    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PersistedViewerValuesHelper));

    /// <summary>
    /// Parses a JSON string into a PersistedViewerValues instance.
    /// </summary>
    /// <param name="jsonString">The JSON string to parse.</param>
    /// <returns>A PersistedViewerValues instance populated from the JSON string, or an empty instance when the string is empty or invalid.</returns>
    public static IPersistedViewerValues ParseJsonString(string jsonString)
    {
        // An empty or null string yields an all-null instance, so callers never receive null from
        // this method.
        if (string.IsNullOrEmpty(jsonString))
        {
            return new PersistedViewerValues();
        }

        try
        {
            // DeserializeObject can return null for the literal "null", hence the fallback;
            // malformed JSON lands in the catch below and also yields an empty instance.
            return JsonConvert.DeserializeObject<PersistedViewerValues>(jsonString) ?? new PersistedViewerValues();
        }
        catch (JsonException)
        {
            // Handle parsing errors gracefully
            return new PersistedViewerValues();
        }
    }

    /// <summary>
    /// Merges two PersistedViewerValues instances into one.
    /// For NewFeatureBadges, combines all unique badges, keeping the earliest epoch per badge ID and the dismissed flag if either entry has it.
    /// </summary>
    public static IPersistedViewerValues MergeValues(
        IPersistedViewerValues baseValues,
        IPersistedViewerValues overrides)
    {
        // Reflection over the interface means every property it declares takes part in the merge
        // without listing them here.
        var properties = typeof(IPersistedViewerValues).GetProperties();
        // Captured before the loop, because the loop overwrites NewFeatureBadges on baseValues
        // whenever overrides has badges.
        var baseBadges = baseValues.NewFeatureBadges;

        foreach (var property in properties)
        {
            // Only non-null overrides win, so a null in overrides never erases a stored value;
            // clearing needs ClearProperties instead.
            var overrideValue = property.GetValue(overrides);
            if (overrideValue != null)
                property.SetValue(baseValues, overrideValue);
        }

        // Replaces the plain overwrite from the loop with a per-badge merge of the captured stored
        // list and the incoming list.
        baseValues.NewFeatureBadges = MergeNewFeatureBadges(baseBadges, overrides.NewFeatureBadges);

        // The base instance is changed in place and returned, not copied.
        return baseValues;
    }

    /// <summary>
    /// Each badge is a list of [id, epoch, optional "dismissed"]; entries are keyed by the first
    /// element.
    /// </summary>
    private static List<List<string>>? MergeNewFeatureBadges(
        List<List<string>>? stored,
        List<List<string>>? incoming)
    {
        // When either side is missing the other is returned as is, with no deduplication of its
        // entries.
        if (stored == null || incoming == null)
            return incoming ?? stored;

        var merged = new Dictionary<string, List<string>>();

        // Empty entries are skipped, since they have no id to key on.
        foreach (var badge in stored.Concat(incoming).Where(e => e.Count > 0))
        {
            // A repeated id is folded into the entry already kept, so the result holds one entry
            // per id in first-seen order, stored entries before incoming ones.
            merged[badge[0]] = merged.TryGetValue(badge[0], out var existing)
                ? MergeSingleBadgeEntry(existing, badge)
                : badge;
        }

        // Returns a new list; the original stored list is not modified.
        return merged.Values.ToList();
    }

    /// <summary>
    /// Produces [id, earliest epoch, "dismissed" if either was dismissed]. Example: ["x","200"] and
    /// ["x","150","dismissed"] give ["x","150","dismissed"].
    /// </summary>
    private static List<string> MergeSingleBadgeEntry(List<string> a, List<string> b)
    {
        // Epochs that are missing or not valid longs are ignored; if neither parses, Min gives
        // null and the epoch becomes an empty string.
        var epoch = new[] { a, b }
                    .Select(at => long.TryParse(at.ElementAtOrDefault(1), out var epoch) ? epoch : (long?)null)
                    .Where(at => at != null)
                    .Min();

        // Invariant culture keeps the stored number free of locale-specific formatting.
        var merged = new List<string> { a[0], epoch?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "" };
        if (a.ElementAtOrDefault(2) == "dismissed" || b.ElementAtOrDefault(2) == "dismissed")
            merged.Add("dismissed");

        return merged;
    }

    /// <summary>
    /// Resolves the summary bar's visibility and default expanded state from the persisted viewer values and desktop settings.
    /// Returns both as a tuple so callers have a single entry point for this logic.
    /// </summary>
    /// <param name="persistedValues">Persisted viewer values from a previous session, if any.</param>
    /// <param name="desktopSettingsProvider">Desktop settings provider for the user policy.</param>
    /// <returns>
    /// A tuple of:
    ///   - EnableSummaryBar: Whether the toolbar entry should be shown at all.
    ///   - DefaultExpanded: The expanded state to supply to the viewer. Null means client-controlled.
    /// </returns>
    public static (bool EnableSummaryBar, bool? DefaultExpanded) ResolveSummaryBarSettings(
        IPersistedViewerValues? persistedValues,
        IDesktopSettingsProvider desktopSettingsProvider)
    {
        // The desktop policy decides first; the persisted value is consulted only under
        // RememberBetweenSessions.
        var policy = desktopSettingsProvider.CompareWindowSummaryPolicySetting;

        logger.Info($"ResolveSummaryBarSettings called: policy={policy}, persistedExpanded={persistedValues?.ComparisonSummaryTopPanelExpanded}");

        // Hidden returns a null expanded state because the bar is not shown at all; an unknown
        // policy value falls back to shown and expanded, and so does RememberBetweenSessions with
        // no saved state.
        var (enableSummaryBar, defaultExpanded) = policy switch
        {
            CompareWindowSummaryPolicy.Hidden => (false, (bool?)null),
            CompareWindowSummaryPolicy.ShowCollapsed => (true, false),
            CompareWindowSummaryPolicy.ShowExpanded => (true, true),
            CompareWindowSummaryPolicy.RememberBetweenSessions => (true, persistedValues?.ComparisonSummaryTopPanelExpanded ?? true),
            _ => (true, true), // Fallback: show, expanded
        };

        logger.Info($"ResolveSummaryBarSettings resolved: enableSummaryBar={enableSummaryBar}, defaultExpanded={defaultExpanded}");
        return (enableSummaryBar, defaultExpanded);
    }

    /// <summary>
    /// Resolves the initial side panel state from the persisted viewer values and desktop settings.
    /// Returns a tuple of the side panel visibility and which panel to open, so callers can decide what to do with it.
    /// </summary>
    /// <param name="persistedValues">Persisted viewer values from a previous session, if any.</param>
    /// <param name="viewerDefaultStateProvider">The library's view of the defaults.</param>
    /// <returns>
    /// The side panel visibility and the panel to open initially.
    /// </returns>
    public static (EChangeListVisibility EmbeddedVisibility, ESidePanel InitialPanel) ResolveViewerSidePanelConfiguration(
        IPersistedViewerValues? persistedValues,
        IViewerDefaultStateProvider viewerDefaultStateProvider)
    {
        // The default visibility is returned unchanged; only the initial panel depends on it.
        var defaultVisibility = viewerDefaultStateProvider.GetDefaultSidePanelVisibility();
        logger.Info($"ResolveViewerSidePanelConfiguration called: visibility={defaultVisibility}, persistedPanel={persistedValues?.OpenedSidePanel}");

        // The saved panel is used only for ShowLastBrowsed; every other case, including unknown
        // values, ignores it.
        var initialPanel = defaultVisibility switch
        {
            EChangeListVisibility.Hidden => ESidePanel.None,
            EChangeListVisibility.Visible => ESidePanel.OperationList,
            EChangeListVisibility.Remembered => persistedValues?.OpenedSidePanel ?? ESidePanel.None,
            _ => ESidePanel.None,
        };

        logger.Info($"ResolveViewerSidePanelConfiguration resolved: visibility={defaultVisibility}, openedPanel={initialPanel}");
        return (defaultVisibility, initialPanel);
    }

    /// <summary>
    /// Clears specified properties from the persisted viewer values by setting them to their default values.
    /// This will cause the frontend to use its own default values for the cleared properties.
    /// </summary>
    /// <param name="propertyNames">Names of the properties to clear (should match IPersistedViewerValues property names).</param>
    public static void ClearProperties(params string[] propertyNames)
    {
        logger.Info($"ClearProperties called with properties: [{string.Join(", ", propertyNames ?? Array.Empty<string>())}]");
        
        // A null or empty list is logged and leaves the stored values untouched.
        if (propertyNames == null || propertyNames.Length == 0)
        {
            logger.Warn("ClearProperties: No property names provided");
            return;
        }
        
        var existingJson = FrontendConfigurationRegistry.PersistedViewerValues.Value;
        logger.Info($"ClearProperties: Existing persisted values: {existingJson ?? "null"}");
        
        // With nothing saved there is nothing to rewrite, and no empty record is created.
        if (string.IsNullOrEmpty(existingJson))
        {
            logger.Info("ClearProperties: No existing persisted values to clear");
            return; // Nothing to clear
        }
        
        // Stored JSON that does not parse comes back as an empty instance, so saving afterwards
        // would write all properties as null.
        var existingValues = ParseJsonString(existingJson);
        bool hasChanges = false;
        
        foreach (var propertyName in propertyNames)
        {
            // Names are matched exactly against interface property names; unknown names are logged
            // and skipped without stopping the rest.
            var property = typeof(IPersistedViewerValues).GetProperty(propertyName);
            logger.Info($"ClearProperties: Looking for property '{propertyName}' - Found: {property != null}, CanWrite: {property?.CanWrite}");
            
            if (property != null && property.CanWrite)
            {
                var oldValue = property.GetValue(existingValues);
                // Null makes the frontend use its own default for this value, and MergeValues will
                // not restore it from a null override.
                property.SetValue(existingValues, null);
                logger.Info($"ClearProperties: Cleared property '{propertyName}' (was: {oldValue}, now: null)");
                hasChanges = true;
            }
            else
            {
                logger.Warn($"ClearProperties: Could not clear property '{propertyName}' - property not found or not writable");
            }
        }
        
        // Storage is written only when at least one property was cleared, even if its old value
        // was already null.
        if (hasChanges)
        {
            // Re-serialize and save
            var updatedJson = JsonConvert.SerializeObject(existingValues);
            logger.Info($"ClearProperties: Saving cleared values: {updatedJson}");
            FrontendConfigurationRegistry.PersistedViewerValues.Value = updatedJson;
        }
        else
        {
            logger.Warn("ClearProperties: No properties were cleared");
        }
    }
}
