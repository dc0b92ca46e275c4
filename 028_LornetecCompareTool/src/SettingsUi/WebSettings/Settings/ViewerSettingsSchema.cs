/*
 * Defines the named settings that a compare window's web frontend can read by a state key and, for
 * writable ones, change by a command key. Each writable setting pairs a getter and setter on
 * desktop configuration or on a per-window frontend settings provider with converters between
 * stored enums or JSON strings and the string or object shapes the frontend uses. Unknown enum
 * values and unknown frontend strings fall back to a fixed default in each mapping. CreateSettings
 * gathers the shared static settings together with provider-bound and licence-bound ones for a
 * single window.
 */
using System;
using System.Collections.Generic;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Produces the viewer settings served to a compare window's web frontend.
/// The settings read through to and write back to the desktop settings.
/// </summary>
public static class ViewerSettingsSchema
{
    /// <summary>
    /// Default view mode (single-pane vs three-pane) for what's-new and other viewer windows.
    /// </summary>
    public static readonly ISetting DefaultViewMode = new Setting<CompareRunner.ViewerViewMode, string>(
        stateKey: "display.defaultViewMode",
        commandKey: "display.setDefaultViewMode",
        getter: () => Configuration.Settings.DefaultViewerViewMode.Value,
        setter: value => Configuration.Settings.DefaultViewerViewMode.Value = value,
        toJs: mode => mode == CompareRunner.ViewerViewMode.ThreePane ? "threePane" : "singlePane",
        fromJs: js => js == "threePane" ? CompareRunner.ViewerViewMode.ThreePane : CompareRunner.ViewerViewMode.SingleDocument);

    /// <summary>
    /// Last active viewer tab: `"general"` or `"advanced"`.
    /// </summary>
    private static string _activeTabValue = "general";

    /// <summary>
    /// The value lives only in a static field, so every window built by CreateSettings shares it,
    /// and it starts as "general" again whenever the process starts because nothing writes it to
    /// desktop configuration.
    /// </summary>
    public static readonly ISetting ActiveTab = new Setting<string>(
        stateKey: "ui.activeTab",
        commandKey: "ui.setActiveTab",
        getter: () => _activeTabValue,
        setter: value => _activeTabValue = value);

    /// <summary>
    /// Compare window summary bar policy: `"expanded"` / `"collapsed"` / `"hidden"` / `"remember"`.
    /// </summary>
    public static readonly ISetting SummaryBarState = new Setting<CompareTool.Configuration.CompareWindowSummaryPolicy, string>(
        stateKey: "display.summaryBarState",
        commandKey: "display.setSummaryBarState",
        getter: () => Configuration.FeatureConfigurationRegistry.CompareWindowSummaryPolicy.Value,
        setter: value => Configuration.FeatureConfigurationRegistry.CompareWindowSummaryPolicy.Value = value,
        toJs: policy => policy switch
        {
            CompareTool.Configuration.CompareWindowSummaryPolicy.ShowExpanded => "expanded",
            CompareTool.Configuration.CompareWindowSummaryPolicy.ShowCollapsed => "collapsed",
            CompareTool.Configuration.CompareWindowSummaryPolicy.Hidden => "hidden",
            CompareTool.Configuration.CompareWindowSummaryPolicy.RememberBetweenSessions => "remember",
            _ => "expanded"
        },
        fromJs: js => js switch
        {
            "expanded" => CompareTool.Configuration.CompareWindowSummaryPolicy.ShowExpanded,
            "collapsed" => CompareTool.Configuration.CompareWindowSummaryPolicy.ShowCollapsed,
            "hidden" => CompareTool.Configuration.CompareWindowSummaryPolicy.Hidden,
            "remember" => CompareTool.Configuration.CompareWindowSummaryPolicy.RememberBetweenSessions,
            _ => CompareTool.Configuration.CompareWindowSummaryPolicy.ShowExpanded
        });

