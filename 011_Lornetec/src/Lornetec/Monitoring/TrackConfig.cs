/*
 * Configuration section that turns the comma-separated processors setting into a list of processor
 * keys for Track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Config;

namespace Lornetec.Monitoring
{
    public class TrackConfig : ConfigSection
    {
        private static readonly char[] splitChar = new [] { ',' };
        
        public TrackConfig(ConfigLoader cl)
        {
            // A missing setting defaults to an empty string, which gives an empty processor list.
            processors = ReadProcessorString(Get(cl, nameof(processors), ""));
        }

        public TrackConfig()
        {
            processors = Array.Empty<string>();
        }
        
        protected override string Label => "track";

        public IReadOnlyCollection<string> processors { get; set; }

        private static string[] ReadProcessorString(string processorsRaw)
        {
            if (string.IsNullOrWhiteSpace(processorsRaw))
                return Array.Empty<string>();

            // Empty pieces are dropped before trimming, e.g. "sentry, appinsights" becomes
            // "sentry" and "appinsights".
            return processorsRaw
                .Split(splitChar, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .ToArray();
        }
    }
}
