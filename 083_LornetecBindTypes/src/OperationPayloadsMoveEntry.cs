/*
 * Describes one move entry: a node id, a parent id and a 0-based index, bound to nodeId, parentId
 * and index. All three members are required and init-only. Equality and hashing take every member
 * into account, with Index compared as a plain int. ToString prints the three members in
 * declaration order, and Clone copies them through the private copy constructor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable

namespace Lornetec.Bind.Types;

/// <summary>
/// Entry for `nodes.move.mixed`.
/// </summary>
public sealed class OperationPayloadsMoveEntry : System.IEquatable<OperationPayloadsMoveEntry?>
{
    /// <summary>
    /// A required string. When deserializing, System.Text.Json rejects a payload that lacks nodeId.
    /// </summary>
    [JsonPropertyName("nodeId")]
    public required string NodeId { get; init; }
    
    /// <summary>
    /// Index counts positions within this parent's children. This type itself does not check that
    /// the parent exists or that Index is in range.
    /// </summary>
    [JsonPropertyName("parentId")]
    public required string ParentId { get; init; }
    
    /// <summary>
    /// 0-based index within the destination parent's children.
    /// </summary>
    [JsonPropertyName("index")]
    public required int Index { get; init; }

    /// <summary>
    /// Creates an instance whose required members are set by an object initializer.
    /// </summary>
    public OperationPayloadsMoveEntry()
    {
    }

    #region Equality
    /// <summary>
    /// The class is sealed, so this contract never tells two instances apart. It only adds a
    /// constant term to the hash.
    /// </summary>
    private System.Type EqualityContract => typeof(OperationPayloadsMoveEntry);

    /// <inheritdoc />
    public override string ToString()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append("OperationPayloadsMoveEntry");
        sb.Append(" { ");
        // PrintMembers returns true, so the result reads OperationPayloadsMoveEntry { NodeId = …,
        // ParentId = …, Index = 2 }, with a trailing space before the brace.
        if (PrintMembers(sb)) { sb.Append(' '); }
        sb.Append('}');
        return sb.ToString();
    }
    
    private bool PrintMembers(System.Text.StringBuilder c)
    {
        // Throws InsufficientExecutionStackException on a nearly exhausted stack rather than
        // crashing.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        c.Append("NodeId = ");
        c.Append((object?)(this.NodeId));
        c.Append(", ParentId = ");
        c.Append((object?)(this.ParentId));
        c.Append(", Index = ");
        // Index is a value type, so it is formatted with int.ToString using the current culture. A
        // null string member, by contrast, appends nothing.
        c.Append(this.Index.ToString());
        return true;
    }

    /// <inheritdoc />
    public static bool operator !=(OperationPayloadsMoveEntry? left, OperationPayloadsMoveEntry? right) => !(left == right);

    /// <inheritdoc />
    public static bool operator ==(OperationPayloadsMoveEntry? left, OperationPayloadsMoveEntry? right) => left is null ? right is null : left.Equals(right);

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Chains four terms, each step multiplying by -1521134295, as (((type·k + NodeId)·k +
        // ParentId)·k + Index). A null string hashes to 0 through the default comparer.
        return ((global::System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(this.EqualityContract) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.NodeId)) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.ParentId)) * -1521134295
            + global::System.Collections.Generic.EqualityComparer<int>.Default.GetHashCode(this.Index);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj) => this.Equals(obj as OperationPayloadsMoveEntry);

    /// <inheritdoc />
    public bool Equals(OperationPayloadsMoveEntry? other) => ReferenceEquals(this, other) || (other is not null
        && this.EqualityContract == other.EqualityContract && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.NodeId, other.NodeId)
        && global::System.Collections.Generic.EqualityComparer<string>.Default.Equals(this.ParentId, other.ParentId) && global::System.Collections.Generic.EqualityComparer<int>.Default.Equals(this.Index, other.Index));
    
    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    public OperationPayloadsMoveEntry Clone() => new OperationPayloadsMoveEntry(this);

    /// <summary>
    /// Allows Clone to construct the copy without an initializer for the three required members.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    private OperationPayloadsMoveEntry(OperationPayloadsMoveEntry original)
    {
        // Checked only in debug builds. In release, a null original throws NullReferenceException
        // on the next line.
        System.Diagnostics.Debug.Assert(original is not null);
        this.NodeId = original.NodeId;
        this.ParentId = original.ParentId;
        this.Index = original.Index;
    }
    #endregion
}
