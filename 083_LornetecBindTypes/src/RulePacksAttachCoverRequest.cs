using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Attach or replace a project's .docx front-matter cover.</summary>
public sealed record RulePacksAttachCoverRequest
{
    /// <summary>Absolute path to the source .docx to embed as cover.</summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }

    /// <summary>Paper policy for the active pack after attach.</summary>
    [JsonPropertyName("paper")]
    public required PaperPolicySize Paper { get; init; }
}
