/*
 * Holds one group of clean entries tied to a path given as a list of segments, with camel-case
 * JSON names; through the interface, Entries can only be read.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public record CleanEntriesDto: ICleanEntriesDto
{
    private List<string> _path = new List<string>();
    private List<CleanEntryDto> _entries = new List<CleanEntryDto>();

    public List<string> Path
    {
        get => _path;
        set => _path = value;
    }

    public List<CleanEntryDto> Entries
    {
        get => _entries;
        set => _entries = value;
    }

    /// <summary>
    /// List&lt;T&gt; is not covariant, so ConvertAll builds a new list on every get, and items
    /// added to that list never reach Entries; setting through the interface throws.
    /// </summary>
    List<ICleanEntryDto> ICleanEntriesDto.Entries { get => Entries.ConvertAll<ICleanEntryDto>(e => e); set => throw new NotSupportedException("Use the concrete Entries property"); }
}
