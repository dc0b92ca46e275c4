using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>"By" + required note + optional rollbackOf; one entry per publication, immutable.</summary>
public sealed record LibraryHistoryEntryDto
{
  [JsonPropertyName("version")]
  public required int Version { get; init; }

  [JsonPropertyName("publishedAt")]
  public required string PublishedAt { get; init; }

  [JsonPropertyName("by")]
  public required string By { get; init; }

  [JsonPropertyName("note")]
  public required string Note { get; init; }

  /// <summary>
  /// Null is not written, so ordinary publications carry no rollbackOf key.
  /// </summary>
  [JsonPropertyName("rollbackOf")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public int? RollbackOf { get; init; }

}

/// <summary>Required note documents intent; rollbackOf copies a prior version forward as a new one.</summary>
public sealed record LibraryPublishRequest
{
  [JsonPropertyName("note")]
  public required string Note { get; init; }

  [JsonPropertyName("rollbackOf")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public int? RollbackOf { get; init; }

  [JsonPropertyName("breakLock")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public bool? BreakLock { get; init; }

}

/// <summary>Exactly one of version (success) or refused (failure); detail explains a refusal.</summary>
public sealed record LibraryPublishResultDto
{
  [JsonPropertyName("version")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public int? Version { get; init; }

  /// <summary>
  /// Both sides are nullable, so the one-of rule rests on whoever builds the result; unset sides
  /// are left out of the JSON.
  /// </summary>
  [JsonPropertyName("refused")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public LibraryPublishResultRefused? Refused { get; init; }

  [JsonPropertyName("detail")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? Detail { get; init; }

  [JsonPropertyName("lock")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public PublishLockDto? Lock { get; init; }

}

/// <summary>sort is newest or added; limit 1..50 (server clamps), default 10 at the MCP edge.</summary>
public sealed record LibraryQueryDto
{
  [JsonPropertyName("bundleId")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? BundleId { get; init; }

  [JsonPropertyName("sort")]
  public string Sort { get; init; } = "added";

  /// <summary>
  /// Required, so System.Text.Json rejects a payload without limit; any default must be applied
  /// before this record is deserialized or built.
  /// </summary>
  [JsonPropertyName("limit")]
  public required int Limit { get; init; }

}
