/*
 * Holds one trail entry as an immutable JSON shape. System.Text.Json reads and writes its
 * init-only properties under the names given by the attributes, and leaves out the optional ones
 * while they are null. Equals, the == and != operators and GetHashCode all walk the class type and
 * then the same eleven properties in the same order, so equality is by content, not by reference.
 * ToString hands a StringBuilder to PrintMembers to build a "MarkTrailRecordDto { Transition =
 * ..., OpKind = ... }" dump, and Clone makes a member-by-member copy through a private copy
 * constructor.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Bind.Types;

/// <summary>
/// The class is sealed, so no subclass can change the equality contract. Equals(object) casts with
/// as, so null or any other type compares unequal. The == operator treats two nulls as equal and a
/// null against a non-null as unequal before it ever calls Equals.
/// </summary>
public sealed class MarkTrailRecordDto : global::System.IEquatable<MarkTrailRecordDto>
{
    /// <summary>
    /// This is always typeof(MarkTrailRecordDto). Because the class is sealed, the type check in
    /// Equals always passes for two non-null instances. Its hash seeds the GetHashCode chain, where
    /// each step multiplies by -1521134295 and adds the next member's hash, wrapping on overflow in
    /// the default unchecked context.
    /// </summary>
    private global::System.Type EqualityContractType => typeof(MarkTrailRecordDto);

    /// <summary>
    /// Required members must be set in any object initializer, so new MarkTrailRecordDto { ... }
    /// does not compile unless Transition, Actor, At, TxId, OperationId and OpKind are all given.
    /// These members carry no JsonIgnore, so the null omission used on the optional properties does
    /// not apply to them.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("transition")]
    public required global::Lornetec.Bind.Types.HistoryTransition Transition { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("actor")]
    public required string Actor { get; init; }

    /// <summary>
    /// At is kept as a plain string, and nothing in this class parses it or checks its format.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("at")]
    public required string At { get; init; }

    /// <summary>
    /// TxId is a non-nullable int, so it takes part in equality and hashing by value and is printed
    /// through int.ToString.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("txId")]
    public required int TxId { get; init; }

    /// <summary>
    /// WhenWritingNull leaves the "criteria" key out of the serialized object while Criteria is
    /// null. On reading, an absent key leaves the property at null.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("criteria")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public global::Lornetec.Bind.Types.BulkCriteria? Criteria { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("amended")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public global::Lornetec.Bind.Types.HistoryRecordAmendedDto? Amended { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("notFor")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? NotFor { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("note")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("carried")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public global::Lornetec.Bind.Types.MarkCarry? Carried { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("opKind")]
    public required global::Lornetec.Bind.Types.OperationKind OpKind { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("MarkTrailRecordDto");
        builder.Append(" { ");
        // PrintMembers always returns true, so the space before the closing brace is always
        // appended, giving output such as "MarkTrailRecordDto { Transition = X, ..., OpKind = Y
        // }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>Prints the members of this class to <paramref name="builder" />.</summary>
    private bool PrintMembers(global::System.Text.StringBuilder builder)
    {
        // This call throws InsufficientExecutionStackException when the stack is nearly used up.
        // That stops deeply nested ToString calls through members such as Criteria or Amended from
        // overflowing the stack.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("Transition = ");
        builder.Append(Transition.ToString());
        builder.Append(", Actor = ");
        // The cast to object selects StringBuilder.Append(object), which appends nothing for null,
        // so a null Actor prints as "Actor = " with nothing after it. The same holds for the other
        // object-cast members below.
        builder.Append((object?)Actor);
        builder.Append(", At = ");
        builder.Append((object?)At);
        builder.Append(", TxId = ");
        builder.Append(TxId.ToString());
        builder.Append(", Criteria = ");
        builder.Append((object?)Criteria);
        builder.Append(", Amended = ");
        builder.Append((object?)Amended);
        builder.Append(", NotFor = ");
        builder.Append((object?)NotFor);
        builder.Append(", Note = ");
        builder.Append((object?)Note);
        builder.Append(", Carried = ");
        builder.Append(Carried);
        builder.Append(", OperationId = ");
        builder.Append((object?)OperationId);
        builder.Append(", OpKind = ");
        builder.Append(OpKind.ToString());

        // Returning true tells ToString that members were written and that a trailing space is
        // needed.
        return true;
    }

    /// <summary>Performs an inequality check on MarkTrailRecordDto values by structural equality.</summary>
    public static bool operator !=(MarkTrailRecordDto? left, MarkTrailRecordDto? right) => !(left == right);

    /// <summary>Performs an equality check on MarkTrailRecordDto values by structural equality.</summary>
    public static bool operator ==(MarkTrailRecordDto? left, MarkTrailRecordDto? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc/>
    public override int GetHashCode()
        => (((((((((((global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContractType) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.HistoryTransition>.Default.GetHashCode(this.Transition)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.Actor)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.At)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this.TxId)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.BulkCriteria?>.Default.GetHashCode(this.Criteria)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.HistoryRecordAmendedDto?>.Default.GetHashCode(this.Amended)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.NotFor)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.Note)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.MarkCarry?>.Default.GetHashCode(this.Carried)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.OperationId)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.OperationKind>.Default.GetHashCode(this.OpKind));

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    /// <param name="obj">The object to compare with the current object.</param>
    public override bool Equals(object? obj) => this.Equals(obj as MarkTrailRecordDto);

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    /// <param name="other">The object to compare with the current object.</param>
    public bool Equals(MarkTrailRecordDto? other)
        => other is not null
        && EqualityContractType == other.EqualityContractType
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.HistoryTransition>.Default.Equals(this.Transition, other.Transition)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.Actor, other.Actor)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.At, other.At)
        && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(this.TxId, other.TxId)
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.BulkCriteria?>.Default.Equals(this.Criteria, other.Criteria)
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.HistoryRecordAmendedDto?>.Default.Equals(this.Amended, other.Amended)
        && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.NotFor, other.NotFor)
        && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.Note, other.Note)
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.MarkCarry?>.Default.Equals(this.Carried, other.Carried)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.OperationId, other.OperationId)
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.OperationKind>.Default.Equals(this.OpKind, other.OpKind);

    /// <summary>Creates a new MarkTrailRecordDto that is a copy of the current instance.</summary>
    public MarkTrailRecordDto Clone() => new MarkTrailRecordDto(this);

    /// <summary>Initializes a new instance of the <see cref="MarkTrailRecordDto" /> class.</summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private MarkTrailRecordDto(MarkTrailRecordDto original)
    {
        // Each property value is copied as it stands, so strings and any reference-typed members
        // are shared between the original and the clone rather than duplicated. The
        // SetsRequiredMembers attribute lets Clone call this constructor without an object
        // initializer that sets the required members.
        Transition = original.Transition;
        Actor = original.Actor;
        At = original.At;
        TxId = original.TxId;
        Criteria = original.Criteria;
        Amended = original.Amended;
        NotFor = original.NotFor;
        Note = original.Note;
        Carried = original.Carried;
        OperationId = original.OperationId;
        OpKind = original.OpKind;
    }

    /// <summary>Initializes a new instance of the <see cref="MarkTrailRecordDto" /> class.</summary>
    public MarkTrailRecordDto()
    {
    }
}
