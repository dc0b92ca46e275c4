using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

/// <summary>
/// Quick Compare settings.
/// Schema:
/// quickCompare.comparisonType: Compare type. Persisted via FeatureConfigurationRegistry.QuickCompare
///     (the same backing used by the right-click menu Quick Compare). Valid values:
///     lornetec, redline, redlineDocx, trackChangesWord, changedPages, departuresTable.
/// quickCompare.action: Action type, the lower-first ExporterId name (none to view, external,
///     save, quickSave, print, email, copyToClipboard, or an integration exporter's id).
///     Persisted as the Action of the QuickCompare descriptor.
/// quickCompare.selectedFiles: Selected file types for Original/Modified comparisons (string[]).
///     Persisted as the Files of the QuickCompare descriptor.
/// quickCompare.saveLocation: Default save location directory (string). Persisted via
///     FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.
/// quickCompare.openAfterSave: Whether the quick save output should be opened in the
///     default application after save (bool). Persisted via
///     FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.
/// quickCompare.availableComparisonTypes: Available comparison types (read-only)
/// quickCompare.availableActions: Available actions (read-only)
/// quickCompare.availableFiles: Available file types for the saved comparison type (read-only)
/// quickCompare.isFilesVisible: Whether file selection should be shown (read-only)
/// quickCompare.isSaveLocationVisible: Whether save location should be shown (read-only)
/// quickCompare.isExportVisible: Whether export option should be shown (read-only)
/// quickCompare.error: Error message (read-only)
/// </summary>
public static class QuickCompareSettingsSchema
{
    /// <summary>
    /// Reads the descriptor shared with the right-click Quick Compare. A null or empty stored
    /// string means nothing has been saved yet and gives null, which every getter below maps to its
    /// own fallback.
    /// </summary>
    private static QuickCompareSettings.CompareDescriptor? GetSavedLastComparison()
    {
        var value = Configuration.FeatureConfigurationRegistry.QuickCompare.Value;

        return string.IsNullOrEmpty(value)
            ? null
            : QuickCompareSettings.CompareDescriptor.Parse(value);
    }

    /// <summary>
    /// Overwrites the whole serialized descriptor. Every setter first re-reads the saved value and
    /// uses "with" to change one field, so the other fields carry over.
    /// </summary>
    private static void SaveLastComparison(QuickCompareSettings.CompareDescriptor value)
    {
        Configuration.FeatureConfigurationRegistry.QuickCompare.Value = value.Serialize();
    }

