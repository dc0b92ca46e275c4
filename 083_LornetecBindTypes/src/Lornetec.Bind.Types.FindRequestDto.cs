/*
 * Holds the inputs of a find request as an immutable JSON value: three string lists, two flags, a
 * Reach value and two string ids, each bound to a camel-case JSON name and required at
 * construction. Values are set once through init accessors into readonly fields. Equals,
 * GetHashCode, the == and != operators, PrintMembers and the copy constructor all read the same
 * eight fields, so a field added to the class must be added to each of them. Clone returns a
 * shallow copy that shares the original's list instances.
 */
namespace Lornetec.Bind.Types;
public sealed class FindRequestDto : global::System.IEquatable<FindRequestDto>
{
    /// <summary>
    /// The lists are stored exactly as the caller passed them, with no copy or check. An instance
    /// is therefore only as unchanging as the list objects it holds.
    /// </summary>
    private readonly global::System.Collections.Generic.IReadOnlyList<string> _patternIds;
	private readonly global::System.Collections.Generic.IReadOnlyList<string> _terms;
	private readonly global::System.Collections.Generic.IReadOnlyList<string> _matterTerms;
	private readonly bool _wholeWord;
	private readonly bool _matchCase;
	private readonly global::Lornetec.Bind.Types.Reach _reach;
	private readonly string _redactionSetId;
	private readonly string _reasonCode;
	/// <summary>
	/// Always typeof(FindRequestDto), because the class is sealed. It is hashed and compared in
	/// Equals, but it never tells two instances of this class apart.
	/// </summary>
	private global::System.Type EqualityContract { get => typeof(FindRequestDto); }

	/// <summary>
	/// The required keyword forces object initializers to set this property. System.Text.Json also
	/// treats required members as mandatory and fails deserialization when the property is absent.
	/// </summary>
	[global::System.Text.Json.Serialization.JsonPropertyName("patternIds")]
	public required global::System.Collections.Generic.IReadOnlyList<string> PatternIds { get => _patternIds; init => _patternIds = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("terms")]
	public required global::System.Collections.Generic.IReadOnlyList<string> Terms { get => _terms; init => _terms = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("matterTerms")]
	public required global::System.Collections.Generic.IReadOnlyList<string> MatterTerms { get => _matterTerms; init => _matterTerms = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("wholeWord")]
	public required bool WholeWord { get => _wholeWord; init => _wholeWord = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("matchCase")]
	public required bool MatchCase { get => _matchCase; init => _matchCase = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("reach")]
	public required global::Lornetec.Bind.Types.Reach Reach { get => _reach; init => _reach = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("redactionSetId")]
	public required string RedactionSetId { get => _redactionSetId; init => _redactionSetId = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("reasonCode")]
	public required string ReasonCode { get => _reasonCode; init => _reasonCode = value; }
	
	public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
		builder.Append("FindRequestDto");
		builder.Append(" { ");
		// PrintMembers always returns true, so a space always comes before the closing brace,
		// giving text such as "FindRequestDto { PatternIds = ..., ReasonCode = X }".
		if (PrintMembers(builder))
		{
			builder.Append(' ');
		}
		builder.Append('}');

		return builder.ToString();
    }

	private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
		// Throws InsufficientExecutionStackException instead of overflowing the stack when
		// printing recurses very deep.
		global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("PatternIds = ");
		// Append(object) writes the list's own ToString, which for arrays and List<string> is the
		// type name rather than the items.
		builder.Append(this.PatternIds);
		builder.Append(", Terms = ");
		builder.Append(this.Terms);
		builder.Append(", MatterTerms = ");
		builder.Append(this.MatterTerms);
		builder.Append(", WholeWord = ");
		builder.Append(this.WholeWord.ToString());
		builder.Append(", MatchCase = ");
		builder.Append(this.MatchCase.ToString());
		builder.Append(", Reach = ");
		builder.Append(this.Reach);
		builder.Append(", RedactionSetId = ");
		builder.Append(this.RedactionSetId);
		builder.Append(", ReasonCode = ");
		builder.Append(this.ReasonCode);

        return true;
    }

	public static bool operator !=(FindRequestDto left, FindRequestDto right) => !(left == right);

    /// <summary>
    /// ReferenceEquals makes two nulls equal. A null left with a non-null right gives false, and in
    /// every other case Equals decides.
    /// </summary>
    public static bool operator ==(FindRequestDto left, FindRequestDto right) => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

	public override int GetHashCode()
    {
        var hash = 0;

        unchecked
        {
			// The unchecked block lets the multiply wrap instead of throwing. Starting from 0,
			// this first step leaves just the Type's hash, and each later line multiplies the
			// running value by -1521134295 before adding the next field's hash.
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract);
			// Hashes the list object through its own GetHashCode, which matches how Equals
			// compares it.
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.GetHashCode(this._patternIds);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.GetHashCode(this._terms);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.GetHashCode(this._matterTerms);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this._wholeWord);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<bool>.Default.GetHashCode(this._matchCase);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.Reach>.Default.GetHashCode(this._reach);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._redactionSetId);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._reasonCode);
		}

		return hash;
    }

	public override bool Equals(object? obj) => Equals(obj as FindRequestDto);

	/// <summary>
	/// The lists go through the default comparer, which calls the list object's own Equals. For
	/// arrays and List&lt;string&gt; that is reference identity, so two requests holding separate
	/// but identical term lists are not equal.
	/// </summary>
	public bool Equals(FindRequestDto? other) => ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.Equals(_patternIds, other._patternIds) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.Equals(_terms, other._terms) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.Equals(_matterTerms, other._matterTerms) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_wholeWord, other._wholeWord) && global::System.Collections.Generic.EqualityComparer<bool>.Default.Equals(_matchCase, other._matchCase) && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.Reach>.Default.Equals(_reach, other._reach) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_redactionSetId, other._redactionSetId) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_reasonCode, other._reasonCode));

	/// <summary>
	/// The copy is shallow: the new instance refers to the same list objects as this one.
	/// </summary>
	public FindRequestDto Clone() => new FindRequestDto(this);

	/// <summary>
	/// SetsRequiredMembers lets this constructor skip the required-member check, since it fills
	/// every backing field from original.
	/// </summary>
	[global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private FindRequestDto(FindRequestDto original)
	{
		this._patternIds = original._patternIds;
		this._terms = original._terms;
		this._matterTerms = original._matterTerms;
		this._wholeWord = original._wholeWord;
		this._matchCase = original._matchCase;
		this._reach = original._reach;
		this._redactionSetId = original._redactionSetId;
		this._reasonCode = original._reasonCode;
	}

	/// <summary>
	/// Serves object initializers and JSON deserialization. Callers must still supply every
	/// required member.
	/// </summary>
	public FindRequestDto()
	{
	}
}
