/*
 * Pairs a required Id with NewName; camelCase naming turns NewName into the JSON key "newName".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileRenameDto
{
    public required string Id { get; set; }
    public required string NewName { get; set; }
}
