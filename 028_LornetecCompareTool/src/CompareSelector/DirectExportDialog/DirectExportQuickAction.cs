/*
 * Decides and carries out what happens to a finished comparison's result file: open it in the
 * shell's default application, or copy it to a path chosen in a save dialog. A configured
 * after-compare value of "open" or "save" lets the export step be skipped. Any other value
 * resolves to Unknown and leaves the choice to the user. A user's choice is written back to
 * settings only when it succeeds, remembering was requested and the setting is not read-only, and
 * settings state is then notified.
 */
using System.IO;
using System.Diagnostics;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.Culture;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Constants = Lornetec.Culture.Messages;

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog;

public class DirectExportQuickAction
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DirectExportQuickAction));

    private readonly ISaveFileDialogService _saveFileDialogService;
    private readonly IInitialNavigationPathResolver _initialNavigationPathResolver;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly SettingsState _settingsState;

    public DirectExportQuickAction(
        ISaveFileDialogService saveFileDialogService,
        IInitialNavigationPathResolver initialNavigationPathResolver,
        IDesktopSettingsProvider desktopSettingsProvider,
        SettingsState settingsState)
    {
        _saveFileDialogService = saveFileDialogService;
        _initialNavigationPathResolver = initialNavigationPathResolver;
        _desktopSettingsProvider = desktopSettingsProvider;
        _settingsState = settingsState;
    }

    /// <summary>
    /// Uses the same read-only flag that Remember checks, so a remember option is only offered when
    /// it would actually be stored.
    /// </summary>
    public bool CanRememberChoice => !_desktopSettingsProvider.AfterCompareActionIsReadOnly;

    public RedlineTrackChangesBehaviour ResolveConfiguredBehaviour(
        RedlineProfile profile,
        string entryPath)
    {
        var configuredValue = _desktopSettingsProvider.AfterCompareAction;
        // Matching ignores case and surrounding whitespace. For example, " Open " becomes "open"
        // and gives Open, while null or "ask" gives Unknown.
        var behaviour = ParseBehaviour(configuredValue);

        Log.Info($"Direct export step decision [{entryPath}]: afterCompareAction='{configuredValue}', "
               + $"readOnly={_desktopSettingsProvider.AfterCompareActionIsReadOnly}, "
               + $"profile='{profile.Name}', behaviour={behaviour}, skipStep={behaviour != RedlineTrackChangesBehaviour.Unknown}");

        return behaviour;
    }

    public bool TryPerformRememberedChoice(
        ComparisonPostProcessors.DirectExportPostProcessorResult configuration,
        PreprocessedComparisonContext context,
        string entryPath)
    {
        var behaviour = ResolveConfiguredBehaviour(context.RedlineProfile, entryPath);
        // Unknown means no remembered choice, so this returns false and the caller must show the
        // step.
        if (behaviour == RedlineTrackChangesBehaviour.Unknown)
            return false;

        // rememberChoice is false because the behaviour already came from settings.
        return Perform(behaviour, configuration, context, false);
    }

    public bool Perform(
        RedlineTrackChangesBehaviour behaviour,
        ComparisonPostProcessors.DirectExportPostProcessorResult configuration,
        PreprocessedComparisonContext context,
        bool rememberChoice)
    {
		var resultFilePath = configuration.ResultFilePath;
        // The output name takes the extension of the actual result file, not one chosen by the
        // name resolver.
        var fileName = ResolveOutputFileName(context, resultFilePath.Extension);

        // Any behaviour other than Open or Save returns false with no side effects.
        var result = behaviour switch
        {
            RedlineTrackChangesBehaviour.Open => OpenFile(resultFilePath, fileName),
            RedlineTrackChangesBehaviour.Save => SaveFile(context, resultFilePath, fileName),
            _ => false
        };

        // Only a successful run is persisted, so a cancelled save dialog leaves the setting
        // unchanged.
        if (result && rememberChoice)
        {
            Remember(behaviour);
        }

        return result;
    }

    public static FileName ResolveOutputFileName(
        PreprocessedComparisonContext context,
        FileExtension resultFileExtension)
    {
		if(context.OutputType == ComparisonOutput.TrackChangesWord)
        {
			// Track-changes Word output and redline output use different naming rules. Both then
			// take the result file's extension through a with expression.
			return ExportFileNameExtensions.ResolveTrackChangesOutputFileName(context) with { Extension = resultFileExtension };
        }
		return ExportFileNameExtensions.ResolveRedlineOutputFileName(context) with { Extension = resultFileExtension };
	}

    private bool SaveFile(PreprocessedComparisonContext ctx, FilePath sourceFilePath, FileName fileName)
    {
        var path = FindNewRedlineSavePath(fileName, ctx);
        // A blank path means the dialog was cancelled, so nothing is copied and the caller gets
        // false.
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        // Records the chosen path on the shared context before the copy is made.
        ctx.WordTrackChangesOutputFilePath = path;
        // Overwrite is allowed because the user already picked this target in the save dialog, and
        // it may exist.
        File.Copy((string)sourceFilePath, path, overwrite: true);
        RevealSavedFile(path);
        return true;
    }

    /// <summary>
    /// Virtual, so a subclass can replace the Explorer reveal.
    /// </summary>
    protected virtual void RevealSavedFile(string savedFilePath)
    {
        WindowsExplorerHelper.ShowFileInExplorer((FilePath)savedFilePath);
    }

    private static bool OpenFile(FilePath file, FileName fileName)
    {
        // The shell opens the path returned by EnsureSafePathForOfficeApp for the resolved name,
        // not the raw result path.
        var openPath = ExporterUtils.EnsureSafePathForOfficeApp(file, fileName);

        Process.Start(new ProcessStartInfo
        {
            FileName = (string)openPath,
            UseShellExecute = true
        });
        return true;
    }

    private void Remember(RedlineTrackChangesBehaviour behaviour)
    {
        // Only Save or Open are stored. SerializeBehaviour would otherwise map any other value to
        // "save".
        if (behaviour is not RedlineTrackChangesBehaviour.Save and not RedlineTrackChangesBehaviour.Open)
            return;

        if (_desktopSettingsProvider.AfterCompareActionIsReadOnly)
        {
            return;
        }

        _desktopSettingsProvider.AfterCompareAction = SerializeBehaviour(behaviour);
        // Notifies settings state so that views showing this setting can refresh.
        _settingsState.TriggerExternalSettingChanged(GeneralSettingsSchema.AfterCompareAction.StateKey);
    }

    private static string SerializeBehaviour(RedlineTrackChangesBehaviour behaviour) => behaviour switch
    {
        RedlineTrackChangesBehaviour.Open => "open",
        _ => "save"
    };

    private static RedlineTrackChangesBehaviour ParseBehaviour(string? value) =>
        value?.Trim().ToLowerInvariant() switch
        {
            "open" => RedlineTrackChangesBehaviour.Open,
            "save" => RedlineTrackChangesBehaviour.Save,
            _ => RedlineTrackChangesBehaviour.Unknown
        };

    private string? FindNewRedlineSavePath(
        FileName resultFileName,
        PreprocessedComparisonContext preprocessedComparisonContext)
    {
        // The extension is stripped of its leading dot for forceExtension, for example ".docx"
        // becomes "docx".
        var extRepr = resultFileName.Extension.ToRepr().TrimStart('.');
        var selectedPath = _saveFileDialogService.GetPathFromDialog(
            windowTitle: $"Lornetec - {Constants.Save_Dialog_Title}",
            initialFilename: resultFileName.WithoutExt,
            forceExtension: extRepr,
            initialDirectory: _initialNavigationPathResolver.ResolveInitialDirectory(preprocessedComparisonContext)
        );

        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return null;
        }

        var dottedExtension = "." + extRepr;
        // Adds the extension when the typed name lacks it, ignoring case. With docx, "Report.DOCX"
        // is kept as it is, while "Report" becomes "Report.docx".
        if (!selectedPath.EndsWith(dottedExtension, StringComparison.OrdinalIgnoreCase))
        {
            selectedPath += dottedExtension;
        }

        return selectedPath;
    }
}
