/*
 * Pairs a document id with two counts, pending and total, as an immutable value under camelCase
 * JSON names. Two instances are equal only when all three members match. HitsPageDto carries a
 * list of these in its Counts member.
 */
namespace Lornetec.Bind.Types;

public sealed class HitsPageCountDto : System.IEquatable<HitsPageCountDto>
{
    private System.Type EqualityContract => typeof(HitsPageCountDto);
    [System.Text.Json.Serialization.JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("pending")]
    public required int Pending { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("total")]
    public required int Total { get; init; }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("HitsPageCountDto");
        builder.Append(" { ");
        // For DocumentId d7, Pending 2 and Total 5, the output is HitsPageCountDto { DocumentId =
        // d7, Pending = 2, Total = 5 }.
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
        builder.Append("DocumentId = ");
        builder.Append((object)DocumentId);
        builder.Append(", Pending = ");
        builder.Append(Pending.ToString());
        builder.Append(", Total = ");
        builder.Append(Total.ToString());
        return true;
    }

    public static bool operator !=(HitsPageCountDto left, HitsPageCountDto right) => !(left == right);
    public static bool operator ==(HitsPageCountDto left, HitsPageCountDto right)
        => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

    public override int GetHashCode()
        => ((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(DocumentId)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Pending)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Total);
    public override bool Equals(object? obj) => Equals(obj as HitsPageCountDto);
    public bool Equals(HitsPageCountDto? other)
        => ReferenceEquals(this, other) || (!(other is null) && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<string>.Default.Equals(DocumentId, other.DocumentId) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Pending, other.Pending) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Total, other.Total));
    /// <summary>
    /// The members are a string and two ints, so the copy shares nothing mutable with the original.
    /// </summary>
    public HitsPageCountDto Clone() => new HitsPageCountDto(this);
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private HitsPageCountDto(HitsPageCountDto original)
    {
        DocumentId = original.DocumentId;
        Pending = original.Pending;
        Total = original.Total;
    }

    public HitsPageCountDto()
    {
    }
}
