/*
 * Pairs a BulkCriteria value with an integer transaction id as an immutable JSON value, and serves
 * as the element type of FindRunDto.Withdrawn. Both members are required and set once. Equality,
 * hashing and printing each read Criteria first, then TxId.
 */
namespace Lornetec.Bind.Types;
public sealed class FindRunWithdrawalDto : global::System.IEquatable<FindRunWithdrawalDto>
{
    /// <summary>
    /// Compared and hashed through BulkCriteria's own Equals and GetHashCode.
    /// </summary>
    private readonly global::Lornetec.Bind.Types.BulkCriteria _criteria;
	private readonly int _txId;
	private global::System.Type EqualityContract { get => typeof(FindRunWithdrawalDto); }

	[global::System.Text.Json.Serialization.JsonPropertyName("criteria")]
	public required global::Lornetec.Bind.Types.BulkCriteria Criteria { get => _criteria; init => _criteria = value; }
	
	[global::System.Text.Json.Serialization.JsonPropertyName("txId")]
	public required int TxId { get => _txId; init => _txId = value; }
	
	public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
		builder.Append("FindRunWithdrawalDto");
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

		builder.Append("Criteria = ");
		builder.Append(this.Criteria);
		builder.Append(", TxId = ");
		builder.Append(this.TxId.ToString());

        return true;
    }

	public static bool operator !=(FindRunWithdrawalDto left, FindRunWithdrawalDto right) => !(left == right);

    public static bool operator ==(FindRunWithdrawalDto left, FindRunWithdrawalDto right) => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

	public override int GetHashCode()
    {
        var hash = 0;

        unchecked
        {
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(this.EqualityContract);
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.BulkCriteria>.Default.GetHashCode(this._criteria);
			// For example, hash becomes h(Type), then hash times -1521134295 plus h(criteria),
			// then that times -1521134295 plus TxId. An int hashes to itself, so a TxId of 7 adds
			// 7.
			hash = (hash * -1521134295) + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this._txId);
		}

		return hash;
    }

	public override bool Equals(object? obj) => Equals(obj as FindRunWithdrawalDto);

	/// <summary>
	/// A null other fails the null check. Because the class is sealed, EqualityContract matches for
	/// any two instances, and the result rests on the two fields.
	/// </summary>
	public bool Equals(FindRunWithdrawalDto? other) => ReferenceEquals(this, other) || (other is not null && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.BulkCriteria>.Default.Equals(_criteria, other._criteria) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(_txId, other._txId));

	/// <summary>
	/// The copy constructor copies both fields exactly as they are.
	/// </summary>
	public FindRunWithdrawalDto Clone() => new FindRunWithdrawalDto(this);

	[global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private FindRunWithdrawalDto(FindRunWithdrawalDto original)
	{
		this._criteria = original._criteria;
		this._txId = original._txId;
	}

	public FindRunWithdrawalDto()
	{
	}
}
