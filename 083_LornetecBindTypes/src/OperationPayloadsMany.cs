/*
 * Wraps a list of inner operation bodies under the JSON name ops, so that several operations
 * travel as one payload. Equality, hashing, printing and cloning all act on the Ops reference as a
 * whole. They never walk its elements, so their results depend on the list instance that was
 * supplied.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// Shared shape for `actions.redact.*.many`.
/// </summary>
public sealed class OperationPayloadsMany : System.IEquatable<OperationPayloadsMany?>
{
    /// <summary>
    /// Inner op bodies (same shape as a single action op).
    /// </summary>
    [JsonPropertyName("ops")]
    public required System.Collections.Generic.IReadOnlyList<OperationBody> Ops { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsMany()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so this contract always matches for two non-null instances. It only
    /// contributes a fixed term to the hash.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsMany);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsMany");
        sb.Append(" { ");
        // PrintMembers returns true, so the text ends with a space and then the closing brace.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Guards against stack exhaustion if printing the list recurses into nested bodies.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("Ops = ");
        // Appends the list object's own ToString. For List<T> or arrays that is the type name, not
        // the bodies it holds.
        c.Append((object?)(this.Ops));
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsMany? left, OperationPayloadsMany? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsMany? left, OperationPayloadsMany? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashes and compares the list through the default comparer, which defers to the list's
        // own Equals and GetHashCode. Two separate lists holding equal bodies therefore match only
        // if their list type defines value equality.
        return global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<OperationBody>>.Default.GetHashCode(this.Ops);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsMany);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsMany? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<OperationBody>>.Default.Equals(this.Ops, other.Ops));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsMany Clone() => new OperationPayloadsMany(this);

    /// <summary>
    /// Lets Clone use this constructor without an initializer for the required Ops.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsMany(OperationPayloadsMany original)
    {
        System.Diagnostics.Debug.Assert(original is not null);
        // Copies the reference only, so the clone and the original share the same list object.
        this.Ops = original.Ops;
    }
    #endregion
}
