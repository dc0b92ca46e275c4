/*
 * Reports for one revision kind whether it may be started and the change items it would bring;
 * Kind, Allowed and Consequences are required.
 */
namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record StartRevisionPreviewKindDto // VERY IMPORTANT: serialization system will fail if this is anything other than a class type.
{
    [JsonPropertyName("kind")]
    public required RevisionKind Kind { get; init; }

    [JsonPropertyName("allowed")]
    public required bool Allowed { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("reasonKey")]
    public string? ReasonKey { get; init; }

    /// <summary>
    /// Nullable, so an omitted value stays distinct from an explicit false.
    /// </summary>
    [JsonPropertyName("noteRequired")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? NoteRequired { get; init; }

    [JsonPropertyName("consequences")]
    public required IReadOnlyList<ChangeItemDto> Consequences { get; init; }
}
