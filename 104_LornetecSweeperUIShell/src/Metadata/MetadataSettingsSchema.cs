/*
 * Builds the named settings the shell exposes, each pairing a string key with lambdas over live
 * sources: the passed config, the profile, domain-rule and add-in stores, and static export,
 * reporting, MIP, NetDocuments, iManage and registry settings. CreateSettings is a lazy iterator,
 * so entries are created only as the caller enumerates, and each getter rereads its source on
 * every call rather than caching. Every writable entry except the two experimental ones is
 * followed by a read-only "...Editable" flag derived from the same source's lock state. The
 * experimental-section flag is static in-memory state shared by its setting and
 * ToggleExperimentalSection. UpdateStatus can also be called on its own to rebuild just the
 * update-status entry under the same key.
 */
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Extensions;
using System.Collections.Generic;
using Lornetec.Sweeper.Types.Settings;
using System.Linq;
using ReportingSettings = Lornetec.Sweeper.UI.Shell.Settings.ReportingSettings;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Sweeper.UI.Shell.Updater;
using Lornetec.Metadata.WebHost;
using Lornetec.Json;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal static class MetadataSettingsSchema
{
    /// <summary>
    /// Public so other code can refer to the update-status entry by the same key that UpdateStatus
    /// builds it under.
    /// </summary>
    public const string UpdateStatusStateKey = "update.status";
    /// <summary>
    /// Process-wide and starts false; the showExperimentalSection setting reads and writes it, and
    /// ToggleExperimentalSection flips it, so both always see the same value.
    /// </summary>
    static bool _experimentalSectionVisible;

    /// <summary>
    /// Because of yield return, nothing here runs until the result is enumerated, and the captured
    /// config and stores must stay usable for as long as the returned settings are read.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(
        CleanMetadataConfig config,
        IProfileStore profiles,
        DomainRulesStore domainRules,
        AddInSettingsStore addInSettings)
    {
        // Any mode other than AdminProfileEditor is reported as "normal".
        yield return new ReadOnlySetting<string>("app.mode",
            () => config.AppMode == ShellAppMode.AdminProfileEditor ? "adminProfileEditor" : "normal");
        yield return new ReadOnlySetting<ShellCapabilities>("app.capabilities", () => config.Capabilities);
        // GetLicense is called on each read, not once when the settings are created.
        yield return new ReadOnlySetting<ShellLicenseInfo>("app.license", () => config.GetLicense());
        // Rebuilt on every read, with keys turned into lisp-case strings of the registry's enum
        // keys; if two keys produced the same string, ToDictionary would throw ArgumentException.
        yield return new ReadOnlySetting<Dictionary<string, MetadataInfo>>("app.metadataInfo",
            () => MetadataInfoRegistry.Registry.ToDictionary(kvp => LispCaseStringEnumConverter.ToLispCase(kvp.Key.ToString()), kvp => kvp.Value));
        yield return new ReadOnlySetting<bool>("app.wasTrialUsed",
            () => SweeperSettingsRegistry.HasTrialBeenUsed);
        yield return UpdateStatus(config);
        // Loads the profile store on every read, so the caller sees the currently stored profiles,
        // then converts them to a DTO.
        yield return new ReadOnlySetting<ProfileLoadResultDto>("profiles.collection", () => profiles.Load().ToDto());
        // Writable entries take a state key, a second "set..." name, a getter and a setter; the
        // following "...Editable" entry negates the same source's IsReadOnly.
        yield return new Setting<string>("settings.customEmailSubject", "settings.setCustomEmailSubject",
            () => ExportSettings.CustomEmailSubject.Value,
            v => ExportSettings.CustomEmailSubject.Value = v);
        yield return new ReadOnlySetting<bool>("settings.customEmailSubjectEditable",
            () => !ExportSettings.CustomEmailSubject.IsReadOnly);
        yield return new Setting<string>("settings.customEmailBody", "settings.setCustomEmailBody",
            () => ExportSettings.CustomEmailBody.Value,
            v => ExportSettings.CustomEmailBody.Value = v);
        yield return new ReadOnlySetting<bool>("settings.customEmailBodyEditable",
            () => !ExportSettings.CustomEmailBody.IsReadOnly);
        // Two-type form: the extra lambdas convert between the stored value and its DTO form
        // through ToDto and FromDto.
        yield return new Setting<AttachmentSummaryKind, EAttachmentSummaryKind>("settings.emailAttachmentSummary", "settings.setEmailAttachmentSummary",
            () => ExportSettings.EmailAttachmentSummary.Value,
            v => ExportSettings.EmailAttachmentSummary.Value = v,
            v => v.ToDto(),
            v => v.FromDto());
        yield return new ReadOnlySetting<bool>("settings.emailAttachmentSummaryEditable",
            () => !ExportSettings.EmailAttachmentSummary.IsReadOnly);
        yield return new Setting<bool>("settings.includeIndex", "settings.setIncludeIndex",
            () => ExportSettings.IncludeIndex.Value,
            v => ExportSettings.IncludeIndex.Value = v);
        yield return new ReadOnlySetting<bool>("settings.includeIndexEditable",
            () => !ExportSettings.IncludeIndex.IsReadOnly);
        yield return new Setting<bool>("settings.includeBookmarks", "settings.setIncludeBookmarks",
            () => ExportSettings.IncludeBookmarks.Value,
            v => ExportSettings.IncludeBookmarks.Value = v);
        yield return new ReadOnlySetting<bool>("settings.includeBookmarksEditable",
            () => !ExportSettings.IncludeBookmarks.IsReadOnly);
        yield return new Setting<bool>("settings.includePageNumbers", "settings.setIncludePageNumbers",
            () => ExportSettings.IncludePageNumbers.Value,
            v => ExportSettings.IncludePageNumbers.Value = v);
        yield return new ReadOnlySetting<bool>("settings.includePageNumbersEditable",
            () => !ExportSettings.IncludePageNumbers.IsReadOnly);
        yield return new Setting<string>("settings.pageNumberFormat", "settings.setPageNumberFormat",
            () => ExportSettings.PageNumberFormat.Value,
            v => ExportSettings.PageNumberFormat.Value = v);
        yield return new ReadOnlySetting<bool>("settings.pageNumberFormatEditable",
            () => !ExportSettings.PageNumberFormat.IsReadOnly);
        yield return new Setting<PageNumberPositionKind, EPageNumberPosition>("settings.pageNumberPosition", "settings.setPageNumberPosition",
            () => ExportSettings.PageNumberPosition.Value,
            v => ExportSettings.PageNumberPosition.Value = v,
            v => v.ToDto(),
            v => v.FromDto());
        yield return new ReadOnlySetting<bool>("settings.pageNumberPositionEditable",
            () => !ExportSettings.PageNumberPosition.IsReadOnly);
        yield return new Setting<bool>("settings.sendStatistics", "settings.setSendStatistics",
            () => ReportingSettings.SendStatistics.Value,
            v => ReportingSettings.SendStatistics.Value = v);
        yield return new ReadOnlySetting<bool>("settings.sendStatisticsEditable",
            () => !ReportingSettings.SendStatistics.IsReadOnly);
        yield return new Setting<bool>("settings.sendErrorReports", "settings.setSendErrorReports",
            () => ReportingSettings.SendErrorReports.Value,
            v => ReportingSettings.SendErrorReports.Value = v);
        yield return new ReadOnlySetting<bool>("settings.sendErrorReportsEditable",
            () => !ReportingSettings.SendErrorReports.IsReadOnly);
        yield return new Setting<bool>("settings.mipEnabled", "settings.setMipEnabled",
            () => CleanMipSettings.MipEnabled.Value,
            v => CleanMipSettings.MipEnabled.Value = v);
        // Unlike its neighbours, this flag reads IsUserEditable directly instead of negating
        // IsReadOnly.
        yield return new ReadOnlySetting<bool>("settings.mipEnabledEditable",
            () => CleanMipSettings.MipEnabled.IsUserEditable);
        // Read-only and taken from the shell's capabilities rather than a stored setting, so it
        // cannot be changed through this entry.
        yield return new ReadOnlySetting<bool>("settings.netdocsEnabled",
            () => config.Capabilities.SupportsNetDocuments);
        yield return new Setting<bool>("settings.netdocsCheckInEnabled", "settings.setNetdocsCheckInEnabled",
            () => SweeperNetDocsSettings.CheckInEnabled.Value,
            v => SweeperNetDocsSettings.CheckInEnabled.Value = v);
        yield return new ReadOnlySetting<bool>("settings.netdocsCheckInEnabledEditable",
            () => !SweeperNetDocsSettings.CheckInEnabled.IsReadOnly);
        yield return new Setting<bool>("settings.imanageEnabled",
            "settings.setImanageEnabled",
            () => SweeperImanageSettings.Enabled.Value,
            v => SweeperImanageSettings.Enabled.Value = v);
        yield return new ReadOnlySetting<bool>("settings.imanageEnabledEditable",
            () => !SweeperImanageSettings.Enabled.IsReadOnly);
        yield return new Setting<string>("settings.imanageServerUrl",
            "settings.setImanageServerUrl",
            () => SweeperImanageSettings.ServerUrl.Value,
            v => SweeperImanageSettings.ServerUrl.Value = v);
        yield return new ReadOnlySetting<bool>("settings.imanageServerUrlEditable",
            () => !SweeperImanageSettings.ServerUrl.IsReadOnly);
        yield return new Setting<bool>("settings.imanageAutoLoginEnabled",
            "settings.setImanageAutoLoginEnabled",
            () => SweeperImanageSettings.AutoLoginEnabled.Value,
            v => SweeperImanageSettings.AutoLoginEnabled.Value = v);
        yield return new ReadOnlySetting<bool>("settings.imanageAutoLoginEnabledEditable",
            () => !SweeperImanageSettings.AutoLoginEnabled.IsReadOnly);
        yield return new Setting<bool>("settings.imanageUseSystemBrowserForSignin",
            "settings.setImanageUseSystemBrowserForSignin",
            () => SweeperImanageSettings.UseSystemBrowserForSignin.Value,
            v => SweeperImanageSettings.UseSystemBrowserForSignin.Value = v);
        yield return new ReadOnlySetting<bool>("settings.imanageUseSystemBrowserForSigninEditable",
            () => !SweeperImanageSettings.UseSystemBrowserForSignin.IsReadOnly);
        // Both domain-rule entries query the store on each read; the editable flag is one
        // store-wide lock, not a per-field one.
        yield return new ReadOnlySetting<DomainRulesConfigDto>("domainRules.config", () => domainRules.Load().ToDto());
        yield return new ReadOnlySetting<bool>("domainRules.configEditable", () => !domainRules.IsReadOnly);
        // Copies the loaded add-in settings field by field into a DTO; NewOutlookMode is the only
        // field that is translated, through NewOutlookModeWire.ToWire.
        yield return new ReadOnlySetting<AddInSettingsDto>("addIn.settings",
            () =>
            {
                // Loaded once per read, so every field below comes from the same snapshot.
                var c = addInSettings.Load();
                return new AddInSettingsDto
                {
                    NoRecipientsProfileId = c.NoRecipientsProfileId,
                    SendGate = new SendGateConfigDto
                    {
                        NotFinishedCleaning = c.SendGate.NotFinishedCleaning,
                        UnsupportedFile = c.SendGate.UnsupportedFile,
                        TrackedChangesDetected = c.SendGate.TrackedChangesDetected,
                        ProtectedFile = c.SendGate.ProtectedFile,
                    },
                    AttachmentSummaryFormat = c.AttachmentSummaryFormat,
                    AllowProfileOverride = c.AllowProfileOverride,
                    NewOutlookMode = NewOutlookModeWire.ToWire(c.NewOutlookMode),
                    EmailRecipientChecking = c.EmailRecipientChecking,
                };
            });
        yield return new ReadOnlySetting<bool>("addIn.settingsEditable", () => !addInSettings.IsReadOnly);
        // Per-field counterpart of addIn.settingsEditable: each true means the matching
        // IsXReadOnly property on the store is false.
        yield return new ReadOnlySetting<AddInSettingsEditableDto>("addIn.settingsEditableDetails",
            () => new AddInSettingsEditableDto
            {
                NoRecipientsProfileId = !addInSettings.IsNoRecipientsProfileIdReadOnly,
                SendGateNotFinishedCleaning = !addInSettings.IsSendGateNotFinishedCleaningReadOnly,
                SendGateUnsupportedFile = !addInSettings.IsSendGateUnsupportedFileReadOnly,
                SendGateTrackedChangesDetected = !addInSettings.IsSendGateTrackedChangesDetectedReadOnly,
                AttachmentSummaryFormat = !addInSettings.IsAttachmentSummaryFormatReadOnly,
                AllowProfileOverride = !addInSettings.IsAllowProfileOverrideReadOnly,
                NewOutlookMode = !addInSettings.IsNewOutlookModeReadOnly,
                EmailRecipientChecking = !addInSettings.IsEmailRecipientCheckingReadOnly,
            });
        // Backed by the static field above rather than a settings store, unlike the next entry.
        yield return new Setting<bool>("experimental.showExperimentalSection",
            "experimental.setShowExperimentalSection",
            () => _experimentalSectionVisible,
            v => _experimentalSectionVisible = v);

        // Backed by the registry's InternalFeaturesEnabled setting, and has no Editable companion.
        yield return new Setting<bool>("experimental.isInternalTabVisible",
            "experimental.setIsInternalTabVisible",
            () => SweeperSettingsRegistry.InternalFeaturesEnabled.Value,
            v => SweeperSettingsRegistry.InternalFeaturesEnabled.Value = v);
    }

    /// <summary>
    /// Falls back to UpdateStatusFactory.Build(null) both when the config has no GetUpdateStatus
    /// delegate and when the delegate returns null, since ?. yields null in the first case and ??
    /// catches either.
    /// </summary>
    public static ISetting UpdateStatus(CleanMetadataConfig config) =>
        new ReadOnlySetting<UpdateStatusDto>(UpdateStatusStateKey,
            () => config.GetUpdateStatus?.Invoke() ?? UpdateStatusFactory.Build(null));

    /// <summary>
    /// Flips the shared flag and returns the new value; for example, false becomes true and true is
    /// returned, which the showExperimentalSection setting then also reports.
    /// </summary>
    public static bool ToggleExperimentalSection()
    {
        _experimentalSectionVisible = !_experimentalSectionVisible;
        return _experimentalSectionVisible;
    }
}
