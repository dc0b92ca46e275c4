/*
 * Carries a page redaction payload made of a required redaction set id and an optional reason
 * code, bound to redactionSetId and reasonCode. It holds no area or page data of its own. Both
 * members take part in equality, hashing, printing and cloning. A null ReasonCode is kept as null,
 * hashes to 0 and is left out of serialized JSON.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// Hybrid apply-redaction by area.
/// </summary>
public sealed class OperationPayloadsRedactPage : System.IEquatable<OperationPayloadsRedactPage?>
{
    /// <summary>
    /// Required. System.Text.Json fails to deserialize a payload that omits redactionSetId.
    /// </summary>
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }
    
    /// <summary>
    /// Optional short code, e.g. "CONFIDENTIAL".
    /// </summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsRedactPage()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so this contract is equal for any two non-null instances. It only seeds
    /// the hash.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsRedactPage);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsRedactPage");
        sb.Append(" { ");
        // PrintMembers returns true, giving for example OperationPayloadsRedactPage {
        // RedactionSetId = set-1, ReasonCode = CONFIDENTIAL }, with a space before the brace.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Throws InsufficientExecutionStackException rather than overflowing if ToString recursion
        // runs deep.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("RedactionSetId = ");
        c.Append((object?)(this.RedactionSetId));
        c.Append(", ReasonCode = ");
        // A null ReasonCode appends nothing, so the text ends with "ReasonCode = " and then the
        // closing brace.
        c.Append((object?)(this.ReasonCode));
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsRedactPage? left, OperationPayloadsRedactPage? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsRedactPage? left, OperationPayloadsRedactPage? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Computes ((type·k + RedactionSetId)·k) + ReasonCode with k = -1521134295, where a null
        // ReasonCode contributes 0. The same two members decide Equals, so equal payloads hash
        // alike.
        return ((global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.RedactionSetId)) * -1521134295)
            + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.ReasonCode);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsRedactPage);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsRedactPage? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.RedactionSetId, other.RedactionSetId)
        && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.ReasonCode, other.ReasonCode));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsRedactPage Clone() => new OperationPayloadsRedactPage(this);

    /// <summary>
    /// Allows Clone to create the copy without restating the required RedactionSetId in an
    /// initializer.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsRedactPage(OperationPayloadsRedactPage original)
    {
        // Checked only in debug builds. In release, a null original throws NullReferenceException
        // at the next member read.
        System.Diagnostics.Debug.Assert(original is not null);
        this.RedactionSetId = original.RedactionSetId;
        this.ReasonCode = original.ReasonCode;
    }
    #endregion
}
