/*
 * Holds one link payload: a hit rectangle in PDF points and the id of the document it targets,
 * bound to the JSON names rect and targetDocumentId. Both members are required and init-only, so
 * an instance is fixed once built. Equals, ==, != and GetHashCode all compare the same two
 * members. ToString prints those members, and Clone builds a new instance through the private copy
 * constructor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// A clickable area on a page that navigates to another open document.
/// </summary>
public sealed class OperationPayloadsLink : System.IEquatable<OperationPayloadsLink?>
{
    /// <summary>
    /// The hit area (in PDF points).
    /// </summary>
    [JsonPropertyName("rect")]
    public required PdfRect Rect { get; init; }
    
    /// <summary>
    /// The document to navigate to (same project).
    /// </summary>
    [JsonPropertyName("targetDocumentId")]
    public required string TargetDocumentId { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsLink()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so any non-null other instance has this exact type, and the contract
    /// check in Equals cannot fail by itself. It still seeds the hash in GetHashCode.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsLink);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsLink");
        sb.Append(" { ");
        // PrintMembers returns true here, so a space always comes before the closing brace. The
        // output looks like OperationPayloadsLink { Rect = …, TargetDocumentId = doc-1 }.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Throws InsufficientExecutionStackException instead of overflowing the stack if a
        // member's ToString recurses deeply.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("Rect = ");
        c.Append((object?)(this.Rect));
        c.Append(", TargetDocumentId = ");
        c.Append((object?)(this.TargetDocumentId));
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsLink? left, OperationPayloadsLink? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsLink? left, OperationPayloadsLink? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Folds the hashes as ((type * -1521134295 + Rect) * -1521134295 + TargetDocumentId).
        // Overflow wraps in an unchecked context. Instances that are Equal get the same value,
        // because the same members feed both.
        return (global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<PdfRect>.Default.GetHashCode(this.Rect)) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.TargetDocumentId);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsLink);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsLink? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<PdfRect>.Default.Equals(this.Rect, other.Rect)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.TargetDocumentId, other.TargetDocumentId));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsLink Clone() => new OperationPayloadsLink(this);

    /// <summary>
    /// Lets Clone call this constructor without an object initializer, even though Rect and
    /// TargetDocumentId are required.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsLink(OperationPayloadsLink original)
    {
        // Runs only in debug builds. In release, a null original fails at the first member read
        // with NullReferenceException.
        System.Diagnostics.Debug.Assert(original is not null);
        this.Rect = original.Rect;
        this.TargetDocumentId = original.TargetDocumentId;
    }
    #endregion
}
