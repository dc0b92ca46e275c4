/*
 * Serialised camel-case form of one cleaning action: an action name plus an optional value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Storage;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record CleaningActionStorageDtoV1
{
    public string Action { get; set; } = "";
    public string? Value { get; set; }
}
