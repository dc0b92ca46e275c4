namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>One <c>outputs</c> cell produced at a finalisation: the
/// <see cref="OutputKind"/>, the rendered file's name (no path — it lives in the
/// same <c>NN/</c>), and its SHA-256 for checksum display / integrity
/// checks.</summary>
public sealed record FinalOutput
{
    /// <summary>The kind of rendered output. Required.</summary>
    [JsonPropertyName("kind")]
    public required OutputKind Kind { get; init; }

    /// <summary>The rendered file's name (no path — it lives in the same
    /// <c>NN/</c>). Required.</summary>
    [JsonPropertyName("fileName")]
    public required string FileName { get; init; }

    /// <summary>The rendered file's SHA-256. Required.</summary>
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }
}
