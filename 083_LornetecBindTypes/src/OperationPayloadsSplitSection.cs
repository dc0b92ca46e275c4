/*
 * Holds a split-section payload (sectionId, atIndex, optional title) as an immutable object that
 * System.Text.Json maps by the listed property names. Equality, hashing and ToString all walk the
 * same members in the same order, and Clone copies an instance through a private constructor.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class OperationPayloadsSplitSection : IEquatable<OperationPayloadsSplitSection>
{
    /// <summary>
    /// Equals and GetHashCode both fold in this type, so two instances match only when they report
    /// the same contract.
    /// </summary>
    private Type EqualityContract
    {
        get
        {
            return typeof(OperationPayloadsSplitSection);
        }
    }

    /// <summary>
    /// Unique LayoutSection ID to assign to the new section.
    /// </summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId
    {
        get
        {
            return field;
        }
        init
        {
            field = value;
        }
    }

    /// <summary>
    /// Index at which to split the section.  This is the index of the first item to be included in the new section.
    /// </summary>
    [JsonPropertyName("atIndex")]
    public required int AtIndex
    {
        get
        {
            return field;
        }
        init
        {
            field = value;
        }
    }

    /// <summary>
    /// Title of the new LayoutSection.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("title")]
    public string? Title
    {
        get
        {
            return field;
        }
        init
        {
            field = value;
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder sb = new();
        sb.Append("OperationPayloadsSplitSection");
        sb.Append(" { ");
        // PrintMembers always returns true, so the space is always written; with SectionId "s1",
        // AtIndex 3 and a null Title the text is "OperationPayloadsSplitSection { SectionId = s1,
        // AtIndex = 3, Title =  }", since appending a null object adds nothing.
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("SectionId = ");
        builder.Append((object?)this.SectionId);
        builder.Append(", AtIndex = ");
        builder.Append(this.AtIndex.ToString());
        builder.Append(", Title = ");
        builder.Append((object?)this.Title);
        return true;
    }

    public static bool operator !=(
        OperationPayloadsSplitSection? left,
        OperationPayloadsSplitSection? right
    )
    {
        return !(left == right);
    }

    public static bool operator ==(
        OperationPayloadsSplitSection? left,
        OperationPayloadsSplitSection? right
    )
    {
        // Two nulls are equal, a null left against a non-null right is unequal, and otherwise
        // Equals handles a null right.
        return left is null ? right is null : left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Folds the contract type, SectionId, AtIndex and Title in that fixed order, multiplying
        // the running value by -1521134295 before adding each hash; a null Title adds 0.
        return ((EqualityComparer<Type>.Default.GetHashCode(
                    this.EqualityContract
                ) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.SectionId)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.AtIndex)) * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(this.Title!);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as OperationPayloadsSplitSection);
    }

    /// <inheritdoc />
    public bool Equals(OperationPayloadsSplitSection? other)
    {
        // Reference identity short-circuits; otherwise every member must match, with strings
        // compared ordinally and case-sensitively.
        return (object)this == other
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(
                    this.SectionId,
                    other.SectionId
                )
                && EqualityComparer<int>.Default.Equals(this.AtIndex, other.AtIndex)
                && EqualityComparer<string?>.Default.Equals(this.Title, other.Title)
            );
    }

    public OperationPayloadsSplitSection Clone()
    {
        return new OperationPayloadsSplitSection(this);
    }

    /// <summary>
    /// SetsRequiredMembers lets Clone call this without an object initializer setting SectionId and
    /// AtIndex.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSplitSection(OperationPayloadsSplitSection original)
    {
        this.SectionId = original.SectionId;
        this.AtIndex = original.AtIndex;
        this.Title = original.Title;
    }

    /// <summary>
    /// The compiler makes callers set SectionId and AtIndex in an object initializer, since both
    /// are required.
    /// </summary>
    public OperationPayloadsSplitSection() { }
}