    /// <summary>
    /// Yields the Quick Compare settings one by one. The providers are optional; settingsProvider
    /// is not used in this method. A null features or outputExporters leaves licensing to the
    /// global output check and limits actions to the core list.
    /// </summary>
    public static IEnumerable<Lornetec.WebFrame.Abstractions.Settings.ISetting> CreateSettings(
        Configuration.IDesktopSettingsProvider? settingsProvider = null,
        Func<Activation.LicensedFeatures?>? features = null,
        IEnumerable<Dms.IOutputExporter>? outputExporters = null)
    {
        // Comparison type setting (read/write)
        yield return new Lornetec.WebFrame.Abstractions.Settings.Setting<string, string>(
            "quickCompare.comparisonType",
            "quickCompare.setComparisonType",
            () => GetSavedLastComparison()?.ComparisonType.ToString().LowerFirstChar(),
            value =>
            {
                // A null or unparseable value is ignored, leaving the stored descriptor untouched.
                // Parsing is case-insensitive, so "redlineDocx" and "RedlineDocx" both match.
                if (value == null)
                    return;

                if (!Enum.TryParse<CompareRunner.ComparisonOutput>(value, true, out var comparisonType))
                    return;

                // With no saved descriptor yet, a Lornetec comparison with a default action is the
                // starting point, so the first write creates the record instead of being dropped.
                var compare = GetSavedLastComparison()
                              ?? new QuickCompareSettings.CompareDescriptor(CompareRunner.ComparisonOutput.Lornetec, default);
                // Re-selecting the type that is already saved keeps the current file selection as
                // it is. Only a change of type resets the files, so the user's picks survive a
                // redundant set.
                if (comparisonType == compare.ComparisonType)
                {
                    SaveLastComparison(compare with { ComparisonType = comparisonType });
                    return;
                }

                // On a type change, the files checked by default for the new type become the
                // selection. This keeps the saved files within the outputs the new type can
                // produce.
                var allFiles = QuickCompareSettings.QuickCompareHelper.GetAllOutputFilesForCompareType(comparisonType);
                var selected = allFiles
                    .Where(f => f.IsChecked)
                    .Select(f => f.FileType)
                    .ToArray();

                // An empty selection is never saved. If nothing is checked, the first listed
                // output is used, and if the type lists no outputs at all, the enum default is
                // stored. For example, zero checked out of three falls back to the first of the
                // three.
                if (selected.Length == 0)
                    selected = allFiles.Count > 0 ? [allFiles[0].FileType] : [default];

                SaveLastComparison(compare with { ComparisonType = comparisonType, Files = selected.AsImmutableValueList() });
            },
            v => v,
            v => v);

        // Action type setting (read/write)
        yield return new Lornetec.WebFrame.Abstractions.Settings.Setting<string, string>(
            "quickCompare.action",
            "quickCompare.setAction",
            () => GetSavedLastComparison()?.Action.ToString().LowerFirstChar(),
            value =>
            {
                if (value == null)
                    return;

                // Actions are stored as ExporterId values, so only names of that enum are
                // accepted. Any other string leaves the saved action unchanged.
                if (!Enum.TryParse<Dms.ExporterId>(value, true, out var actionType))
                    return;

                var compare = GetSavedLastComparison() ?? new QuickCompareSettings.CompareDescriptor(CompareRunner.ComparisonOutput.Lornetec, default);
                SaveLastComparison(compare with { Action = actionType });
            },
            v => v,
            v => v);

        // Selected files setting (read/write)
        yield return new Lornetec.WebFrame.Abstractions.Settings.Setting<string[], string[]>(
            "quickCompare.selectedFiles",
            "quickCompare.setSelectedFiles",
            () => GetSavedLastComparison()?.Files
                .Select(f => f.ToString().LowerFirstChar() ?? "")
                .ToArray() ?? [],
            value =>
            {
                // This setter has no null check and reads value directly. The same Lornetec
                // fallback applies when nothing is saved yet.
                var compare = GetSavedLastComparison() ?? new QuickCompareSettings.CompareDescriptor(CompareRunner.ComparisonOutput.Lornetec, default);

                // Unknown file names are not dropped but stored as CompareFileType.Default. The
                // saved list therefore keeps the same length as the incoming array.
                var files = value
                    .Select(v => Enum.TryParse<QuickCompareSettings.CompareFileType>(v,
                        true, out var ft) ? ft : QuickCompareSettings.CompareFileType.Default)
                    .ToArray();

                SaveLastComparison(compare with { Files = files.AsImmutableValueList() });
            },
            v => v,
            v => v);

        // Save location setting (read/write - shared with right-click Quick Save)
        yield return new Lornetec.WebFrame.Abstractions.Settings.Setting<string>(
            "quickCompare.saveLocation",
            "quickCompare.setSaveLocation",
            () => Configuration.FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value,
            value => Configuration.FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value = value);

        // Shared with the right-click Quick Save. It decides whether the saved output is opened in
        // the default application.
        yield return new Lornetec.WebFrame.Abstractions.Settings.Setting<bool>(
            "quickCompare.openAfterSave",
            "quickCompare.setOpenAfterSave",
            () => Configuration.FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value,
            value => Configuration.FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value = value);

        // Available comparison types (read-only, disabled when output not licensed)
        yield return new ReadOnlySetting("quickCompare.availableComparisonTypes", () =>
        {
            var l = features?.Invoke();
            // Each Value is the lower-first enum name that the comparisonType setter parses back.
            var comparisonTypes = new[]
            {
                (Value: "lornetec", Label: "Lornetec (side-by-side)", Type: CompareRunner.ComparisonOutput.Lornetec),
                (Value: "redline", Label: "Redline (PDF)", Type: CompareRunner.ComparisonOutput.Redline),
                (Value: "redlineDocx", Label: "Redline (Word)", Type: CompareRunner.ComparisonOutput.RedlineDocx),
                (Value: "trackChangesWord", Label: "Track Changes (Word)", Type: CompareRunner.ComparisonOutput.TrackChangesWord),
                (Value: "changedPages", Label: "Changed Pages (PDF)", Type: CompareRunner.ComparisonOutput.ChangedPages),
                (Value: "departuresTable", Label: "Departures Table (Word)", Type: CompareRunner.ComparisonOutput.DeparturesTable)
            };

            // When no licensed-feature object is available, the global OutputAccessibility check
            // decides. Otherwise the per-license check is used for each output type.
            return comparisonTypes
                .Where(t => l?.IsOutputAccessible(t.Type) ?? Configuration.OutputAccessibility.IsOutputAccessible(t.Type))
                .Select(t => new { t.Value, t.Label })
                .ToArray();
        });

        // Available actions (read-only) - includes core actions plus licensed exporters
        yield return new ReadOnlySetting("quickCompare.availableActions", () =>
        {
            var l = features?.Invoke();
            var coreActions = new[]
            {
                new { Value = "none", Label = "View with Lornetec" },
                new { Value = "external", Label = "Open output file" },
                new { Value = "save", Label = "Save as..." },
                new { Value = "quickSave", Label = "Save to folder" },
                new { Value = "print", Label = "Print" },
                new { Value = "email", Label = "Email" },
                new { Value = "copyToClipboard", Label = "Copy to clipboard" }
            };

            // Without a license object or exporter list, only the core actions are offered.
            // Integration exporters appear only when both are present and the action is enabled.
            if (l == null || outputExporters == null)
                return coreActions;

            var exporters = outputExporters
                .Where(e => e.IsIntegrationExporter && l.IsActionEnabled(e.Id, global::Lornetec.Dms.ActionSource.Simple))
                .Select(e => new { Value = e.Id.ToString().LowerFirstChar(), Label = e.Label })
                .ToArray();

            return coreActions.Concat(exporters).ToArray();
        });

        // Available file types for the saved comparison type (read-only)
        yield return new ReadOnlySetting("quickCompare.availableFiles", () =>
        {
            // The list follows the saved comparison type, falling back to Lornetec when nothing is
            // saved, the same default the setters use.
            var comparisonType = GetSavedLastComparison()?.ComparisonType ?? CompareRunner.ComparisonOutput.Lornetec;

            // Any comparison type not listed here offers only Original and Modified.
            return comparisonType switch
            {
                CompareRunner.ComparisonOutput.Lornetec => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "sideBySide", Label = "Side-by-Side (PDF)" }
                },
                CompareRunner.ComparisonOutput.Redline => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "trackChanges", Label = "Tracked Changes (Word)" },
                    new { Value = "redlineDocx", Label = "Redline (Word)" },
                    new { Value = "redline", Label = "Redline (PDF)" },
                    new { Value = "changedPages", Label = "Redline - Changed Pages Only (PDF)" },
                    new { Value = "departuresTable", Label = "Departures Table (Word)" }
                },
                CompareRunner.ComparisonOutput.RedlineDocx => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "trackChanges", Label = "Tracked Changes (Word)" },
                    new { Value = "redlineDocx", Label = "Redline (Word)" }
                },
                CompareRunner.ComparisonOutput.TrackChangesWord => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "trackChanges", Label = "Tracked Changes (Word)" }
                },
                CompareRunner.ComparisonOutput.ChangedPages => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "changedPages", Label = "Redline - Changed Pages Only (PDF)" }
                },
                CompareRunner.ComparisonOutput.DeparturesTable => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" },
                    new { Value = "departuresTable", Label = "Departures Table (Word)" }
                },
                _ => new[]
                {
                    new { Value = "original", Label = "Original" },
                    new { Value = "modified", Label = "Modified" }
                }
            };
        });

        // Visibility settings (read-only)
        yield return new Lornetec.WebFrame.Abstractions.Settings.ReadOnlySetting<bool>(
            "quickCompare.isFilesVisible",
            () =>
            {
                // With no saved descriptor, the action is null and file selection stays hidden.
                var action = GetSavedLastComparison()?.Action;
                // File selection only matters for file-export actions; hide for others.
                return action.HasValue && (
                    action.Value == Dms.ExporterId.Save ||
                    action.Value == Dms.ExporterId.Email ||
                    action.Value == Dms.ExporterId.Print);
            });

        // Only the QuickSave action shows the folder picker. A missing descriptor compares as
        // null, which gives false.
        yield return new Lornetec.WebFrame.Abstractions.Settings.ReadOnlySetting<bool>(
            "quickCompare.isSaveLocationVisible",
            () => GetSavedLastComparison()?.Action == Dms.ExporterId.QuickSave);

        yield return new Lornetec.WebFrame.Abstractions.Settings.ReadOnlySetting<bool>(
            "quickCompare.isExportVisible",
            () => Configuration.FeatureConfigurationRegistry.OneClickExportOptionsEnabled.Value);

        // Error message (read-only)
        yield return new Lornetec.WebFrame.Abstractions.Settings.ReadOnlySetting<string>(
            "quickCompare.error",
            static () => null);
    }

    /// <summary>
    /// Turns enum names into the camel-case values used by the UI, for example "RedlineDocx"
    /// becomes "redlineDocx". Null or empty input is returned unchanged, and a one-character string
    /// becomes that character in lower case.
    /// </summary>
    private static string LowerFirstChar(this string a)
    {
        if (!string.IsNullOrEmpty(a))
            return $"{char.ToLowerInvariant(a[0])}{a[1..]}";
        return a;
    }
}
