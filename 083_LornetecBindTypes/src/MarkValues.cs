/*
 * Holds the optional settings for a mark (redaction set, reason code, rectangles, page and intent)
 * as a JSON object. Every property is optional and is left out of the output while it is null.
 * Equality, hashing, the == and != operators, ToString and Clone walk the class type and then the
 * five properties in declaration order. Because no member is required, an empty JSON object
 * deserializes to an instance whose five properties are all null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Bind.Types;

public sealed class MarkValues : global::System.IEquatable<MarkValues>
{
    /// <summary>
    /// This is always typeof(MarkValues). The class is sealed, so the check in Equals never fails
    /// for two non-null instances. Its hash seeds the GetHashCode chain, where each of the five
    /// member hashes is folded in by multiplying by -1521134295 and adding. Null members contribute
    /// 0 through EqualityComparer&lt;T&gt;.Default.
    /// </summary>
    private global::System.Type EqualityContractType => typeof(MarkValues);

    [global::System.Text.Json.Serialization.JsonPropertyName("redactionSetId")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? RedactionSetId { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("reasonCode")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>
    /// Rects takes part in Equals and GetHashCode through the default comparer of the list
    /// interface, which relies on the list object's own Equals. For arrays and List&lt;T&gt; that
    /// means reference identity, so two instances holding separately built lists with the same
    /// rectangles compare unequal.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("rects")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.PdfRect>? Rects { get; init; }

    /// <summary>
    /// Page is a nullable int. When it is null, WhenWritingNull drops the "page" key from the
    /// output, and PrintMembers prints it as empty because ToString on an empty int? returns an
    /// empty string.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonPropertyName("page")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    [global::System.Text.Json.Serialization.JsonPropertyName("intent")]
    [global::System.Text.Json.Serialization.JsonIgnore(Condition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public global::Lornetec.Bind.Types.MarkIntent? Intent { get; init; }

    /// <inheritdoc/>
    public override string ToString()
    {
        var builder = new global::System.Text.StringBuilder();
        builder.Append("MarkValues");
        builder.Append(" { ");
        // PrintMembers always returns true, so the output always ends with " }". For example, with
        // only ReasonCode = R1 and Page = 3 set, the result is "MarkValues { RedactionSetId = ,
        // ReasonCode = R1, Rects = , Page = 3, Intent =  }".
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
        // This call throws InsufficientExecutionStackException when the stack is nearly exhausted,
        // which guards against runaway recursion when member ToString calls nest.
        global::System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();

        builder.Append("RedactionSetId = ");
        builder.Append((object?)RedactionSetId);
        builder.Append(", ReasonCode = ");
        builder.Append((object?)ReasonCode);
        builder.Append(", Rects = ");
        // Rects is appended through Append(object), so it prints whatever the list's own ToString
        // returns rather than its rectangles, and nothing at all when it is null.
        builder.Append(Rects);
        builder.Append(", Page = ");
        builder.Append(this.Page.ToString());
        builder.Append(", Intent = ");
        builder.Append((object?)Intent);

        return true;
    }

    /// <summary>Performs an inequality check on MarkValues values by structural equality.</summary>
    public static bool operator !=(MarkValues? left, MarkValues? right) => !(left == right);

    /// <summary>Performs an equality check on MarkValues values by structural equality.</summary>
    public static bool operator ==(MarkValues? left, MarkValues? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc/>
    public override int GetHashCode()
        => ((((( global::System.Collections.Generic.EqualityComparer<global::System.Type>.Default.GetHashCode(EqualityContractType) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.RedactionSetId)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.ReasonCode)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.PdfRect>?>.Default.GetHashCode(this.Rects)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<int?>.Default.GetHashCode(this.Page)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.MarkIntent?>.Default.GetHashCode(this.Intent));

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    /// <param name="obj">The object to compare with the current object.</param>
    public override bool Equals(object? obj) => this.Equals(obj as MarkValues);

    /// <summary>Determines whether the specified object is equal to the current object.</summary>
    /// <param name="other">The object to compare with the current object.</param>
    public bool Equals(MarkValues? other)
        => other is not null
        && EqualityContractType == other.EqualityContractType
        && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.RedactionSetId, other.RedactionSetId)
        && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.ReasonCode, other.ReasonCode)
        && global::System.Collections.Generic.EqualityComparer<global::System.Collections.Generic.IReadOnlyList<global::Lornetec.Bind.Types.PdfRect>?>.Default.Equals(this.Rects, other.Rects)
        && global::System.Collections.Generic.EqualityComparer<int?>.Default.Equals(this.Page, other.Page)
        && global::System.Collections.Generic.EqualityComparer<global::Lornetec.Bind.Types.MarkIntent?>.Default.Equals(this.Intent, other.Intent);

    /// <summary>Creates a new MarkValues that is a copy of the current instance.</summary>
    public MarkValues Clone() => new MarkValues(this);

    /// <summary>Initializes a new instance of the <see cref="MarkValues" /> class.</summary>
    private MarkValues(MarkValues original)
    {
        // Rects is copied as a reference, so the clone and the original share one list. No
        // SetsRequiredMembers attribute is needed here because the class declares no required
        // members.
        RedactionSetId = original.RedactionSetId;
        ReasonCode = original.ReasonCode;
        Rects = original.Rects;
        Page = original.Page;
        Intent = original.Intent;
    }

    /// <summary>Initializes a new instance of the <see cref="MarkValues" /> class.</summary>
    public MarkValues()
    {
    }
}
