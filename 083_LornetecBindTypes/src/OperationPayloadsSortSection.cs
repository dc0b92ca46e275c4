/*
 * Holds the payload of an operation that reorders a section's direct children: the section id,
 * sent as "sectionId", and a sort key, sent as "by". Equality and hashing use the exact type, the
 * id and the key, in that order. ToString lists the same two values, and Clone copies them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Reorder a section's immediate children.
/// </summary>
public sealed class OperationPayloadsSortSection : IEquatable<OperationPayloadsSortSection>
{
    private Type EqualityContract => typeof(OperationPayloadsSortSection);

    /// <summary>
    /// Section to reorder.
    /// </summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId { get; init; }

    /// <summary>
    /// Sort key for the section's children; declared non-nullable, and every object initializer
    /// must set it.
    /// </summary>
    [JsonPropertyName("by")]
    public required OperationPayloadsSortSectionBy By { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder input = new StringBuilder();
        input.Append("OperationPayloadsSortSection");
        input.Append(" { ");
        // A SectionId of "s2" yields "OperationPayloadsSortSection { SectionId = s2, By = "
        // followed by the key's own ToString text and " }".
        if (this.PrintMembers(input))
        {
            input.Append(' ');
        }

        input.Append('}');
        return input.ToString();
    }

    private
#nullable disable
        bool PrintMembers(StringBuilder input)
    {
        // Throws InsufficientExecutionStackException instead of overflowing when the stack runs
        // low.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        input.Append("SectionId = ");
        input.Append(this.SectionId);
        input.Append(", By = ");
        input.Append(this.By);
        return true;
    }

    public static bool operator !=(
#nullable disable
        OperationPayloadsSortSection left,
        OperationPayloadsSortSection right
    ) => !(left == right);

    /// <summary>
    /// Null-tolerant: two nulls compare equal, and a null compared with an instance does not.
    /// </summary>
    public static bool operator ==(
#nullable disable
        OperationPayloadsSortSection left,
        OperationPayloadsSortSection right
    ) => ReferenceEquals(left, right) || left?.Equals(right) == true;

    /// <inheritdoc />
    public override int GetHashCode() =>
        ((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.SectionId))
            * -1521134295
            + EqualityComparer<OperationPayloadsSortSectionBy>.Default.GetHashCode(this.By));

    /// <inheritdoc />
    public override bool Equals(
#nullable disable
        object obj
    ) => this.Equals(obj as OperationPayloadsSortSection);

    /// <inheritdoc />
    public
#nullable disable
        bool Equals(OperationPayloadsSortSection other)
    {
        // By is compared with its type's default equality, the same comparer whose hash
        // GetHashCode mixes in after SectionId, which keeps equal payloads hashing alike.
        return ReferenceEquals(this, other)
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(this.SectionId, other.SectionId)
                && EqualityComparer<OperationPayloadsSortSectionBy>.Default.Equals(
                    this.By,
                    other.By
                )
            );
    }

    public OperationPayloadsSortSection Clone() => new(original: this);

    /// <summary>
    /// Copies both values without requiring an object initializer to set the required members.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSortSection(OperationPayloadsSortSection original)
    {
        this.SectionId = original.SectionId;
        this.By = original.By;
    }

    public OperationPayloadsSortSection() { }
}
