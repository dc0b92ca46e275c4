namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// One disclosure entry in the manifest's <c>request.added[]</c>. Orthogonal to
/// <see cref="ManifestRequestDto.Omitted"/>.
/// </summary>
public sealed record ExportRequestAddedDto
{
	/// <summary>The added-party name as it appears in the compiled fill.</summary>
	[JsonPropertyName("name")]
	public required string Name { get; init; }

	/// <summary>The recipient role the added entry corresponds to.</summary>
	[JsonPropertyName("role")]
	public required RecipientRole Role { get; init; }
}
