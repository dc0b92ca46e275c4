using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A non-built-in numbering style.
/// Built-in styles are represented by <see cref="NumberingStyleMode"/>. Custom styles have stable IDs and their own field values.
/// </summary>
public sealed record NumberingStyleDto
{
	/// <summary>Stable identifier for the style.</summary>
	[JsonPropertyName("id")]
	public required string Id { init; get; }

	/// <summary>Human-readable style name.</summary>
	[JsonPropertyName("name")]
	public required string Name { init; get; }

	/// <summary>Where this style came from.</summary>
	[JsonPropertyName("source")]
	public required RulePackSource Source { init; get; }

	/// <summary>Base numbering preset this style applies. Custom field values may override individual fields.</summary>
	[JsonPropertyName("mode")]
	public required NumberingStyleMode Mode { init; get; }

	/// <summary>Numbering restart behaviour for this style, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("numberingScope")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicyNumberingScope? NumberingScope { init; get; }

	/// <summary>Starting value behaviour for this style, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("numberingStart")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicyNumberingStart? NumberingStart { init; get; }

	/// <summary>Page-local total counter stamp, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("pageStamp")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? PageStamp { init; get; }

	/// <summary>Bates digit width, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("batesDigits")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public int? BatesDigits { init; get; }

	/// <summary>Section/subsection numbering depth, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("sectionNumbers")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicySectionNumbers? SectionNumbers { init; get; }

	/// <summary>Subsection separator, when custom fields override the built-in preset.</summary>
	[JsonPropertyName("sectionSeparator")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicySectionSeparator? SectionSeparator { init; get; }
}
