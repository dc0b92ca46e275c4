/*
 * Records quick-compare telemetry and launches the UI for a list of resource identifiers,
 * expanding a lone identifier first.
 */
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class OneClickManyHandler
{
    private readonly IMainUiLauncher _uiLauncherService;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IVersionedInputHandler _versionedInputHandler;

    public OneClickManyHandler(IMainUiLauncher uiLauncherService, IDesktopSettingsProvider desktopSettingsProvider, IVersionedInputHandler versionedInputHandler)
    {
        _uiLauncherService = uiLauncherService;
        _desktopSettingsProvider = desktopSettingsProvider;
        _versionedInputHandler = versionedInputHandler;
    }

    public void Handle(OneClickMany compare)
    {
        // The action type is the quick-compare one whether or not Run is set; a null Source is
        // reported as an empty string.
        this.TrackAsAsyncOperation(compare.Source ?? "");
        // Only a single identifier goes through ExpandIfNeeded, which uses desktop settings and
        // version lookup; two or more are launched as given.
        var identifiers = compare.ResourceIdentifiers.Count == 1
            ? FileExpansionUtils.ExpandIfNeeded(compare.ResourceIdentifiers[0], _desktopSettingsProvider, _versionedInputHandler)
            : compare.ResourceIdentifiers;
        // PairOnlyAutoRun receives the final list, so the auto-run decision reflects the expanded
        // result rather than the request as sent.
        var comparisonLauncherParams = ManyFileLauncherParams.Create(identifiers, FileExpansionUtils.PairOnlyAutoRun(compare.Run, identifiers));
        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }

    private void TrackAsAsyncOperation(string source)
    {
        var action = StartArgsType.UriSourceAsJsonQuickCompareWithResourceIds;
        var loggingDto = LoggingDtoBuilder.BuildForStartArgs(action, source);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }
}
