using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Result of exporting diagnostic logs: the zip filename, the folder it was written to, and whether
/// no mail app was available.
/// </summary>
public sealed record SupportLogsDto
{
	/// <summary>The zip filename.</summary>
	[JsonPropertyName("fileName")]
	public required string FileName { get; init; }

	/// <summary>The folder the zip was written to. Omitted when null.</summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("folder")]
	public string? Folder { get; init; }

	/// <summary>Set when no email client is available. Omitted when null.</summary>
	[JsonPropertyName("emailAppMissing")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public bool? EmailAppMissing { get; init; }
}

/// <summary>
/// Request body for a log export. <see cref="Via"/> decides how the zip is handed off — see
/// <see cref="SupportSaveLogsRequestVia"/>.
/// </summary>
public sealed record SupportSaveLogsRequest
{
	/// <summary>Which option triggered the export.</summary>
	[JsonPropertyName("via")]
	public required SupportSaveLogsRequestVia Via { get; init; }
}

/// <summary>
/// Request body that turns detailed diagnostic logging on or off.
/// </summary>
public sealed record SupportSetDetailedLoggingRequest
{
	/// <summary>
	/// Required, so System.Text.Json rejects a body without "on" instead of quietly defaulting to
	/// false; true turns detailed logging on and false turns it off.
	/// </summary>
	[JsonPropertyName("on")]
	public required bool On { get; init; }
}

/// <summary>
/// Support status. <c>DetailedLogging</c> is the current state; <c>DetailedLoggingUntil</c>
/// is omitted when null.
/// </summary>
public sealed record SupportStatusDto
{
	/// <summary>
	/// Required and never omitted, so the JSON always carries the current state, even when it is
	/// false.
	/// </summary>
	[JsonPropertyName("detailedLogging")]
	public required bool DetailedLogging { get; init; }

	/// <summary>
	/// Kept as a plain string, so this type neither parses nor checks its format.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("detailedLoggingUntil")]
	public string? DetailedLoggingUntil { get; init; }
}