    /// <summary>
    /// Whether the summary bar control should be shown (enabled for the user).
    /// False when the underlying <c>EnumSetting</c> is read-only.
    /// </summary>
    public static readonly ISetting SummaryBarStateEditable = new ReadOnlySetting<bool>(
        stateKey: "display.summaryBarStateEditable",
        getValue: () => !CompareTool.Configuration.FeatureConfigurationRegistry.CompareWindowSummaryPolicy.IsReadOnly);

    /// <summary>
    /// Change list visibility: `"show"` / `"hide"` / `"remember"`.
    /// </summary>
    public static readonly ISetting ChangeListVisibility = new Setting<CompareTool.Viewer.ChangeListVisibilityType, string>(
        stateKey: "display.changeListVisibility",
        commandKey: "display.setChangeListVisibility",
        getter: () => Configuration.Settings.ChangeListVisibility.Value,
        setter: value => Configuration.Settings.ChangeListVisibility.Value = value,
        toJs: visibility => visibility switch
        {
            CompareTool.Viewer.ChangeListVisibilityType.Shown => "show",
            CompareTool.Viewer.ChangeListVisibilityType.Hidden => "hide",
            CompareTool.Viewer.ChangeListVisibilityType.RememberBetweenComparisons => "remember",
            _ => "show"
        },
        fromJs: js => js switch
        {
            "show" => CompareTool.Viewer.ChangeListVisibilityType.Shown,
            "hide" => CompareTool.Viewer.ChangeListVisibilityType.Hidden,
            "remember" => CompareTool.Viewer.ChangeListVisibilityType.RememberBetweenComparisons,
            _ => CompareTool.Viewer.ChangeListVisibilityType.Shown
        });

    /// <summary>
    /// Change navigation shortcut scheme: `"ctrl-arrows"` / `"f7-f8"` / `"ctrl-pn"`.
    /// </summary>
    public static readonly ISetting NavigationShortcuts = new Setting<Configuration.ViewerChangeNavigationShortcutsType, string>(
        stateKey: "display.navigationShortcuts",
        commandKey: "display.setNavigationShortcuts",
        getter: () => Configuration.Settings.ViewerChangeNavigationShortcuts.Value,
        setter: value => Configuration.Settings.ViewerChangeNavigationShortcuts.Value = value,
        toJs: shortcuts => shortcuts switch
        {
            Configuration.ViewerChangeNavigationShortcutsType.CtrlArrows => "ctrl-arrows",
            Configuration.ViewerChangeNavigationShortcutsType.F7F8 => "f7-f8",
            Configuration.ViewerChangeNavigationShortcutsType.CtrlPN => "ctrl-pn",
            _ => "ctrl-arrows"
        },
        fromJs: js => js switch
        {
            "ctrl-arrows" => Configuration.ViewerChangeNavigationShortcutsType.CtrlArrows,
            "f7-f8" => Configuration.ViewerChangeNavigationShortcutsType.F7F8,
            "ctrl-pn" => Configuration.ViewerChangeNavigationShortcutsType.CtrlPN,
            _ => Configuration.ViewerChangeNavigationShortcutsType.CtrlArrows
        });

    /// <summary>
    /// Platform capabilities: desktop supports summary bar control and navigation shortcuts,
    /// but not print or save.
    /// </summary>
    public static readonly ISetting PlatformCapabilities = new ReadOnlySetting(
        stateKey: "platform.capabilities",
        getValue: () => new
        {
            supportsSummaryBarControl = true,
            supportsNavigationShortcuts = true,
            supportsPrint = false,
            supportsSave = false,
            context = "desktop"
        });

