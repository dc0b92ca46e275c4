using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Types;

/// <summary>
/// Report of the effect upon the document of an operation.
/// </summary>
public sealed class OperationResultDto
: IEquatable<OperationResultDto>
{
    /// <summary>
    /// Indicates whether the requested operation succeeded.
    /// </summary>
    [JsonPropertyName("ok")]
    public required Boolean Ok { get; init; }

    /// <summary>
    /// Reference that clients can give to ask for the status of the operation.
    /// </summary>
    [JsonPropertyName("operationId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public String? OperationId { get; init; }

    /// <summary>
    /// The internal-to-Lornetec ID of an added mark or exception, needed to remove the item via other operations.
    /// </summary>
    [JsonPropertyName("markId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public String? MarkId { get; init; }

    /// <summary>
    /// Count of operations involved, if value is greater than 1.
    /// </summary>
    [JsonPropertyName("count")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Int32? Count { get; init; }

    /// <summary>
    /// When the requested operation was not done, this has information about why.
    /// </summary>
    [JsonPropertyName("refused")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RefusalDto? Refused { get; init; }

    /// <summary>
    /// Report of changes in the object after the operation was applied (or refused).
    /// </summary>
    [JsonPropertyName("changed")]
    public required MatterChangedDto Changed { get; init; }

    /// <inheritdoc />
    public static Boolean operator ==(OperationResultDto? left, OperationResultDto? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    /// <inheritdoc />
    public static Boolean operator !=(OperationResultDto? left, OperationResultDto? right)
        => !(left == right);

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationResultDto");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    private Boolean PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("Ok = ");
        builder.Append(this.Ok.ToString());
        builder.Append(", OperationId = ");
        builder.Append((Object?)this.OperationId);
        builder.Append(", MarkId = ");
        builder.Append((Object?)this.MarkId);
        builder.Append(", Count = ");
        builder.Append(this.Count.ToString());
        builder.Append(", Refused = ");
        builder.Append((Object?)this.Refused);
        builder.Append(", Changed = ");
        builder.Append((Object?)this.Changed);
        return true;
    }

    /// <inheritdoc />
    public override Int32 GetHashCode()
    {
        var result = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
        result = result * -1521134295 + EqualityComparer<Boolean>.Default.GetHashCode(this.Ok);
        result = result * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(this.OperationId);
        result = result * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(this.MarkId);
        result = result * -1521134295 + EqualityComparer<Int32?>.Default.GetHashCode(this.Count);
        result = result * -1521134295 + EqualityComparer<RefusalDto?>.Default.GetHashCode(this.Refused);
        result = result * -1521134295 + EqualityComparer<MatterChangedDto>.Default.GetHashCode(this.Changed);
        return result;
    }

    /// <inheritdoc />
    public override Boolean Equals(Object? obj) => this.Equals(obj as OperationResultDto);

    /// <inheritdoc />
    public Boolean Equals(OperationResultDto? other)
        => ReferenceEquals(this, other) ||
            (other is not null &&
                EqualityContract == other.EqualityContract &&
                EqualityComparer<Boolean>.Default.Equals(this.Ok, other.Ok) &&
                EqualityComparer<String?>.Default.Equals(this.OperationId, other.OperationId) &&
                EqualityComparer<String?>.Default.Equals(this.MarkId, other.MarkId) &&
                EqualityComparer<Int32?>.Default.Equals(this.Count, other.Count) &&
                EqualityComparer<RefusalDto?>.Default.Equals(this.Refused, other.Refused) &&
                EqualityComparer<MatterChangedDto>.Default.Equals(this.Changed, other.Changed));

    private Type EqualityContract => typeof(OperationResultDto);

    /// <inheritdoc />
    public OperationResultDto Clone() => new(this);

    [SetsRequiredMembers]
    private OperationResultDto(OperationResultDto original)
    {
        Ok = original.Ok;
        OperationId = original.OperationId;
        MarkId = original.MarkId;
        Count = original.Count;
        Refused = original.Refused;
        Changed = original.Changed;
    }

    /// <inheritdoc />
    public OperationResultDto() {}
}
