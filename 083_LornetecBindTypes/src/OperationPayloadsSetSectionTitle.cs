/*
 * Holds the payload of a section-rename operation: the target section id and the new title, read
 * from and written to the "sectionId" and "title" JSON properties. Equality, hashing and the text
 * form all work from the exact type plus those two strings. As a result, two payloads holding the
 * same values compare equal and hash alike. Clone copies both values into a new instance.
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
/// Rename a section.
/// </summary>
public sealed class OperationPayloadsSetSectionTitle : IEquatable<OperationPayloadsSetSectionTitle>
{
    /// <summary>
    /// Type tag that Equals checks and GetHashCode mixes in first; because the class is sealed, it
    /// is always this exact type.
    /// </summary>
    private Type EqualityContract => typeof(OperationPayloadsSetSectionTitle);

    /// <summary>
    /// Section to target.
    /// </summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId { get; init; }

    /// <summary>
    /// New section title.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder input = new StringBuilder();
        input.Append("OperationPayloadsSetSectionTitle");
        input.Append(" { ");
        // PrintMembers always returns true, so a space is always added before the closing brace:
        // SectionId "s1" and Title "Intro" give "OperationPayloadsSetSectionTitle { SectionId =
        // s1, Title = Intro }".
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
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, rather
        // than overflowing it; a null member appends nothing.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        input.Append("SectionId = ");
        input.Append(this.SectionId);
        input.Append(", Title = ");
        input.Append(this.Title);
        return true;
    }

    public static bool operator !=(
#nullable disable
        OperationPayloadsSetSectionTitle left,
        OperationPayloadsSetSectionTitle right
    ) => !(left == right);

    /// <summary>
    /// True when both are the same reference, including when both are null; a null left with a
    /// non-null right gives false, because left?.Equals yields null rather than true.
    /// </summary>
    public static bool operator ==(
#nullable disable
        OperationPayloadsSetSectionTitle left,
        OperationPayloadsSetSectionTitle right
    ) => ReferenceEquals(left, right) || left?.Equals(right) == true;

    /// <inheritdoc />
    public override int GetHashCode() =>
        ((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.SectionId))
            * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.Title));

    /// <inheritdoc />
    public override bool Equals(
#nullable disable
        object obj
    ) => this.Equals(obj as OperationPayloadsSetSectionTitle);

    /// <inheritdoc />
    public
#nullable disable
        bool Equals(OperationPayloadsSetSectionTitle other)
    {
        // Compares the same values that GetHashCode combines, in the same order: the type, then
        // SectionId, then Title, with each step multiplied by -1521134295. Equal payloads
        // therefore always hash alike. Strings are compared ordinally and case-sensitively.
        return ReferenceEquals(this, other)
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(this.SectionId, other.SectionId)
                && EqualityComparer<string>.Default.Equals(this.Title, other.Title)
            );
    }

    public OperationPayloadsSetSectionTitle Clone() => new(original: this);

    /// <summary>
    /// Lets Clone build an instance without an object initializer that sets the required members.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSetSectionTitle(OperationPayloadsSetSectionTitle original)
    {
        this.SectionId = original.SectionId;
        this.Title = original.Title;
    }

    public OperationPayloadsSetSectionTitle() { }
}
