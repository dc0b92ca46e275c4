using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Inline rename proposal attached to a diff row.
/// </summary>
public sealed record LabelChangeDto
{
 /// <summary>
 /// Library entry id to rename.
 /// </summary>
 [JsonPropertyName("entryId")]
 public required string EntryId { init; get; }

 /// <summary>
 /// Current display title.
 /// </summary>
 [JsonPropertyName("title")]
 public required string Title { init; get; }

 /// <summary>
 /// Current pod label.
 /// </summary>
 [JsonPropertyName("before")]
 public required string Before { init; get; }

 /// <summary>
 /// Proposed pod label.
 /// </summary>
 [JsonPropertyName("after")]
 public required string After { init; get; }
}
