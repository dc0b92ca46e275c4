namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// Request body shared by the documents and locations term-search read endpoints.
/// Same filter, different projection.
/// </summary>
public sealed record TermSearchRequestDto
{
    /// <summary>Required. The reach of the search.</summary>
    [JsonPropertyName("reach")]
    public required Reach Reach { get; init; }

    /// <summary>Required. The user's word/phrase.</summary>
    [JsonPropertyName("term")]
    public required string Term { get; init; }

    /// <summary>Required. Filter option.</summary>
    [JsonPropertyName("wholeWord")]
    public required bool WholeWord { get; init; }

    /// <summary>Required. Filter option.</summary>
    [JsonPropertyName("matchCase")]
    public required bool MatchCase { get; init; }

    /// <summary>Required. Redaction set the search is bound to.</summary>
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }

    /// <summary>Required. Reason code.</summary>
    [JsonPropertyName("reasonCode")]
    public required string ReasonCode { get; init; }
}
