/*
 * Describes one problem found in a sample bundle: a kind, a page number and a detail string, read
 * from the JSON keys "kind", "page" and "detail". Instances compare by value: exact type first,
 * then Kind, Page and Detail, with Detail matched by ordinal string comparison. GetHashCode folds
 * in the same members, so equal problems hash alike. SampleBundlePreviewDto holds these in its
 * Problems list.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class SampleBundleProblemDto : IEquatable<SampleBundleProblemDto>
{
	[JsonPropertyName("kind")]
	public required SampleBundleProblemKind Kind { get; init; }

	[JsonPropertyName("page")]
	public required int Page { get; init; }

	[JsonPropertyName("detail")]
	public required string Detail { get; init; }

	private Type EqualityContract => typeof(SampleBundleProblemDto);

	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("SampleBundleProblemDto");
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

		builder.Append("Kind = ");
		// StringBuilder.Append(object) calls Kind's own ToString, so the text shows whatever
		// SampleBundleProblemKind prints for this value.
		builder.Append(this.Kind);
		builder.Append(", Page = ");
		builder.Append(this.Page.ToString());
		builder.Append(", Detail = ");
		builder.Append(this.Detail);
		return true;
	}

	public static bool operator !=(SampleBundleProblemDto? left, SampleBundleProblemDto? right)
		=> !(left == right);

	public static bool operator ==(SampleBundleProblemDto? left, SampleBundleProblemDto? right)
		=> left is null ? right is null : left.Equals(right);

	public override int GetHashCode()
		=> ((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<SampleBundleProblemKind>.Default.GetHashCode(this.Kind)) * -1521134295
			+ EqualityComparer<int>.Default.GetHashCode(this.Page)) * -1521134295
			+ EqualityComparer<string>.Default.GetHashCode(this.Detail);

	public override bool Equals(object? obj)
		=> this.Equals(obj as SampleBundleProblemDto);

	public bool Equals(SampleBundleProblemDto? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<SampleBundleProblemKind>.Default.Equals(this.Kind, other.Kind)
			&& EqualityComparer<int>.Default.Equals(this.Page, other.Page)
			&& EqualityComparer<string>.Default.Equals(this.Detail, other.Detail);

	/// <summary>
	/// Returns a new problem with the same Kind, Page and Detail. The copy equals the original
	/// under both Equals and ==, and Detail needs no deeper copy because strings cannot be changed.
	/// </summary>
	public SampleBundleProblemDto Clone()
		=> new(this);

	[SetsRequiredMembers]
	private SampleBundleProblemDto(SampleBundleProblemDto original)
	{
		this.Kind = original.Kind;
		this.Page = original.Page;
		this.Detail = original.Detail;
	}

	public SampleBundleProblemDto()
	{
	}
}
