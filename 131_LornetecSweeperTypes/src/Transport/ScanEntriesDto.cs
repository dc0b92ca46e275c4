/*
 * Groups the scan entries found at one path, serialized as camelCase JSON. The entries are also
 * offered as an interface-typed list for callers of IScanEntriesDto.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ScanEntriesDto : IScanEntriesDto
{
    private List<string> path = [];
    private List<ScanEntryDto> entries = [];

    /// <inheritdoc cref="IScanEntriesDto.Path" />
    public List<string> Path
    {
        get => path;
        set => path = value;
    }

    /// <inheritdoc cref="IScanEntriesDto.Entries" />
    public List<ScanEntryDto> Entries
    {
        get => entries;
        set => entries = value;
    }

    /// <inheritdoc cref="IScanEntriesDto.Entries" />
    List<IScanEntryDto> IScanEntriesDto.Entries
    {
        // Each interface read returns a freshly converted list, so adding or removing items there
        // does not change Entries, though the entry objects themselves are shared.
        get => Entries.ConvertAll<IScanEntryDto>(e => e);
        set => throw new NotSupportedException("Use the concrete Entries property");
    }
}
