using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Read-only details shown for a bundle.</summary>
public sealed record DetailsShown
{
    /// <summary>The case title.</summary>
    [JsonPropertyName("caseTitle")]
    public required string CaseTitle { get; init; }

    /// <summary>The claim number.</summary>
    [JsonPropertyName("claimNumber")]
    public required string ClaimNumber { get; init; }

    /// <summary>The court.</summary>
    [JsonPropertyName("court")]
    public required string Court { get; init; }

    /// <summary>The case's parties.</summary>
    [JsonPropertyName("parties")]
    public required IReadOnlyList<CaseParty> Parties { get; init; }

    /// <summary>Resolved hearing details, or <c>null</c>.</summary>
    [JsonPropertyName("hearing")]
    public required BundleDetailsHearing? Hearing { get; init; }

    /// <summary>The resolved bundle title.</summary>
    [JsonPropertyName("bundleTitle")]
    public required string BundleTitle { get; init; }

    /// <summary>The prepared-by party name, or <c>null</c>.</summary>
    [JsonPropertyName("preparedBy")]
    public required string? PreparedBy { get; init; }

    /// <summary>The bundle's list series.</summary>
    [JsonPropertyName("series")]
    public required IReadOnlyList<SeriesStart> Series { get; init; }

    /// <summary>
    /// The fields' names mapped to their printable form — or <c>null</c> when the
    /// bundle has none.
    /// </summary>
    [JsonPropertyName("fields")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string>? Fields { get; init; }
}
