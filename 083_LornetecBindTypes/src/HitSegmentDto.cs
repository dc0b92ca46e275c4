/*
 * Holds an operation id, a mark id and a page number as one immutable value mapped to camelCase
 * JSON names. It has member-wise value equality, a matching hash and a copying Clone.
 */
namespace Lornetec.Bind.Types;

public sealed class HitSegmentDto : System.IEquatable<HitSegmentDto>
{
    private System.Type EqualityContract => typeof(HitSegmentDto);
    [System.Text.Json.Serialization.JsonPropertyName("operationId")]
    public required string OperationId { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("markId")]
    public required string MarkId { get; init; }
    /// <summary>
    /// No range is enforced here. Any int, including zero or a negative number, is accepted from
    /// JSON or from an initializer.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("page")]
    public required int Page { get; init; }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("HitSegmentDto");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("OperationId = ");
        builder.Append((object)OperationId);
        builder.Append(", MarkId = ");
        builder.Append((object)MarkId);
        builder.Append(", Page = ");
        builder.Append(Page.ToString());
        return true;
    }

    public static bool operator !=(HitSegmentDto left, HitSegmentDto right) => !(left == right);
    public static bool operator ==(HitSegmentDto left, HitSegmentDto right)
        => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

    public override int GetHashCode()
        => ((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(OperationId)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(MarkId)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Page);
    public override bool Equals(object? obj) => Equals(obj as HitSegmentDto);
    /// <summary>
    /// EqualityContract is always this sealed type, so once the as cast in Equals(object) succeeds,
    /// the type check never rejects. The strings are compared ordinally and case-sensitively.
    /// </summary>
    public bool Equals(HitSegmentDto? other)
        => ReferenceEquals(this, other) || (!(other is null) && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<string>.Default.Equals(OperationId, other.OperationId) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(MarkId, other.MarkId) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Page, other.Page));
    public HitSegmentDto Clone() => new HitSegmentDto(this);
    /// <summary>
    /// Only Clone calls this constructor. SetsRequiredMembers lets it build an instance without an
    /// initializer, because it copies all three required members itself.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private HitSegmentDto(HitSegmentDto original)
    {
        OperationId = original.OperationId;
        MarkId = original.MarkId;
        Page = original.Page;
    }

    public HitSegmentDto()
    {
    }
}
