/*
 * Describes an optional cover template: a layout string, an enabled flag, a list of cover field
 * uses and a crest flag. Each is nullable, fixed after initialization, and left out of written
 * JSON when null. Equals and GetHashCode cover the four fields in the same order, and Clone copies
 * them into a new instance that shares the same list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#nullable enable

public sealed class RulePackPatchTemplatesCover : IEquatable<RulePackPatchTemplatesCover>
{
    private readonly string? layout;
    private readonly bool? enabled;
    /// <summary>
    /// Held by reference: Clone shares this list with the source, and equality calls the list
    /// object's own Equals rather than comparing its elements one by one.
    /// </summary>
    private readonly IReadOnlyList<CoverFieldUse>? fields;
    private readonly bool? crest;

    /// <summary>
    /// Always the same type for this sealed class, so it only seeds the hash and never decides
    /// equality.
    /// </summary>
    private Type runtimeType => typeof(RulePackPatchTemplatesCover);

    [JsonPropertyName("layout")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Layout
    {
        get => this.layout;
        init => this.layout = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("enabled")]
    public bool? Enabled
    {
        get => this.enabled;
        init => this.enabled = value;
    }

    [JsonPropertyName("fields")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<CoverFieldUse>? Fields
    {
        get => this.fields;
        init => this.fields = value;
    }

    [JsonPropertyName("crest")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Crest
    {
        get => this.crest;
        init => this.crest = value;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(nameof(RulePackPatchTemplatesCover));
        builder.Append(" { ");
        // PrintMembers always returns true, so a space is always written before the closing brace.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Stops with InsufficientExecutionStackException rather than a stack overflow if nested
        // printing runs too deep.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Layout = ");
        // Casting to object? selects Append(object), so a null layout appends nothing.
        builder.Append((object?)this.Layout);
        builder.Append(", Enabled = ");
        builder.Append(this.Enabled.ToString());
        builder.Append(", Fields = ");
        // Appended as an object, so this prints the list's own ToString, not each CoverFieldUse.
        builder.Append(Fields);
        builder.Append(", Crest = ");
        // An unset flag prints as an empty string, e.g. "Crest = " with nothing after it.
        builder.Append(this.Crest.ToString());
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(
        RulePackPatchTemplatesCover? left,
        RulePackPatchTemplatesCover? right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(
        RulePackPatchTemplatesCover? left,
        RulePackPatchTemplatesCover? right)
    {
        // Same instance or both null gives true; a null left with a non-null right gives false.
        return object.ReferenceEquals(left, right)
            || (left is not null && left.Equals(right));
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Each field folds in as h = h * -1521134295 + fieldHash, in the order layout, enabled,
        // fields, crest. Null fields add 0.
        return ((((EqualityComparer<Type>.Default.GetHashCode(
                    this.runtimeType) * -1521134295 + EqualityComparer<string?>
                        .Default.GetHashCode(this.layout))
                * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(
                    this.enabled)) * -1521134295 + EqualityComparer<
                        IReadOnlyList<CoverFieldUse>?>.Default
                .GetHashCode(this.fields))
                * -1521134295 + EqualityComparer<bool?>.Default.GetHashCode(
                    this.crest));
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // Arguments of any other type become null through the as cast and compare unequal.
        return this.Equals(obj as RulePackPatchTemplatesCover);
    }

    /// <inheritdoc />
    public bool Equals(RulePackPatchTemplatesCover? other)
    {
        // Layout compares with the default string comparer, which is ordinal and case-sensitive,
        // so "Grid" and "grid" differ. The chain stops at the first mismatching field.
        return object.ReferenceEquals(this, other) || (other is not null
            && this.runtimeType == other.runtimeType
            && EqualityComparer<string?>.Default.Equals(this.layout, other.layout)
            && EqualityComparer<bool?>.Default.Equals(this.enabled, other.enabled)
            && EqualityComparer<IReadOnlyList<CoverFieldUse>?>.Default.Equals(
                this.fields,
                other.fields)
            && EqualityComparer<bool?>.Default.Equals(this.crest, other.crest));
    }

    /// <summary>
    /// Returns a clone of the current record.
    /// </summary>
    public RulePackPatchTemplatesCover Clone()
    {
        // Produces a new instance with the same four values, and the fields list is shared rather
        // than copied.
        return new RulePackPatchTemplatesCover(this);
    }

    private RulePackPatchTemplatesCover(
        RulePackPatchTemplatesCover original)
    {
        // Makes the same initialization call as the public constructor, so cloned instances get it
        // too.
        Context.Default.EnsureInitialized();
        this.layout = original.layout;
        this.enabled = original.enabled;
        this.fields = original.fields;
        this.crest = original.crest;
    }

    /// <summary>
    /// Creates a new <see cref="RulePackPatchTemplatesCover"/> instance.
    /// </summary>
    public RulePackPatchTemplatesCover()
    {
        // Properties are filled afterwards only by object initializers or the JSON deserializer,
        // since each has only an init accessor.
        Context.Default.EnsureInitialized();
    }
}
