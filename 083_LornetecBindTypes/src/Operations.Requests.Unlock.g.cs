using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// An operation that unlocks a published document.
/// </summary>
public sealed record OperationRequestUnlockDto
: OperationRequestDto
{
    /// <inheritdoc cref="OperationPayloadsUnlock" />
    [JsonPropertyName("payload")]
    public required OperationPayloadsUnlock Payload { get; init; }

    /// <inheritdoc />
    [SetsRequiredMembers]
    private OperationRequestUnlockDto(OperationRequestUnlockDto original)
    : base(original)
    {
        Payload = original.Payload;
    }

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRequestUnlockDto");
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
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsUnlock>.Default.GetHashCode(this.Payload);

    /// <inheritdoc />
    public Boolean Equals(OperationRequestUnlockDto? other)
        => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<OperationPayloadsUnlock>.Default.Equals(this.Payload, other.Payload));

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(OperationRequestUnlockDto);

    /// <inheritdoc />
    public OperationRequestUnlockDto() {}
}
