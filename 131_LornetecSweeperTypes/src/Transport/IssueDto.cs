/*
 * Describes one issue found at a path, serialized as camelCase JSON. The From factory fills Path,
 * Issue and Message, and leaves Owner null for callers to set afterwards.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record IssueDto : IIssueDto
{
    private List<string> path = [];
    /// <summary>
    /// Issues created without an explicit kind default to LoadError.
    /// </summary>
    private EIssueKind issue = EIssueKind.LoadError;
    private string? message;
    private string? owner;

    /// <summary>
    /// ToList copies the sequence, so later changes to the caller's collection do not reach Path.
    /// </summary>
    public static IssueDto From(
        IEnumerable<string> path, EIssueKind issue, string? message = default)
        => new()
        {
            Path = path.ToList(),
            Issue = issue,
            Message = message
        };

    public List<string> Path
    {
        get => path;
        set => path = value;
    }

    public EIssueKind Issue
    {
        get => issue;
        set => issue = value;
    }

    public string? Message
    {
        get => message;
        set => message = value;
    }

    public string? Owner
    {
        get => owner;
        set => owner = value;
    }
}
