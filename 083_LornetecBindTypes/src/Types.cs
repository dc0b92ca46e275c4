using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;
/// <summary>
/// Effect of discarding the working draft: revert bundle ops and remove library
/// groups so both layers match what the current draft version records.
/// </summary>
public sealed record DiscardPreviewDto
{
    /// <summary>Version number after discard.</summary>
    [JsonPropertyName("finalNumber")]
    public required int FinalNumber { get; init; }
    /// <summary>Bundle part operations that will be discarded.</summary>
    [JsonPropertyName("bundleOps")]
    public required IReadOnlyList<ChangeItemDto> BundleOps { get; init; }
    /// <summary>Library group changes that will be removed.</summary>
    [JsonPropertyName("groups")]
    public required IReadOnlyList<ChangeItemDto> Groups { get; init; }
    /// <summary>Files the docstore MCP would remove for this discard(dropped + appended).</summary>
    [JsonPropertyName("libraryChanges")]
    public required IReadOnlyList<ChangeItemDto> LibraryChanges { get; init; }
}
/// <summary>
/// JSON body for <c>POST /dms/server</c>.
/// </summary>
public sealed record DmsSetServerRequest
{
    /// <summary>DMS platform id, <c>"imanage"</c>, or empty to clear.</summary>
    [JsonPropertyName("server")]
    public required string Server { get; init; }
}
/// <summary>
/// DMS state shown by the DMS panel.
/// </summary>
public sealed record DmsStatusDto
{
    /// <summary>
    /// Authenticated iManage account, or omitted when there is none.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("imanage")]
    public ImanageAccountDto? Imanage { get; init; }
}
