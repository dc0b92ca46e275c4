using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// How a document's backing paper rectangles are sized.
/// </summary>
public sealed record PaperPolicy
{
    /// <summary>The size policy for the paper rectangles.</summary>
    [JsonPropertyName("size")]
    public required PaperPolicySize Size { get; init; }

    /// <summary>Whether pages that match a standard size are fitted.</summary>
    [JsonPropertyName("fitStandardPages")]
    public required bool FitStandardPages { get; init; }
}
