using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One bundle's provenance for one document across sources.
/// </summary>
public sealed record DocumentDetailEntryDto
{
    /// <summary>
    /// The bundle id.
    /// </summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>
    /// The entry id.
    /// </summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>
    /// The version this entry drew from.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>
    /// True when the entry's content is fixed to a specific source version.
    /// </summary>
    [JsonPropertyName("pinned")]
    public required bool Pinned { get; init; }

    public override string ToString()
    {
        var output = new StringBuilder();
#pragma warning disable CA1305 // Specify IFormatProvider
        output.Append("DocumentDetailEntryDto");
        output.Append(" { ");
        // Members print in declaration order, e.g. "DocumentDetailEntryDto { BundleId = b1,
        // EntryId = e1, SourceVersion = 2, Pinned = True }". Pinned prints as True or False,
        // unlike its JSON form.
        if (PrintMembers(output))
        {
            output.Append(' ');
        }
        output.Append('}');
        return output.ToString();
#pragma warning restore CA1305 // Specify IFormatProvider
    }
}
