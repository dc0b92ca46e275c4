/*
 * Holds two counts, applied and discarded, as an immutable JSON-mapped value that HitsPageDto
 * carries in its optional Previous member. It has member-wise equality, a matching hash and a
 * copying Clone.
 */
namespace Lornetec.Bind.Types;

public sealed class HitsPagePreviousDto : System.IEquatable<HitsPagePreviousDto>
{
    private System.Type EqualityContract => typeof(HitsPagePreviousDto);
    [System.Text.Json.Serialization.JsonPropertyName("applied")]
    public required int Applied { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("discarded")]
    public required int Discarded { get; init; }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("HitsPagePreviousDto");
        builder.Append(" { ");
        // With Applied 3 and Discarded 1, this produces HitsPagePreviousDto { Applied = 3,
        // Discarded = 1 }.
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
        builder.Append("Applied = ");
        builder.Append(Applied.ToString());
        builder.Append(", Discarded = ");
        builder.Append(Discarded.ToString());
        return true;
    }

    public static bool operator !=(HitsPagePreviousDto left, HitsPagePreviousDto right) => !(left == right);
    public static bool operator ==(HitsPagePreviousDto left, HitsPagePreviousDto right)
        => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

    public override int GetHashCode()
        => (System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Applied)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Discarded);
    public override bool Equals(object? obj) => Equals(obj as HitsPagePreviousDto);
    /// <summary>
    /// Because equality is by value, two HitsPageDto instances that hold separate but matching
    /// Previous objects still agree on that member.
    /// </summary>
    public bool Equals(HitsPagePreviousDto? other)
        => ReferenceEquals(this, other) || (!(other is null) && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Applied, other.Applied) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Discarded, other.Discarded));
    /// <summary>
    /// Both members are ints, so the clone is fully independent of the original.
    /// </summary>
    public HitsPagePreviousDto Clone() => new HitsPagePreviousDto(this);
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private HitsPagePreviousDto(HitsPagePreviousDto original)
    {
        Applied = original.Applied;
        Discarded = original.Discarded;
    }

    public HitsPagePreviousDto()
    {
    }
}
