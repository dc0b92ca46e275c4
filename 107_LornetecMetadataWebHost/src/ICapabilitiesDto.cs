/*
 * Reports what the host supports: a list of extension strings accepted for conversion and six bool
 * flags. A null extension list is left out of written JSON, while each flag is always written, so
 * a client sees false rather than a missing key for an unsupported feature.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    public interface ICapabilitiesDto
    {
        [JsonProperty(@"convertSupportedExtensions", NullValueHandling = NullValueHandling.Ignore)]
        List<string> ConvertSupportedExtensions { get; set; }
        [JsonProperty(@"supportsQuaritra", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsQuaritra { get; set; }
        [JsonProperty(@"supportsExport", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsExport { get; set; }
        [JsonProperty(@"supportsIManage", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsIManage { get; set; }
        [JsonProperty(@"supportsMip", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsMip { get; set; }
        [JsonProperty(@"supportsNetDocuments", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsNetDocuments { get; set; }
        [JsonProperty(@"supportsSharePoint", NullValueHandling = NullValueHandling.Ignore)]
        bool SupportsSharePoint { get; set; }
    }
}
