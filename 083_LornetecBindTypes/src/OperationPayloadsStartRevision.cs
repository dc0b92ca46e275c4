/*
 * Wraps the single Kind value of a start-revision payload in an immutable object serialized under
 * the name "kind". Equality, hashing, ToString and Clone each rely on that one member plus a fixed
 * contract type.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class OperationPayloadsStartRevision
    : IEquatable<OperationPayloadsStartRevision>
{
    private Type EqualityContract
    {
        get
        {
            return typeof(OperationPayloadsStartRevision);
        }
    }

    /// <summary>
    /// Kind of initial revision.
    /// </summary>
    [JsonPropertyName("kind")]
    public required RevisionKind Kind
    {
        get
        {
            return field;
        }
        init
        {
            field = value;
        }
    }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder sb = new();
        sb.Append("OperationPayloadsStartRevision");
        sb.Append(" { ");
        // PrintMembers always returns true, so output always reads "OperationPayloadsStartRevision
        // { Kind = value }" with a space before the brace.
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Kind = ");
        builder.Append(this.Kind.ToString());
        return true;
    }

    public static bool operator !=(
        OperationPayloadsStartRevision? left,
        OperationPayloadsStartRevision? right
    )
    {
        return !(left == right);
    }

    public static bool operator ==(
        OperationPayloadsStartRevision? left,
        OperationPayloadsStartRevision? right
    )
    {
        // Both null is equal, only one null is unequal, else Equals decides.
        return left is null ? right is null : left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Only the contract type and Kind feed the hash, so instances that Equals accepts always
        // hash alike.
        return EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract)
                * -1521134295
            + EqualityComparer<RevisionKind>.Default.GetHashCode(this.Kind);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as OperationPayloadsStartRevision);
    }

    /// <inheritdoc />
    public bool Equals(OperationPayloadsStartRevision? other)
    {
        // Reference identity short-circuits; otherwise the contract types and Kind must match
        // under the default comparer.
        return (object)this == other
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<RevisionKind>.Default.Equals(this.Kind, other.Kind)
            );
    }

    public OperationPayloadsStartRevision Clone()
    {
        return new OperationPayloadsStartRevision(this);
    }

    /// <summary>
    /// SetsRequiredMembers lets Clone build a copy without re-setting the required Kind.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsStartRevision(OperationPayloadsStartRevision original)
    {
        this.Kind = original.Kind;
    }

    /// <summary>
    /// The compiler requires callers to set Kind in an object initializer.
    /// </summary>
    public OperationPayloadsStartRevision() { }
}
