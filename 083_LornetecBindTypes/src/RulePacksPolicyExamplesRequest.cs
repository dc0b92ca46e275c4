/*
 * Wraps one RulePackDto as a JSON request body under the key "rulePack", giving it value equality,
 * text output and copying. Equality and hashing go through EqualityComparer<RulePackDto>.Default,
 * so whether two requests match depends on how RulePackDto defines Equals and GetHashCode.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class RulePacksPolicyExamplesRequest : IEquatable<RulePacksPolicyExamplesRequest>
{
	[JsonPropertyName("rulePack")]
	public required RulePackDto RulePack { get; init; }

	private Type EqualityContract => typeof(RulePacksPolicyExamplesRequest);

	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("RulePacksPolicyExamplesRequest");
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
		// The appended RulePack may print nested objects of its own, so this throws
		// InsufficientExecutionStackException rather than overflowing the stack when that nesting
		// runs too deep.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("RulePack = ");
		builder.Append(this.RulePack);
		return true;
	}

	public static bool operator !=(RulePacksPolicyExamplesRequest? left, RulePacksPolicyExamplesRequest? right)
		=> !(left == right);

	public static bool operator ==(RulePacksPolicyExamplesRequest? left, RulePacksPolicyExamplesRequest? right)
		=> left is null ? right is null : left.Equals(right);

	public override int GetHashCode()
		=> EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<RulePackDto>.Default.GetHashCode(this.RulePack);

	public override bool Equals(object? obj)
		=> this.Equals(obj as RulePacksPolicyExamplesRequest);

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this reads as "same reference, or else non-null with
	/// the same exact type and an equal RulePack"; a null other returns false.
	/// </summary>
	public bool Equals(RulePacksPolicyExamplesRequest? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<RulePackDto>.Default.Equals(this.RulePack, other.RulePack);

	public RulePacksPolicyExamplesRequest Clone()
		=> new(this);

	[SetsRequiredMembers]
	private RulePacksPolicyExamplesRequest(RulePacksPolicyExamplesRequest original)
	{
		this.RulePack = original.RulePack;
	}

	public RulePacksPolicyExamplesRequest()
	{
	}
}
