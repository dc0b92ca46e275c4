using System;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport
{
    /// <remarks>
    /// Placeholder type. At time of writing, this endpoint is
    /// to be replaced and unimplemented here. As such, the transport
    /// and conversion logic is speculative.
    /// </remarks>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record FileDataDto: IFileData
    {
        public string Path { get; set; } = "";

        public string Content { get; set; } = "";

        /// <summary>
        /// Null when no profile applies; Path and Content default to empty strings instead.
        /// </summary>
        public string? ProfileId { get; set; } = null;

        public DmsFileOriginDto? Origin { get; set; } = null;

        IDmsFileOrigin? IFileData.Origin
        {
            get => this.Origin;
            // Setting through the interface always throws; assign the concrete DmsFileOriginDto
            // property.
            set => throw new NotSupportedException(
                "Use the concrete Origin property");
        }
    }
}
