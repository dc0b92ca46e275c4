/*
 * Records a start-args telemetry request for a many-files comparison, then launches the UI with
 * the given identifiers and optional Run action.
 */
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.ComparisonOperations;

public class ComparisonManyFilesHandler
{
    private readonly IMainUiLauncher _uiLauncherService;

    public ComparisonManyFilesHandler(IMainUiLauncher uiLauncherService)
    {
        _uiLauncherService = uiLauncherService;
    }

    public void Handle(ComparisonManyFiles compare)
    {
        // A present Run action is logged as a quick-compare start and a missing one as a plain
        // resource-id start; a null Source is reported as ALPHA_SERVICE_IPC.
        var action = compare.Run != null
            ? StartArgsType.UriSourceAsJsonQuickCompareWithResourceIds
            : StartArgsType.UriSourceAsJsonWithResourceIds;

        var source = compare.Source ?? StartArgSource.ALPHA_SERVICE_IPC.ToString();

        var loggingDto = LoggingDtoBuilder.BuildForStartArgs(action, source);

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

        var comparisonLauncherParams = ManyFileLauncherParams.Create(compare.ResourceIdentifiers, compare.Run);

        _uiLauncherService.Launch(comparisonLauncherParams, SessionLaunchSource.Default);
    }
}
