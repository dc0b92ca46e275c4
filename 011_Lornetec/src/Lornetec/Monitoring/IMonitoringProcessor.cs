/*
 * Contract for a sink that records messages, exceptions and requests, each with optional track
 * data and metadata; message level defaults to Info.
 */
using System;

namespace Lornetec.Monitoring
{
    public interface IMonitoringProcessor
    {
        void CaptureMessage(string message, MonitoringMsgLevel level = MonitoringMsgLevel.Info, TrackData? trackData = null, TrackMetadata? metadata = null);
        void CaptureException(Exception exception, TrackData? trackData = null, TrackMetadata? metadata = null);
        void CaptureRequest(RequestData requestData, TrackData? trackData = null, TrackMetadata? metadata = null);

    }
}
