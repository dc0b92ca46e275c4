using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The body of a request for hits.
/// </summary>
public sealed record HitsQueryDto
{
    /// <summary>Where the request crosses to.</summary>
    [JsonPropertyName("reach")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Reach? Reach { get; init; }

    /// <summary>The group to draw hits from.</summary>
    [JsonPropertyName("groupId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? GroupId { get; init; }

    /// <summary>The audience to copy the group's shared work for.</summary>
    [JsonPropertyName("audienceId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AudienceId { get; init; }

    /// <summary>Restricts the returned hits.</summary>
    [JsonPropertyName("filter")]
    public required HitsQueryFilterDto Filter { get; init; }

    /// <summary>How the returned hits are ordered.</summary>
    [JsonPropertyName("sort")]
    public required HitsQuerySort Sort { get; init; }

    /// <summary>
    /// Resumes a query past an earlier page. Leave it absent for the first page.
    /// </summary>
    [JsonPropertyName("cursor")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Cursor { get; init; }

    /// <summary>
    /// The most hits returned in one go.
    /// </summary>
    [JsonPropertyName("limit")]
    public required int Limit { get; init; }
}
