/*
 * Summarizes a sample bundle preview as a hash string, four page and row counts and a list of
 * problems, each read from the JSON key named in its attribute. Equality, hashing, printing and
 * cloning all use the six members in declaration order. The Problems list is compared and hashed
 * as a single object through EqualityComparer of the interface type. Its elements therefore take
 * part only if the concrete list type overrides Equals and GetHashCode.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class SampleBundlePreviewDto : IEquatable<SampleBundlePreviewDto>
{
	[JsonPropertyName("sha256")]
	public required string Sha256 { get; init; }

	[JsonPropertyName("coverPages")]
	public required int CoverPages { get; init; }

	[JsonPropertyName("indexPages")]
	public required int IndexPages { get; init; }

	[JsonPropertyName("pages")]
	public required int Pages { get; init; }

	[JsonPropertyName("rows")]
	public required int Rows { get; init; }

	/// <summary>
	/// Clone copies this reference, so an instance and its clone share one list object.
	/// </summary>
	[JsonPropertyName("problems")]
	public required IReadOnlyList<SampleBundleProblemDto> Problems { get; init; }

	private Type EqualityContract => typeof(SampleBundlePreviewDto);

	public override string ToString()
	{
		var builder = new StringBuilder();

		builder.Append("SampleBundlePreviewDto");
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

		builder.Append("Sha256 = ");
		builder.Append(this.Sha256);
		builder.Append(", CoverPages = ");
		builder.Append(this.CoverPages.ToString());
		builder.Append(", IndexPages = ");
		builder.Append(this.IndexPages.ToString());
		builder.Append(", Pages = ");
		builder.Append(this.Pages.ToString());
		builder.Append(", Rows = ");
		builder.Append(this.Rows.ToString());
		builder.Append(", Problems = ");
		// Appends the list's own ToString result, which shows the elements only if the concrete
		// list type formats them.
		builder.Append(this.Problems);
		return true;
	}

	public static bool operator !=(SampleBundlePreviewDto? left, SampleBundlePreviewDto? right)
		=> !(left == right);

	public static bool operator ==(SampleBundlePreviewDto? left, SampleBundlePreviewDto? right)
		=> left is null ? right is null : left.Equals(right);

	/// <summary>
	/// Folds the members in one at a time as hash = hash * -1521134295 + next, starting from the
	/// type's hash. With just two values a and b after the type t, this gives (t * K + a) * K + b.
	/// </summary>
	public override int GetHashCode()
		=> (((((EqualityComparer<Type>.Default.GetHashCode(EqualityContract) * -1521134295
			+ EqualityComparer<string>.Default.GetHashCode(this.Sha256)) * -1521134295
			+ EqualityComparer<int>.Default.GetHashCode(this.CoverPages)) * -1521134295
			+ EqualityComparer<int>.Default.GetHashCode(this.IndexPages)) * -1521134295
			+ EqualityComparer<int>.Default.GetHashCode(this.Pages)) * -1521134295
			+ EqualityComparer<int>.Default.GetHashCode(this.Rows)) * -1521134295
			+ EqualityComparer<IReadOnlyList<SampleBundleProblemDto>>.Default.GetHashCode(this.Problems);

	public override bool Equals(object? obj)
		=> this.Equals(obj as SampleBundlePreviewDto);

	/// <summary>
	/// Checks the exact type first, then each member in this order, and stops at the first
	/// difference. Two previews whose Problems are separate list objects with identical contents
	/// are unequal unless the list type overrides Equals.
	/// </summary>
	public bool Equals(SampleBundlePreviewDto? other)
		=> ReferenceEquals(this, other)
			|| other is not null
			&& this.EqualityContract == other.EqualityContract
			&& EqualityComparer<string>.Default.Equals(this.Sha256, other.Sha256)
			&& EqualityComparer<int>.Default.Equals(this.CoverPages, other.CoverPages)
			&& EqualityComparer<int>.Default.Equals(this.IndexPages, other.IndexPages)
			&& EqualityComparer<int>.Default.Equals(this.Pages, other.Pages)
			&& EqualityComparer<int>.Default.Equals(this.Rows, other.Rows)
			&& EqualityComparer<IReadOnlyList<SampleBundleProblemDto>>.Default.Equals(
				this.Problems,
				other.Problems);

	public SampleBundlePreviewDto Clone()
		=> new(this);

	[SetsRequiredMembers]
	private SampleBundlePreviewDto(SampleBundlePreviewDto original)
	{
		this.Sha256 = original.Sha256;
		this.CoverPages = original.CoverPages;
		this.IndexPages = original.IndexPages;
		this.Pages = original.Pages;
		this.Rows = original.Rows;
		this.Problems = original.Problems;
	}

	public SampleBundlePreviewDto()
	{
	}
}
