/*
 * Holds one required Id, serialized by Newtonsoft.Json under the camelCase key "id".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileDeleteDto
{
    public required string Id { get; set; }
}
