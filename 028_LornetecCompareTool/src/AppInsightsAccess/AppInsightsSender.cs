/*
 * Sends telemetry events built from a LoggingDto: each event is written to a log4net logger and,
 * when the shared TelemetryClientProvider is active, tracked and flushed right away. The first
 * ProcessLogging call loads the default system properties and installs a telemetry context. After
 * that, each event's properties are merged over those defaults and stamped with an issue time.
 * Exceptions are handed to ExceptionsPubSub, so callers never see them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Lornetec.AppInsights;
using Lornetec.CompareTool.Configuration;
using Lornetec.ExceptionHandling;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using log4net;

namespace Lornetec.CompareTool.AppInsightsAccess
{
    public class AppInsightsSender
    {
        public static readonly ILog TelemetryLogger = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "TelemetryLogger");
        private readonly AppInsightsSystemInfoProvider _systemInfoProvider;

        private IDictionary<string,string> _defaultProperties;

        /// <summary>
        /// Set by the first ProcessLogging call so that the defaults and the context (with its new
        /// session id) are built only once per sender.
        /// </summary>
        private bool _contextInitialized;
        public AppInsightsSender(AppInsightsSystemInfoProvider appInsightsSystemInfoProvider)
        {
            _defaultProperties = new Dictionary<string, string>();
            _systemInfoProvider = appInsightsSystemInfoProvider;
            TelemetryClientProvider.RevertToDefaultLogic();
        }

        public void ProcessLogging(LoggingDto loggingDto)
        {
            try
            {
                if (!_contextInitialized)
                {
                    _defaultProperties = _systemInfoProvider.AppendDefaultProperties();
                    TelemetryClientProvider.ReplaceCurrentContext(CreateTelemetryContext());
                    _contextInitialized = true;
                }

                // Values from the event win over defaults with the same key. The merge returns a
                // new dictionary, so the IssueTime added next does not change _defaultProperties.
                var mergedProperties = _defaultProperties.MergeLeft(loggingDto.Properties);
                // Add throws if the event already has an IssueTime key; the catch below then
                // reports it, and the event is neither logged nor sent.
                mergedProperties.Add("IssueTime",loggingDto.IssueDate.ToUniversalTime().ToString(CultureInfo.InvariantCulture));
                // The log line is written even when telemetry is inactive, so events still reach
                // the log file.
                TelemetryLogger.Info($"Time: {loggingDto.IssueDate} Session: {TelemetryClientProvider.Current.Context.Session.Id} - {loggingDto.Title} - properties: {Environment.NewLine}{mergedProperties.ToPrettyJson()} metrics: {Environment.NewLine}{loggingDto.Metrics.ToPrettyJson()}");

                if (TelemetryClientProvider.IsActive)
                {
                    TelemetryClientProvider.Current.TrackEvent(loggingDto.Title, mergedProperties, loggingDto.Metrics);
                    // Flushing after each event sends it at once rather than waiting for a batch.
                    TelemetryClientProvider.Flush();
                }
            }
            catch (Exception e)
            {
                // Any failure, including during the first context setup, is reported at Error
                // level. _contextInitialized stays false, so setup is tried again on the next
                // call.
                ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Error);
            }
        }
        private static TelemetryContextParam CreateTelemetryContext()
        {
            string userId = SendExceptionSetting.UserId.Value;
            string authenticatedUserId = SendExceptionSetting.UserId.Value;
            string accountId = SendExceptionSetting.UserId.Value;
            string currentSession = Lornetec.Utilities.NetStandard.GuidExtensions.Identifier(8);
            return new TelemetryContextParam(SendExceptionSetting.UserId.Value, accountId, VersionProvider.CurrentVersion.ToNormalizedString(), Environment.OSVersion.ToString(), currentSession, userId, authenticatedUserId);
        }
        /// <summary>
        /// Rebuilds only the default properties; the telemetry context and session id are kept.
        /// </summary>
        public void ReloadSystemInfoPropertyDictionary()
        {
            _defaultProperties = _systemInfoProvider.AppendDefaultProperties();
        }
    }
}
