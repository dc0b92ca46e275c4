using System;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    /// <remarks>
    /// Placeholder type. At time of writing, this endpoint is
    /// unimplemented upstream and here. As such, the transport
    /// and conversion logic is speculative.
    /// </remarks>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record SelectFilesRequest : ISelectFilesRequest
    {
        /// <summary>
        /// Defaults to default(EFilesSource), which DmsFileOriginDto treats as local.
        /// </summary>
        public EFilesSource Source { get; set; } = default;
    }
}