    /// <summary>
    /// Build the settings collection for one compare window.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider,
        Func<CompareTool.Activation.LicensedFeatures>? features = null)
    {
        // The method is an iterator, so nothing below runs until the result is enumerated. Each
        // enumeration yields the same static instances but builds new provider-bound and
        // licence-bound settings.
        yield return ActiveTab;
        yield return SummaryBarState;
        yield return SummaryBarStateEditable;
        yield return ChangeListVisibility;
        yield return NavigationShortcuts;
        // Settings built from frontendSettingsProvider capture it in their lambdas, so each
        // window's instances read and write that window's provider rather than shared state.
        yield return ThreePaneShowCommentsGlobal(frontendSettingsProvider);
        // Each writable provider setting is followed by a read-only "Editable" companion that
        // reports the provider's flag, so the frontend can disable the control while still showing
        // the value.
        yield return ThreePaneShowCommentsGlobalEditable(frontendSettingsProvider);
        yield return DefaultViewMode;
        yield return RememberViewerFilters(frontendSettingsProvider);
        yield return RememberViewerFiltersEditable(frontendSettingsProvider);
        yield return DefaultTagSelections(frontendSettingsProvider);
        yield return CustomStatusTags(frontendSettingsProvider);
        yield return CustomStatusTagsEditable(frontendSettingsProvider);
        // PlatformCapabilities returns constant values, so the frontend gets the same capability
        // object in every desktop window.
        yield return PlatformCapabilities;
        // The features delegate is passed through without being invoked here. Each visibility
        // setting calls it inside its own getter, so the licence is checked when the value is
        // read. With no delegate the value is true.
        yield return CompareViewerDefaultViewModeVisible(features);
        yield return CompareViewerSummaryBarVisible(features);
        yield return CompareViewerThreePaneCommentsVisible(features);
        yield return CompareViewerStatusTagsVisible(features);
        yield return CompareViewerFiltersFullVisible(features);
    }

    /// <summary>
    /// Read-only setting: whether the compare viewer shows the default view mode UI
    /// (single-pane / three-pane selector). Hidden unless the licence is in legal mode.
    /// </summary>
    public static ISetting CompareViewerDefaultViewModeVisible(
        Func<CompareTool.Activation.LicensedFeatures>? features) =>
        new ReadOnlySetting<bool>(
            stateKey: "viewer.defaultViewModeVisible",
            getValue: () => features?.Invoke().IsLegalMode ?? true);

    /// <summary>
    /// Read-only setting: whether the compare viewer shows the summary bar UI.
    /// Hidden unless the licence is in legal mode.
    /// </summary>
    public static ISetting CompareViewerSummaryBarVisible(
        Func<CompareTool.Activation.LicensedFeatures>? features) =>
        new ReadOnlySetting<bool>(
            stateKey: "viewer.summaryBarVisible",
            getValue: () => features?.Invoke().IsLegalMode ?? true);

    /// <summary>
    /// Read-only setting: whether the compare viewer shows the three-pane comments UI.
    /// Hidden unless the licence is in legal mode.
    /// </summary>
    public static ISetting CompareViewerThreePaneCommentsVisible(
        Func<CompareTool.Activation.LicensedFeatures>? features) =>
        new ReadOnlySetting<bool>(
            stateKey: "viewer.threePaneCommentsVisible",
            getValue: () => features?.Invoke().IsLegalMode ?? true);

    /// <summary>
    /// Read-only setting: whether the compare viewer shows the status tags configuration UI.
    /// Hidden unless the licence is in legal mode.
    /// </summary>
    public static ISetting CompareViewerStatusTagsVisible(
        Func<CompareTool.Activation.LicensedFeatures>? features) =>
        new ReadOnlySetting<bool>(
            stateKey: "viewer.statusTagsVisible",
            getValue: () => features?.Invoke().IsLegalMode ?? true);

    /// <summary>
    /// Read-only setting: whether the compare viewer shows the full Filters menu.
    /// Hidden unless the licence is in legal mode.
    /// </summary>
    public static ISetting CompareViewerFiltersFullVisible(
        Func<CompareTool.Activation.LicensedFeatures>? features) =>
        new ReadOnlySetting<bool>(
            stateKey: "viewer.filtersFullVisible",
            getValue: () => features?.Invoke().IsLegalMode ?? true);

    /// <summary>
    /// Passes the three-pane comments flag straight through to the provider, with no conversion in
    /// either direction.
    /// </summary>
    private static ISetting ThreePaneShowCommentsGlobal(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new Setting<bool>(
            stateKey: "display.threePaneShowComments",
            commandKey: "display.setThreePaneShowComments",
            getter: () => frontendSettingsProvider.ThreePaneShowCommentsGlobal,
            setter: value => frontendSettingsProvider.ThreePaneShowCommentsGlobal = value);

    /// <summary>
    /// Exposes only a getter, so the frontend receives this flag but cannot send a command to
    /// change it.
    /// </summary>
    private static ISetting ThreePaneShowCommentsGlobalEditable(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new ReadOnlySetting<bool>(
            stateKey: "display.threePaneShowCommentsEditable",
            getValue: () => frontendSettingsProvider.ThreePaneShowCommentsGlobalEditable);

    /// <summary>
    /// Boolean pass-through to the provider's RememberViewerFilters property, like the three-pane
    /// comments setting.
    /// </summary>
    private static ISetting RememberViewerFilters(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new Setting<bool>(
            stateKey: "filters.rememberFilters",
            commandKey: "filters.setRememberFilters",
            getter: () => frontendSettingsProvider.RememberViewerFilters,
            setter: value => frontendSettingsProvider.RememberViewerFilters = value);

    /// <summary>
    /// Read-only companion that tells the frontend whether the remember-filters control may be
    /// changed.
    /// </summary>
    private static ISetting RememberViewerFiltersEditable(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new ReadOnlySetting<bool>(
            stateKey: "filters.rememberFiltersEditable",
            getValue: () => frontendSettingsProvider.RememberViewerFiltersEditable);

    /// <summary>
    /// The provider stores one JSON blob of persisted viewer values, but this setting exposes only
    /// its tag-selection part. The first converter extracts that part for the frontend. The second
    /// merges the frontend's value back into the whole blob, which is then what gets stored.
    /// </summary>
    private static ISetting DefaultTagSelections(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new Setting<string, object>(
            stateKey: "filters.defaultTagSelections",
            commandKey: "filters.setDefaultTagSelections",
            getter: () => frontendSettingsProvider.PersistedViewerValues,
            setter: value => frontendSettingsProvider.PersistedViewerValues = value,
            json =>
            {
                // The web frontend reads { hiddenTagIds, requiredTagIds }. Parse out the TagSelections
                // portion of the full persisted viewer values blob.
                if (string.IsNullOrEmpty(json))
                {
                    // A null or empty stored blob gives the frontend { hiddenTagIds: [],
                    // requiredTagIds: [] }, so it always receives both arrays.
                    return new { hiddenTagIds = Array.Empty<string>(), requiredTagIds = Array.Empty<string>() };
                }
                // Any exception while parsing falls through to the catch, so a malformed blob
                // reads as empty selections instead of failing the read.
                try
                {
                    // The "as" cast yields null if the helper returns some other type, and the
                    // null-conditional chain below then produces empty arrays.
                    var persisted = CompareTool.Configuration.PersistedViewerValuesHelper.ParseJsonString(json) as CompareTool.Configuration.PersistedViewerValues;
                    var tags = persisted?.GetTagSelections();
                    // Each list is copied to an array. A missing TagSelections or a missing list
                    // becomes an empty array, so the object shape never varies.
                    return new
                    {
                        hiddenTagIds = tags?.HiddenTagIds?.ToArray() ?? Array.Empty<string>(),
                        requiredTagIds = tags?.RequiredTagIds?.ToArray() ?? Array.Empty<string>()
                    };
                }
                catch
                {
                    // Gives the same empty shape as the null-or-empty case, so the frontend cannot
                    // tell a corrupt blob from an absent one.
                    return new { hiddenTagIds = Array.Empty<string>(), requiredTagIds = Array.Empty<string>() };
                }
            },
            tagSelectionsObj =>
            {
                // The web frontend sends { hiddenTagIds, requiredTagIds } which we merge back into
                // the full persisted viewer values blob.
                var selections = new CompareTool.Configuration.TagSelections();
                // Only a JObject payload is read. Any other value, null included, leaves the
                // freshly constructed TagSelections as it is, and that is what gets merged back.
                if (tagSelectionsObj is Newtonsoft.Json.Linq.JObject jo)
                {
                    // A missing key becomes an empty list, so a partial payload clears the other
                    // list. For example, {"hiddenTagIds":["a"]} stores HiddenTagIds ["a"] and
                    // RequiredTagIds [].
                    selections.HiddenTagIds = jo["hiddenTagIds"]?.ToObject<System.Collections.Generic.List<string>>() ?? new System.Collections.Generic.List<string>();
                    selections.RequiredTagIds = jo["requiredTagIds"]?.ToObject<System.Collections.Generic.List<string>>() ?? new System.Collections.Generic.List<string>();
                }

                // The blob is re-read from the provider rather than taken from the converter's
                // input, so any other persisted viewer values it holds survive the write. If
                // parsing yields null or another type, a new PersistedViewerValues is used
                // instead.
                var existingValues = CompareTool.Configuration.PersistedViewerValuesHelper.ParseJsonString(frontendSettingsProvider.PersistedViewerValues) as CompareTool.Configuration.PersistedViewerValues
                    ?? new CompareTool.Configuration.PersistedViewerValues();
                // Replaces the whole TagSelections object instead of merging lists, so the
                // frontend's payload is the complete new selection.
                existingValues.TagSelections = selections;
                // The returned string is the value the setter stores in the provider, and it holds
                // the full blob with the updated selections.
                return Newtonsoft.Json.JsonConvert.SerializeObject(existingValues);
            });

    /// <summary>
    /// Status tags are stored as a JSON string in the provider and exchanged with the frontend as
    /// an array of objects. The write converter serializes whatever array the frontend sends,
    /// without checking it.
    /// </summary>
    private static ISetting CustomStatusTags(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new Setting<string, object[]>(
            stateKey: "tags.statusTags",
            commandKey: "tags.setStatusTags",
            getter: () => frontendSettingsProvider.CustomStatusTags,
            setter: value => frontendSettingsProvider.CustomStatusTags = value,
            json =>
            {
                // Only a null or empty stored string triggers the built-in tags. A stored "[]"
                // deserializes to an empty array, so an explicitly empty list stays empty.
                if (string.IsNullOrEmpty(json))
                {
                    // Gives three built-in tags, each with the id, displayName, colourHex and
                    // letter fields the frontend reads.
                    return new object[]
                    {
                        new { id = "reviewed", displayName = "Reviewed", colourHex = "#4CAF50", letter = "R" },
                        new { id = "pending", displayName = "Pending", colourHex = "#FF9800", letter = "P" },
                        new { id = "rejected", displayName = "Rejected", colourHex = "#F44336", letter = "X" }
                    };
                }
                // A literal "null" deserializes to null and becomes an empty array, and invalid
                // JSON is caught and also gives an empty array. Unlike the empty-string case,
                // neither returns the built-in tags.
                try { return Newtonsoft.Json.JsonConvert.DeserializeObject<object[]>(json) ?? Array.Empty<object>(); }
                catch { return Array.Empty<object>(); }
            },
            tags => Newtonsoft.Json.JsonConvert.SerializeObject(tags));

    /// <summary>
    /// Read-only flag taken from the provider, telling the frontend whether the status tag list may
    /// be changed.
    /// </summary>
    private static ISetting CustomStatusTagsEditable(
        CompareTool.Configuration.IFrontendSettingsProvider frontendSettingsProvider) =>
        new ReadOnlySetting<bool>(
            stateKey: "tags.statusTagsEditable",
            getValue: () => frontendSettingsProvider.CustomStatusTagsEditable);
}
