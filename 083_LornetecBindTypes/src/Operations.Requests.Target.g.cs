using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Serialization;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Types;

/// <summary>
/// Reference to a document, and optional page, for which to apply an operation.
/// </summary>
public sealed class OperationRequestTargetDto
: IEquatable<OperationRequestTargetDto>
{
    [JsonPropertyName("documentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public String? DocumentId { get; init; }

    /// <summary>
    /// Page reference.
    /// </summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Int32? Page { get; init; }

    /// <summary>
    /// The marks content version that this reference targets.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Int32? SourceVersion { get; init; }

    /// <summary>
    /// The identifier for the parallel markup stream, if relevant.
    /// </summary>
    [JsonPropertyName("bundleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public String? BundleId { get; init; }

    /// <inheritdoc />
    public static Boolean operator ==(OperationRequestTargetDto? left, OperationRequestTargetDto? right)
        => ReferenceEquals(left, right) || (left is not null && left.Equals(right));

    /// <inheritdoc />
    public static Boolean operator !=(OperationRequestTargetDto? left, OperationRequestTargetDto? right)
        => !(left == right);

    /// <inheritdoc />
    public override String ToString()
    {
        StringBuilder builder = new();
        builder.Append("OperationRequestTargetDto");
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
        builder.Append("DocumentId = ");
        builder.Append((Object?)this.DocumentId);
        builder.Append(", Page = ");
        builder.Append(this.Page.ToString());
        builder.Append(", SourceVersion = ");
        builder.Append(this.SourceVersion.ToString());
        builder.Append(", BundleId = ");
        builder.Append((Object?)this.BundleId);
        return true;
    }

    /// <inheritdoc />
    public override Int32 GetHashCode()
    {
        var result = EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
        result = result * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(this.DocumentId);
        result = result * -1521134295 + EqualityComparer<Int32?>.Default.GetHashCode(this.Page);
        result = result * -1521134295 + EqualityComparer<Int32?>.Default.GetHashCode(this.SourceVersion);
        result = result * -1521134295 + EqualityComparer<String?>.Default.GetHashCode(this.BundleId);
        return result;
    }

    /// <inheritdoc />
    public override Boolean Equals(Object? obj) => this.Equals(obj as OperationRequestTargetDto);

    /// <inheritdoc />
    public Boolean Equals(OperationRequestTargetDto? other)
        => ReferenceEquals(this, other) ||
            (other is not null &&
                EqualityContract == other.EqualityContract &&
                EqualityComparer<String?>.Default.Equals(this.DocumentId, other.DocumentId) &&
                EqualityComparer<Int32?>.Default.Equals(this.Page, other.Page) &&
                EqualityComparer<Int32?>.Default.Equals(this.SourceVersion, other.SourceVersion) &&
                EqualityComparer<String?>.Default.Equals(this.BundleId, other.BundleId));

    private Type EqualityContract => typeof(OperationRequestTargetDto);

    /// <inheritdoc />
    public OperationRequestTargetDto Clone() => new(this);

    private OperationRequestTargetDto(OperationRequestTargetDto original)
    {
        this.DocumentId = original.DocumentId;
        this.Page = original.Page;
        this.SourceVersion = original.SourceVersion;
        this.BundleId = original.BundleId;
    }

    /// <inheritdoc />
    public OperationRequestTargetDto() {}
}
