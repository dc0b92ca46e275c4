/*
 * Immutable record summarizing one decision group: its key, type and label, counts of total,
 * pending and open items and of documents, a list of samples, and a BulkCriteria value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record DecisionGroupDto
{
    [JsonPropertyName("key")]
    public required string Key { get; init; }

    [JsonPropertyName("type")]
    public required DecisionGroupType Type { get; init; }

    [JsonPropertyName("label")]
    public required string Label { get; init; }

    /// <summary>
    /// Total, pending, open and documents are set independently, and nothing here checks that they
    /// agree with each other.
    /// </summary>
    [JsonPropertyName("total")]
    public required int Total { get; init; }

    [JsonPropertyName("pending")]
    public required int Pending { get; init; }

    [JsonPropertyName("open")]
    public required int Open { get; init; }

    [JsonPropertyName("documents")]
    public required int Documents { get; init; }

    [JsonPropertyName("samples")]
    public required IReadOnlyList<DecisionGroupSampleDto> Samples { get; init; }

    [JsonPropertyName("criteria")]
    public required BulkCriteria Criteria { get; init; }
}
