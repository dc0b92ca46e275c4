/*
 * Builds the Advanced tab's settings as a lazily yielded sequence. Each entry binds a key to
 * getter and setter lambdas over FeatureConfigurationRegistry entries, the theme setting, the
 * optional channel manager or the optional version probe. Because the lambdas read their sources
 * on each call instead of capturing values once, every read reflects the current registry or probe
 * state. Several feature switches come in pairs: a writable value plus a read-only flag that tells
 * the form whether that value may be changed. Missing dependencies degrade to fixed fallback
 * values instead of failing.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Updater;
using Lornetec.Velopack;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Settings for the "Advanced" tab: internal feature switches, the UI
/// theme and release-channel information.
/// </summary>
public static class InternalSettingsSchema
{
    /// <param name="channelManager">Source of the current release channel.</param>
    /// <param name="channelVersionsProbe">Async-loaded
    /// per-channel version snapshot; surfaced as one setting per
    /// channel. When null, every channel version is null and the
    /// in-flight flag stays false.</param>
    public static IEnumerable<ISetting> CreateSettings(
        IChannelManager? channelManager = null,
        ChannelVersionsProbe? channelVersionsProbe = null)
    {
        // First of three value-plus-editability pairs, each a writable switch followed by a
        // read-only flag for the same registry entry.
        yield return new Setting<bool>(
            stateKey: "internal.compareFootnoteNumberingEnabled",
            commandKey: "internal.setCompareFootnoteNumberingEnabled",
            getter: () => FeatureConfigurationRegistry.CompareFootnoteNumberingEnabled.Value,
            setter: v => FeatureConfigurationRegistry.CompareFootnoteNumberingEnabled.Value = v);

        // Editability is the negation of the entry's IsReadOnly, so a locked entry reports false
        // here while the value above can still be read normally.
        yield return new ReadOnlySetting<bool>(
            stateKey: "internal.compareFootnoteNumberingEditable",
            getValue: () => !FeatureConfigurationRegistry.CompareFootnoteNumberingEnabled.IsReadOnly);

        // Same value-plus-editability pairing as footnote numbering, over the cell revision marker
        // entry.
        yield return new Setting<bool>(
            stateKey: "internal.suppressCellRevisionMarkersEnabled",
            commandKey: "internal.setSuppressCellRevisionMarkersEnabled",
            getter: () => FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.Value,
            setter: v => FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.Value = v);

        // True only while the cell revision marker entry is not read-only.
        yield return new ReadOnlySetting<bool>(
            stateKey: "internal.suppressCellRevisionMarkersEditable",
            getValue: () => !FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.IsReadOnly);

        // Third value-plus-editability pair, over the IsMipEnabled registry entry.
        yield return new Setting<bool>(
            stateKey: "internal.mipEnabled",
            commandKey: "internal.setMipEnabled",
            getter: () => FeatureConfigurationRegistry.IsMipEnabled.Value,
            setter: v => FeatureConfigurationRegistry.IsMipEnabled.Value = v);

        // True only while the IsMipEnabled entry is not read-only.
        yield return new ReadOnlySetting<bool>(
            stateKey: "internal.mipEditable",
            getValue: () => !FeatureConfigurationRegistry.IsMipEnabled.IsReadOnly);

        // The two type arguments separate the enum held in the registry from the string exchanged
        // with the form. The mapping is lenient: any unrecognised string, e.g. "foo", becomes
        // Default, which maps back as "default", while "classic" round-trips to Classic and back
        // to "classic".
        yield return new Setting<Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine, string>(
            stateKey: "internal.pdfRedlineEngine",
            commandKey: "internal.setPdfRedlineEngine",
            getter: () => FeatureConfigurationRegistry.PdfRedlineEngine.Value,
            setter: v => FeatureConfigurationRegistry.PdfRedlineEngine.Value = v,
            // Maps the engine to and from the dropdown's string values.
            toJs: engine => engine switch
            {
                Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine.LayoutAgnostic => "layout-agnostic",
                Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine.Classic => "classic",
                _ => "default",
            },
            fromJs: js => js switch
            {
                "layout-agnostic" => Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine.LayoutAgnostic,
                "classic" => Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine.Classic,
                _ => Lornetec.CompareTool.ComparisonExecution.PdfRedlineEngine.Default,
            });

        // This switch and the three after it have no editability companion, unlike the three pairs
        // above, so the form gets no read-only flag for them.
        yield return new Setting<bool>(
            stateKey: "internal.useLocalBundleServerEnabled",
            commandKey: "internal.setUseLocalBundleServerEnabled",
            getter: () => FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value,
            setter: v => FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value = v);

        // Plain read-write switch over the registry's viewer language selector entry.
        yield return new Setting<bool>(
            stateKey: "internal.enableLanguageSelectorInViewer",
            commandKey: "internal.setEnableLanguageSelectorInViewer",
            getter: () => FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value,
            setter: v => FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value = v);

        // Plain read-write switch over the registry's ShowLogsButton entry.
        yield return new Setting<bool>(
            stateKey: "internal.showLogsButton",
            commandKey: "internal.setShowLogsButton",
            getter: () => FeatureConfigurationRegistry.ShowLogsButton.Value,
            setter: v => FeatureConfigurationRegistry.ShowLogsButton.Value = v);

        // Plain read-write switch over the registry's DebugToolsEnabled entry.
        yield return new Setting<bool>(
            stateKey: "internal.debugToolsEnabled",
            commandKey: "internal.setDebugToolsEnabled",
            getter: () => FeatureConfigurationRegistry.DebugToolsEnabled.Value,
            setter: v => FeatureConfigurationRegistry.DebugToolsEnabled.Value = v);

        // UI theme.
        yield return new Setting<string>(
            stateKey: "internal.theme",
            commandKey: "internal.setTheme",
            getter: () => Lornetec.CompareTool.Configuration.Settings.Theme.Value,
            setter: v => Lornetec.CompareTool.Configuration.Settings.Theme.Value = v);

        // Release channel wire label. Falls back to the stable channel
        // when no manager was injected.
        yield return new ReadOnlySetting(
            stateKey: "internal.releaseChannel",
            getValue: () => channelManager?.GetCurrentChannel()?.ToWireString() ?? ReleaseChannel.Win.ToWireString());

        // Without a channel manager this reports false, consistent with the release channel label
        // falling back to the stable channel.
        yield return new ReadOnlySetting<bool>(
            stateKey: "internal.channelSwitchAvailable",
            getValue: () => channelManager?.IsAvailable ?? false);

        // Reads the probe's refresh state on each call and reports false when no probe was
        // supplied.
        yield return new ReadOnlySetting<bool>(
            stateKey: "internal.channelVersionsLoading",
            getValue: () => channelVersionsProbe?.IsRefreshing ?? false);

        // Anonymous-typed setting so the form can deserialize into
        // a typed object.
        yield return new ReadOnlySetting<object>(
            stateKey: "internal.channelVersions",
            getValue: () =>
            {
                // The snapshot is read once into a local so that all four channel entries come
                // from the same snapshot, even if the probe's Snapshot property changes between
                // reads.
                var snapshot = channelVersionsProbe?.Snapshot;
                // Each channel property is null when the snapshot is null or lacks that key. For
                // example, a snapshot holding only "beta" yields beta set and win, alpha and lts
                // null. Keys other than these four are not surfaced.
                return new
                {
                    win = snapshot is not null && snapshot.TryGetValue("win", out var winVer) ? winVer : null,
                    beta = snapshot is not null && snapshot.TryGetValue("beta", out var betaVer) ? betaVer : null,
                    alpha = snapshot is not null && snapshot.TryGetValue("alpha", out var alphaVer) ? alphaVer : null,
                    lts = snapshot is not null && snapshot.TryGetValue("lts", out var ltsVer) ? ltsVer : null,
                };
            });
    }
}
