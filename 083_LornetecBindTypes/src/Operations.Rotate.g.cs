using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// An operation that changes the perspective on all content. May be useful for dealing with non-Latin languages.
/// </summary>
public sealed record OperationRotate
: Operation
{
    /// <inheritdoc cref="OperationPayloadsRotate" />
    [JsonPropertyName("payload")]
    public required OperationPayloadsRotate Payload { get; init; }

    /// <inheritdoc />
    [SetsRequiredMembers]
    private OperationRotate(OperationRotate original)
    : base(original)
    {
        Payload = original.Payload;
    }

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRotate");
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
        => base.GetHashCode() * -1521134295 + EqualityComparer<OperationPayloadsRotate>.Default.GetHashCode(this.Payload);

    /// <inheritdoc />
    public Boolean Equals(OperationRotate? other)
        => ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<OperationPayloadsRotate>.Default.Equals(this.Payload, other.Payload));

    /// <inheritdoc />
    protected override Type EqualityContract => typeof(OperationRotate);

    /// <inheritdoc />
    public OperationRotate() {}
}
