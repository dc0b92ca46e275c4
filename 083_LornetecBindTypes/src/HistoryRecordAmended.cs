using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

/// <summary>
/// Browser-visible shape of <see cref="HistoryRecord.Amended"/>:
/// the mark values before and after an amend transition.
/// </summary>
public sealed record HistoryRecordAmended {
  /// <summary>
  /// Both sides are required and always written; the JSON names match HistoryRecordAmendedDto.
  /// </summary>
  [JsonPropertyName("before")]
  public required MarkValues Before { get; init; }

  [JsonPropertyName("after")]
  public required MarkValues After { get; init; }
};
