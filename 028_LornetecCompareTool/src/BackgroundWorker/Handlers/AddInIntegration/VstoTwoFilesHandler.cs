/*
 * Handles a Word VSTO add-in message carrying an original and a modified file: it tracks a Word
 * add-in start, then opens the main UI with the pair.
 */
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.BackgroundWorker.Core;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration
{
    public class VstoTwoFilesHandler
    {
        private readonly IMainUiLauncher _uiLauncherService;

        public VstoTwoFilesHandler(IMainUiLauncher uiLauncherService)
        {
            _uiLauncherService = uiLauncherService;
        }

        public void Handle(IpcMessage.VstoAddInTwoFiles vstoAddInDouble)
        {
            TrackInsightsPubSub.Instance.TrackCustomRequest(LoggingDtoBuilder.BuildForVstoAddInStart("Word"));

            // Either path may be missing; a null path is passed on as null rather than converted.
            var query = new ComparisonPairLauncherParams(
                vstoAddInDouble.OriginalPath?.ToString(),
                vstoAddInDouble.ModifiedPath?.ToString());

            _uiLauncherService.Launch(query);
        }
    }
}
