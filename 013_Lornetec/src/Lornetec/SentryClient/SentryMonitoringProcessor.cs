/*
 * Turns monitoring calls into Sentry events and sends them through the static Sentry SDK. Each
 * capture method first replaces missing property, extra and metric maps with empty ones and asks
 * ThresholdUtils whether the level falls under the configured threshold. It then builds an event,
 * with tags from the properties and one "extra" entry holding the extras merged with the metrics.
 * Send initialises the SDK lazily under a static lock, so whichever instance sends first supplies
 * the DSN for the whole process. Failures while building or sending are logged and swallowed.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Monitoring;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Sentry;
using Sentry.Extensibility;

namespace Lornetec.SentryClient {
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class SentryMonitoringProcessor : IMonitoringProcessor {
        private readonly SentryConfig _sentryConfig;
        private static readonly ILog log = LogManager.GetLogger(typeof(SentryMonitoringProcessor));

        private readonly string _sentryDsn;
        /// <summary>
        /// Static, so SDK initialisation happens once per process across all instances; it is read
        /// and written only under InitLock.
        /// </summary>
        private static bool _initialised;
        private static readonly object InitLock = new object();

        /// <summary>
        /// Passed to SentrySdk.Init; it sets only the DSN and leaves every other option at the SDK
        /// default.
        /// </summary>
        private void InitilisationCallback(SentryOptions options) {
            options.Dsn = _sentryDsn;
        }

        static SentryMonitoringProcessor() {
            // This flag needs to be set to ensure that Sentry doesn't throw an exception on startup 
            // when it tries to load TLS 1.0 and 1.1 protocols, which have been disabled on machines
            // for some time now. 
            System.AppContext.SetSwitch("Switch.System.Net.DontEnableSystemDefaultTlsVersions", false);
        }

        private static void DiagLogger(SentryOptions options) {
            options.Debug = true;
            options.DiagnosticLevel = SentryLevel.Debug;
            options.DiagnosticLogger = new SentryDiagLogger();
        }
        
        public SentryMonitoringProcessor(SentryConfig sentryConfig) {
            _sentryConfig = sentryConfig;
            _sentryDsn = sentryConfig.sentryDsn;
        }

        public void CaptureMessage(string message,
            MonitoringMsgLevel level = MonitoringMsgLevel.Info,
            TrackData trackData = null, 
            TrackMetadata metadata = null)
        {
            try
            {
                var properties = trackData?.Properties ?? new Dictionary<string, string>();
                var extras = trackData?.Extra ?? new Dictionary<string, object>();
                var metrics = trackData?.Metrics ?? new Dictionary<string, double>();

                // Runs after the maps are built but before any event exists, so ignored messages
                // cost no Sentry work.
                if (ThresholdUtils.ShouldIgnore(_sentryConfig.threshold, level)) return;

                var sentryEvent = BuildMessage(message, level, properties, extras.Merge(metrics));
                Send(sentryEvent);
            }
            catch (System.Exception e)
            {
                log.Error("Unhandled error in SentryMonitoringProcessor.CaptureMessage.", e);
            }
        }
        
        /// <summary>
        /// When any exception yielded by GetInnerExceptions looks like memory exhaustion, the
        /// exception is swapped for the shared LornetecOutOfMemoryException instance, and the
        /// original's text is kept under the "exception" extra. extras is passed by ref so that a
        /// null map can be replaced with a new one. If the map already has an "exception" key, Add
        /// throws, and the caller's catch handles it.
        /// </summary>
        private static System.Exception HandledOutOfMemoryException(System.Exception exception,
            ref IDictionary<string, object> extras) {
            if (exception.GetInnerExceptions().Any(ShouldHandleAsLornetecOutOfMemoryException)) {
                if (extras == null) {
                    extras = new Dictionary<string, object> {
                        { "exception", exception.ToString() }
                    };
                }
                else {
                    extras.Add("exception", exception.ToString());
                }

                return LornetecOutOfMemoryException.Instance;
            }

            return exception;
        }

        private static bool ShouldHandleAsLornetecOutOfMemoryException(System.Exception ex) {
            // Matches by type or by this exact message text, so a message with any other wording
            // is not matched.
            return ex is System.OutOfMemoryException ||
                   ex.Message == "Cannot allocate memory";
        }

        private static SentryEvent BuildException(System.Exception exception, IDictionary<string, string> tags,
            object extras) {
            var sentryEvent = new SentryEvent(exception);
            sentryEvent.SetExtra("extra", extras);

            //Marking event as warning
            if (exception is ISentryExceptionInfo {IsWarning: true}) {
                sentryEvent.Level = SentryLevel.Warning;
            }

            PopulateTags(tags, sentryEvent);
            return sentryEvent;
        }

        private static SentryEvent BuildMessage(string message,
            MonitoringMsgLevel level,
            IDictionary<string, string> tags,
            object extras) {
            var sentryEvent = new SentryEvent {
                Message = message,
                Level = ConvertLevel(level),
            };

            sentryEvent.SetExtra("extra", extras);

            PopulateTags(tags, sentryEvent);
            return sentryEvent;
        }

        private static SentryLevel? ConvertLevel(MonitoringMsgLevel level) {
            switch (level) {
                case MonitoringMsgLevel.Info:
                    return SentryLevel.Info;
                case MonitoringMsgLevel.Warning:
                    return SentryLevel.Warning;
                case MonitoringMsgLevel.Error:
                    return SentryLevel.Error;
                case MonitoringMsgLevel.Fatal:
                    return SentryLevel.Fatal;
                case MonitoringMsgLevel.Debug:
                    return SentryLevel.Debug;
                // Unknown values yield null, which leaves the event's level unset.
                default:
                    return null;
            }
        }

        private static void PopulateTags(IDictionary<string, string> tags, SentryEvent sentryEvent) {
            tags?.ForEach(tag => { sentryEvent.SetTag(tag.Key, tag.Value); });
        }

        /// <summary>
        /// Every event passes through here, and this is what triggers the one-time SDK
        /// initialisation.
        /// </summary>
        private void Send(SentryEvent e) {
            CheckInit();
            SentrySdk.CaptureEvent(e);
        }

        private void CheckInit() {
            lock (InitLock) {
                // Checked inside the lock so that two threads sending at once cannot both run
                // Init.
                if (_initialised) return;

                log.Info($"About to init Sentry SDK with DSN [{_sentryDsn}]");

                SentrySdk.Init(InitilisationCallback);

                // Set only after Init returns, so if Init throws, the next Send tries again.
                _initialised = true;
            }
        }
        
        public void CaptureException(System.Exception exception, 
            TrackData trackData = null, 
            TrackMetadata metadata = null)
        {
            var properties = trackData?.Properties ?? new Dictionary<string, string>();
            var extras = trackData?.Extra ?? new Dictionary<string, object>();
            var metrics = trackData?.Metrics ?? new Dictionary<string, double>();
            
            // Exceptions are always checked against the threshold as Error level, and this check
            // sits outside the try, unlike in CaptureMessage.
            if (ThresholdUtils.ShouldIgnore(_sentryConfig.threshold, MonitoringMsgLevel.Error)) return;
            
            try {
                exception = HandledOutOfMemoryException(exception, ref extras);
                var sentryEvent = BuildException(exception, properties, extras.Merge(metrics));
                Send(sentryEvent);
            }
            catch (System.Exception e) {
                log.Error("Unhandled error in SentryMonitoringProcessor.CaptureException.", e);
            }
        }

        public void CaptureRequest(RequestData requestData, TrackData trackData = null, TrackMetadata metadata = null) {
        }
    }
}
