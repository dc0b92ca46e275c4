/*
 * Record types for an unlock result, which is either a success or a failure and is told apart by
 * its "ok" JSON property.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;


/// <summary>
/// The two case attributes tie "ok" true to the success record and "ok" false to the failure
/// record.
/// </summary>
[JsonConverter(typeof(JsonUnionConverter<UnlockResultDto>))]
[JsonUnionCase(typeof(UnlockResultOkDto), Property = "ok", Value = "true")]
[JsonUnionCase(typeof(UnlockResultNotOkDto), Property = "ok", Value = "false")]
public abstract record UnlockResultDto;
