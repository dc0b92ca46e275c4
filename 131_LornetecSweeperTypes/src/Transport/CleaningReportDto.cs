/*
 * Carries a cleaning result as groups of clean entries plus any issues, serialized with camel-case
 * names; both lists start empty, and the interface gives out only copies of them.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public record CleaningReportDto: ICleaningReportDto
{
    private List<CleanEntriesDto> _entries = new List<CleanEntriesDto>();
    private List<IssueDto> _issues = new List<IssueDto>();

    public List<CleanEntriesDto> Entries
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
    /// ConvertAll is needed because List&lt;T&gt; is not covariant; the copy is rebuilt on every
    /// get, so changes to it are lost, and the interface setter throws.
    /// </summary>
    List<ICleanEntriesDto> ICleaningReportDto.Entries { get => Entries.ConvertAll<ICleanEntriesDto>(e => e); set => throw new NotSupportedException("Use the concrete Entries property"); }

    List<IIssueDto> ICleaningReportDto.Issues { get => Issues.ConvertAll<IIssueDto>(i => i); set => throw new NotSupportedException("Use the concrete Issues property"); }
}
