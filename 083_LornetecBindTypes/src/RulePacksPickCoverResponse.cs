/*
 * Carries a single path string as an immutable JSON payload under the key "path", with value
 * equality, readable text output and a copy method. Equals, == and GetHashCode all check the exact
 * type first and then Path with ordinal string equality, so two instances holding the same Path
 * act as the same dictionary key.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class RulePacksPickCoverResponse : IEquatable<RulePacksPickCoverResponse>
{
	[JsonPropertyName("path")]
	public required string Path { get; init; }

	private Type EqualityContract => typeof(RulePacksPickCoverResponse);

	/// <summary>
	/// Produces text such as RulePacksPickCoverResponse { Path = covers/a.png }; the space before
	/// the closing brace appears because PrintMembers returns true.
	/// </summary>
	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("RulePacksPickCoverResponse");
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
		// If printing is reached through very deep nesting, this throws
		// InsufficientExecutionStackException instead of letting the stack overflow.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

		builder.Append("Path = ");
		builder.Append(this.Path);
		return true;
	}

	public static bool operator !=(RulePacksPickCoverResponse? left, RulePacksPickCoverResponse? right)
		=> !(left == right);

	public static bool operator ==(RulePacksPickCoverResponse? left, RulePacksPickCoverResponse? right)
		=> left is null ? right is null : left.Equals(right);

	public override int GetHashCode()
		=> EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<string>.Default.GetHashCode(this.Path);

	public override bool Equals(object? obj)
		=> this.Equals(obj as RulePacksPickCoverResponse);

	public bool Equals(RulePacksPickCoverResponse? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<string>.Default.Equals(this.Path, other.Path);

	public RulePacksPickCoverResponse Clone()
		=> new(this);

	[SetsRequiredMembers]
	private RulePacksPickCoverResponse(RulePacksPickCoverResponse original)
	{
		this.Path = original.Path;
	}

	public RulePacksPickCoverResponse()
	{
	}
}
