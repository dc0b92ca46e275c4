/*
 * Carries one page of hits as an immutable JSON-mapped value. It holds the hit items, lists of
 * runs and per-document counts, a total, a revision number, and the optional Blocking, Previous,
 * Next and RemovedIds members. The optional members are left out of serialized JSON when null,
 * while every required member must be present when deserializing. Equality, hashing and Clone
 * treat each list as a single object rather than as a sequence of elements, so a clone shares its
 * lists with the original. When the lists are List<T> instances or arrays, two pages built from
 * separate lists with matching contents are not equal.
 */
namespace Lornetec.Bind.Types;

public sealed class HitsPageDto : System.IEquatable<HitsPageDto>
{
    private System.Type EqualityContract => typeof(HitsPageDto);
    [System.Text.Json.Serialization.JsonPropertyName("counts")]
    public required System.Collections.Generic.IReadOnlyList<HitsPageCountDto> Counts { get; init; }
    /// <summary>
    /// WhenWritingNull drops the "blocking" key from the output when the value is null, and a
    /// missing key on reading leaves it null. Previous, Next and RemovedIds behave the same way,
    /// and the order of their attributes has no effect.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("blocking")]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public int? Blocking { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("previous")]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public HitsPagePreviousDto? Previous { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("runs")]
    public required System.Collections.Generic.IReadOnlyList<FindRunDto> Runs { get; init; }
    /// <summary>
    /// Nothing checks that Items.Count agrees with Total or with any value in Counts, so each can
    /// be set independently.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("items")]
    public required System.Collections.Generic.IReadOnlyList<HitDto> Items { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("total")]
    public required int Total { get; init; }
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    [System.Text.Json.Serialization.JsonPropertyName("next")]
    public string? Next { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("revision")]
    public required int Revision { get; init; }
    /// <summary>
    /// A null value, which is omitted from JSON, is not the same as an empty list. Equals treats
    /// the two as unequal, and an empty list is still written as [].
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("removedIds")]
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public System.Collections.Generic.IReadOnlyList<string>? RemovedIds { get; init; }
    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("HitsPageDto");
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
        builder.Append("Counts = ");
        // Appending a list calls that list's own ToString, which for List<T> or an array prints
        // the type name instead of the elements. A null Blocking, Previous, Next or RemovedIds
        // appends nothing, so the output reads, for example, "Next = , Revision = 4".
        builder.Append(Counts);
        builder.Append(", Blocking = ");
        builder.Append(Blocking);
        builder.Append(", Previous = ");
        // A non-null Previous prints through its own ToString, which nests HitsPagePreviousDto {
        // Applied = 3, Discarded = 1 } inside this output.
        builder.Append(Previous);
        builder.Append(", Runs = ");
        builder.Append(Runs);
        builder.Append(", Items = ");
        builder.Append(Items);
        builder.Append(", Total = ");
        builder.Append(Total.ToString());
        builder.Append(", Next = ");
        builder.Append((object?)Next);
        builder.Append(", Revision = ");
        builder.Append(Revision.ToString());
        builder.Append(", RemovedIds = ");
        builder.Append(RemovedIds);
        return true;
    }

    public static bool operator !=(HitsPageDto? left, HitsPageDto? right) => !(left == right);
    /// <summary>
    /// The parameters are nullable here, but the behavior matches the other types. Two nulls are
    /// equal, a null left with a non-null right is unequal, and otherwise Equals handles the right
    /// side.
    /// </summary>
    public static bool operator ==(HitsPageDto? left, HitsPageDto? right)
        => ReferenceEquals(left, right) || (!(left is null) && left.Equals(right));

    public override int GetHashCode()
        => ((((((((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<HitsPageCountDto>>.Default.GetHashCode(Counts)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Nullable<int>>.Default.GetHashCode(Blocking)) * -1521134295 + System.Collections.Generic.EqualityComparer<HitsPagePreviousDto?>.Default.GetHashCode(Previous)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<FindRunDto>>.Default.GetHashCode(Runs)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<HitDto>>.Default.GetHashCode(Items)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Total)) * -1521134295 + System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(Next)) * -1521134295 + System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(Revision)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<string>?>.Default.GetHashCode(RemovedIds);
    public override bool Equals(object? obj) => Equals(obj as HitsPageDto);
    /// <summary>
    /// Previous is compared by value through HitsPagePreviousDto.Equals. The three list members and
    /// RemovedIds are compared through each list object's own Equals, which for List&lt;T&gt; and
    /// arrays means the same instance.
    /// </summary>
    public bool Equals(HitsPageDto? other)
        => ReferenceEquals(this, other) || (!(other is null) && this.EqualityContract == other.EqualityContract && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<HitsPageCountDto>>.Default.Equals(Counts, other.Counts) && System.Collections.Generic.EqualityComparer<System.Nullable<int>>.Default.Equals(Blocking, other.Blocking) && System.Collections.Generic.EqualityComparer<HitsPagePreviousDto?>.Default.Equals(Previous, other.Previous) && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<FindRunDto>>.Default.Equals(Runs, other.Runs) && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<HitDto>>.Default.Equals(Items, other.Items) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Total, other.Total) && System.Collections.Generic.EqualityComparer<string?>.Default.Equals(Next, other.Next) && System.Collections.Generic.EqualityComparer<int>.Default.Equals(Revision, other.Revision) && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<string>?>.Default.Equals(RemovedIds, other.RemovedIds));
    /// <summary>
    /// Clone makes a shallow copy, so the new page points at the same lists and the same Previous
    /// instance. A change made to a list through a mutable reference shows up in both pages.
    /// </summary>
    public HitsPageDto Clone() => new HitsPageDto(this);
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private HitsPageDto(HitsPageDto original)
    {
        Counts = original.Counts;
        Blocking = original.Blocking;
        Previous = original.Previous;
        Runs = original.Runs;
        Items = original.Items;
        Total = original.Total;
        Next = original.Next;
        Revision = original.Revision;
        RemovedIds = original.RemovedIds;
    }

    public HitsPageDto()
    {
    }
}
