/*
 * Wraps a scan report for camel-case JSON; Report starts as a new, empty ScanReportDto rather than
 * null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record MetadataScanResponse
    {
        public ScanReportDto Report { get; init; } = new();
    }
}
