/*
 * Carries a scan result as groups of scan entries plus issues, with camel-case JSON names and both
 * lists starting empty.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public record ScanReportDto: IScanReportDto
{
    private List<ScanEntriesDto> _entries = new List<ScanEntriesDto>();
    private List<IssueDto> _issues = new List<IssueDto>();

    public List<ScanEntriesDto> Entries
    {
        get => _entries;
        set => _entries = value;
    }

    public List<IssueDto> Issues
    {
        get => _issues;
        set => _issues = value;
    }

    /// <summary>
    /// Each get returns a new list, so changes to it are lost; as a record, equality compares these
    /// lists by reference, not by content.
    /// </summary>
    List<IScanEntriesDto> IScanReportDto.Entries { get => Entries.ConvertAll<IScanEntriesDto>(e => e); set => throw new NotSupportedException("Use the concrete Entries property"); }

    List<IIssueDto> IScanReportDto.Issues { get => Issues.ConvertAll<IIssueDto>(i => i); set => throw new NotSupportedException("Use the concrete Issues property"); }
}
