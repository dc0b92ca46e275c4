using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

/// <summary>
/// Transfer shape of the mark values before and after an amend
/// transition.
/// </summary>
public sealed record HistoryRecordAmendedDto {
  /// <summary>
  /// Same JSON names as HistoryRecordAmended, so each type reads the other's output.
  /// </summary>
  [JsonPropertyName("before")]
  public required MarkValues Before { get; init; }
  [JsonPropertyName("after")]
  public required MarkValues After { get; init; }
};
