/*
 * Body for uploading raw text. Content is required, and fileName may be omitted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.Models
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public record TextUploadRequest(string Content, string? FileName = null);
}
