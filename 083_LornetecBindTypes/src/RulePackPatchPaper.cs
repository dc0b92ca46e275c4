/*
 * Holds an immutable, all-optional paper policy made of a size value and a fit-to-standard-pages
 * flag, which System.Text.Json reads and writes as "size" and "fitStandardPages" and leaves out of
 * written JSON when null. Values are set only through init accessors during construction or copied
 * by Clone. Equality, hashing and ToString all read the same two backing fields, so instances with
 * equal values compare equal and hash alike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#nullable enable

/// <summary>
/// A rule pack's optional paper-target policy.
/// </summary>
public sealed class RulePackPatchPaper : IEquatable<RulePackPatchPaper>
{
    private readonly PaperPolicySize? size;
    private readonly bool? fitStandardPages;

    /// <summary>
    /// Always typeof(RulePackPatchPaper) for this sealed class, so the runtime-type check in Equals
    /// never tells two instances apart; it only seeds the hash.
    /// </summary>
    private Type runtimeType => typeof(RulePackPatchPaper);

    [JsonPropertyName("size")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PaperPolicySize? Size
    {
        get => this.size;
        init => this.size = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("fitStandardPages")]
    public bool? FitStandardPages
    {
        get => this.fitStandardPages;
        init => this.fitStandardPages = value;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(nameof(RulePackPatchPaper));
        builder.Append(" { ");
        // PrintMembers always returns true, so a space always precedes the closing brace, e.g.
        // "RulePackPatchPaper { Size = ..., FitStandardPages = True }".
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, instead
        // of overflowing while printing nested values.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Size = ");
        builder.Append(this.Size.ToString());
        builder.Append(", FitStandardPages = ");
        // An unset bool? prints as an empty string, giving "FitStandardPages = " with nothing
        // after it.
        builder.Append(this.FitStandardPages.ToString());
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(
        RulePackPatchPaper? left,
        RulePackPatchPaper? right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(
        RulePackPatchPaper? left,
        RulePackPatchPaper? right)
    {
        // Same instance or both null gives true. A null left with a non-null right gives false
        // without calling Equals.
        return object.ReferenceEquals(left, right)
            || (left is not null && left.Equals(right));
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Folds in order: h = typeHash; h = h * -1521134295 + sizeHash; h = h * -1521134295 +
        // flagHash. A null field contributes 0.
        return ((EqualityComparer<Type>.Default.GetHashCode(
                    this.runtimeType)
                * -1521134295 + EqualityComparer<PaperPolicySize?>.Default
                .GetHashCode(this.size)) * -1521134295
                    + EqualityComparer<bool?>.Default.GetHashCode(
                    this.fitStandardPages));
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // Any argument that is not a RulePackPatchPaper becomes null through the as cast and so
        // compares unequal.
        return this.Equals(obj as RulePackPatchPaper);
    }

    /// <inheritdoc />
    public bool Equals(RulePackPatchPaper? other)
    {
        return object.ReferenceEquals(this, other) || (other is not null
            && this.runtimeType == other.runtimeType
            && EqualityComparer<PaperPolicySize?>.Default.Equals(
                this.size,
                other.size)
            && EqualityComparer<bool?>.Default.Equals(
                this.fitStandardPages,
                other.fitStandardPages));
    }

    /// <summary>
    /// Returns a clone of the current record.
    /// </summary>
    public RulePackPatchPaper Clone()
    {
        // Copies the field values into a new instance. Any reference-type value is shared, not
        // duplicated.
        return new RulePackPatchPaper(this);
    }

    private RulePackPatchPaper(
        RulePackPatchPaper original)
    {
        // Makes the same Context.Default.EnsureInitialized call as the public constructor, so both
        // new and cloned instances go through it.
        Context.Default.EnsureInitialized();
        this.size = original.size;
        this.fitStandardPages = original.fitStandardPages;
    }

    /// <summary>
    /// Creates a new <see cref="RulePackPatchPaper"/> instance.
    /// </summary>
    public RulePackPatchPaper()
    {
        Context.Default.EnsureInitialized();
    }
}
