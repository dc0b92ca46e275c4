using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
    /// <summary>
    /// Request model for text upload operations
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TextUploadAttributes
    {
        /// <summary>
        /// The text content to upload
        /// </summary>
        public string Content { get; set; } = "";

        /// <summary>
        /// The filename for the uploaded text
        /// </summary>
#nullable enable
        public string? Filename { get; set; }
#nullable disable
    }
}
