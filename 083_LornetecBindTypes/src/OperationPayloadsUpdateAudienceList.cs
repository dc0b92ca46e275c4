namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

/// <summary>
/// Record-like payload. The "_" pairing between ListId and Version described below is not checked
/// here, and any two strings are accepted.
/// </summary>
public sealed class OperationPayloadsUpdateAudienceList
    : IEquatable<OperationPayloadsUpdateAudienceList>
{
    private Type EqualityContract
    {
        get
        {
            return typeof(OperationPayloadsUpdateAudienceList);
        }
    }

    /// <summary>
    /// AudienceList ID to update. Value must be a valid existing AudienceList UID
    /// or `"_"` as a special value referring to the current Document’s AudienceList.
    /// </summary>
    [JsonPropertyName("listId")]
    public required string ListId
    {
        // Required, so JSON without "listId" fails to deserialize.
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
    /// Optimistic concurrency control. The operation will fail when Version doesn’t match
    /// the AudienceList’s current Version. Value must be a Version on the AudienceList
    /// or `"_"` as a special value to fix the conflict when a version doesn’t exist yet.
    /// If an AudienceList ID is set to `"_"` the Version must be fixed too and vice versa.
    /// </summary>
    [JsonPropertyName("version")]
    public required string Version
    {
        // Version takes part in equality, so two payloads for the same list with different
        // versions are unequal.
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
        sb.Append("OperationPayloadsUpdateAudienceList");
        sb.Append(" { ");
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
        builder.Append("ListId = ");
        // For the special values the output reads "OperationPayloadsUpdateAudienceList { ListId =
        // _, Version = _ }".
        builder.Append((object?)this.ListId);
        builder.Append(", Version = ");
        builder.Append((object?)this.Version);
        return true;
    }

    public static bool operator !=(
        OperationPayloadsUpdateAudienceList? left,
        OperationPayloadsUpdateAudienceList? right
    )
    {
        return !(left == right);
    }

    public static bool operator ==(
        OperationPayloadsUpdateAudienceList? left,
        OperationPayloadsUpdateAudienceList? right
    )
    {
        return left is null ? right is null : left.Equals(right);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Combines the type, ListId and Version in that order with the multiplier -1521134295. It
        // must cover exactly the fields that Equals compares.
        return (EqualityComparer<Type>.Default.GetHashCode(
                    this.EqualityContract
                ) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.ListId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this.Version);
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        // Null or any other type yields null here, and so false.
        return this.Equals(obj as OperationPayloadsUpdateAudienceList);
    }

    /// <inheritdoc />
    public bool Equals(OperationPayloadsUpdateAudienceList? other)
    {
        // Both strings are compared ordinally and case-sensitively.
        return (object)this == other
            || (
                other is not null
                && this.EqualityContract == other.EqualityContract
                && EqualityComparer<string>.Default.Equals(
                    this.ListId,
                    other.ListId
                )
                && EqualityComparer<string>.Default.Equals(
                    this.Version,
                    other.Version
                )
            );
    }

    public OperationPayloadsUpdateAudienceList Clone()
    {
        return new OperationPayloadsUpdateAudienceList(this);
    }

    /// <summary>
    /// SetsRequiredMembers is needed because this constructor, not an initializer, sets ListId and
    /// Version.
    /// </summary>
    [SetsRequiredMembers]
    private OperationPayloadsUpdateAudienceList(
        OperationPayloadsUpdateAudienceList original
    )
    {
        this.ListId = original.ListId;
        this.Version = original.Version;
    }

    public OperationPayloadsUpdateAudienceList() { }
}
