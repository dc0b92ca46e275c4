/*
 * Builds troubleshooting toggles as new ISetting instances on each enumeration, each binding a
 * state key and a command key to a boolean in Configuration.Settings or
 * FeatureConfigurationRegistry.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.Configuration;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings
{
    using Settings = Lornetec.CompareTool.Configuration.Settings;

    public static class TroubleshootingSettingsSchema
    {
        public static IEnumerable<ISetting> CreateSettings()
        {
            // The stored flag records whether acceleration is enabled while the key exposes
            // whether it is disabled, so getter and setter both negate; writing true turns
            // acceleration off.
            yield return new Setting<bool>(
                stateKey: "troubleshooting.hardwareAccelDisabled",
                commandKey: "troubleshooting.setHardwareAccelDisabled",
                getter: () => !Settings.HardwareAcceleratedRenderingEnabled.Value,
                setter: value => Settings.HardwareAcceleratedRenderingEnabled.Value = !value);

            // This entry and the next pass the value through unchanged.
            yield return new Setting<bool>(
                stateKey: "troubleshooting.cefSharpLogging",
                commandKey: "troubleshooting.setCefSharpLogging",
                getter: () => Settings.CefSharpLoggingEnabled.Value,
                setter: value => Settings.CefSharpLoggingEnabled.Value = value);

            yield return new Setting<bool>(
                stateKey: "troubleshooting.stripPdfLineNumbers",
                commandKey: "troubleshooting.setStripPdfLineNumbers",
                getter: () => FeatureConfigurationRegistry.StripPdfLineNumbersGlobal.Value,
                setter: value => FeatureConfigurationRegistry.StripPdfLineNumbersGlobal.Value = value);
        }
    }
}
