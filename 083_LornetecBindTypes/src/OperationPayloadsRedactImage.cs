/*
 * Carries a request to redact one embedded image, identified by an image reference. It groups the
 * redaction under a redaction set id, with an optional reason code. The three members map to
 * imageRef, redactionSetId and reasonCode, and only the first two are required. All three members
 * take part in equality, hashing, ToString and Clone, with ReasonCode allowed to be null
 * throughout.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// Redact an embedded raster image by stream id.
/// </summary>
public sealed class OperationPayloadsRedactImage : System.IEquatable<OperationPayloadsRedactImage?>
{
    /// <summary>
    /// Opaque image stream id from docNode image.list.
    /// </summary>
    [JsonPropertyName("imageRef")]
    public required string ImageRef { get; init; }
    
    /// <summary>
    /// Required. Deserializing JSON that lacks redactionSetId fails, whereas a missing reasonCode
    /// simply leaves ReasonCode null.
    /// </summary>
    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }
    
    /// <summary>
    /// Left out of serialized JSON when null, so a null ReasonCode produces no reasonCode key
    /// rather than "reasonCode": null.
    /// </summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsRedactImage()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so this contract matches for every pair of non-null instances. It
    /// contributes only a fixed hash term.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsRedactImage);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsRedactImage");
        sb.Append(" { ");
        // PrintMembers returns true, so a space separates the last member from the closing brace.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Protects against stack exhaustion when a member's ToString recurses.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("ImageRef = ");
        c.Append((object?)(this.ImageRef));
        c.Append(", RedactionSetId = ");
        c.Append((object?)(this.RedactionSetId));
        c.Append(", ReasonCode = ");
        // StringBuilder appends nothing for a null object, so a missing reason prints as
        // "ReasonCode = " followed directly by the closing text.
        c.Append((object?)(this.ReasonCode));
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsRedactImage? left, OperationPayloadsRedactImage? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsRedactImage? left, OperationPayloadsRedactImage? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Builds ((((type·k + ImageRef)·k) + RedactionSetId)·k) + ReasonCode, with k =
        // -1521134295. A null ReasonCode adds 0, so two payloads that differ only by null versus a
        // reason usually hash apart.
        return ((((global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.ImageRef)) * -1521134295)
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.RedactionSetId)) * -1521134295)
            + global::System.Collections.Generic.EqualityComparer<string?>.Default.GetHashCode(this.ReasonCode);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsRedactImage);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsRedactImage? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.ImageRef, other.ImageRef)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.RedactionSetId, other.RedactionSetId) && global::System.Collections.Generic.EqualityComparer<string?>.Default.Equals(this.ReasonCode, other.ReasonCode));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsRedactImage Clone() => new OperationPayloadsRedactImage(this);

    /// <summary>
    /// Satisfies the required-member rule, so Clone can call this constructor without setting
    /// ImageRef and RedactionSetId again.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsRedactImage(OperationPayloadsRedactImage original)
    {
        // Only evaluated in debug builds. Release builds fail later, on the member reads.
        System.Diagnostics.Debug.Assert(original is not null);
        this.ImageRef = original.ImageRef;
        this.RedactionSetId = original.RedactionSetId;
        this.ReasonCode = original.ReasonCode;
    }
    #endregion
}
