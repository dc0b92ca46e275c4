/*
 * Defines several operation payloads as sealed records, written to JSON by System.Text.Json under
 * the names that JsonPropertyName gives. Records compare by value, and required members must be
 * set at construction; reading JSON that lacks one fails.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Payload for <c>removeNode</c>.</summary>
public sealed record OperationPayloadsRemoveNode
{
    [JsonPropertyName("nodeId")]
    public required string NodeId { get; init; }

    /// <summary>
    /// Optional settings are nullable and omitted when null, so an unset option writes no key at
    /// all rather than a JSON null.
    /// </summary>
    [JsonPropertyName("keepContents")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? KeepContents { get; init; }
    [JsonPropertyName("count")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Count { get; init; }

    [JsonPropertyName("into")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Into { get; init; }
}

/// <summary>Payload for <c>removeSource</c>.</summary>
public sealed record OperationPayloadsRemoveSource
{
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }
}

/// <summary>Payload for <c>renameBundle</c>.</summary>
public sealed record OperationPayloadsRenameBundle
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

/// <summary>Payload for <c>rotate</c>.</summary>
public sealed record OperationPayloadsRotate
{
    /// <summary>
    /// Degrees is a plain int with no range check here; negative values or values above 360 are
    /// written as given.
    /// </summary>
    [JsonPropertyName("degrees")]
    public required int Degrees { get; init; }
}

/// <summary>Payload for <c>setAudience</c>.</summary>
public sealed record OperationPayloadsSetAudience
{
    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }
}

/// <summary>Payload for <c>setBundleDetails</c>.</summary>
public sealed record OperationPayloadsSetBundleDetails
{
    /// <summary>
    /// All three members are optional; with none set, this payload writes as an empty object {}.
    /// </summary>
    [JsonPropertyName("details")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleDetails? Details { get; init; }

    [JsonPropertyName("overrides")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleOverrides? Overrides { get; init; }

    /// <summary>
    /// A null list omits the key, while an empty list writes "useMatter": [], so the two stay
    /// distinct in JSON.
    /// </summary>
    [JsonPropertyName("useMatter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<CaseField>? UseMatter { get; init; }
}
