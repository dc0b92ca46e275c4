/*
 * Defines a camel-case JSON shape for a cleaning action and a mapping from each CleaningAction
 * variant to its CleaningActionKind. The DTO pairs a kind with an optional value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Engine.Policies;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public class CleaningActionDto
{
    public CleaningActionKind Action { get; set; }

    /// <summary>
    /// When Value is null the property is left out of the JSON rather than written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; set; }
}

public static class CleaningActionExtensions
{
    /// <summary>
    /// Matches on the runtime variant type; any other subclass of CleaningAction throws
    /// ArgumentOutOfRangeException carrying that type's name.
    /// </summary>
    public static CleaningActionKind ToKind(this CleaningAction action)
    {
        return action switch
        {
            CleaningAction.Preserve => CleaningActionKind.Preserve,
            CleaningAction.Remove => CleaningActionKind.Remove,
            CleaningAction.StringReplace => CleaningActionKind.StringReplace,
            CleaningAction.ImageReplace => CleaningActionKind.ImageReplace,
            CleaningAction.Flatten => CleaningActionKind.Flatten,

            _ => throw new ArgumentOutOfRangeException(nameof(action), action.GetType().Name, "Unknown CleaningAction variant")
        };
    }
}
