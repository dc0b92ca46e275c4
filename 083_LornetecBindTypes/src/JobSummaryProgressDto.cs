using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Progress counters for an active job.
/// </summary>
public sealed record JobSummaryProgressDto
{
 /// <summary>
 /// Completed units in the current phase.
 /// </summary>
 [JsonPropertyName("done")]
 public required int Done { init; get; }

 /// <summary>
 /// Total units in the current phase.
 /// </summary>
 [JsonPropertyName("total")]
 public required int Total { init; get; }

 /// <summary>
 /// Current phase. Null when unknown.
 /// </summary>
 [JsonPropertyName("phase")]
 [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
 public ExportPhase? Phase { init; get; }
}
