/*
 * Holds an operation that carries an audience-list update payload, read from and written to the
 * JSON property "payload". Equality, hashing and the printed form each start from the base
 * Operation result and then fold in Payload, so two instances match only when both the base state
 * and the payloads match.
 */
#nullable enable
using Lornetec.Bind.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// <para>Apply an <see cref="Operation"/> of type <c>UpdateAudienceList</c> to add/remove/replace recipients.</para>
///
/// <para>Payload: <see cref="OperationPayloadsUpdateAudienceList"/>.</para>
///
/// <para>Result: <see cref="OperationResult"/> with patch audience.recipients.</para>
/// </summary>
public sealed record OperationUpdateAudienceList : Operation, IEquatable<OperationUpdateAudienceList>
{
    /// <summary>
    /// Returns this concrete type, so an instance of another Operation subtype with identical base
    /// values does not compare equal to this one.
    /// </summary>
    protected override Type EqualityContract
        => typeof(OperationUpdateAudienceList);

    [JsonPropertyName("payload")]
    public required OperationPayloadsUpdateAudienceList Payload { get; init; }


    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(nameof(OperationUpdateAudienceList));
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// The ", " separator is added only when the base printed something, which avoids a leading
    /// comma. Returning true makes ToString add a space before the closing brace, giving for
    /// example "OperationUpdateAudienceList { &lt;base members&gt;, Payload = ... }".
    /// </summary>
    protected override bool PrintMembers(System.Text.StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }

        builder.Append("Payload = ");
        builder.Append(this.Payload);
        return true;
    }

    public override int GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsUpdateAudienceList>.Default.GetHashCode(this.Payload);

    /// <summary>
    /// Payload is compared only after base.Equals succeeds, and the null-forgiving access to other
    /// assumes that base.Equals succeeds only for a non-null argument.
    /// </summary>
    public bool Equals(OperationUpdateAudienceList? other)
        => ReferenceEquals(this, other) || (
            base.Equals(other)
            && EqualityComparer<OperationPayloadsUpdateAudienceList>.Default.Equals(this.Payload, other!.Payload)
        );

    /// <summary>
    /// The copy constructor copies the base state and then the Payload reference, so a copy shares
    /// the same payload object.
    /// </summary>
    [SetsRequiredMembers]
    private OperationUpdateAudienceList(OperationUpdateAudienceList original)
        : base(original)
    {
        this.Payload = original.Payload;
    }

    /// <summary>
    /// Callers must still set the required Payload, for example in an object initializer.
    /// </summary>
    public OperationUpdateAudienceList()
    {
    }
}
