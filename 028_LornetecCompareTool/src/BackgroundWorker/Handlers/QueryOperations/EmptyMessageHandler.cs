/*
 * Reacts to an empty message arriving over the IPC pipe: it first records a telemetry request
 * tagged as an empty-message start, then opens the main UI with no launch parameters and the
 * default launch source.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class EmptyMessageHandler
{
    private readonly IMainUiLauncher _uiLauncherService;

    [SuppressMessage("ReSharper", "ConvertToPrimaryConstructor")]
    public EmptyMessageHandler(IMainUiLauncher uiLauncherService)
    {
        _uiLauncherService = uiLauncherService;
    }

    public void Handle()
    {
        var loggingDto = LoggingDtoBuilder.BuildForStartArgs(
            type: StartArgsType.EmptyMessage,
            source: StartArgSource.IpcPipe.ToString());
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

        _uiLauncherService.Launch(launcherParams: null, launchSource: SessionLaunchSource.Default);
    }
}
