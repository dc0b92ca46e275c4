/*
 * Describes one JSON object whose keys are dotted command names, each mapped by a JsonProperty
 * attribute onto a property typed as that command's payload. Payloads are plain strings, bools or
 * enums, object for keys that carry no typed payload, or the small nested interfaces declared
 * below, which bring their own camelCase keys. Every member uses NullValueHandling.Ignore, so when
 * Newtonsoft.Json writes an implementation, reference-typed members left null are omitted. Bool
 * and enum members cannot be null, so they are always written.
 */
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Newtonsoft.Json treats a name such as "dms.quaritra.addTenant" as one literal key and does
    /// not split it at the dots, so all commands sit side by side at the top level of a single flat
    /// object.
    /// </summary>
    public interface IMetadataSchemaCommands
    {
        /// <summary>
        /// The payload is written as a nested object under the dotted key, and its inner keys come
        /// from the members of IAddInSettingsDto.
        /// </summary>
        [JsonProperty("addIn.setSettings", NullValueHandling = NullValueHandling.Ignore)]
        IAddInSettingsDto AddInSetSettings { get; set; }

        /// <summary>
        /// The payload is a bare JSON string rather than an object, and leaving it null drops the
        /// "app.error" key from the written JSON.
        /// </summary>
        [JsonProperty("app.error", NullValueHandling = NullValueHandling.Ignore)]
        string AppError { get; set; }

        /// <summary>
        /// The payload is a nested object with "level" and "message", shaped by
        /// IMetadataSchemaCommandsAppLog below.
        /// </summary>
        [JsonProperty("app.log", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsAppLog AppLog { get; set; }

        [JsonProperty("app.openUrl", NullValueHandling = NullValueHandling.Ignore)]
        string AppOpenUrl { get; set; }

        /// <summary>
        /// Typed as object, this key accepts any JSON value, and Newtonsoft.Json reads it back as a
        /// JToken or a primitive. Because of Ignore, the key appears in the output only when some
        /// non-null value has been assigned.
        /// </summary>
        [JsonProperty("app.ready", NullValueHandling = NullValueHandling.Ignore)]
        object AppReady { get; set; }

        /// <summary>
        /// The payload wraps a single ECleanReleaseChannel value under "channel".
        /// </summary>
        [JsonProperty("channel.switch", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsChannelSwitch ChannelSwitch { get; set; }

        /// <summary>
        /// In the four dms.quaritra commands, a tenant is added with both a name and a url, while
        /// remove and setDefault identify it by url alone.
        /// </summary>
        [JsonProperty("dms.quaritra.addTenant", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsQuaritraAddTenant DmsQuaritraAddTenant { get; set; }

        [JsonProperty("dms.quaritra.removeTenant", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsQuaritraRemoveTenant DmsQuaritraRemoveTenant { get; set; }

        [JsonProperty("dms.quaritra.setDefaultTenant", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsQuaritraSetDefaultTenant DmsQuaritraSetDefaultTenant { get; set; }

        [JsonProperty("dms.quaritra.setEnabled", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsQuaritraSetEnabled DmsQuaritraSetEnabled { get; set; }

        /// <summary>
        /// The addAccount, connect, disconnect and refreshAccounts keys are all object-typed, so
        /// each is present only when assigned a non-null value.
        /// </summary>
        [JsonProperty("dms.sharepoint.addAccount", NullValueHandling = NullValueHandling.Ignore)]
        object DmsSharepointAddAccount { get; set; }

        [JsonProperty("dms.sharepoint.connect", NullValueHandling = NullValueHandling.Ignore)]
        object DmsSharepointConnect { get; set; }

        [JsonProperty("dms.sharepoint.disconnect", NullValueHandling = NullValueHandling.Ignore)]
        object DmsSharepointDisconnect { get; set; }

        /// <summary>
        /// Both this command and signOutAccount identify the account with a homeAccountId string.
        /// </summary>
        [JsonProperty("dms.sharepoint.refreshAccountValidity", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsSharepointRefreshAccountValidity DmsSharepointRefreshAccountValidity { get; set; }

        [JsonProperty("dms.sharepoint.refreshAccounts", NullValueHandling = NullValueHandling.Ignore)]
        object DmsSharepointRefreshAccounts { get; set; }

        /// <summary>
        /// Like the dms.quaritra variant, this payload is an object holding one "enabled" bool, not
        /// a bare bool.
        /// </summary>
        [JsonProperty("dms.sharepoint.setEnabled", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsSharepointSetEnabled DmsSharepointSetEnabled { get; set; }

        [JsonProperty("dms.sharepoint.signOutAccount", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsDmsSharepointSignOutAccount DmsSharepointSignOutAccount { get; set; }

        /// <summary>
        /// The payload shape comes from IAbandonArtifactRequest, and a null request omits the key.
        /// </summary>
        [JsonProperty("document.abandonArtifact", NullValueHandling = NullValueHandling.Ignore)]
        IAbandonArtifactRequest DocumentAbandonArtifact { get; set; }

        [JsonProperty("domainRules.setConfig", NullValueHandling = NullValueHandling.Ignore)]
        IDomainRulesConfigDto DomainRulesSetConfig { get; set; }

        [JsonProperty("imanage.systemBrowserCancel", NullValueHandling = NullValueHandling.Ignore)]
        IImanageSystemBrowserCancelPayload ImanageSystemBrowserCancel { get; set; }

        [JsonProperty("imanage.systemBrowserConfirmResult", NullValueHandling = NullValueHandling.Ignore)]
        IImanageSystemBrowserConfirmResultPayload ImanageSystemBrowserConfirmResult { get; set; }

        [JsonProperty("mip.cancelSignIn", NullValueHandling = NullValueHandling.Ignore)]
        object MipCancelSignIn { get; set; }

        [JsonProperty("netdocs.bulkSaveContinueResult", NullValueHandling = NullValueHandling.Ignore)]
        INetDocsBulkSaveContinueResultPayload NetdocsBulkSaveContinueResult { get; set; }

        [JsonProperty("onboarding.acceptTerms", NullValueHandling = NullValueHandling.Ignore)]
        object OnboardingAcceptTerms { get; set; }

        [JsonProperty("onboarding.acknowledgeTelemetry", NullValueHandling = NullValueHandling.Ignore)]
        object OnboardingAcknowledgeTelemetry { get; set; }

        /// <summary>
        /// In the profile commands, create takes only a name, while delete, rename, setDefault and
        /// updateRules all target an existing profile by its id string.
        /// </summary>
        [JsonProperty("profiles.create", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesCreate ProfilesCreate { get; set; }

        [JsonProperty("profiles.delete", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesDelete ProfilesDelete { get; set; }

        /// <summary>
        /// The profile data travels as JSON text inside a string value, so it is escaped within
        /// this object and has to be parsed as a separate step.
        /// </summary>
        [JsonProperty("profiles.import", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesImport ProfilesImport { get; set; }

        /// <summary>
        /// The populateDefaults and reset keys are object-typed and carry no declared fields.
        /// </summary>
        [JsonProperty("profiles.populateDefaults", NullValueHandling = NullValueHandling.Ignore)]
        object ProfilesPopulateDefaults { get; set; }

        [JsonProperty("profiles.rename", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesRename ProfilesRename { get; set; }

        [JsonProperty("profiles.reset", NullValueHandling = NullValueHandling.Ignore)]
        object ProfilesReset { get; set; }

        [JsonProperty("profiles.setDefault", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesSetDefault ProfilesSetDefault { get; set; }

        [JsonProperty("profiles.updateRules", NullValueHandling = NullValueHandling.Ignore)]
        IMetadataSchemaCommandsProfilesUpdateRules ProfilesUpdateRules { get; set; }

        [JsonProperty("report.exportLogs", NullValueHandling = NullValueHandling.Ignore)]
        ILogExportRequest ReportExportLogs { get; set; }

        /// <summary>
        /// The custom email body and subject are bare strings, and a null value omits the key.
        /// </summary>
        [JsonProperty("settings.setCustomEmailBody", NullValueHandling = NullValueHandling.Ignore)]
        string SettingsSetCustomEmailBody { get; set; }

        [JsonProperty("settings.setCustomEmailSubject", NullValueHandling = NullValueHandling.Ignore)]
        string SettingsSetCustomEmailSubject { get; set; }

        /// <summary>
        /// Under default Newtonsoft.Json settings an enum is written as its numeric value, and a
        /// converter on the enum or on the serializer can change that. Ignore has no effect here
        /// because an enum is never null.
        /// </summary>
        [JsonProperty("settings.setEmailAttachmentSummary", NullValueHandling = NullValueHandling.Ignore)]
        EAttachmentSummaryKind SettingsSetEmailAttachmentSummary { get; set; }

        /// <summary>
        /// A bool can't be null, so Ignore never drops it: false is written explicitly. When
        /// reading, a missing key leaves the default false, so a missing key and false look alike.
        /// </summary>
        [JsonProperty("settings.setImanageAutoLoginEnabled", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetImanageAutoLoginEnabled { get; set; }

        [JsonProperty("settings.setImanageEnabled", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetImanageEnabled { get; set; }

        [JsonProperty("settings.setImanageServerUrl", NullValueHandling = NullValueHandling.Ignore)]
        string SettingsSetImanageServerUrl { get; set; }

        [JsonProperty("settings.setImanageUseSystemBrowserForSignin", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetImanageUseSystemBrowserForSignin { get; set; }

        [JsonProperty("settings.setIncludeBookmarks", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetIncludeBookmarks { get; set; }

        [JsonProperty("settings.setIncludeIndex", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetIncludeIndex { get; set; }

        [JsonProperty("settings.setIncludePageNumbers", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetIncludePageNumbers { get; set; }

        [JsonProperty("settings.setMipEnabled", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetMipEnabled { get; set; }

        [JsonProperty("settings.setNetdocsCheckInEnabled", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetNetdocsCheckInEnabled { get; set; }

        /// <summary>
        /// The format is a free string with no constraint declared here, and a null value omits the
        /// key.
        /// </summary>
        [JsonProperty("settings.setPageNumberFormat", NullValueHandling = NullValueHandling.Ignore)]
        string SettingsSetPageNumberFormat { get; set; }

        /// <summary>
        /// This is a non-nullable enum, so the key is written on every serialization, like the
        /// other value-typed settings.
        /// </summary>
        [JsonProperty("settings.setPageNumberPosition", NullValueHandling = NullValueHandling.Ignore)]
        EPageNumberPosition SettingsSetPageNumberPosition { get; set; }

        /// <summary>
        /// The error-report, statistics and local-bundle-server flags follow the same rule as the
        /// other bool settings: they are always written and default to false when missing.
        /// </summary>
        [JsonProperty("settings.setSendErrorReports", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetSendErrorReports { get; set; }

        [JsonProperty("settings.setSendStatistics", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetSendStatistics { get; set; }

        [JsonProperty("settings.setUseLocalBundleServer", NullValueHandling = NullValueHandling.Ignore)]
        bool SettingsSetUseLocalBundleServer { get; set; }

        /// <summary>
        /// The payload shape comes from ITelemetryTrackPayload.
        /// </summary>
        [JsonProperty("telemetry.track", NullValueHandling = NullValueHandling.Ignore)]
        ITelemetryTrackPayload TelemetryTrack { get; set; }

        /// <summary>
        /// The remaining troubleshooting, update and windows keys are all object-typed, so each is
        /// serialized only when set to a non-null value.
        /// </summary>
        [JsonProperty("troubleshooting.clearAddinCache", NullValueHandling = NullValueHandling.Ignore)]
        object TroubleshootingClearAddinCache { get; set; }

        [JsonProperty("update.restart", NullValueHandling = NullValueHandling.Ignore)]
        object UpdateRestart { get; set; }

        [JsonProperty("windows.installClassicMenu", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsInstallClassicMenu { get; set; }

        [JsonProperty("windows.installShellExt", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsInstallShellExt { get; set; }

        [JsonProperty("windows.openShellExtHelp", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsOpenShellExtHelp { get; set; }

        [JsonProperty("windows.openShellExtInstallerLocation", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsOpenShellExtInstallerLocation { get; set; }

        [JsonProperty("windows.uninstallClassicMenu", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsUninstallClassicMenu { get; set; }

        [JsonProperty("windows.uninstallShellExt", NullValueHandling = NullValueHandling.Ignore)]
        object WindowsUninstallShellExt { get; set; }
    }

    /// <summary>
    /// Holds the nested payload of "app.log".
    /// </summary>
    public interface IMetadataSchemaCommandsAppLog
    {
        /// <summary>
        /// Level is a non-nullable enum, so it is written even when only the message was set.
        /// </summary>
        [JsonProperty("level", NullValueHandling = NullValueHandling.Ignore)]
        EMetadataSchemaCommandsAppLogLevel Level { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        string Message { get; set; }
    }

    /// <summary>
    /// Holds the nested payload of "channel.switch", which carries one enum.
    /// </summary>
    public interface IMetadataSchemaCommandsChannelSwitch
    {
        [JsonProperty("channel", NullValueHandling = NullValueHandling.Ignore)]
        ECleanReleaseChannel Channel { get; set; }
    }

    /// <summary>
    /// Both name and url are independent strings, and either one is omitted when null.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsQuaritraAddTenant
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        string Name { get; set; }

        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        string Url { get; set; }
    }

    /// <summary>
    /// Removal is keyed by url alone.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsQuaritraRemoveTenant
    {
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        string Url { get; set; }
    }

    /// <summary>
    /// The default tenant is also chosen by url.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsQuaritraSetDefaultTenant
    {
        [JsonProperty("url", NullValueHandling = NullValueHandling.Ignore)]
        string Url { get; set; }
    }

    /// <summary>
    /// Enabled is always written, including false. On read, a missing "enabled" key leaves false.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsQuaritraSetEnabled
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        bool Enabled { get; set; }
    }

    /// <summary>
    /// The account is picked by homeAccountId.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsSharepointRefreshAccountValidity
    {
        [JsonProperty("homeAccountId", NullValueHandling = NullValueHandling.Ignore)]
        string HomeAccountId { get; set; }
    }

    public interface IMetadataSchemaCommandsDmsSharepointSetEnabled
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Sign-out uses the same homeAccountId key as refreshAccountValidity.
    /// </summary>
    public interface IMetadataSchemaCommandsDmsSharepointSignOutAccount
    {
        [JsonProperty("homeAccountId", NullValueHandling = NullValueHandling.Ignore)]
        string HomeAccountId { get; set; }
    }

    /// <summary>
    /// Only a name is supplied, and no id field is declared.
    /// </summary>
    public interface IMetadataSchemaCommandsProfilesCreate
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        string Name { get; set; }
    }

    public interface IMetadataSchemaCommandsProfilesDelete
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }
    }

    /// <summary>
    /// Json holds serialized profile data as one string value.
    /// </summary>
    public interface IMetadataSchemaCommandsProfilesImport
    {
        [JsonProperty("json", NullValueHandling = NullValueHandling.Ignore)]
        string Json { get; set; }
    }

    /// <summary>
    /// Id selects the profile and NewName is the replacement, and each is dropped from output when
    /// null.
    /// </summary>
    public interface IMetadataSchemaCommandsProfilesRename
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        [JsonProperty("newName", NullValueHandling = NullValueHandling.Ignore)]
        string NewName { get; set; }
    }

    /// <summary>
    /// The target profile is chosen by its id string.
    /// </summary>
    public interface IMetadataSchemaCommandsProfilesSetDefault
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }
    }

    /// <summary>
    /// Rules replaces or updates the rule list of the profile named by Id.
    /// </summary>
    public interface IMetadataSchemaCommandsProfilesUpdateRules
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        /// <summary>
        /// A null list omits the "rules" key entirely, whereas an empty list is written as [].
        /// </summary>
        [JsonProperty("rules", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<IPolicyRuleDto> Rules { get; set; }
    }
}
