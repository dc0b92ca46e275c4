/*
 * Exposes side-by-side comparison and viewer preferences as ISetting objects. Each one pairs a
 * state key and a command key with a getter and setter over values in FeatureConfigurationRegistry
 * or Configuration.Settings. Two read-only entries report whether their boolean counterparts may
 * be changed by negating IsReadOnly. String and enum preferences go through switch mappings
 * between stored values and the labels used under the keys, with a fallback for unrecognised input
 * in each direction. CreateSettings yields the same static instances on every enumeration, in
 * declaration order.
 */
using System.Collections.Generic;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Viewer;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings
{
    using Settings = Lornetec.CompareTool.Configuration.Settings;

    public static class SideBySideSettingsSchema
    {
        public static readonly ISetting HeaderFooterEnabled = new Setting<bool>(
            stateKey: "comparison.headerFooterEnabled",
            commandKey: "comparison.setHeaderFooterEnabled",
            getter: () => FeatureConfigurationRegistry.HeaderFooterEnabled.Value,
            setter: value => FeatureConfigurationRegistry.HeaderFooterEnabled.Value = value);

        /// <summary>
        /// True when the header/footer flag is not read-only, so together with HeaderFooterEnabled
        /// it tells whether that toggle can be changed; it takes no command key or setter.
        /// </summary>
        public static readonly ISetting HeaderFooterEditable = new ReadOnlySetting(
            stateKey: "comparison.headerFooterEditable",
            getValue: () => !FeatureConfigurationRegistry.HeaderFooterEnabled.IsReadOnly);

        public static readonly ISetting DetectMoves = new Setting<bool>(
            stateKey: "comparison.detectMoves",
            commandKey: "comparison.setDetectMoves",
            getter: () => FeatureConfigurationRegistry.SbsDetectMovesEnabled.Value,
            setter: value => FeatureConfigurationRegistry.SbsDetectMovesEnabled.Value = value);

        public static readonly ISetting DetectMovesEditable = new ReadOnlySetting(
            stateKey: "comparison.detectMovesEditable",
            getValue: () => !FeatureConfigurationRegistry.SbsDetectMovesEnabled.IsReadOnly);

        /// <summary>
        /// The stored threshold is a numeric string that the getter maps to a label and the setter
        /// maps back. An unknown stored value such as "0.25" reads as "sensitive", and an unknown
        /// label writes "0", so only the three listed pairs round-trip unchanged.
        /// </summary>
        public static readonly ISetting FontSizeThreshold = new Setting<string>(
            stateKey: "comparison.fontSizeThreshold",
            commandKey: "comparison.setFontSizeThreshold",
            getter: () => Settings.FontSizeChangeThreshold.Value switch
            {
                "0" => "sensitive",
                "0.5" => "somewhat",
                "1" => "significant",
                _ => "sensitive"
            },
            setter: value => Settings.FontSizeChangeThreshold.Value = value switch
            {
                "sensitive" => "0",
                "somewhat" => "0.5",
                "significant" => "1",
                _ => "0"
            });

        /// <summary>
        /// Unlisted enum members show as "side-by-side" and unrecognised strings store SideBySide,
        /// so both fallbacks land on the same mode.
        /// </summary>
        public static readonly ISetting ViewMode = new Setting<ViewerViewMode, string>(
            stateKey: "viewer.viewMode",
            commandKey: "viewer.setViewMode",
            getter: () => Settings.DefaultViewerViewMode.Value,
            setter: value => Settings.DefaultViewerViewMode.Value = value,
            toJs: mode => mode switch
            {
                ViewerViewMode.SideBySide => "side-by-side",
                ViewerViewMode.SingleDocument => "single-document",
                _ => "side-by-side"
            },
            fromJs: js => js switch
            {
                "side-by-side" => ViewerViewMode.SideBySide,
                "single-document" => ViewerViewMode.SingleDocument,
                _ => ViewerViewMode.SideBySide
            });

        /// <summary>
        /// Same pattern as ViewMode, with Change as the fallback on both sides.
        /// </summary>
        public static readonly ISetting ChangesType = new Setting<ViewerChangesType, string>(
            stateKey: "viewer.changesType",
            commandKey: "viewer.setChangesType",
            getter: () => Settings.DefaultViewerChangesType.Value,
            setter: value => Settings.DefaultViewerChangesType.Value = value,
            toJs: type => type switch
            {
                ViewerChangesType.Change => "change",
                ViewerChangesType.Both => "both",
                _ => "change"
            },
            fromJs: js => js switch
            {
                "change" => ViewerChangesType.Change,
                "both" => ViewerChangesType.Both,
                _ => ViewerChangesType.Change
            });

        /// <summary>
        /// Only "Green" maps to "legacy". Any other stored theme, including null, shows as
        /// "default", and any label but "legacy" stores "Blue". A stored theme other than Green or
        /// Blue is therefore replaced by Blue once a value is written back.
        /// </summary>
        public static readonly ISetting ChangesTheme = new Setting<string, string>(
            stateKey: "viewer.changesTheme",
            commandKey: "viewer.setChangesTheme",
            getter: () => Settings.ChangesTheme.Value,
            setter: value => Settings.ChangesTheme.Value = value,
            toJs: value => value == "Green" ? "legacy" : "default",
            fromJs: js => js == "legacy" ? "Green" : "Blue");

        public static IEnumerable<ISetting> CreateSettings()
        {
            yield return HeaderFooterEnabled;
            yield return HeaderFooterEditable;
            yield return DetectMoves;
            yield return DetectMovesEditable;
            yield return FontSizeThreshold;
            yield return ViewMode;
            yield return ChangesType;
            yield return ChangesTheme;
        }
    }
}
