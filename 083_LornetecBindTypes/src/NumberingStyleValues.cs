using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Values for the built-in item and rule numbering styles.
/// </summary>
public sealed record NumberingStyleValues
{
	/// <summary>Built-in numbering preset.</summary>
	[JsonPropertyName("mode")]
	public required NumberingStyleMode Mode { init; get; }

	/// <summary>Which structural boundary causes built-in numbering to restart.</summary>
	[JsonPropertyName("numberingScope")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicyNumberingScope? NumberingScope { init; get; }

	/// <summary>How numbering begins.</summary>
	[JsonPropertyName("numberingStart")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicyNumberingStart? NumberingStart { init; get; }

	/// <summary>Page-local total counter stamp.</summary>
	[JsonPropertyName("pageStamp")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? PageStamp { init; get; }

	/// <summary>Bates digit width when <see cref="NumberingStyleMode.Bates"/> is in use.</summary>
	[JsonPropertyName("batesDigits")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public int? BatesDigits { init; get; }

	/// <summary>How many levels of section markers are shown: just the section, or the section and any subsections.</summary>
	[JsonPropertyName("sectionNumbers")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicySectionNumbers? SectionNumbers { init; get; }

	/// <summary>Character between a section and a subsection, such as "." in "H.2".</summary>
	[JsonPropertyName("sectionSeparator")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public ChangePolicySectionSeparator? SectionSeparator { init; get; }
}
