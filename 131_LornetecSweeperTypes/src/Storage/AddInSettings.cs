using Lornetec.Sweeper.Types.Settings;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Generic add-in settings.
/// Contains only settings relevant to all email clients.
/// </summary>
public record AddInSettings {
    /// <summary>
    /// Empty by default, which means no profile ID is set.
    /// </summary>
    public string NoRecipientsProfileId { get; init; } = "";
    /// <summary>
    /// Starts from SendGateConfig's defaults when the stored settings have no send gate.
    /// </summary>
    public SendGateConfig SendGate { get; init; } = new();
    /// <summary>
    /// Defaults to "table" when the stored settings omit the field.
    /// </summary>
    public string AttachmentSummaryFormat { get; init; } = "table";
    /// <summary>
    /// Defaults to true, so profile overrides are allowed unless the stored settings turn them off.
    /// </summary>
    public bool AllowProfileOverride { get; init; } = true;
    /// <summary>Whether to add new send/reply/forward buttons to classic and
    /// new Outlook. Not serialized with the settings.</summary>
    [JsonIgnore] public NewOutlookMode NewOutlookMode { get; init; }
    /// <summary>Whether to check email recipients for external addresses.
    /// Defaults to true.</summary>
    [JsonIgnore] public bool EmailRecipientChecking { get; init; } = true;

}
