using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One ingested source page version for a document.
/// </summary>
public sealed record DocumentDetailPageOpDto
{
    /// <summary>
    /// The source version.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>
    /// The 1-indexed page.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>
    /// 0, 90, 180, or 270, nullable.
    /// </summary>
    [JsonPropertyName("rotation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Rotation { get; init; }

    public override string ToString()
    {
        var output = new StringBuilder();
#pragma warning disable CA1305 // Specify IFormatProvider
        output.Append("DocumentDetailPageOpDto");
        output.Append(" { ");
        // A null Rotation still prints its name with an empty value, e.g. "DocumentDetailPageOpDto
        // { SourceVersion = 2, Page = 1, Rotation =  }". JSON drops the property instead.
        if (PrintMembers(output))
        {
            output.Append(' ');
        }
        output.Append('}');
        return output.ToString();
#pragma warning restore CA1305 // Specify IFormatProvider
    }
}
