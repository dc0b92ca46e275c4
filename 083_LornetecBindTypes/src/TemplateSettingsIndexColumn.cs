namespace Lornetec.Bind.Types;

using System.CodeDom.Compiler;
using System.Text.Json.Serialization;

/// <summary>
/// One column entry on the index — pair of column slug and shown flag.
/// </summary>
public sealed record TemplateSettingsIndexColumn
{
    /// <summary>
    /// Both keys are required, so deserializing an entry that lacks either fails.
    /// </summary>
    [JsonPropertyName("column")]
    public required IndexColumn Column { get; init; }

    [JsonPropertyName("shown")]
    public required bool Shown { get; init; }
}
