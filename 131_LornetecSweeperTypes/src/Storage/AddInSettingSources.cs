/*
 * Bundles the ten string and boolean settings that AddInSettingsStore reads and writes into one
 * record, so the store works against this set instead of the static fields. Registry builds the
 * set from AddInSettingsRegistry's fields.
 */
using Lornetec.Settings;

namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// The set of setting sources an <see cref="AddInSettingsStore"/> reads from and writes to.
/// </summary>
internal sealed record AddInSettingSources(
    StringSetting AddInSettingsJson,
    StringSetting NoRecipientsProfileId,
    StringSetting SendGateNotFinishedCleaning,
    StringSetting SendGateUnsupportedFile,
    StringSetting SendGateTrackedChangesDetected,
    StringSetting SendGateProtectedFile,
    StringSetting AttachmentSummaryFormat,
    BooleanSetting AllowProfileOverride,
    BooleanSetting CleanInNewOutlook,
    BooleanSetting EmailRecipientChecking)
{
    /// <summary>
    /// Builds a new record on each get, but every instance wraps the same static setting objects,
    /// so a write through one is seen through all.
    /// </summary>
    public static AddInSettingSources Registry
    {
        get
        {
            return new AddInSettingSources(
                AddInSettingsRegistry.AddInSettingsJson,
                AddInSettingsRegistry.NoRecipientsProfileId,
                AddInSettingsRegistry.SendGateNotFinishedCleaning,
                AddInSettingsRegistry.SendGateUnsupportedFile,
                AddInSettingsRegistry.SendGateTrackedChangesDetected,
                AddInSettingsRegistry.SendGateProtectedFile,
                AddInSettingsRegistry.AttachmentSummaryFormat,
                AddInSettingsRegistry.AllowProfileOverride,
                AddInSettingsRegistry.CleanInNewOutlook,
                AddInSettingsRegistry.EmailRecipientChecking);
        }
    }
}
