/*
 * Handles a one-click pair request: records quick-compare telemetry, then launches either a direct
 * two-file comparison or, when one side is missing, a many-file launch built by expanding the side
 * that is present.
 */
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class OneClickPairHandler
{
    private readonly IMainUiLauncher _uiLauncherService;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IVersionedInputHandler _versionedInputHandler;

    public OneClickPairHandler(IMainUiLauncher uiLauncherService, IDesktopSettingsProvider desktopSettingsProvider, IVersionedInputHandler versionedInputHandler)
    {
        _uiLauncherService = uiLauncherService;
        _desktopSettingsProvider = desktopSettingsProvider;
        _versionedInputHandler = versionedInputHandler;
    }

    public void Handle(OneClickPair compare)
    {
        // Telemetry is recorded before branching, so it is sent on the expansion path too; a null
        // Source becomes an empty string.
        this.TrackAsAsyncOperation(compare.Source ?? "");

        // When only one side is supplied, expand it via the version-discovery pipeline;
        // otherwise the pair is launched directly.
        if (compare.OriginalResourceIdentifier == null || compare.ModifiedResourceIdentifier == null)
        {
            // The original side is expanded when present, otherwise the modified side; if both are
            // null, the value given to AssertNotNull is null.
            var expanded = FileExpansionUtils.ExpandIfNeeded(
                (compare.OriginalResourceIdentifier ?? compare.ModifiedResourceIdentifier).AssertNotNull(), _desktopSettingsProvider, _versionedInputHandler);
            // As in the many-file handler, the auto-run decision uses the expanded list rather
            // than the single input identifier.
            var fromExpansion = ManyFileLauncherParams.Create(expanded, FileExpansionUtils.PairOnlyAutoRun(compare.Run, expanded));
            _uiLauncherService.Launch(fromExpansion, SessionLaunchSource.Default);
            return;
        }

        // Both sides are present here, so the pair launches with only the two identifiers and Run,
        // and no profile, password or selection data.
        var comparisonLauncherParams = new ComparisonPairLauncherParams(
            compare.OriginalResourceIdentifier,
            compare.ModifiedResourceIdentifier,
            compare.Run);
        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }

    private void TrackAsAsyncOperation(string source)
    {
        var action = StartArgsType.UriSourceAsJsonQuickCompareWithResourceIds;
        var loggingDto = LoggingDtoBuilder.BuildForStartArgs(action, source);
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }
}
