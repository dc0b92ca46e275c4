/*
 * Describes an operation that points a source entry at a different document. It carries three
 * required values (the source id, a SourceRef and a display title) and four optional ones: a
 * SHA-256 string, a page count, a format string and a params dictionary. The optional values are
 * left out of written JSON when null. Equality and hashing walk all seven values after the type,
 * in declaration order. ToString prints them in that same order, and Clone copies each reference
 * or value into a new instance.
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
/// Swap a source entry to a different document.
/// </summary>
public sealed class OperationPayloadsSourceChangeNewDocument : IEquatable<OperationPayloadsSourceChangeNewDocument>
{
    /// <summary>
    /// Type tag that Equals and GetHashCode read first; because the class is sealed, two non-null
    /// instances always share it.
    /// </summary>
    private Type EqualityContract => typeof(OperationPayloadsSourceChangeNewDocument);

    /// <summary>
    /// Source to swap.
    /// </summary>
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    /// <summary>
    /// Reference to the new file.
    /// </summary>
    [JsonPropertyName("ref")]
    public required SourceRef Ref { get; init; }

    /// <summary>
    /// Display title.
    /// </summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// Optional SHA-256 of the new payload.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("sha256")]
    public string? Sha256 { get; init; }

    /// <summary>
    /// Optional page count of the new payload.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("pageCount")]
    public int? PageCount { get; init; }

    /// <summary>
    /// Optional container format of the new payload.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("format")]
    public string? Format { get; init; }

    /// <summary>
    /// Optional payload params.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("params")]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder input = new StringBuilder();
        input.Append("OperationPayloadsSourceChangeNewDocument");
        input.Append(" { ");
        // PrintMembers returns true unconditionally, so the text always ends in " }", even when
        // every optional value is null.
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
        // Stops deep nesting from overflowing the stack, for example when Ref's own ToString
        // produces further nested text.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        input.Append("SourceId = ");
        input.Append(this.SourceId);
        input.Append(", Ref = ");
        input.Append(this.Ref);
        input.Append(", Title = ");
        input.Append(this.Title);
        // Sha256, PageCount and Format may be null when the optional values were not supplied.
        // Appending a null adds nothing, so the label is followed by empty text.
        input.Append(", Sha256 = ");
        input.Append(this.Sha256);
        input.Append(", PageCount = ");
        // A null PageCount differs from 0: null hashes to 0 and equals only another null, while 0
        // is a real count.
        input.Append(this.PageCount);
        input.Append(", Format = ");
        input.Append(this.Format);
        input.Append(", Params = ");
        // Appends whatever that object's ToString returns; the dictionary's entries are not
        // enumerated here.
        input.Append(this.Params);
        return true;
    }

    public static bool operator !=(
#nullable disable
        OperationPayloadsSourceChangeNewDocument left,
        OperationPayloadsSourceChangeNewDocument right
    ) => !(left == right);

    /// <summary>
    /// Reference-equal operands, including two nulls, are equal; otherwise a null left gives false.
    /// </summary>
    public static bool operator ==(
#nullable disable
        OperationPayloadsSourceChangeNewDocument left,
        OperationPayloadsSourceChangeNewDocument right
    ) => ReferenceEquals(left, right) || left?.Equals(right) == true;

    /// <inheritdoc />
    public override int GetHashCode() =>
        ((((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.SourceId))
            * -1521134295
            + EqualityComparer<SourceRef>.Default.GetHashCode(this.Ref))
            * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.Title))
            * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.Sha256))
            * -1521134295
            + EqualityComparer<int?>.Default.GetHashCode(this.PageCount))
            * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(this.Format))
            * -1521134295
            + EqualityComparer<IReadOnlyDictionary<string, object>>.Default.GetHashCode(
                this.Params
            );

    /// <inheritdoc />
    public override bool Equals(
#nullable disable
        object obj
    ) => this.Equals(obj as OperationPayloadsSourceChangeNewDocument);

    /// <inheritdoc />
    public
#nullable disable
        bool Equals(OperationPayloadsSourceChangeNewDocument other)
    {
        // Every member takes part. Params is compared with the dictionary object's own Equals, not
        // entry by entry. Two separate dictionaries holding identical entries therefore match only
        // if their type's Equals says so. Ref likewise uses SourceRef's own equality.
        return ReferenceEquals(this, other)
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(this.SourceId, other.SourceId)
                && EqualityComparer<SourceRef>.Default.Equals(this.Ref, other.Ref)
                && EqualityComparer<string>.Default.Equals(this.Title, other.Title)
                && EqualityComparer<string>.Default.Equals(this.Sha256, other.Sha256)
                && EqualityComparer<int?>.Default.Equals(this.PageCount, other.PageCount)
                && EqualityComparer<string>.Default.Equals(this.Format, other.Format)
                && EqualityComparer<IReadOnlyDictionary<string, object>>.Default.Equals(
                    this.Params,
                    other.Params
                )
            );
    }

    /// <summary>
    /// Copies every member as it stands, so the clone refers to the same Params dictionary. A
    /// change made through another reference to that dictionary shows in both.
    /// </summary>
    public OperationPayloadsSourceChangeNewDocument Clone() => new(original: this);

    /// <summary>
    /// Marks that all required members are assigned here, so Clone needs no object initializer.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsSourceChangeNewDocument(OperationPayloadsSourceChangeNewDocument original)
    {
        this.SourceId = original.SourceId;
        this.Ref = original.Ref;
        this.Title = original.Title;
        this.Sha256 = original.Sha256;
        this.PageCount = original.PageCount;
        this.Format = original.Format;
        // Assigns the reference only; no new dictionary is created.
        this.Params = original.Params;
    }

    /// <summary>
    /// Parameterless constructor for object initializers and JSON deserialization, which must then
    /// supply the required SourceId, Ref and Title.
    /// </summary>
    public OperationPayloadsSourceChangeNewDocument() { }
}
