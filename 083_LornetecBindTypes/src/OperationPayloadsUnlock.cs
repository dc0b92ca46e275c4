/*
 * Carries the two hashes an unlock payload needs, serialized as "sourceHash" and "contentHash", in
 * an immutable object. Equality and hashing combine both strings with a fixed contract type in the
 * same order, ToString prints them through PrintMembers, and Clone copies them through a private
 * constructor.
 */
namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

public sealed class OperationPayloadsUnlock : IEquatable<OperationPayloadsUnlock>
{
    private Type EqualityContract
    {
        get
        {
            return typeof(OperationPayloadsUnlock);
        }
    }

    /// <summary>
    /// Revision source content hash to unlock.
    /// </summary>
    [JsonPropertyName("sourceHash")]
    public required string SourceHash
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

    /// <summary>
    /// Hash of the render options used to generate the DraftReport for the revision
    /// to be unlocked.
    /// </summary>
    [JsonPropertyName("contentHash")]
    public required string ContentHash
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
        sb.Append("OperationPayloadsUnlock");
        sb.Append(" { ");
        // PrintMembers always returns true; with hashes "a" and "b" the text is
        // "OperationPayloadsUnlock { SourceHash = a, ContentHash = b }".
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }

        sb.Append('}');
        return sb.ToString();
    }

    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException instead of overflowing when too little stack
        // remains.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("SourceHash = ");
        builder.Append((object?)this.SourceHash);
        builder.Append(", ContentHash = ");
        builder.Append((object?)this.ContentHash);
        return true;
    }

    public static bool operator !=(
        OperationPayloadsUnlock? left,
        OperationPayloadsUnlock? right
    )
    {
        return !(left == right);
    }

    public static bool operator ==(
        OperationPayloadsUnlock? left,
        OperationPayloadsUnlock? right
    )
    {
        // Both null is equal, only one null is unequal, else Equals decides.
        return left is null ? right is null : left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Multiplies the running value by -1521134295 before adding each member's hash, so
        // swapping SourceHash and ContentHash normally yields a different hash.
        return (EqualityComparer<Type>.Default.GetHashCode(
                    this.EqualityContract
                ) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.SourceHash)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ContentHash);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return this.Equals(obj as OperationPayloadsUnlock);
    }

    /// <inheritdoc />
    public bool Equals(OperationPayloadsUnlock? other)
    {
        // Reference identity short-circuits; otherwise both hashes must match ordinally and
        // case-sensitively.
        return (object)this == other
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(
                    this.SourceHash,
                    other.SourceHash
                )
                && EqualityComparer<string>.Default.Equals(
                    this.ContentHash,
                    other.ContentHash
                )
            );
    }

    public OperationPayloadsUnlock Clone()
    {
        return new OperationPayloadsUnlock(this);
    }

    /// <summary>
    /// SetsRequiredMembers lets Clone skip the initializer for both required hashes.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsUnlock(OperationPayloadsUnlock original)
    {
        this.SourceHash = original.SourceHash;
        this.ContentHash = original.ContentHash;
    }

    /// <summary>
    /// The compiler makes callers set both hashes in an object initializer.
    /// </summary>
    public OperationPayloadsUnlock() { }
}
