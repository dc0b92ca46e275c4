namespace Lornetec.Sweeper.Engine.Policies;

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Flat data transfer object for deserializing a CleaningAction from JSON.
/// JSON shape: { "action": "remove", "value": "..." }
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public class CleaningActionDto
{
    public CleaningActionKind Action { get; set; }

    /// <summary>
    /// A null value is left out when writing, so value-less actions serialize with only "action".
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; set; }
}
