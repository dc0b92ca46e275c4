using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Request type for updating telemetry settings. Partial update: each flag is a 3-way value —
/// <c>null</c> leaves the stored flag alone, <c>true</c> or <c>false</c> sets it.
/// </summary>
public sealed record TelemetrySetRequest
{
	/// <summary>Usage-data transmission decision, or <c>null</c> to leave as is.</summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("usage")]
	public bool? Usage { get; init; }

	/// <summary>Error-report transmission decision, or <c>null</c> to leave as is.</summary>
	[JsonPropertyName("errorReports")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public bool? ErrorReports { get; init; }

	/// <summary>Whether the privacy notice was acknowledged, or <c>null</c> to leave as is.</summary>
	[JsonPropertyName("acknowledged")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public bool? Acknowledged { get; init; }
}
