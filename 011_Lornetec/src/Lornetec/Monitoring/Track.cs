/*
 * Holds a lazily built AggregateMonitoring for the whole process. The first read of Instance
 * resolves TrackConfig from the IoC container, resolves one keyed processor per configured key,
 * registers them in config order and logs their type names. The assembly attribute registers
 * TrackingModule, which is where TrackConfig is registered.
 */
using System;
using System.Configuration;
using System.Linq;
using log4net;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

[assembly: Module(typeof(Lornetec.Monitoring.TrackingModule))]

namespace Lornetec.Monitoring
{
    public static class Track
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Track));
      
        private static AggregateMonitoring _aggregateMonitoring = null;
        private static bool _initialized = false;

        public static AggregateMonitoring Instance
        {
            get
            {
                Init();
                return _aggregateMonitoring;
            }
        }

        private static void Init()
        {
            if (_initialized)
                return;

            InitAggregateMonitoring();
            // Set only after loading succeeds, so if a processor fails to load, the exception
            // propagates to the caller and the next Instance read builds everything again.
            _initialized = true;
        }

        private static void InitAggregateMonitoring()
        {
            _aggregateMonitoring = new AggregateMonitoring();

            var trackConfig = ResolveTrackConfig();
            var processors = trackConfig.processors
                .Select(Load)
                .ToArray();
            
            processors.ForEach(p => _aggregateMonitoring.With(p));

            var processorStr = processors.Select(p => p.GetType().Name).StringJoin(", ");
            Logger.Info("Following monitoring processors loaded: " + 
                (string.IsNullOrEmpty(processorStr) ? "<none>" : processorStr));
        }

        private static TrackConfig ResolveTrackConfig()
        {
            TrackConfig trackConfig = null;
            try
            {
                trackConfig = IocContainer.Instance.Get<TrackConfig>();
            }
            catch (Exception e)
            {
                Logger.Error("Exception occured when trying to resolve TrackConfig from IOC. " +
                             "We will consider this fatal.");
                // Any resolution failure is treated as fatal and handed to Exceptions.LogAndExit
                // instead of being rethrown.
                Exceptions.LogAndExit(e);
            }

            return trackConfig;
        }

        private static IMonitoringProcessor Load(string key)
        {
            // The key is checked against KnownMonitorKeys before the container is asked, so a typo
            // in config fails with a ConfigurationErrorsException naming the key.
            if (!KnownMonitorKeys.IsKnownKey(key))
                throw new ConfigurationErrorsException($"Unknown key [{key}] provided for monitoring processor");

            try
            {
                return IocContainer.Instance.Get<IMonitoringProcessor>(key);
            }
            catch (Exception e)
            {
                // Logged here with the key for context, then rethrown so Init does not mark
                // monitoring as initialized.
                Logger.Error($"Exception caught when initializing Track key [{key}]", e);
                throw;
            }
        }
    }
}
