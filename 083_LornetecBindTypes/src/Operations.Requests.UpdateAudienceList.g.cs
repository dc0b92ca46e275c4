using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Common shape for payload operations that update an audience list.
/// </summary>
public sealed record OperationRequestUpdateAudienceListDto
: OperationRequestDto
{
    /// <inheritdoc cref="OperationPayloadsUpdateAudienceList" />
    [JsonPropertyName("payload")]
    public required OperationPayloadsUpdateAudienceList Payload { get; init; }

    /// <inheritdoc />
    [SetsRequiredMembers]
    private OperationRequestUpdateAudienceListDto(OperationRequestUpdateAudienceListDto original)
    : base(original)
    {
        Payload = original.Payload;
    }

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRequestUpdateAudienceListDto");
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
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsUpdateAudienceList>.Default.GetHashCode(this.Payload);

    /// <inheritdoc />
    public Boolean Equals(OperationRequestUpdateAudienceListDto? other)
        => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<OperationPayloadsUpdateAudienceList>.Default.Equals(this.Payload, other.Payload));

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(OperationRequestUpdateAudienceListDto);

    /// <inheritdoc />
    public OperationRequestUpdateAudienceListDto() {}
}
