/*
 * Groups a rule pack patch's optional template settings: nested index, cover and label objects, a
 * placeholder flag, a font, heading and body point sizes, and an object-typed document value. Each
 * setting is nullable, fixed after initialization, and skipped by System.Text.Json when null on
 * write. Equals and GetHashCode walk all eight backing fields in the same order through the
 * default equality comparers. Nested objects therefore compare by their own Equals, and the
 * document compares by whatever Equals its runtime value supplies. Clone copies the eight fields
 * into a new instance, which shares every nested object with the source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#nullable enable

public sealed class RulePackPatchTemplates : IEquatable<RulePackPatchTemplates>
{
    private readonly RulePackPatchTemplatesIndex? index;
    private readonly RulePackPatchTemplatesCover? cover;
    private readonly RulePackPatchTemplatesLabels? labels;
    private readonly bool? placeholderPointer;
    private readonly PdfFont? font;
    /// <summary>
    /// No range check is applied here. Any double, including zero, negative or NaN, is stored as
    /// given for either point size.
    /// </summary>
    private readonly double? headingSizePt;
    private readonly double? bodySizePt;
    /// <summary>
    /// Typed as object, so any JSON shape can be held. System.Text.Json reads such a property as a
    /// JsonElement, and equality and printing then depend on that runtime value.
    /// </summary>
    private readonly object? document;

    /// <summary>
    /// Constant for this sealed type, so it never separates two instances in Equals; GetHashCode
    /// only uses it as the hash seed.
    /// </summary>
    private Type runtimeType => typeof(RulePackPatchTemplates);

    [JsonPropertyName("index")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackPatchTemplatesIndex? Index
    {
        get => this.index;
        init => this.index = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("cover")]
    public RulePackPatchTemplatesCover? Cover
    {
        get => this.cover;
        init => this.cover = value;
    }

    [JsonPropertyName("labels")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackPatchTemplatesLabels? Labels
    {
        get => this.labels;
        init => this.labels = value;
    }

    [JsonPropertyName("placeholderPointer")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? PlaceholderPointer
    {
        get => this.placeholderPointer;
        init => this.placeholderPointer = value;
    }

    [JsonPropertyName("font")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PdfFont? Font
    {
        get => this.font;
        init => this.font = value;
    }

    [JsonPropertyName("headingSizePt")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? HeadingSizePt
    {
        get => this.headingSizePt;
        init => this.headingSizePt = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("bodySizePt")]
    public double? BodySizePt
    {
        get => this.bodySizePt;
        init => this.bodySizePt = value;
    }

    [JsonPropertyName("document")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Document
    {
        get => this.document;
        init => this.document = value;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(nameof(RulePackPatchTemplates));
        builder.Append(" { ");
        // PrintMembers always returns true, so the output always ends in " }" after the last
        // member.
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Guards against stack exhaustion, because printing a nested value such as Cover runs that
        // object's own PrintMembers recursively.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Index = ");
        // Casting to object? selects Append(object), which appends nothing for null and otherwise
        // the nested value's ToString.
        builder.Append((object?)this.Index);
        builder.Append(", Cover = ");
        builder.Append((object?)this.Cover);
        builder.Append(", Labels = ");
        builder.Append(Labels);
        builder.Append(", PlaceholderPointer = ");
        // Nullable ToString returns an empty string when unset, so a missing flag prints as
        // "PlaceholderPointer = ".
        builder.Append(this.PlaceholderPointer.ToString());
        builder.Append(", Font = ");
        builder.Append(this.Font.ToString());
        builder.Append(", HeadingSizePt = ");
        // An unset size prints nothing, and a set one uses the current culture's number format,
        // e.g. 12.5 may print as "12,5".
        builder.Append(this.HeadingSizePt.ToString());
        builder.Append(", BodySizePt = ");
        builder.Append(this.BodySizePt.ToString());
        builder.Append(", Document = ");
        // Goes through Append(object), so a null document appends nothing and any other value
        // prints its own ToString.
        builder.Append(this.Document);
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(
        RulePackPatchTemplates? left,
        RulePackPatchTemplates? right)
    {
        return !(left == right);
    }

    /// <inheritdoc />
    public static bool operator ==(
        RulePackPatchTemplates? left,
        RulePackPatchTemplates? right)
    {
        // Same instance or both null gives true. Otherwise a non-null left delegates to Equals,
        // and a null left against a non-null right gives false.
        return object.ReferenceEquals(left, right)
            || (left is not null && left.Equals(right));
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Starts from the type hash, then for each of the eight fields in declaration order
        // computes h = h * -1521134295 + fieldHash. A null field adds 0, so two instances with
        // every field null hash alike.
        return ((((((((EqualityComparer<Type>.Default.GetHashCode(
                    this.runtimeType) * -1521134295 + EqualityComparer<
                        RulePackPatchTemplatesIndex?>.Default
                .GetHashCode(this.index))
                * -1521134295 + EqualityComparer<RulePackPatchTemplatesCover?>
                .Default.GetHashCode(this.cover)) * -1521134295 + EqualityComparer<
                        RulePackPatchTemplatesLabels?>.Default
                .GetHashCode(this.labels)) * -1521134295 + EqualityComparer<bool?>
                    .Default.GetHashCode(this.placeholderPointer)) * -1521134295
                        + EqualityComparer<PdfFont?>.Default.GetHashCode(
                            this.font)) * -1521134295 + EqualityComparer<double?>
                                .Default.GetHashCode(this.headingSizePt)) * -1521134295
                                    + EqualityComparer<double?>.Default.GetHashCode(
                                        this.bodySizePt)) * -1521134295
                                            + EqualityComparer<object?>.Default.GetHashCode(
                                            this.document));
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // A non-RulePackPatchTemplates argument becomes null through the as cast and compares
        // unequal.
        return this.Equals(obj as RulePackPatchTemplates);
    }

    /// <inheritdoc />
    public bool Equals(RulePackPatchTemplates? other)
    {
        // Checks the fields in the same order as GetHashCode and stops at the first mismatch. The
        // double? comparer uses Double.Equals, so NaN matches NaN here.
        return object.ReferenceEquals(this, other) || (other is not null
            && this.runtimeType == other.runtimeType
            && EqualityComparer<RulePackPatchTemplatesIndex?>.Default.Equals(
                this.index,
                other.index)
            && EqualityComparer<RulePackPatchTemplatesCover?>.Default.Equals(
                this.cover,
                other.cover)
            && EqualityComparer<RulePackPatchTemplatesLabels?>.Default.Equals(
                this.labels,
                other.labels)
            && EqualityComparer<bool?>.Default.Equals(
                this.placeholderPointer,
                other.placeholderPointer)
            && EqualityComparer<PdfFont?>.Default.Equals(this.font, other.font)
            && EqualityComparer<double?>.Default.Equals(
                this.headingSizePt,
                other.headingSizePt)
            && EqualityComparer<double?>.Default.Equals(
                this.bodySizePt,
                other.bodySizePt)
            && EqualityComparer<object?>.Default.Equals(
                this.document,
                other.document));
    }

    /// <summary>
    /// Returns a clone of the current record.
    /// </summary>
    public RulePackPatchTemplates Clone()
    {
        // Shallow copy: index, cover, labels, font and document values are shared with the source,
        // not duplicated.
        return new RulePackPatchTemplates(this);
    }

    private RulePackPatchTemplates(
        RulePackPatchTemplates original)
    {
        // Runs the same initialization call as the public constructor before the eight fields are
        // copied.
        Context.Default.EnsureInitialized();
        this.index = original.index;
        this.cover = original.cover;
        this.labels = original.labels;
        this.placeholderPointer = original.placeholderPointer;
        this.font = original.font;
        this.headingSizePt = original.headingSizePt;
        this.bodySizePt = original.bodySizePt;
        this.document = original.document;
    }

    /// <summary>
    /// Creates a new <see cref="RulePackPatchTemplates"/> instance.
    /// </summary>
    public RulePackPatchTemplates()
    {
        // Properties can only be set after this runs, through object initializers or the JSON
        // deserializer, because each has only an init accessor.
        Context.Default.EnsureInitialized();
    }
}
