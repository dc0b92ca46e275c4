/*
 * Records one find run as an immutable JSON value: a group id, the terms, an at string, a tx
 * number, the FindRequestDto that produced it and an optional list of FindRunWithdrawalDto
 * entries. Equality, hashing and printing reach into the nested request: Equals uses
 * FindRequestDto's field-by-field equality for Request, and ToString prints the request's own
 * text. Withdrawn is the only optional member and is omitted from JSON when null. Clone copies
 * references, so the request and the lists are shared with the original.
 */
namespace Lornetec.Bind.Types;
public sealed class FindRunDto : global::System.IEquatable<FindRunDto>
{
    private readonly string _groupId;
	private readonly global::System.Collections.Generic.IReadOnlyList<string> _terms;
	/// <summary>
	/// At is held as a plain string; nothing here parses it or checks its format.
	/// </summary>
	private readonly string _at;
	private readonly int _tx;
	/// <summary>
	/// Compared through FindRequestDto's Equals. Two runs holding distinct request objects with
	/// equal fields therefore still match on this field.
	/// </summary>
	private readonly global::Lornetec.Bind.Types.FindRequestDto _request;
	/// <summary>
	/// Null means the value was not supplied. Such a run prints "Withdrawn = ," and still compares
	/// equal to another run whose list is also null.
	/// </summary>
	private readonly global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.FindRunWithdrawalDto>? _withdrawn;
	private global::System.Type EqualityContract { get => typeof(FindRunDto); }

	[global::System.Text.Json.Serialization.JsonPropertyName("groupId")]
	public required string GroupId { get => _groupId; init => _groupId = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("terms")]
	public required global::System.Collections.Generic.IReadOnlyList<string> Terms { get => _terms; init => _terms = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("at")]
	public required string At { get => _at; init => _at = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("tx")]
	public required int Tx { get => _tx; init => _tx = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("request")]
	public required global::Lornetec.Bind.Types.FindRequestDto Request { get => _request; init => _request = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("withdrawn")]
	[global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
	public global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.FindRunWithdrawalDto>? Withdrawn { get => _withdrawn; init => _withdrawn = value; }
	
	public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
		builder.Append("FindRunDto");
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
		// The stack guard matters here because printing Request recurses into FindRequestDto's
		// PrintMembers.
		global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("GroupId = ");
		builder.Append(this.GroupId);
		builder.Append(", Terms = ");
		builder.Append(this.Terms);
		builder.Append(", At = ");
		builder.Append(this.At);
		builder.Append(", Tx = ");
		builder.Append(this.Tx.ToString());
		builder.Append(", Request = ");
		// The output nests, for example "Request = FindRequestDto { PatternIds = ... }".
		builder.Append(this.Request);
		builder.Append(", Withdrawn = ");
		builder.Append(this.Withdrawn);

        return true;
    }

	public static bool operator !=(FindRunDto left, FindRunDto right) => !(left == right);

    public static bool operator ==(FindRunDto left, FindRunDto right) => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

	public override int GetHashCode()
    {
        var hash = 0;

        unchecked
        {
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._groupId);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.GetHashCode(this._terms);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this._at);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._tx);
			// Uses FindRequestDto.GetHashCode, which reads the same fields as its Equals, so equal
			// requests add the same term.
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.FindRequestDto>.Default.GetHashCode(this._request);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.FindRunWithdrawalDto>?>.Default.GetHashCode(this._withdrawn);
		}

		return hash;
    }

	public override bool Equals(object? obj) => Equals(obj as FindRunDto);

	/// <summary>
	/// Terms and Withdrawn are compared as list objects rather than item by item, while Request is
	/// compared by value. Tx is compared as a plain int.
	/// </summary>
	public bool Equals(FindRunDto? other) => ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_groupId, other._groupId) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<string>>.Default.Equals(_terms, other._terms) && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(_at, other._at) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_tx, other._tx) && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.FindRequestDto>.Default.Equals(_request, other._request) && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.FindRunWithdrawalDto>?>.Default.Equals(_withdrawn, other._withdrawn));

	/// <summary>
	/// A shallow copy: the same Request instance and lists are referenced by both runs.
	/// </summary>
	public FindRunDto Clone() => new FindRunDto(this);

	[global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private FindRunDto(FindRunDto original)
	{
		this._groupId = original._groupId;
		this._terms = original._terms;
		this._at = original._at;
		this._tx = original._tx;
		this._request = original._request;
		this._withdrawn = original._withdrawn;
	}

	public FindRunDto()
	{
	}
}
