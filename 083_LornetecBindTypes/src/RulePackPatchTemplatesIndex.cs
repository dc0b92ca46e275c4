/*
 * Holds optional index settings (an on/off flag, a layout string, a column list, a date format, a
 * grouping flag and a struck-out setting) that System.Text.Json reads and writes under explicit
 * names. The class behaves like a record built by hand. ToString goes through PrintMembers, Equals
 * and GetHashCode walk the same six properties plus a fixed type token, and Copy uses a private
 * copy constructor. Setters are init-only, so an instance stays fixed after its initializer runs.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed class RulePackPatchTemplatesIndex : IEquatable<RulePackPatchTemplatesIndex>
{
	/// <summary>
	/// With WhenWritingNull, a property left null is dropped from the JSON output instead of being
	/// written as null. The same rule applies to every property here.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("enabled")]
	public bool? Enabled { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("layout")]
	public string? Layout { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("columns")]
	public IReadOnlyList<TemplateSettingsIndexColumn>? Columns { get; init; }

	[JsonPropertyName("dateFormat")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public IndexDateFormat? DateFormat { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("groupBySection")]
	public bool? GroupBySection { get; init; }

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("struckOut")]
	public TemplateSettingsIndexStruckOut? StruckOut { get; init; }

	/// <summary>
	/// Constant type token mixed into Equals and GetHashCode. Because the class is sealed, the
	/// token comparison never fails between two instances.
	/// </summary>
	private Type EqualityContract => typeof(RulePackPatchTemplatesIndex);

	public override string ToString()
	{
		var builder = new StringBuilder();
		_ = builder.Append("RulePackPatchTemplatesIndex");
		_ = builder.Append(" { ");
		// PrintMembers always returns true, so a space always comes before the closing brace.
		if (PrintMembers(builder))
			_ = builder.Append(' ');
		_ = builder.Append('}');

		return builder.ToString();
	}

	private bool PrintMembers(StringBuilder builder)
	{
		// Throws InsufficientExecutionStackException when the stack is nearly used up, stopping a
		// deeply nested ToString chain before it overflows.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		_ = builder.Append("Enabled = ");
		// A null bool? prints as an empty string and a null string appends nothing, so unset
		// values show as "Enabled = , Layout = ".
		_ = builder.Append(Enabled.ToString());
		_ = builder.Append(", Layout = ");
		_ = builder.Append(Layout);
		_ = builder.Append(", Columns = ");
		_ = builder.Append(Columns);
		_ = builder.Append(", DateFormat = ");
		_ = builder.Append(DateFormat.ToString());
		_ = builder.Append(", GroupBySection = ");
		_ = builder.Append(GroupBySection.ToString());
		_ = builder.Append(", StruckOut = ");
		_ = builder.Append(StruckOut.ToString());
		return true;
	}

	public static bool operator !=(
		RulePackPatchTemplatesIndex? left,
		RulePackPatchTemplatesIndex? right) =>
		!(left == right);

	public static bool operator ==(
		RulePackPatchTemplatesIndex? left,
		RulePackPatchTemplatesIndex? right) =>
		ReferenceEquals(left, right) || left is not null && left.Equals(right);

	/// <summary>
	/// Each step multiplies the running hash by -1521134295 and adds the next property's hash.
	/// Equals uses the same comparers, so equal instances hash alike.
	/// </summary>
	public override int GetHashCode() =>
		(((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
		EqualityComparer<bool?>.Default.GetHashCode(Enabled)) * -1521134295 +
		EqualityComparer<string?>.Default.GetHashCode(Layout)) * -1521134295 +
		EqualityComparer<IReadOnlyList<TemplateSettingsIndexColumn>?>.Default.GetHashCode(Columns)) * -1521134295 +
		EqualityComparer<IndexDateFormat?>.Default.GetHashCode(DateFormat)) * -1521134295 +
		EqualityComparer<bool?>.Default.GetHashCode(GroupBySection)) * -1521134295 +
		EqualityComparer<TemplateSettingsIndexStruckOut?>.Default.GetHashCode(StruckOut);

	public override bool Equals(object? obj) => Equals(obj as RulePackPatchTemplatesIndex);
	/// <summary>
	/// Columns is compared through the list object's own Equals, which for List&lt;T&gt; or arrays
	/// means the same instance. Two indexes holding separate lists with matching columns are
	/// therefore unequal.
	/// </summary>
	public bool Equals(RulePackPatchTemplatesIndex? other) =>
		ReferenceEquals(this, other) ||
		other is not null &&
		EqualityContract == other.EqualityContract &&
		EqualityComparer<bool?>.Default.Equals(Enabled, other.Enabled) &&
		EqualityComparer<string?>.Default.Equals(Layout, other.Layout) &&
		EqualityComparer<IReadOnlyList<TemplateSettingsIndexColumn>?>.Default.Equals(Columns, other.Columns) &&
		EqualityComparer<IndexDateFormat?>.Default.Equals(DateFormat, other.DateFormat) &&
		EqualityComparer<bool?>.Default.Equals(GroupBySection, other.GroupBySection) &&
		EqualityComparer<TemplateSettingsIndexStruckOut?>.Default.Equals(StruckOut, other.StruckOut);

	/// <summary>
	/// The copy is shallow: it shares the original's Columns list and nested setting objects.
	/// </summary>
	public RulePackPatchTemplatesIndex Copy() => new(this);

	private RulePackPatchTemplatesIndex(RulePackPatchTemplatesIndex original)
	{
		Enabled = original.Enabled;
		Layout = original.Layout;
		Columns = original.Columns;
		DateFormat = original.DateFormat;
		GroupBySection = original.GroupBySection;
		StruckOut = original.StruckOut;
	}

	public RulePackPatchTemplatesIndex()
	{
	}
}
