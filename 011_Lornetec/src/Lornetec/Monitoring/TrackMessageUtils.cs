/*
 * Turns short calls into tracked events: each write combines the context's properties and metrics
 * and the static TrackContext.Extras with any per-call overrides through Merge, asks the resolver
 * for metadata and hands the result to the Track.Instance singleton. Warnings, errors and
 * event-style exceptions go through WriteOnce, which can report a given name once by checking and
 * marking it on the TrackContext. Because metadata is resolved on each write, changes to the
 * context between calls, such as a new attempt number, show up in later events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.Monitoring;
using Lornetec.Monitoring.Metadata;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Monitoring 
{
    public class TrackMessageUtils
    {
        /// <summary>
        /// Supplies the base properties and metrics and the record of reported events that
        /// WriteOnce reads and updates.
        /// </summary>
        private readonly TrackContext _trackContext;
        private readonly ITrackMetadataResolver _trackMetadataResolver;
    
        public TrackMessageUtils(TrackContext trackContext, ITrackMetadataResolver trackMetadataResolver)
        {
            this._trackContext = trackContext;
            this._trackMetadataResolver = trackMetadataResolver;
        }
    
    
        /// <summary>
        /// Info messages are never deduplicated; the call reorders arguments because WriteMessage
        /// takes properties before extras and metrics.
        /// </summary>
        public void WriteInfo(string msg, IDictionary<string, object>? extrasOverwrite = null, IDictionary<string, double>? metricsOverwrite = null, IDictionary<string, string>? propertiesOverwrite = null) {
            WriteMessage(MonitoringMsgLevel.Info, msg, propertiesOverwrite, extrasOverwrite, metricsOverwrite);
        }
    
        /// <summary>
        /// Requests use the context data as is, with no per-call overrides or Merge, and bypass
        /// WriteMessage.
        /// </summary>
        public void WriteRequest(RequestData requestData)
        {
            var trackData = new TrackData(_trackContext.Properties, _trackContext.Metrics, TrackContext.Extras);
            Track.Instance.CaptureRequest(requestData, trackData, _trackMetadataResolver.GetMetadata());
        }

        /// <summary>
        /// With onlyOnce, the message text itself is the dedup key, so two warnings with the same
        /// text count as one event.
        /// </summary>
        public void WriteWarn(
            string msg,
            IDictionary<string, string>? propertiesOverwrite = null,
            bool onlyOnce = false)
        {
            WriteOnce(() => { WriteMessage(MonitoringMsgLevel.Warning, msg, propertiesOverwrite); }, msg, onlyOnce);
        }

        public void WriteError(
            string msg,
            IDictionary<string, string>? propertiesOverwrite = null,
            bool onlyOnce = false)
        {
            WriteOnce(() => { WriteMessage(MonitoringMsgLevel.Error, msg, propertiesOverwrite); }, msg, onlyOnce);
        }


        /// <summary>
        /// The exception message becomes the value of the detail property, e.g. key
        /// "Events.DocxCompareException.Detail" maps to exception.Message; the event name is both
        /// the message and the dedup key, so with onlyOnce a later, different exception under the
        /// same name is dropped.
        /// </summary>
        public void WriteException(string eventName, string eventDetailName, Exception exception, bool onlyOnce = false)
        {
            var overwriteProps = new Dictionary<string, string> { [eventDetailName] = exception.Message };
            WriteOnce(() => { WriteMessage(MonitoringMsgLevel.Error, eventName, overwriteProps); }, eventName, onlyOnce);

        }

        /// <summary>
        /// Marks the name only after the write returns, so if the write throws nothing is marked
        /// and a later call tries again; without onlyOnce the record is neither read nor updated.
        /// </summary>
        private void WriteOnce(Action overwrite, string eventName, bool onlyOnce)
        {
            if (onlyOnce)
            {
                if (_trackContext.HasTrackEventBeenReported(eventName))
                {
                    return;
                }

                overwrite();

                _trackContext.MarkTrackEvent(eventName);
            }
            else
            {
                overwrite();
            }
        }

        /// <summary>
        /// Unlike the other writers, this passes context metrics without overrides and has no
        /// onlyOnce, so each call is reported.
        /// </summary>
        public void WriteException(
            Exception e,
            IDictionary<string, string>? propertiesOverwrite = null,
            IDictionary<string, object>? extraOverwrite = null)
        {
            var trackData = new TrackData(
                _trackContext.Properties.Merge(propertiesOverwrite),
                _trackContext.Metrics,
                TrackContext.Extras.Merge(extraOverwrite));
            Track.Instance.CaptureException(e, trackData, _trackMetadataResolver.GetMetadata());
        }

        /// <summary>
        /// Each message write builds fresh TrackData and resolves metadata at call time.
        /// </summary>
        private void WriteMessage(
            MonitoringMsgLevel level,
            string msg,
            IDictionary<string, string>? propertiesOverwrite = null,
            IDictionary<string, object>? extraOverwrite = null,
            IDictionary<string, double>? metricsOverwrite = null)
        {
            var trackData = new TrackData(
                _trackContext.Properties.Merge(propertiesOverwrite),
                _trackContext.Metrics.Merge(metricsOverwrite),
                TrackContext.Extras.Merge(extraOverwrite));
            Track.Instance.CaptureMessage(msg, level, trackData, _trackMetadataResolver.GetMetadata());
        }
    }
}
