using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Request body reporting a page error: an optional stage, the error type and the component names.</summary>
public sealed record TelemetryPageErrorRequest
{
	/// <summary>Optional phase tag; omitted when null.</summary>
	[JsonPropertyName("stage")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? Stage { get; init; }

	/// <summary>Type name of the thrown value.</summary>
	[JsonPropertyName("type")]
	public required string Type { get; init; }

	/// <summary>Component names involved in the error.</summary>
	[JsonPropertyName("components")]
	public required IReadOnlyList<string> Components { get; init; }
}
