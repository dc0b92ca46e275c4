/*
 * Records telemetry for a silent start with the registry as its source; it opens no UI and keeps
 * no state.
 */
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.AddInIntegration
{
    public class SilentStartHandler
    {
        public static void Handle()
        {
            var trackingDto = LoggingDtoBuilder.BuildForStartArgs(StartArgsType.SilentStart, StartArgSource.Reg.ToString());

            TrackInsightsPubSub.Instance.TrackCustomRequest(trackingDto);
        }
    }
}
