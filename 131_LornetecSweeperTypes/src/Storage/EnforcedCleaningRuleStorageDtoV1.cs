using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// JSON wire format for storing <see cref="EnforcedCleaningRules"/>.
/// <see cref="Kind"/> and the nested action type are kept as raw strings on the wire.
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record EnforcedCleaningRuleStorageDtoV1 {
    /// <summary>
    /// Kept as a raw string so a kind name unknown to this build can still be read without failing
    /// deserialization.
    /// </summary>
    public string Kind { get; set; } = "";
    /// <summary>
    /// required forces object initializers to set Action; a missing "action" in JSON is not
    /// rejected by that keyword alone.
    /// </summary>
    public required CleaningActionStorageDtoV1 Action { get; set; }
}
}
