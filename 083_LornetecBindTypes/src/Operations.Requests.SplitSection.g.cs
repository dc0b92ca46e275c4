using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A split operation which creates multiple sections from one range.
/// </summary>
public sealed record OperationRequestSplitSectionDto
: OperationRequestDto
{
    /// <inheritdoc cref="OperationPayloadsSplitSection" />
    [JsonPropertyName("payload")]
    public required OperationPayloadsSplitSection Payload { get; init; }

    /// <inheritdoc />
    [SetsRequiredMembers]
    private OperationRequestSplitSectionDto(OperationRequestSplitSectionDto original)
    : base(original)
    {
        Payload = original.Payload;
    }

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRequestSplitSectionDto");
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
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsSplitSection>.Default.GetHashCode(this.Payload);

    /// <inheritdoc />
    public Boolean Equals(OperationRequestSplitSectionDto? other)
        => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<OperationPayloadsSplitSection>.Default.Equals(this.Payload, other.Payload));

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(OperationRequestSplitSectionDto);

    /// <inheritdoc />
    public OperationRequestSplitSectionDto() {}
}
