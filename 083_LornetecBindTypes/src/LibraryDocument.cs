using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Library entry projected from library.json with runtime OCR state.
/// </summary>
public sealed record LibraryDocument
{
 /// <summary>
 /// Stable entry id.
 /// </summary>
 [JsonPropertyName("id")]
 public required string Id { init; get; }

 /// <summary>
 /// Source id matching SourceRef.id.
 /// </summary>
 [JsonPropertyName("sourceId")]
 public required string SourceId { init; get; }

 /// <summary>
 /// Whether enabled sources no longer contain this manifest entry. Null/absent means false.
 /// </summary>
 [JsonPropertyName("missingAtSource")]
 [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
 public bool? MissingAtSource { init; get; }

 /// <summary>
 /// Display title.
 /// </summary>
 [JsonPropertyName("title")]
 public required string Title { init; get; }

 /// <summary>
 /// Optional document date.
 /// </summary>
 [JsonPropertyName("date")]
 [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
 public string? Date { init; get; }

 /// <summary>
 /// Source reference metadata.
 /// </summary>
 [JsonPropertyName("source")]
 public required SourceRef Source { init; get; }

 /// <summary>
 /// Known source revisions.
 /// </summary>
 [JsonPropertyName("versions")]
 public required IReadOnlyList<SourceVersion> Versions { init; get; }

 /// <summary>
 /// Adopted source revision.
 /// </summary>
 [JsonPropertyName("adoptedVersion")]
 public required int AdoptedVersion { init; get; }

 /// <summary>
 /// Page count from sidecar metadata.
 /// </summary>
 [JsonPropertyName("pageCount")]
 public required int PageCount { init; get; }

 /// <summary>
 /// OCR pipeline state for this entry.
 /// </summary>
 [JsonPropertyName("ocr")]
 public required OcrState Ocr { init; get; }
}
