/*
 * Handles a Word VSTO add-in message carrying one file: it tracks a Word add-in start, then opens
 * the main UI with that single file queued.
 */
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.BackgroundWorker.Core;
using Lornetec.Utilities.NetStandard.Collections;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration
{
    public class VstoSingleFileHandler
    {
        private readonly IMainUiLauncher _uiLauncherService;

        public VstoSingleFileHandler(IMainUiLauncher uiLauncherService)
        {
            _uiLauncherService = uiLauncherService;
        }

        public void Handle(IpcMessage.VstoAddInSingleFile vstoAddInSingle)
        {
            TrackInsightsPubSub.Instance.TrackCustomRequest(LoggingDtoBuilder.BuildForVstoAddInStart("Word"));

            // Wraps the one path in a single-item immutable list; the second launcher argument is
            // passed as null.
            var query = new ManyFileLauncherParams(new[] { vstoAddInSingle.FilePath.ToString() }.AsImmutableList(), null);

            _uiLauncherService.Launch(query);
        }
    }
}
