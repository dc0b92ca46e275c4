using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Status DTO for one library diagnostic slot.
/// </summary>
public sealed record LibraryDiagnosticDto
{
 /// <summary>
 /// Diagnostic kind.
 /// </summary>
 [JsonPropertyName("key")]
 public required LibraryDiagnosticKey Key { init; get; }

 /// <summary>
 /// Sidecar version for library-diagnostic.
 /// </summary>
 [JsonPropertyName("version")]
 [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
 public int? Version { init; get; }

 /// <summary>
 /// Flat finding detail.
 /// </summary>
 [JsonPropertyName("detail")]
 [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
 public string? Detail { init; get; }
}
