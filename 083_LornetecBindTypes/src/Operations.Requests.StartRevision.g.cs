using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A start-revision operation.
/// </summary>
public sealed record OperationRequestStartRevisionDto
: OperationRequestDto
{
    /// <inheritdoc cref="OperationPayloadsStartRevision" />
    [JsonPropertyName("payload")]
    public required OperationPayloadsStartRevision Payload { get; init; }

    /// <inheritdoc />
    [SetsRequiredMembers]
    private OperationRequestStartRevisionDto(OperationRequestStartRevisionDto original)
    : base(original)
    {
        Payload = original.Payload;
    }

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRequestStartRevisionDto");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    /// <inheritdoc />
    protected override Boolean PrintMembers(StringBuilder builder)
    {
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Payload = ");
        builder.Append((Object?)this.Payload);
        return true;
    }

    /// <inheritdoc />
    public override Int32 GetHashCode()
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsStartRevision>.Default.GetHashCode(this.Payload);

    /// <inheritdoc />
    public Boolean Equals(OperationRequestStartRevisionDto? other)
        => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<OperationPayloadsStartRevision>.Default.Equals(this.Payload, other.Payload));

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(OperationRequestStartRevisionDto);

    /// <inheritdoc />
    public OperationRequestStartRevisionDto() {}
}
