/*
 * Stored form of one policy rule, serialized with camel-case JSON names; family and kind default
 * to empty strings.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Storage;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record PolicyRuleStorageDtoV1
{
    public string Family { get; set; } = "";

    public string Kind { get; set; } = "";

    public required CleaningActionStorageDtoV1 Action { get; set; }
}
