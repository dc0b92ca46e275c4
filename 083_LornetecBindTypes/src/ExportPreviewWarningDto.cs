namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// One advisory warning in an <see cref="ExportPreviewDto"/>.
/// </summary>
public sealed record ExportPreviewWarningDto
{
	/// <summary>Canonical warning identity.</summary>
	[JsonPropertyName("key")]
	public required ExportPreviewWarningKey Key { get; init; }

	/// <summary>Substituted params (e.g. <c>{"sets": [&quot;…&quot;]}</c>).</summary>
	[JsonPropertyName("params")]
	public required IReadOnlyDictionary<string, object?> Params { get; init; }
}
