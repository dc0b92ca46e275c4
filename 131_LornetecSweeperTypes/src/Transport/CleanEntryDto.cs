/*
 * Pairs a metadata object with a cleaning action as one JSON entry; both properties are required,
 * so an object initializer must set them, and the interface can only read them.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public record CleanEntryDto: ICleanEntryDto
{
    private MetadataDto _metadata = null!;
    private CleaningActionDto _action = null!;

    public required MetadataDto Metadata { get => _metadata; set => _metadata = value; }

    public required CleaningActionDto Action { get => _action; set => _action = value; }

    /// <summary>
    /// The interface sees Metadata only as object, and assigning through it throws.
    /// </summary>
    object ICleanEntryDto.Metadata { get => Metadata; set => throw new NotSupportedException("Use the concrete Metadata property"); }

    ICleaningActionDto ICleanEntryDto.Action { get => Action; set => throw new NotSupportedException("Use the concrete Action property"); }
}
