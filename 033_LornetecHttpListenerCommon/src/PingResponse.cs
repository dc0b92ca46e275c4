/*
 * Serializes a ping reply as host_type plus product, omitting product when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.HttpListener.Common
{
    public sealed record PingResponse(
        [property: JsonPropertyName("host_type")] string HostType,
        [property: JsonPropertyName("product")]
        [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Product = null);
}
