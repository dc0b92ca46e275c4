/*
 * Wraps one mandatory label for a redaction box, serialized as "label". It has hand-written
 * record-style ToString, equality, hashing and a shallow Copy over that single member.
 */
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed class RulePackRedactionBox : IEquatable<RulePackRedactionBox>
{
	/// <summary>
	/// The required keyword makes callers set Label in an object initializer. System.Text.Json also
	/// honors it, so reading JSON without "label" fails.
	/// </summary>
	[JsonPropertyName("label")]
	public required RulePackRedactionBoxLabel Label { get; init; }

	private Type EqualityContract => typeof(RulePackRedactionBox);

	public override string ToString()
	{
		var builder = new StringBuilder();
		_ = builder.Append("RulePackRedactionBox");
		_ = builder.Append(" { ");
		if (PrintMembers(builder))
			_ = builder.Append(' ');
		_ = builder.Append('}');

		return builder.ToString();
	}

	private bool PrintMembers(StringBuilder builder)
	{
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		_ = builder.Append("Label = ");
		_ = builder.Append(Label.ToString());
		return true;
	}

	public static bool operator !=(
		RulePackRedactionBox? left,
		RulePackRedactionBox? right) =>
		!(left == right);

	public static bool operator ==(
		RulePackRedactionBox? left,
		RulePackRedactionBox? right) =>
		ReferenceEquals(left, right) || left is not null && left.Equals(right);

	public override int GetHashCode() =>
		EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295 +
		EqualityComparer<RulePackRedactionBoxLabel>.Default.GetHashCode(Label);

	public override bool Equals(object? obj) => Equals(obj as RulePackRedactionBox);
	public bool Equals(RulePackRedactionBox? other) =>
		ReferenceEquals(this, other) ||
		other is not null &&
		EqualityContract == other.EqualityContract &&
		EqualityComparer<RulePackRedactionBoxLabel>.Default.Equals(Label, other.Label);

	public RulePackRedactionBox Copy() => new(this);

	/// <summary>
	/// SetsRequiredMembers tells the compiler this constructor fills Label. That lets Copy call
	/// new(this) without an object initializer.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
	private RulePackRedactionBox(RulePackRedactionBox original)
	{
		Label = original.Label;
	}

	public RulePackRedactionBox()
	{
	}
}
