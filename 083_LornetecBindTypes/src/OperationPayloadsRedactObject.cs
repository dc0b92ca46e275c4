/*
 * Carries a request to redact a page object given as a MarkObject reference, filed under a
 * redaction set id with an optional reason code. The members bind to object, redactionSetId and
 * reasonCode, and the first two are required. Equality and hashing cover all three members. For
 * Object, they rely on MarkObject's own equality, and ToString relies on MarkObject's own
 * ToString. Clone assigns each member to a new instance.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// Redact the page object under a reference (apply then prune), recorded under a
/// redaction-set container so it can be listed / unapplied as a group.
/// </summary>
public sealed class OperationPayloadsRedactObject : System.IEquatable<OperationPayloadsRedactObject?>
{
    /// <summary>
    /// Identifies the page object (a mark reference).
    /// </summary>
    [JsonPropertyName("object")]
    public required MarkObject Object { get; init; }
    
    /// <summary>
    /// Required. JSON that lacks redactionSetId is rejected during deserialization, while
    /// reasonCode may be absent.
    /// </summary>
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }
    
    /// <summary>
    /// Skipped on write when null, so output contains reasonCode only when a code is set.
    /// </summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsRedactObject()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so this contract never separates two instances. It still adds a
    /// constant to the hash.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsRedactObject);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsRedactObject");
        sb.Append(" { ");
        // PrintMembers returns true, so the text always closes with a space and a brace.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Throws InsufficientExecutionStackException before the stack runs out, which matters
        // because printing Object may recurse into MarkObject's members.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("Object = ");
        // Uses MarkObject's ToString. If Object is null, nothing is appended after "Object = ".
        c.Append((object?)(this.Object));
        c.Append(", RedactionSetId = ");
        c.Append((object?)(this.RedactionSetId));
        c.Append(", ReasonCode = ");
        c.Append((object?)(this.ReasonCode));
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsRedactObject? left, OperationPayloadsRedactObject? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsRedactObject? left, OperationPayloadsRedactObject? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Computes ((((type·k + Object)·k) + RedactionSetId)·k) + ReasonCode, with k =
        // -1521134295. Object's term comes from MarkObject's GetHashCode, or 0 if it is null, so
        // hash agreement for equal objects depends on MarkObject keeping Equals and GetHashCode
        // consistent.
        return ((((global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<MarkObject>.Default.GetHashCode(this.Object)) * -1521134295)
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.RedactionSetId)) * -1521134295)
            + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.ReasonCode);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsRedactObject);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsRedactObject? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<MarkObject>.Default.Equals(this.Object, other.Object)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.RedactionSetId, other.RedactionSetId) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.ReasonCode, other.ReasonCode));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsRedactObject Clone() => new OperationPayloadsRedactObject(this);

    /// <summary>
    /// Lets Clone construct the copy without an initializer for the required Object and
    /// RedactionSetId.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsRedactObject(OperationPayloadsRedactObject original)
    {
        System.Diagnostics.Debug.Assert(original is not null);
        // Assigns Object as it stands. Whether the clone shares the same MarkObject depends on
        // whether MarkObject is a class or a struct.
        this.Object = original.Object;
        this.RedactionSetId = original.RedactionSetId;
        this.ReasonCode = original.ReasonCode;
    }
    #endregion
}
