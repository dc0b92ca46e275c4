/*
 * Holds twelve optional label settings, mostly plain strings plus nested objects for columns, the
 * page-range separator and removed items, exchanged as JSON under explicit names. Null labels are
 * left out when writing. It imitates a record by hand: ToString delegates to PrintMembers, Equals
 * and GetHashCode visit the same twelve properties in the same order along with a type token, and
 * Copy clones through a private constructor. Setters are init-only, so an instance does not change
 * after construction.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed class RulePackPatchTemplatesLabels : IEquatable<RulePackPatchTemplatesLabels>
{
	/// <summary>
	/// Null marks a label as unset. WhenWritingNull keeps unset labels out of the serialized JSON,
	/// and the same applies to each property below.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("indexHeading")]
	public string? IndexHeading { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("columns")]
	public TemplateSettingsLabelsColumns? Columns { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("between")]
	public string? Between { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("partiesJoiner")]
	public string? PartiesJoiner { get; init; }

	[JsonPropertyName("preparedBy")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? PreparedBy { get; init; }

	[JsonPropertyName("struckOut")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? StruckOut { get; init; }

	[JsonPropertyName("pageRangeSeparator")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public TemplateSettingsLabelsPageRangeSeparator? PageRangeSeparator { get; init; }

	[JsonPropertyName("slipSheet")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? SlipSheet { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("placeholder")]
	public string? Placeholder { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("withdrawn")]
	public string? Withdrawn { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("removed")]
	public TemplateSettingsLabelsRemoved? Removed { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("pointer")]
	public string? Pointer { get; init; }

	/// <summary>
	/// Fixed type token used by Equals and GetHashCode. The class is sealed, so two instances
	/// always match on it.
	/// </summary>
	private Type EqualityContract => typeof(RulePackPatchTemplatesLabels);

	public override string ToString()
	{
		var builder = new StringBuilder();
		_ = builder.Append("RulePackPatchTemplatesLabels");
		_ = builder.Append(" { ");
		// PrintMembers always returns true, so the output always ends with " }".
		if (PrintMembers(builder))
			_ = builder.Append(' ');
		_ = builder.Append('}');

		return builder.ToString();
	}

	private bool PrintMembers(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException when the stack is close to exhausted, so deep
		// nesting through nested ToString calls fails early instead of overflowing.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		_ = builder.Append("IndexHeading = ");
		// A null string appends nothing, so an unset heading prints as "IndexHeading = , Columns =
		// ".
		_ = builder.Append(IndexHeading);
		_ = builder.Append(", Columns = ");
		// Columns and Removed go through Append(object). It writes the nested object's own
		// ToString, or nothing when the value is null.
		_ = builder.Append(Columns);
		_ = builder.Append(", Between = ");
		_ = builder.Append(Between);
		_ = builder.Append(", PartiesJoiner = ");
		_ = builder.Append(PartiesJoiner);
		_ = builder.Append(", PreparedBy = ");
		_ = builder.Append(PreparedBy);
		_ = builder.Append(", StruckOut = ");
		_ = builder.Append(StruckOut);
		_ = builder.Append(", PageRangeSeparator = ");
		_ = builder.Append(PageRangeSeparator.ToString());
		_ = builder.Append(", SlipSheet = ");
		_ = builder.Append(SlipSheet);
		_ = builder.Append(", Placeholder = ");
		_ = builder.Append(Placeholder);
		_ = builder.Append(", Withdrawn = ");
		_ = builder.Append(Withdrawn);
		_ = builder.Append(", Removed = ");
		_ = builder.Append(Removed);
		_ = builder.Append(", Pointer = ");
		_ = builder.Append(Pointer);
		return true;
	}

	public static bool operator !=(
		RulePackPatchTemplatesLabels? left,
		RulePackPatchTemplatesLabels? right) =>
		!(left == right);

	public static bool operator ==(
		RulePackPatchTemplatesLabels? left,
		RulePackPatchTemplatesLabels? right) =>
		ReferenceEquals(left, right) || left is not null && left.Equals(right);

	/// <summary>
	/// Multiplies the running hash by -1521134295 and adds the next property's hash, twelve times
	/// in all. Property order matters, so swapping two different strings generally yields a
	/// different hash.
	/// </summary>
	public override int GetHashCode() =>
		(((((((((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(IndexHeading)) * -1521134295 +
		EqualityComparer<TemplateSettingsLabelsColumns?>.Default.GetHashCode(Columns)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(Between)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(PartiesJoiner)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(PreparedBy)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(StruckOut)) * -1521134295 +
		EqualityComparer<TemplateSettingsLabelsPageRangeSeparator?>.Default.GetHashCode(PageRangeSeparator)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(SlipSheet)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(Placeholder)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(Withdrawn)) * -1521134295 +
		EqualityComparer<TemplateSettingsLabelsRemoved?>.Default.GetHashCode(Removed)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(Pointer);

	public override bool Equals(object? obj) => Equals(obj as RulePackPatchTemplatesLabels);
	/// <summary>
	/// String labels compare ordinally and case-sensitively through the default string comparer, so
	/// "Between" and "between" differ. The three nested settings use their own Equals.
	/// </summary>
	public bool Equals(RulePackPatchTemplatesLabels? other) =>
		ReferenceEquals(this, other) ||
		other is not null &&
		EqualityContract == other.EqualityContract &&
		EqualityComparer<string?>.Default.Equals(IndexHeading, other.IndexHeading) &&
		EqualityComparer<TemplateSettingsLabelsColumns?>.Default.Equals(Columns, other.Columns) &&
		EqualityComparer<string?>.Default.Equals(Between, other.Between) &&
		EqualityComparer<string?>.Default.Equals(PartiesJoiner, other.PartiesJoiner) &&
		EqualityComparer<string?>.Default.Equals(PreparedBy, other.PreparedBy) &&
		EqualityComparer<string?>.Default.Equals(StruckOut, other.StruckOut) &&
		EqualityComparer<TemplateSettingsLabelsPageRangeSeparator?>.Default.Equals(PageRangeSeparator, other.PageRangeSeparator) &&
		EqualityComparer<string?>.Default.Equals(SlipSheet, other.SlipSheet) &&
		EqualityComparer<string?>.Default.Equals(Placeholder, other.Placeholder) &&
		EqualityComparer<string?>.Default.Equals(Withdrawn, other.Withdrawn) &&
		EqualityComparer<TemplateSettingsLabelsRemoved?>.Default.Equals(Removed, other.Removed) &&
		EqualityComparer<string?>.Default.Equals(Pointer, other.Pointer);

	/// <summary>
	/// The copy is shallow: nested Columns, PageRangeSeparator and Removed objects are shared with
	/// the original.
	/// </summary>
	public RulePackPatchTemplatesLabels Copy() => new(this);

	/// <summary>
	/// Assigns every property. A property added to the class but not assigned here stays null in
	/// copies, since init-only setters cannot be used later.
	/// </summary>
	private RulePackPatchTemplatesLabels(RulePackPatchTemplatesLabels original)
	{
		IndexHeading = original.IndexHeading;
		Columns = original.Columns;
		Between = original.Between;
		PartiesJoiner = original.PartiesJoiner;
		PreparedBy = original.PreparedBy;
		StruckOut = original.StruckOut;
		PageRangeSeparator = original.PageRangeSeparator;
		SlipSheet = original.SlipSheet;
		Placeholder = original.Placeholder;
		Withdrawn = original.Withdrawn;
		Removed = original.Removed;
		Pointer = original.Pointer;
	}

	/// <summary>
	/// Lets object initializers and the JSON serializer create an instance whose labels all start
	/// null.
	/// </summary>
	public RulePackPatchTemplatesLabels()
	{
	}
}
