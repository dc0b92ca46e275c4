/*
 * Carries the outcome of a find as an immutable JSON value: a group id, a hit count, a list of
 * NotScannedDto entries, an optional list of pattern ids and a CoverageDto. Fields are written
 * once through init accessors. The four required members must be set by initializers or be present
 * in JSON, while PatternsNotSearched may stay null. Equality, hashing, printing and the copy
 * constructor all cover the same five fields, so they must change together.
 */
namespace Lornetec.Bind.Types;
public sealed class FindResultDto : global::System.IEquatable<FindResultDto>
{
    private readonly string _groupId;
	private readonly int _hits;
	private readonly global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.NotScannedDto> _notSearched;
	/// <summary>
	/// Nullable and not required, so this field is null whenever the value is not supplied.
	/// </summary>
	private readonly global::System.Collections.Generic.IReadOnlyList<string>? _patternsNotSearched;
	private readonly global::Lornetec.Bind.Types.CoverageDto _coverage;
	private global::System.Type EqualityContract { get => typeof(FindResultDto); }

	[global::System.Text.Json.Serialization.JsonPropertyName("groupId")]
	public required string GroupId { get => _groupId; init => _groupId = value; }
	
	/// <summary>
	/// Hits is a plain int with no range check here; any value, a negative one included, is stored
	/// as given.
	/// </summary>
	[global::System.Text.Json.Serialization.JsonPropertyName("hits")]
	public required int Hits { get => _hits; init => _hits = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("notSearched")]
	public required global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.NotScannedDto> NotSearched { get => _notSearched; init => _notSearched = value; }
	
	/// <summary>
	/// A null value is left out of serialized JSON entirely instead of being written as null.
	/// </summary>
	[global::System.Text.Json.Serialization.JsonPropertyName("patternsNotSearched")]
	[global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
	public global::System.Collections.Generic.IReadOnlyList<string>? PatternsNotSearched { get => _patternsNotSearched; init => _patternsNotSearched = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("coverage")]
	public required global::Lornetec.Bind.Types.CoverageDto Coverage { get => _coverage; init => _coverage = value; }
	
	public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
		builder.Append("FindResultDto");
		builder.Append(" { ");
		if (PrintMembers(builder))
		{
			builder.Append(' ');
		}
		builder.Append('}');

		return builder.ToString();
    }

	private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
		global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("GroupId = ");
		builder.Append(this.GroupId);
		builder.Append(", Hits = ");
		builder.Append(this.Hits.ToString());
		builder.Append(", NotSearched = ");
		builder.Append(this.NotSearched);
		builder.Append(", PatternsNotSearched = ");
		// StringBuilder appends nothing for null, so an absent list prints as "PatternsNotSearched
		// = ,".
		builder.Append(this.PatternsNotSearched);
		builder.Append(", Coverage = ");
		// Coverage is printed through CoverageDto's own ToString.
		builder.Append(this.Coverage);

        return true;
    }

	public static bool operator !=(FindResultDto left, FindResultDto right) => !(left == right);

    /// <summary>
    /// Both sides null gives true; otherwise a non-null left must pass Equals against right.
    /// </summary>
    public static bool operator ==(FindResultDto left, FindResultDto right) => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

	public override int GetHashCode()
    {
        var hash = 0;

        unchecked
        {
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._groupId);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._hits);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.NotScannedDto>>.Default.GetHashCode(this._notSearched);
			// The default comparer hashes null to 0, so a missing list still adds a fixed term to
			// the hash.
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>?>.Default.GetHashCode(this._patternsNotSearched);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.CoverageDto>.Default.GetHashCode(this._coverage);
		}

		return hash;
    }

	public override bool Equals(object? obj) => Equals(obj as FindResultDto);

	/// <summary>
	/// NotSearched and PatternsNotSearched are compared as list objects, not item by item, while
	/// Coverage uses CoverageDto's Equals. Two null PatternsNotSearched values compare equal.
	/// </summary>
	public bool Equals(FindResultDto? other) => ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_groupId, other._groupId) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_hits, other._hits) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.NotScannedDto>>.Default.Equals(_notSearched, other._notSearched) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>?>.Default.Equals(_patternsNotSearched, other._patternsNotSearched) && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.CoverageDto>.Default.Equals(_coverage, other._coverage));

	/// <summary>
	/// A shallow copy: the lists and the Coverage reference are shared with the original.
	/// </summary>
	public FindResultDto Clone() => new FindResultDto(this);

	/// <summary>
	/// SetsRequiredMembers is needed because this constructor sets the fields directly rather than
	/// through the required init accessors.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private FindResultDto(FindResultDto original)
	{
		this._groupId = original._groupId;
		this._hits = original._hits;
		this._notSearched = original._notSearched;
		this._patternsNotSearched = original._patternsNotSearched;
		this._coverage = original._coverage;
	}

	public FindResultDto()
	{
	}
}
