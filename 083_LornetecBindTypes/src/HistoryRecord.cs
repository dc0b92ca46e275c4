using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;
/// <summary>
/// One entry of a draft's transition history, as returned to the
/// browser.
/// </summary>
public sealed record HistoryRecord {
  /// <summary>
  /// The JSON names here are the browser contract: renaming a C# property is harmless, but changing
  /// a name breaks the client. Transition, Actor and At are required, so deserializing JSON that
  /// lacks one of them throws. Every other property is skipped on write when null, so the browser
  /// sees that key missing, never null, and must test for presence. Leaving such a property null is
  /// how it is left out.
  /// </summary>
  [JsonPropertyName("transition")]
  public required HistoryTransition Transition { get; init; }

  // --- Transition-level provenance ----------------------------------------

  /// <summary>
  /// The actor this transition is attributed to.
  /// </summary>
  [JsonPropertyName("actor")]
  public required string Actor { get; init; }

  /// <summary>
  /// The transition's timestamp, as a string.
  /// </summary>
  [JsonPropertyName("at")]
  public required string At { get; init; }

  // --- Criterion-binding (only present on criterion-bound
  //     bulk transitions) --------------------------------------------------

  /// <summary>
  /// Present on criterion-bound bulk transitions only; otherwise
  /// absent.
  /// </summary>
  [JsonPropertyName("txId")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public int? TxId { get; init; }

  /// <summary>
  /// Present on criterion-bound bulk transitions only; otherwise
  /// absent. The kind of criterion-bound transition.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("txKind")]
  public HistoryRecordTxKind? TxKind { get; init; }

  // --- Transition parameters ---------------------------------------------

  /// <summary>
  /// Present on criterion-bound bulk transitions only; otherwise
  /// absent.
  /// </summary>
  [JsonPropertyName("criteria")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public BulkCriteria? Criteria { get; init; }

  /// <summary>
  /// Present on <c>amend</c>-direction transitions only;
  /// otherwise absent.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("amended")]
  public HistoryRecordAmended? Amended { get; init; }

  // --- Cross-user transition note and "not for" target ---------------

  /// <summary>
  /// Present only when a requested target was excluded; otherwise
  /// absent.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("notFor")]
  public string? NotFor { get; init; }

  /// <summary>
  /// Present on a record only when the transition's
  /// request carried a <c>note</c>.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("note")]
  public string? Note { get; init; }

  // --- Mark-carry direction provenance ----------------------

  /// <summary>
  /// Present only when the transition carried marks over;
  /// otherwise absent.
  /// </summary>
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("carried")]
  public MarkCarry? Carried { get; init; }
}
