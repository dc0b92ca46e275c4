/*
 * Pairs a required Id with a required PolicyRuleDto list, serialized under camelCase keys "id" and
 * "rules".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ProfileUpdateRulesDto
{
    public required string Id { get; set; }
    public required List<PolicyRuleDto> Rules { get; set; }
}
