/*
 * Wraps one scanned item's metadata for JSON transport and also exposes it untyped through the
 * interface.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ScanEntryDto : IScanEntryDto
{
    /// <summary>
    /// This is the only constructor, so metadata must be supplied. The property initializer runs
    /// first, and this assignment then replaces its default.
    /// </summary>
    public ScanEntryDto(MetadataDto metadata)
    {
        Metadata = metadata;
    }

    /// <inheritdoc cref="IScanEntryDto.Metadata" />
    public MetadataDto Metadata { get; set; } = new MetadataDto();

    /// <inheritdoc cref="IScanEntryDto.Metadata" />
    object IScanEntryDto.Metadata
    {
        get => Metadata;
        set => throw new NotSupportedException("Use the concrete Metadata property");
    }
}
