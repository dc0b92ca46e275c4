namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>Non-<c>automatic</c> per-instance override (the bulk-driveable surface).</summary>
public sealed record TextLayerOverrideDto
{
    /// <summary>Queue entry id (for <c>setTextLayer</c> <c>entryId</c>).</summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }
    /// <summary>Human-readable document title.</summary>
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }
    /// <summary>The override value.</summary>
    [JsonPropertyName("override")]
    public required OperationPayloadsSetTextLayerMode Override { get; init; }
    /// <summary>Actor id, or <c>lornetec_support</c>.</summary>
    [JsonPropertyName("by")]
    public required string By { get; init; }
    /// <summary>ISO timestamp.</summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }
    /// <summary>The <c>setTextLayer</c> operation id.</summary>
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }
}
