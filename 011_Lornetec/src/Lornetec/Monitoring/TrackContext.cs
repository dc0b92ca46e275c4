/*
 * Per-lifetime store of properties, metrics and already-reported event names for one tracked
 * operation. It counts as set once the Identifier property has a value. Set may only be called
 * while unset, UpdateMetrics and Unset quietly do nothing while unset, and the event set is read
 * and written in either state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Monitoring
{
    public class TrackContext
    {
        private readonly Dictionary<string, string> _properties;
        private readonly Dictionary<string, double> _metrics;
        private readonly HashSet<string> _trackEvents;
        /// <summary>
        /// Set only changes this when the supplied properties include Identifier; without it the
        /// context stays unset.
        /// </summary>
        private bool IsSet => ComparisonId != null;
        
        /// <summary>
        /// Defaults to 1 when no AttemptNumber metric is stored; Convert.ToInt32 rounds to the
        /// nearest integer with ties to even, so 2.5 gives 2.
        /// </summary>
        public int CurrentAttemptNumber => Convert.ToInt32(_metrics.ValueOrDefault(
            "AttemptNumber", defaultValue: 1d));
        public string ComparisonId => _properties.ValueOrDefault("Identifier");
        public string AccountId => _properties.ValueOrDefault("AccountIdentifier");

        public TrackContext()
        {
            _properties = new Dictionary<string, string>();
            _metrics = new Dictionary<string, double>();
            _trackEvents = new HashSet<string>();
        }
        
        public void Set(IEnumerable<(string, string)> properties)
        {
            CheckThrowUnset();
            // Later tuples overwrite earlier ones with the same key.
            properties.ForEach(tuple => { _properties[tuple.Item1] = tuple.Item2; });
            
            Assert.That(_properties.ContainsKey("AccountIdentifier"),
                "_properties.ContainsKey(MonitoringProperties.AccountId)");
        }

        public void UpdateMetrics(params (string, double)[] metricsInput)
        {
            OnlySetUnset(() => metricsInput.ForEach(tuple => {_metrics[tuple.Item1] = tuple.Item2;}));
        }

        public void Unset()
        {
            OnlySetUnset(() =>
            {
                _properties.Clear();
                _metrics.Clear();
                _trackEvents.Clear();
            });
        }

        /// <summary>
        /// Static and returns a new empty dictionary on every read, so nothing added to it is kept.
        /// </summary>
        public static IDictionary<string, object> Extras => new Dictionary<string, object>();

        /// <summary>
        /// Returns a copy, so callers cannot change the stored properties through it.
        /// </summary>
        public IDictionary<string, string> Properties => _properties.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        public IDictionary<string, double> Metrics => _metrics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        public void MarkTrackEvent(string @event)
        {
            _trackEvents.Add(@event);
        }

        public bool HasTrackEventBeenReported(string @event)
        {
            return _trackEvents.Contains(@event);
        }
        
        private void OnlySetUnset(Action action)
        {
            if (!IsSet)
                return;
            
            action();
        }
        
        private void CheckThrowUnset()
        {
            if (IsSet)
                throw new InvalidOperationException(
                    "CompareContext must be UNSET to perform this operation");
        }
    }
}
