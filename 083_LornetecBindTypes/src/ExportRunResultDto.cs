/*
 * An export run's outcome, either a refusal or a job id, with each case tied to its own JSON
 * property through a custom converter.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

[JsonUnionCase(typeof(ExportRunResultRefusedDto), Property = "refused")]
[JsonUnionCase(typeof(ExportRunResultJobIdDto), Property = "jobId")]
[JsonConverter(typeof(JsonUnionConverter<ExportRunResultDto>))]
public abstract record ExportRunResultDto;
