/*
 * Carries one cleaning action as camelCase JSON; Action must be set when the object is created,
 * while Value may stay null.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record CleaningActionDto : ICleaningActionDto
{
    /// <inheritdoc cref="ICleaningActionDto.Action" />
    public required ECleaningActionKind Action { get; set; }

    /// <inheritdoc cref="ICleaningActionDto.Value" />
    public string? Value { get; set; }
}
