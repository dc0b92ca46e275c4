namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

/// <summary>
/// Wire shape of the export preview body.
///
/// <para>
/// Required keys: <c>files</c>, <c>setsNotApplied</c>, <c>hidden</c>,
/// <c>verification</c>, <c>audience</c>, <c>warnings</c>. Optional keys:
/// <c>blocked</c> and <c>acknowledge</c>, both omitted when null.
/// </para>
/// </summary>
public sealed record ExportPreviewDto
{
	/// <summary>The per-fill export set, one per recipient.</summary>
	[JsonPropertyName("files")]
	public required IReadOnlyList<ExportFileDto> Files { get; init; }

	/// <summary>Names of selected sets that are present in the request set but
	/// not applied.</summary>
	[JsonPropertyName("setsNotApplied")]
	public required IReadOnlyList<string> SetsNotApplied { get; init; }

	/// <summary>Per-passage hidden list with reasons and snippets.</summary>
	[JsonPropertyName("hidden")]
	public required IReadOnlyList<HiddenPassageDto> Hidden { get; init; }

	/// <summary>Verification block.</summary>
	[JsonPropertyName("verification")]
	public required VerificationDto Verification { get; init; }

	/// <summary>Required exporter audience disclosures.</summary>
	[JsonPropertyName("audience")]
	public required ExportPreviewAudienceDto Audience { get; init; }

	/// <summary>Hard block; null when no block. Present only when
	/// the preview is blocked (the key is omitted on null).</summary>
	[JsonPropertyName("blocked")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ExportPreviewBlockedDto? Blocked { get; init; }

	/// <summary>Additional advisory warnings.</summary>
	[JsonPropertyName("warnings")]
	public required IReadOnlyList<ExportPreviewWarningDto> Warnings { get; init; }

	/// <summary>Informational-only per-instance verification rows. Omitted when
	/// null.</summary>
	[JsonPropertyName("acknowledge")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public IReadOnlyList<ValidationIssueDto>? Acknowledge { get; init; }
}
