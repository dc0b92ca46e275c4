#nullable enable

using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Redactions for one document since the final.</summary>
public sealed record RedactedSinceFinalDocumentDto
{
  /// <summary>Target document identifier.</summary>
  [JsonPropertyName("documentId")]
  public required string DocumentId { get; init; }

  /// <summary>Stable mark identifier from the redaction engine.</summary>
  [JsonPropertyName("markId")]
  public required string MarkId { get; init; }

  /// <summary>Title from the redaction engine.</summary>
  [JsonPropertyName("title")]
  public required string Title { get; init; }

  /// <summary>One-based page number of the applied redaction.</summary>
  [JsonPropertyName("page")]
  public required int Page { get; init; }
}

/// <summary>Per-document view of redactions applied since a later-built final.</summary>
public sealed record RedactedSinceFinalDto
{
  /// <summary>One-based number of the resolved final.</summary>
  [JsonPropertyName("finalNumber")]
  public required int FinalNumber { get; init; }

  /// <summary>True when the matter has exported documents along the operative lineage; omitted when pre-export.</summary>
  [JsonPropertyName("exported")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public bool? Exported { get; init; }

  /// <summary>Total count of recognised redactions across <see cref="Documents"/>.</summary>
  [JsonPropertyName("count")]
  public required int Count { get; init; }

  /// <summary>Count of pending (unapplied) flags across <see cref="Documents"/>.</summary>
  [JsonPropertyName("pending")]
  public required int Pending { get; init; }

  /// <summary>One entry per target Word document with redactions in the window.</summary>
  [JsonPropertyName("documents")]
  public required IReadOnlyList<RedactedSinceFinalDocumentDto> Documents { get; init; }
}
