/*
 * Property, metric and extra dictionaries carried with each monitoring call to the processors.
 */
using System.Collections.Generic;

namespace Lornetec.Monitoring
{
    public class TrackData
    {
        private readonly IDictionary<string, string> _properties;
        private readonly IDictionary<string, double> _metrics;
        private readonly IDictionary<string, object> _extra;

        public IDictionary<string, string> Properties => _properties;
        public IDictionary<string, double> Metrics => _metrics;
        public IDictionary<string, object> Extra => _extra;
        
        public TrackData(IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null,
            IDictionary<string, object> extra = null)
        {
            // Null arguments become empty dictionaries, so the getters never return null; given
            // dictionaries are kept by reference, so later writes such as
            // AggregateMonitoring.Enrich reach the caller's dictionary.
            _properties = properties ?? new Dictionary<string, string>();
            _metrics = metrics ?? new Dictionary<string, double>();
            _extra = extra ?? new Dictionary<string, object>();
        }
    }
}
