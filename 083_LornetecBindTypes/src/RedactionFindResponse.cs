#nullable enable

using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Response from a redaction find request.</summary>
public sealed record RedactionFindResponse
{
  /// <summary>Id of the running find.</summary>
  [JsonPropertyName("jobId")]
  public required string JobId { get; init; }
}
