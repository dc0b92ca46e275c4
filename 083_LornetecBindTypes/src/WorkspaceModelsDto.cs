/*
 * These records define the JSON shape of an export request: which bundle, form and outputs to use,
 * how the result is protected, where it goes and to whom. Nested records carry the protection
 * settings. Required members must be set whenever an instance is built. Nullable members are left
 * out of the written JSON when null, rather than being sent as null.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// All three permission flags are required, so no permission is silently left at false when the
/// record is built in code.
/// </summary>
public sealed record ExportRequestProtectionAllowDto
{
  [JsonPropertyName("print")]
  public required bool Print { get; init; }

  [JsonPropertyName("copy")]
  public required bool Copy { get; init; }

  [JsonPropertyName("edit")]
  public required bool Edit { get; init; }
}

public sealed record ExportRequestProtectionDto
{
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("password")]
  public string? Password { get; init; }

  [JsonPropertyName("allow")]
  public required ExportRequestProtectionAllowDto Allow { get; init; }

  [JsonPropertyName("watermark")]
  public required WatermarkDto Watermark { get; init; }
}

public sealed record ExportRequestDto
{
  [JsonPropertyName("bundleId")]
  public required string BundleId { get; init; }

  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("finalNumber")]
  public int? FinalNumber { get; init; }

  [JsonPropertyName("form")]
  public required ExportForm Form { get; init; }

  [JsonPropertyName("outputs")]
  public required IReadOnlyList<OutputKind> Outputs { get; init; }

  [JsonPropertyName("protection")]
  public required ExportRequestProtectionDto Protection { get; init; }

  [JsonPropertyName("destination")]
  public required ExportDestinationDto Destination { get; init; }

  [JsonPropertyName("recipientIds")]
  public required IReadOnlyList<string> RecipientIds { get; init; }

  /// <summary>
  /// The required recipient list is always written, but this list is dropped entirely when null; an
  /// empty list is still written as an empty array.
  /// </summary>
  [JsonPropertyName("added")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public IReadOnlyList<ExportRequestAddedDto>? Added { get; init; }

  [JsonPropertyName("includeManifest")]
  public required bool IncludeManifest { get; init; }

  [JsonPropertyName("includeAudit")]
  public required bool IncludeAudit { get; init; }

  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("reason")]
  public string? Reason { get; init; }

  /// <summary>
  /// The nullable bool has three states: the key is absent when null, and otherwise it holds an
  /// explicit true or false.
  /// </summary>
  [JsonPropertyName("overwrite")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public bool? Overwrite { get; init; }

  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  [JsonPropertyName("acknowledged")]
  public IReadOnlyList<ValidationIssueDto>? Acknowledged { get; init; }
}
