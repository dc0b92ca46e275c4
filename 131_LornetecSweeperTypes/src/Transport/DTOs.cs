/*
 * Defines serializable records passed over the transport layer: profile load results, add-in
 * settings with per-field editability flags and send-gate policies, and a PDF conversion request
 * and response. Every record uses Newtonsoft's camelCase naming strategy, so IsEditable is read
 * and written as the JSON key "isEditable". Nested settings, passwords and lists start as new
 * instances rather than null.
 */
using System.Collections.Generic;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>Profile load result: profiles + editable flag + warning + enforced metadata kinds.</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record ProfileLoadResultDto
{
    /// <summary>
    /// Has no default; the required modifier forces C# object initializers to set it.
    /// </summary>
    public required ProfileCollectionDto Profiles { get; set; }
    /// <summary>
    /// Defaults to true, so a payload that omits the key leaves the result editable.
    /// </summary>
    public bool IsEditable { get; set; } = true;
    public string? Warning { get; set; }
    public List<Lornetec.Metadata.WebHost.EMetadataKind> EnforcedKinds { get; set; } = new();
}

/// <summary>Send-gate sensitivity per class.</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record SendGateConfigDto
{
    /// <summary>
    /// Policies are plain strings rather than an enum, so any value round-trips unchanged; each
    /// class starts with its own default.
    /// </summary>
    public string NotFinishedCleaning { get; set; } = "block";
    public string UnsupportedFile { get; set; } = "allow";
    public string TrackedChangesDetected { get; set; } = "prompt";
    /// <summary>
    /// Unlike the other three policies, this one has no matching flag in AddInSettingsEditableDto.
    /// </summary>
    public string ProtectedFile { get; set; } = "inherit";
}

/// <summary>AddInSettings DTO (camelCase keys).</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record AddInSettingsDto
{
    public string NoRecipientsProfileId { get; set; } = "";
    public SendGateConfigDto SendGate { get; set; } = new();
    public string AttachmentSummaryFormat { get; set; } = "table";
    public bool AllowProfileOverride { get; set; } = true;
    public string NewOutlookMode { get; set; } = "enabled";
    public bool EmailRecipientChecking { get; set; } = true;
}

/// <summary>Which of the AddInSettings fields are editable.</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record AddInSettingsEditableDto
{
    /// <summary>
    /// Each flag mirrors an AddInSettingsDto field, with the nested send-gate policies flattened
    /// into SendGate-prefixed names.
    /// </summary>
    public bool NoRecipientsProfileId { get; set; } = true;
    public bool SendGateNotFinishedCleaning { get; set; } = true;
    public bool SendGateUnsupportedFile { get; set; } = true;
    public bool SendGateTrackedChangesDetected { get; set; } = true;
    public bool AttachmentSummaryFormat { get; set; } = true;
    public bool AllowProfileOverride { get; set; } = true;
    public bool NewOutlookMode { get; set; } = true;
    public bool EmailRecipientChecking { get; set; } = true;
}

/// <summary>ConvertToPdf request for add-ins.</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record MetadataConvertToPdfRequest
{
    public string Path { get; set; } = "";
    /// <summary>
    /// Nullable but initialized to an empty string, so null appears only when assigned or sent as
    /// an explicit JSON null.
    /// </summary>
    public string? Content { get; set; } = "";
    public PasswordResolverDto Passwords { get; set; } = new();
}

/// <summary>ConvertToPdf response.</summary>
[System.Serializable, Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record MetadataConvertToPdfResponse
{
    public string? Content { get; set; } = "";
    public string? OutputPath { get; set; } = "";
    /// <summary>
    /// Starts as an empty list, so callers can add issues or enumerate without a null check.
    /// </summary>
    public List<IssueDto> Issues { get; set; } = new();
}
