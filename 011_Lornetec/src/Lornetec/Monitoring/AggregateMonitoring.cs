/*
 * Fans one monitoring call out to a list of registered processors, after adding the process id,
 * machine name and runtime description to the track data. Processors are added through With. Each
 * Capture method returns at once if that list is empty. Otherwise it enriches the data, may write
 * a local log4net entry, and then calls every processor in the order added. A processor that
 * throws is logged and skipped, so the rest still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Monitoring
{
    public class AggregateMonitoring
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AggregateMonitoring));
  
        /// <summary>
        /// Filled only through With; an empty list turns every Capture call into a no-op, local
        /// logging included.
        /// </summary>
        private readonly List<IMonitoringProcessor> _monitoringProcessors;
        private readonly string _pid;
        private readonly string _serverName;

        public AggregateMonitoring()
        {
            _monitoringProcessors = new List<IMonitoringProcessor>();
            // Computed once per instance because the process id and machine name do not change
            // while it lives.
            _pid = Process.GetCurrentProcess().Id.IntToStr();
            _serverName = Environment.MachineName;
        }

        /// <summary>
        /// Duplicates are not checked, so adding the same processor twice makes it receive each
        /// call twice.
        /// </summary>
        public void With(IMonitoringProcessor p) =>
            _monitoringProcessors.Add(p);
        
        public void CaptureMessage(string message, MonitoringMsgLevel level, IDictionary<string, object> extra)
        {
            // Wraps the raw extra dictionary; null becomes an empty dictionary in TrackData's
            // constructor.
            var trackData = new TrackData(extra: extra);
            CaptureMessage(message, level, trackData);
        }
        
        public void CaptureMessage(string message, MonitoringMsgLevel level = MonitoringMsgLevel.Info,
            TrackData trackData = null, TrackMetadata metadata = null)
        {
            if (!_monitoringProcessors.Any())
                return;

            // Enrich returns the caller's object when one is given, so the added keys also appear
            // in the caller's Properties.
            trackData = Enrich(trackData);
            
            // The local log entry is written before the processors run, so it exists even if all
            // of them throw.
            LogTrackMessage(message, level, trackData);

            foreach (var p in _monitoringProcessors)
            {
                try
                {
                    p.CaptureMessage(message, level, trackData, metadata);
                }
                catch (Exception ex)
                {
                    // Caught per processor so one throwing processor does not stop the remaining
                    // ones from receiving the message.
                    Logger.Error($"Exception occured at processor [{p.GetType().Name}]", ex);
                }
            }
        }
        
        public void CaptureRequest(RequestData requestData, TrackData trackData = null, TrackMetadata metadata = null)
        {
            if (!_monitoringProcessors.Any())
                return;

            trackData = Enrich(trackData);
            
            // Unlike messages and exceptions, requests are only forwarded and not written to the
            // local log.
            foreach (var p in _monitoringProcessors)
            {
                try { p.CaptureRequest(requestData, trackData, metadata); }
                catch (Exception ex) { Logger.Error($"Exception occured at processor [{p.GetType().Name}]", ex); }
            }
        }
        
        public void CaptureException(Exception exception, IDictionary<string, object> extra)
        {
            var trackData = new TrackData(extra: extra);
            CaptureException(exception, trackData);
        }

        public void CaptureException(Exception exception, TrackData trackData = null,
            TrackMetadata metadata = null, bool suppressExtraLogging = false)
        {
            if (!_monitoringProcessors.Any())
                return;
               
            trackData = Enrich(trackData);

            // Passing suppressExtraLogging true skips this log line but still forwards to every
            // processor.
            LogTrackException(exception, trackData, suppressExtraLogging);

            foreach (var p in _monitoringProcessors)
            {
                try
                {
                    p.CaptureException(exception, trackData, metadata);
                }
                catch (Exception ex) { Logger.Error($"Exception occured at processor [{p.GetType().Name}]", ex); }
            }
        }

        /// <summary>
        /// Writes three keys into Properties, replacing any values the caller stored under Pid,
        /// ServerName or DotnetVersion.
        /// </summary>
        private TrackData Enrich(TrackData trackData)
        {
            var enrichedTrackData = trackData ?? new TrackData();
            enrichedTrackData.Properties["Pid"] = _pid;
            enrichedTrackData.Properties["ServerName"] = _serverName;
            enrichedTrackData.Properties["DotnetVersion"] = RuntimeInformation.FrameworkDescription;

            return enrichedTrackData;
        }
        
        private static void LogTrackException(Exception e, TrackData p, bool suppressExtraLogging)
        {
            if (suppressExtraLogging)
                return;
            
            var text = GetMsg(e.Message, p);
            Logger.Error("Track.CaptureException was called. " + text, e);
        }

        private static void LogTrackMessage(string message, MonitoringMsgLevel level, TrackData trackData)
        {
            var text = GetMsg(message, trackData);
            
            // Off and any level without a case produce no log line; Error and Fatal both map to
            // log4net Error.
            switch (level)
            {
                case MonitoringMsgLevel.Off:
                    return;
                case MonitoringMsgLevel.Error:
                case MonitoringMsgLevel.Fatal:
                    Logger.Error(text);
                    return;
                case MonitoringMsgLevel.Warning:
                    Logger.Warn(text);
                    return;
                case MonitoringMsgLevel.Info:
                    Logger.Info(text);
                    return;
                case MonitoringMsgLevel.Debug:
                    Logger.Debug(text);
                    return;
            }
        }
        
        private static string GetMsg(string message, TrackData trackData)
        {
            // Builds the text as the message, a newline, then the track data's ToJson output, so
            // "disk low" is followed by the JSON on the next line.
            var builder = new StringBuilder(message);
            builder.Append(Environment.NewLine + trackData.ToJson());
            return builder.ToString();
        }
    }
}
