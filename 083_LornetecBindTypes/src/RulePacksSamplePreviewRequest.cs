/*
 * Holds one RulePackDto, sent under the JSON key "rulePack" for a sample preview, with value
 * semantics. Two requests are equal when both are this exact type and their RulePack values are
 * equal by RulePackDto's own Equals. GetHashCode folds in the same two parts, so equal requests
 * hash alike.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class RulePacksSamplePreviewRequest : IEquatable<RulePacksSamplePreviewRequest>
{
	[JsonPropertyName("rulePack")]
	public required RulePackDto RulePack { get; init; }

	private Type EqualityContract => typeof(RulePacksSamplePreviewRequest);

	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("RulePacksSamplePreviewRequest");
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

	public static bool operator !=(RulePacksSamplePreviewRequest? left, RulePacksSamplePreviewRequest? right)
		=> !(left == right);

	/// <summary>
	/// A null left operand equals only a null right operand; otherwise the typed Equals handles a
	/// null right side by returning false.
	/// </summary>
	public static bool operator ==(RulePacksSamplePreviewRequest? left, RulePacksSamplePreviewRequest? right)
		=> left is null ? right is null : left.Equals(right);

	public override int GetHashCode()
		=> EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<RulePackDto>.Default.GetHashCode(this.RulePack);

	public override bool Equals(object? obj)
		=> this.Equals(obj as RulePacksSamplePreviewRequest);

	public bool Equals(RulePacksSamplePreviewRequest? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<RulePackDto>.Default.Equals(this.RulePack, other.RulePack);

	/// <summary>
	/// Returns a new instance carrying the same RulePack; the private constructor is marked
	/// SetsRequiredMembers, so new(this) compiles without an initializer for RulePack.
	/// </summary>
	public RulePacksSamplePreviewRequest Clone()
		=> new(this);

	[SetsRequiredMembers]
	private RulePacksSamplePreviewRequest(RulePacksSamplePreviewRequest original)
	{
		this.RulePack = original.RulePack;
	}

	public RulePacksSamplePreviewRequest()
	{
	}
}
