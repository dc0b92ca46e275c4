/*
 * Declares the add-in's settings as static fields, each loaded once from the shared Clean\AddIn
 * namespace with an empty-string or true default at Standard tier scope. Most fields carry
 * ManagedPolicy attributes whose keys name the display text, explanation and label for an
 * administrative policy, so a policy can fix the value. AddInSettingSources.Registry collects
 * these fields for AddInSettingsStore, which reads the six string values to choose between
 * per-value loading and the JSON blob.
 */
using Lornetec.Settings;
using Lornetec.Settings.Policy;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Registry settings for the Add-In, consolidated under the Clean\AddIn namespace.
/// Policy attributes allow Group Policy to override the values.
/// </summary>
internal static class AddInSettingsRegistry
{
    /// <summary>
    /// Every setting below is created from this one namespace, so all of them sit side by side
    /// under Clean\AddIn.
    /// </summary>
    private static readonly SettingsNamespace CleanOutlookAddIn = new SettingsNamespace($"Clean\\AddIn");
    
    /// <summary>
    /// Holds the whole AddInSettings object as camelCase JSON, hence the large-text flag; an empty
    /// or whitespace value makes the store return defaults.
    /// </summary>
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddInSettingsJson", ExplainTextKey = "ZaldeRex_AddInSettingsJson_Explain", PresentationLabelKey = "ZaldeRex_AddInSettingsJson_Label", SupportedOn = "ZaldeRex_1_0", IsLargeText = true)]
    public static readonly StringSetting AddInSettingsJson = CleanOutlookAddIn.LoadString("AddInSettingsJson", "", TierScope.Standard);
    
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_NoRecipientsProfileId", ExplainTextKey = "ZaldeRex_AddIn_NoRecipientsProfileId_Explain", PresentationLabelKey = "ZaldeRex_AddIn_NoRecipientsProfileId_Label", SupportedOn = "ZaldeRex_1_0")]
    public static readonly StringSetting NoRecipientsProfileId = CleanOutlookAddIn.LoadString("NoRecipientsProfileId", "", TierScope.Standard);
    
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_SendGateNotFinishedCleaning", ExplainTextKey = "ZaldeRex_AddIn_SendGateNotFinishedCleaning_Explain", PresentationLabelKey = "ZaldeRex_AddIn_SendGateNotFinishedCleaning_Label", SupportedOn = "ZaldeRex_1_0")]
    public static readonly StringSetting SendGateNotFinishedCleaning = CleanOutlookAddIn.LoadString("SendGateNotFinishedCleaning", "", TierScope.Standard);
    
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_SendGateUnsupportedFile", ExplainTextKey = "ZaldeRex_AddIn_SendGateUnsupportedFile_Explain", PresentationLabelKey = "ZaldeRex_AddIn_SendGateUnsupportedFile_Label", SupportedOn = "ZaldeRex_1_0")]
    public static readonly StringSetting SendGateUnsupportedFile = CleanOutlookAddIn.LoadString("SendGateUnsupportedFile", "", TierScope.Standard);
    
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_SendGateTrackedChangesDetected", ExplainTextKey = "ZaldeRex_AddIn_SendGateTrackedChangesDetected_Explain", PresentationLabelKey = "ZaldeRex_AddIn_SendGateTrackedChangesDetected_Label", SupportedOn = "ZaldeRex_1_0")]
    public static readonly StringSetting SendGateTrackedChangesDetected = CleanOutlookAddIn.LoadString("SendGateTrackedChangesDetected", "", TierScope.Standard);

    /// <summary>
    /// The store reads an empty value here as "inherit", and writes "inherit" back as empty.
    /// </summary>
    public static readonly StringSetting SendGateProtectedFile = CleanOutlookAddIn.LoadString("SendGateProtectedFile", "", TierScope.Standard);
    
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_AttachmentSummaryFormat", ExplainTextKey = "ZaldeRex_AddIn_AttachmentSummaryFormat_Explain", PresentationLabelKey = "ZaldeRex_AddIn_AttachmentSummaryFormat_Label", SupportedOn = "ZaldeRex_1_0")]
    public static readonly StringSetting AttachmentSummaryFormat = CleanOutlookAddIn.LoadString("AttachmentSummaryFormat", "", TierScope.Standard);
    
    /// <summary>
    /// Defaults to true; when settings come from the JSON blob, this value replaces the blob's
    /// value only while it is read-only.
    /// </summary>
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_AllowProfileOverride", ExplainTextKey = "ZaldeRex_AddIn_AllowProfileOverride_Explain", SupportedOn = "ZaldeRex_1_0")]
    public static readonly BooleanSetting AllowProfileOverride = CleanOutlookAddIn.Bool("AllowProfileOverride", true, TierScope.Standard);
    
    /// <summary>
    /// Stored as a bool; the store maps true to NewOutlookMode.Enabled and false to Disabled.
    /// </summary>
    [ManagedPolicy(DisplayNameKey = "ZaldeRex_AddIn_CleanInNewOutlook", ExplainTextKey = "ZaldeRex_AddIn_CleanInNewOutlook_Explain", SupportedOn = "ZaldeRex_26_9_2")]
    public static readonly BooleanSetting CleanInNewOutlook = CleanOutlookAddIn.Bool("CleanInNewOutlook", true, TierScope.Standard);
    
    /// <summary>
    /// The store takes this value over any value in the JSON blob whenever it reads the sources.
    /// </summary>
    public static readonly BooleanSetting EmailRecipientChecking = CleanOutlookAddIn.Bool("EmailRecipientChecking", true, TierScope.Standard);
}
