/*
 * Yields the preview settings lazily: one two-way setting that converts the task runner type
 * between the enum and lowercase strings, then two read-only flags. The getters and setters read
 * and write FeatureConfigurationRegistry.TaskRunnerType directly, so these settings share its
 * state.
 */
using System.Collections.Generic;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Settings;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings
{
    public static class PreviewSettingsSchema
    {
        public static IEnumerable<ISetting> CreateSettings()
        {
            // Unknown enum values and unmatched strings both fall back to Default, and matching is
            // case-sensitive, so "Process" maps to Default.
            yield return new WebFrame.Abstractions.Settings.Setting<TaskRunnerTypeOption, string>(
                stateKey: "preview.taskRunnerType",
                commandKey: "preview.setTaskRunnerType",
                getter: () => FeatureConfigurationRegistry.TaskRunnerType.Value,
                setter: v => FeatureConfigurationRegistry.TaskRunnerType.Value = v,
                toJs: option => option switch
                {
                    TaskRunnerTypeOption.Default => "default",
                    TaskRunnerTypeOption.Process => "process",
                    TaskRunnerTypeOption.Thread => "thread",
                    _ => "default"
                },
                fromJs: js => js switch
                {
                    "process" => TaskRunnerTypeOption.Process,
                    "thread" => TaskRunnerTypeOption.Thread,
                    _ => TaskRunnerTypeOption.Default
                });

            // Editability is the inverse of IsReadOnly, computed each time the getter runs.
            yield return new ReadOnlySetting(
                stateKey: "preview.taskRunnerTypeEditable",
                getValue: () => !FeatureConfigurationRegistry.TaskRunnerType.IsReadOnly);

            // This getter returns a constant false.
            yield return new ReadOnlySetting(
                stateKey: "preview.runnerPoolReloading",
                getValue: () => false);
        }
    }
}
