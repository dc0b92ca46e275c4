/*
 * Holds one required Name, written to JSON under the camelCase key "name".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileCreateDto
{
    public required string Name { get; set; }
}
