/*
 * Packages one RulePackDto as a save request body under the JSON key "rulePack", with equality,
 * hashing, printing and cloning all built on that single member.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class RulePacksSaveRequest : IEquatable<RulePacksSaveRequest>
{
	/// <summary>
	/// Because this member is required, both callers and System.Text.Json deserialization must
	/// supply rulePack. The empty public constructor lets an object initializer set it.
	/// </summary>
	[JsonPropertyName("rulePack")]
	public required RulePackDto RulePack { get; init; }

	private Type EqualityContract => typeof(RulePacksSaveRequest);

	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("RulePacksSaveRequest");
		builder.Append(" { ");

		if (PrintMembers(builder))
		{
			builder.Append(' ');
		}

		builder.Append('}');

		return builder.ToString();
	}

	private bool PrintMembers(StringBuilder builder)
	{
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("RulePack = ");
		builder.Append(this.RulePack);
		return true;
	}

	public static bool operator !=(RulePacksSaveRequest? left, RulePacksSaveRequest? right)
		=> !(left == right);

	public static bool operator ==(RulePacksSaveRequest? left, RulePacksSaveRequest? right)
		=> left is null ? right is null : left.Equals(right);

	/// <summary>
	/// Starts from the hash of the exact type, multiplies it by a fixed constant and adds
	/// RulePack's hash, so the result mixes the type with the member value.
	/// </summary>
	public override int GetHashCode()
		=> EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<RulePackDto>.Default.GetHashCode(this.RulePack);

	public override bool Equals(object? obj)
		=> this.Equals(obj as RulePacksSaveRequest);

	public bool Equals(RulePacksSaveRequest? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<RulePackDto>.Default.Equals(this.RulePack, other.RulePack);

	public RulePacksSaveRequest Clone()
		=> new(this);

	[SetsRequiredMembers]
	private RulePacksSaveRequest(RulePacksSaveRequest original)
	{
		this.RulePack = original.RulePack;
	}

	public RulePacksSaveRequest()
	{
	}
}
