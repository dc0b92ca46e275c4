/*
 * Handles a legacy add-in IPC message by recording an add-in start for telemetry and then opening
 * the main UI with no files.
 */
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.BackgroundWorker.Core;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration
{
    public class LegacyAddInHandler
    {
        private readonly IMainUiLauncher _uiLauncherService;

        public LegacyAddInHandler(IMainUiLauncher uiLauncherService)
        {
            _uiLauncherService = uiLauncherService;
        }

        public void Handle(IpcMessage.LegacyAddIn legacyAddIn)
        {
            // A message without a source is tracked as "legacyAddIn".
            TrackInsightsPubSub.Instance.TrackCustomRequest(LoggingDtoBuilder.BuildForAddInStart(legacyAddIn.Source ?? "legacyAddIn"));
            _uiLauncherService.Launch();
        }
    }
}
