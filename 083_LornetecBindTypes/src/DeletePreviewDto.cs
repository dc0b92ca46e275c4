using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Preview of the cascade-delete for a bundle — the addenda
/// that will be deleted along with it.
/// </summary>
public sealed record DeletePreviewDto
{
    /// <summary>Files of the addenda the delete would remove.</summary>
    [JsonPropertyName("lost")]
    public required IReadOnlyList<ChangeItemDto> Lost { get; init; }

    /// <summary>Whether archiving is suggested instead of deleting.</summary>
    [JsonPropertyName("suggestArchive")]
    public required bool SuggestArchive { get; init; }
}
