/*
 * Describes an operation that sets a per-source display title, naming the source by EntryId and
 * carrying the title as the "title" JSON property. Both strings are required. Equality, hashing
 * and ToString read them in the order EntryId, then Title, after the type check. Clone copies both
 * values into a fresh instance through a private constructor.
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
/// Set a per-source display title override that wins over the source file's own title.
/// </summary>
public sealed class OperationPayloadsSetTitleOverride : IEquatable<OperationPayloadsSetTitleOverride>
{
    /// <summary>
    /// Compared first in Equals and mixed first into the hash; it cannot differ between two
    /// non-null instances because no subclass can exist.
    /// </summary>
    private Type EqualityContract => typeof(OperationPayloadsSetTitleOverride);

    /// <summary>
    /// Source whose title override should change.
    /// </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// Title to display for this source.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder input = new StringBuilder();
        input.Append("OperationPayloadsSetTitleOverride");
        input.Append(" { ");
        // With EntryId "e7" and Title "Draft" the result is "OperationPayloadsSetTitleOverride {
        // EntryId = e7, Title = Draft }"; the trailing space is always added, since PrintMembers
        // returns true.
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
        // Guards against stack overflow when text forms nest; null strings print as empty text.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        input.Append("EntryId = ");
        input.Append(this.EntryId);
        input.Append(", Title = ");
        input.Append(this.Title);
        return true;
    }

    public static bool operator !=(
#nullable disable
        OperationPayloadsSetTitleOverride left,
        OperationPayloadsSetTitleOverride right
    ) => !(left == right);

    /// <summary>
    /// Both null gives true; exactly one null gives false, because the null-conditional call yields
    /// null and null == true is false.
    /// </summary>
    public static bool operator ==(
#nullable disable
        OperationPayloadsSetTitleOverride left,
        OperationPayloadsSetTitleOverride right
    ) => ReferenceEquals(left, right) || left?.Equals(right) == true;

    /// <inheritdoc />
    public override int GetHashCode() =>
        ((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.EntryId))
            * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.Title));

    /// <inheritdoc />
    public override bool Equals(
#nullable disable
        object obj
    ) => this.Equals(obj as OperationPayloadsSetTitleOverride);

    /// <inheritdoc />
    public
#nullable disable
        bool Equals(OperationPayloadsSetTitleOverride other)
    {
        // Ordinal, case-sensitive comparison. "Intro" and "intro" differ, so they also usually
        // hash differently, since GetHashCode combines the same EntryId and Title values.
        return ReferenceEquals(this, other)
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(this.EntryId, other.EntryId)
                && EqualityComparer<string>.Default.Equals(this.Title, other.Title)
            );
    }

    public OperationPayloadsSetTitleOverride Clone() => new(original: this);

    /// <summary>
    /// Allows construction without the required-member check that object initializers face; strings
    /// are immutable, so sharing their references is harmless.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSetTitleOverride(OperationPayloadsSetTitleOverride original)
    {
        this.EntryId = original.EntryId;
        this.Title = original.Title;
    }

    public OperationPayloadsSetTitleOverride() { }
}
