/*
 * Describes an override that applies a cleaning action to metadata of one kind at a given path,
 * serialized as camelCase JSON.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record PolicyOverrideDto : IPolicyOverrideDto
{
    /// <summary>
    /// The backing field is named paths, but the public property is Path.
    /// </summary>
    private List<string> paths = [];

    /// <inheritdoc cref="IPolicyOverrideDto.Path" />
    public List<string> Path
    {
        get => paths;
        set => paths = value;
    }

    /// <inheritdoc cref="IPolicyOverrideDto.Kind" />
    public required EMetadataKind Kind { get; set; }

    /// <inheritdoc cref="IPolicyOverrideDto.Action" />
    public required CleaningActionDto Action { get; set; }

    /// <inheritdoc cref="IPolicyOverrideDto.Action" />
    ICleaningActionDto IPolicyOverrideDto.Action
    {
        get => Action;
        // Writes through the interface throw, so Action always stays a concrete CleaningActionDto;
        // assign through the public Action property instead.
        set => throw new NotSupportedException("Use the concrete Action property");
    }
}
