/*
 * Reads the Sentry section of configuration, forwards the Sentry SDK's own diagnostic output to
 * log4net, and registers both the settings and the Sentry monitoring processor as singletons in
 * the IoC container.
 */
using System;
using System.Runtime.CompilerServices;
using Lornetec.Config;
using Lornetec.Monitoring;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Sentry;
using Sentry.Extensibility;

namespace Lornetec.SentryClient
{
    public class SentryConfig : ConfigSection
    {
        public SentryConfig(ConfigLoader cl) {
            this.sentryDsn = this.Get(cl, "sentryDsn");
            // A missing threshold falls back to "Off", which the processor passes to
            // ThresholdUtils before it sends anything.
            this.threshold = Get(cl, "threshold", "Off");
        }

        public SentryConfig() {
        }

        protected override string Label => "sentry";

        public string sentryDsn { get; set; }

        public string threshold { get; set; }
    }

    public class SentryDiagLogger : IDiagnosticLogger {
        private static readonly ILog log = LogManager.GetLogger(typeof(SentryDiagLogger));
        public bool IsEnabled(SentryLevel level) {
            return true;
        }

        /// <summary>
        /// The Sentry level and args are not used: any call with an exception logs at Error, and
        /// every other call logs at Warn.
        /// </summary>
        public void Log(SentryLevel logLevel, string message, Exception exception = null, params object[] args) {
            if (exception == null) {
                log.Warn(message);
            }
            else {
                log.Error(message, exception);
            }
        }
    }

    public class SentryModule : BaseIocModule {
        public override void Register(IocContainer container) {
            container.RegisterSingleton<SentryConfig>();
            container.RegisterSingleton<IMonitoringProcessor, SentryMonitoringProcessor>("sentry");
        }
    }
}
