/*
 * Defines the names and enum values that code on both sides of a backend uses to talk to each
 * other. It holds dotted string names for commands and queries sent to the backend, events it
 * emits, and keys for snapshot state. The name tables are const strings nested in
 * MetadataTransport, so reading them needs no instance. Every enum pairs Newtonsoft.Json's
 * StringEnumConverter with EnumMember values, so the JSON text is the EnumMember string, not the
 * C# member name or its number. Several enums reuse the same strings under different numbers, so
 * convert between them by string, never by casting.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// The class has no fields. Its only instance member is the constructor, and all the name
    /// tables are static.
    /// </summary>
    public class MetadataTransport
    {
        /// <summary>
        /// Initialize runs on every construction, not once per process, so any setup added there
        /// must tolerate repeated calls. Code that only reads the nested constants never triggers
        /// it.
        /// </summary>
        public MetadataTransport()
        {
            Startup.Bootstrapper.Initialize();
        }

        ///<summary>
        /// App The set of command names that can be sent to the backend.
        ///</summary>
        public static class Commands
        {
            /// <summary>
            /// Names follow an area.action pattern, with some using three segments such as
            /// dms.sharepoint.connect. Because these are const, C# copies each string into every
            /// compiled caller, so changing a value means rebuilding every consuming assembly as
            /// well as updating the receiving side.
            /// </summary>
            public const String AppReady = "app.ready";
            /// <summary>
            /// Holds the same string as EventNames.AppError, so the name alone does not show which
            /// of the two tables it came from.
            /// </summary>
            public const String AppError = "app.error";

            public const String ProfilesReset = "profiles.reset";
            public const String ProfilesPopulateDefaults = "profiles.populateDefaults";

            /// <summary>
            /// Each settings.setX command in this block has a state key settings.x in StateKeys
            /// with the same suffix. For example, settings.setIncludeIndex pairs with
            /// settings.includeIndex. Renaming one side breaks that correspondence.
            /// </summary>
            public const String SettingsSetUseLocalBundleServer = "settings.setUseLocalBundleServer";
            public const String SettingsSetCustomEmailSubject = "settings.setCustomEmailSubject";
            public const String SettingsSetCustomEmailBody = "settings.setCustomEmailBody";
            public const String SettingsSetEmailAttachmentSummary = "settings.setEmailAttachmentSummary";
            public const String SettingsSetIncludeIndex = "settings.setIncludeIndex";
            public const String SettingsSetIncludeBookmarks = "settings.setIncludeBookmarks";
            public const String SettingsSetIncludePageNumbers = "settings.setIncludePageNumbers";
            public const String SettingsSetPageNumberFormat = "settings.setPageNumberFormat";
            public const String SettingsSetPageNumberPosition = "settings.setPageNumberPosition";
            public const String SettingsSetSendStatistics = "settings.setSendStatistics";
            public const String SettingsSetSendErrorReports = "settings.setSendErrorReports";
            public const String SettingsSetMipEnabled = "settings.setMipEnabled";
            public const String SettingsSetNetdocsCheckInEnabled = "settings.setNetdocsCheckInEnabled";
            public const String SettingsSetImanageEnabled = "settings.setImanageEnabled";
            public const String SettingsSetImanageServerUrl = "settings.setImanageServerUrl";
            public const String SettingsSetImanageAutoLoginEnabled = "settings.setImanageAutoLoginEnabled";
            public const String SettingsSetImanageUseSystemBrowserForSignin = "settings.setImanageUseSystemBrowserForSignin";
            /// <summary>
            /// These pair by name with events in EventNames. systemBrowserConfirmResult matches
            /// imanage.systemBrowserConfirmRequested, and netdocs.bulkSaveContinueResult below
            /// matches netdocs.bulkSaveContinueRequested.
            /// </summary>
            public const String ImanageSystemBrowserConfirmResult = "imanage.systemBrowserConfirmResult";
            public const String ImanageSystemBrowserCancel = "imanage.systemBrowserCancel";
            public const String MipCancelSignIn = "mip.cancelSignIn";
            public const String NetdocsBulkSaveContinueResult = "netdocs.bulkSaveContinueResult";

            /// <summary>
            /// The dms.sharepoint commands are split between this block and a second one further
            /// down, so check both when changing that group.
            /// </summary>
            public const String DmsSharepointConnect = "dms.sharepoint.connect";
            public const String DmsSharepointDisconnect = "dms.sharepoint.disconnect";
            public const String DmsSharepointAddAccount = "dms.sharepoint.addAccount";
            public const String DmsSharepointRefreshAccounts = "dms.sharepoint.refreshAccounts";

            /// <summary>
            /// domainRules.setConfig and addIn.setSettings pair by name with the state keys
            /// domainRules.config and addIn.settings.
            /// </summary>
            public const String DomainRulesSetConfig = "domainRules.setConfig";

            public const String AddInSetSettings = "addIn.setSettings";

            public const String AppOpenUrl = "app.openUrl";

            /// <summary>
            /// The onboarding commands sit beside Queries.OnboardingStatus, which carries the same
            /// onboarding prefix.
            /// </summary>
            public const String OnboardingAcceptTerms = "onboarding.acceptTerms";
            public const String OnboardingAcknowledgeTelemetry = "onboarding.acknowledgeTelemetry";

            public const String TelemetryTrack = "telemetry.track";

            public const String ReportExportLogs = "report.exportLogs";

            public const String DocumentAbandonArtifact = "document.abandonArtifact";

            public const String TroubleshootingClearAddinCache = "troubleshooting.clearAddinCache";

            public const String WindowsInstallShellExt = "windows.installShellExt";
            public const String WindowsUninstallShellExt = "windows.uninstallShellExt";
            public const String WindowsInstallClassicMenu = "windows.installClassicMenu";
            public const String WindowsUninstallClassicMenu = "windows.uninstallClassicMenu";
            public const String WindowsOpenShellExtInstallerLocation = "windows.openShellExtInstallerLocation";
            public const String WindowsOpenShellExtHelp = "windows.openShellExtHelp";

            public const String UpdateRestart = "update.restart";

            public const String AppLog = "app.log";

            /// <summary>
            /// profiles.import has a matching error event, profiles.importError, in EventNames.
            /// Profile export is a query, Queries.ProfilesExport, not a command.
            /// </summary>
            public const String ProfilesCreate = "profiles.create";
            public const String ProfilesDelete = "profiles.delete";
            public const String ProfilesRename = "profiles.rename";
            public const String ProfilesSetDefault = "profiles.setDefault";
            public const String ProfilesUpdateRules = "profiles.updateRules";
            public const String ProfilesImport = "profiles.import";

            /// <summary>
            /// These complete the dms.sharepoint group begun earlier. Enabling uses
            /// dms.sharepoint.setEnabled, not a settings.set command, even though the state key is
            /// settings.sharePointEnabled.
            /// </summary>
            public const String DmsSharepointSetEnabled = "dms.sharepoint.setEnabled";
            public const String DmsSharepointSignOutAccount = "dms.sharepoint.signOutAccount";
            public const String DmsSharepointRefreshAccountValidity = "dms.sharepoint.refreshAccountValidity";

            /// <summary>
            /// Enabling and tenant management for this group are commands, while
            /// dms.quaritra.signIn and signOut are in Queries, so look in both tables. As with
            /// sharepoint, the state key settings.quaritraEnabled is set through
            /// dms.quaritra.setEnabled.
            /// </summary>
            public const String DmsQuaritraSetEnabled = "dms.quaritra.setEnabled";
            public const String DmsQuaritraAddTenant = "dms.quaritra.addTenant";
            public const String DmsQuaritraRemoveTenant = "dms.quaritra.removeTenant";
            public const String DmsQuaritraSetDefaultTenant = "dms.quaritra.setDefaultTenant";

            /// <summary>
            /// Pairs by name with Queries.ChannelInfo. The channel values that appear on the wire
            /// are the strings in ECleanReleaseChannel.
            /// </summary>
            public const String ChannelSwitch = "channel.switch";
        }

        ///<summary>
        /// App The set of event names emitted by the backend.
        ///</summary>
        public static class EventNames
        {
            /// <summary>
            /// The three progress events match by prefix the queries document.scan, document.clean
            /// and document.export.
            /// </summary>
            public const String ScanProgress = "scan.progress";
            public const String CleanProgress = "clean.progress";
            public const String ExportProgress = "export.progress";
            /// <summary>
            /// Holds the same string as Commands.AppError.
            /// </summary>
            public const String AppError = "app.error";
            public const String ViewNavigate = "view.navigate";
            public const String ProfilesExternalUpdate = "profiles.externalUpdate";
            public const String ActivityAppended = "activity.appended";
            /// <summary>
            /// These three events share the imanage.systemBrowser prefix with the Commands
            /// ImanageSystemBrowserConfirmResult and ImanageSystemBrowserCancel.
            /// </summary>
            public const String ImanageSystemBrowserConfirmRequested = "imanage.systemBrowserConfirmRequested";
            public const String ImanageSystemBrowserWaitingStarted = "imanage.systemBrowserWaitingStarted";
            public const String ImanageSystemBrowserWaitingEnded = "imanage.systemBrowserWaitingEnded";

            public const String MipFileNotice = "mip.fileNotice";

            public const String NetdocsBulkSaveContinueRequested = "netdocs.bulkSaveContinueRequested";

            /// <summary>
            /// files.add.errors starts with files.add, so any prefix test on files.add also matches
            /// the errors event.
            /// </summary>
            public const String FilesAdd = "files.add";
            public const String FilesAddErrors = "files.add.errors";
            public const String ProfilesImportError = "profiles.importError";
        }

        ///<summary>
        /// App The set of query names that can be sent to the backend.
        ///</summary>
        public static class Queries
        {
            public const String OnboardingStatus = "onboarding.status";

            /// <summary>
            /// document.stage, scan, clean and convertToPdf are grouped here, while document.export
            /// sits separately below.
            /// </summary>
            public const String DocumentStage = "document.stage";
            public const String DocumentScan = "document.scan";
            public const String DocumentClean = "document.clean";
            public const String DocumentConvertToPdf = "document.convertToPdf";

            /// <summary>
            /// License activation is declared further down as LicenseActivate, apart from status,
            /// refresh and deactivate.
            /// </summary>
            public const String LicenseStatus = "license.status";
            public const String LicenseRefresh = "license.refresh";
            public const String LicenseDeactivate = "license.deactivate";

            /// <summary>
            /// Holds the same string as StateKeys.UpdateStatus, so the same text names both a query
            /// and a snapshot key.
            /// </summary>
            public const String UpdateStatus = "update.status";

            public const String ChannelInfo = "channel.info";
            public const String ClipboardReadText = "clipboard.readText";
            public const String FilesSelect = "files.select";
            public const String DocumentExport = "document.export";

            /// <summary>
            /// Lists entries whose fields use EActivityKind and EActivityStatus. New entries are
            /// announced through EventNames.ActivityAppended.
            /// </summary>
            public const String ActivityList = "activity.list";

            /// <summary>
            /// Sign-in and sign-out for this group are queries, whereas the other dms.quaritra
            /// operations are in Commands.
            /// </summary>
            public const String DmsQuaritraSignOut = "dms.quaritra.signOut";
            public const String DmsQuaritraSignIn = "dms.quaritra.signIn";
            public const String LicenseActivate = "license.activate";
            public const String ProfilesExport = "profiles.export";
        }

        ///<summary>
        /// App Canonical string keys used as snapshot state keys.
        ///</summary>
        public static class StateKeys
        {
            /// <summary>
            /// Keys are compared as exact strings, so casing matters. For example,
            /// settings.sharePointEnabled uses a capital P, while the dms.sharepoint keys do not.
            /// </summary>
            public const String AppMode = "app.mode";
            public const String ProfilesCollection = "profiles.collection";
            public const String DomainRulesConfig = "domainRules.config";
            /// <summary>
            /// Most keys have a companion key with the same text plus an Editable suffix.
            /// addIn.settings also has a third key, addIn.settingsEditableDetails.
            /// </summary>
            public const String DomainRulesConfigEditable = "domainRules.configEditable";
            public const String AddInSettings = "addIn.settings";
            public const String AddInSettingsEditable = "addIn.settingsEditable";
            public const String AddInSettingsEditableDetails = "addIn.settingsEditableDetails";
            public const String AppMetadataInfo = "app.metadataInfo";
            public const String AppWasTrialUsed = "app.wasTrialUsed";
            /// <summary>
            /// Unlike every other settings key here except settings.netdocsEnabled, this one has no
            /// Editable companion.
            /// </summary>
            public const String SettingsUseLocalBundleServer = "settings.useLocalBundleServer";
            public const String SettingsCustomEmailSubject = "settings.customEmailSubject";
            public const String SettingsCustomEmailSubjectEditable = "settings.customEmailSubjectEditable";
            public const String SettingsCustomEmailBody = "settings.customEmailBody";
            public const String SettingsCustomEmailBodyEditable = "settings.customEmailBodyEditable";
            public const String SettingsEmailAttachmentSummary = "settings.emailAttachmentSummary";
            public const String SettingsEmailAttachmentSummaryEditable = "settings.emailAttachmentSummaryEditable";
            public const String SettingsIncludeIndex = "settings.includeIndex";
            public const String SettingsIncludeIndexEditable = "settings.includeIndexEditable";
            public const String SettingsIncludeBookmarks = "settings.includeBookmarks";
            public const String SettingsIncludeBookmarksEditable = "settings.includeBookmarksEditable";
            public const String SettingsIncludePageNumbers = "settings.includePageNumbers";
            public const String SettingsIncludePageNumbersEditable = "settings.includePageNumbersEditable";
            public const String SettingsPageNumberFormat = "settings.pageNumberFormat";
            public const String SettingsPageNumberFormatEditable = "settings.pageNumberFormatEditable";
            public const String SettingsPageNumberPosition = "settings.pageNumberPosition";
            public const String SettingsPageNumberPositionEditable = "settings.pageNumberPositionEditable";
            public const String SettingsSendStatistics = "settings.sendStatistics";
            public const String SettingsSendStatisticsEditable = "settings.sendStatisticsEditable";
            public const String SettingsSendErrorReports = "settings.sendErrorReports";
            public const String SettingsSendErrorReportsEditable = "settings.sendErrorReportsEditable";
            public const String SettingsMipEnabled = "settings.mipEnabled";
            public const String SettingsMipEnabledEditable = "settings.mipEnabledEditable";
            public const String SettingsImanageEnabled = "settings.imanageEnabled";
            public const String SettingsImanageEnabledEditable = "settings.imanageEnabledEditable";
            public const String SettingsImanageServerUrl = "settings.imanageServerUrl";
            public const String SettingsImanageServerUrlEditable = "settings.imanageServerUrlEditable";
            public const String SettingsImanageAutoLoginEnabled = "settings.imanageAutoLoginEnabled";
            public const String SettingsImanageAutoLoginEnabledEditable = "settings.imanageAutoLoginEnabledEditable";
            public const String SettingsImanageUseSystemBrowserForSignin = "settings.imanageUseSystemBrowserForSignin";
            public const String SettingsImanageUseSystemBrowserForSigninEditable = "settings.imanageUseSystemBrowserForSigninEditable";
            /// <summary>
            /// Has no Editable companion and no settings.set command in Commands. Only the check-in
            /// flag below has a setter.
            /// </summary>
            public const String SettingsNetdocsEnabled = "settings.netdocsEnabled";
            public const String SettingsNetdocsCheckInEnabled = "settings.netdocsCheckInEnabled";
            public const String SettingsNetdocsCheckInEnabledEditable = "settings.netdocsCheckInEnabledEditable";
            /// <summary>
            /// Set through Commands.DmsSharepointSetEnabled, not through a settings.set command.
            /// </summary>
            public const String SettingsSharePointEnabled = "settings.sharePointEnabled";
            public const String SettingsSharePointEnabledEditable = "settings.sharePointEnabledEditable";
            public const String DmsSharepointStatus = "dms.sharepoint.status";
            public const String DmsSharepointAccounts = "dms.sharepoint.accounts";
            public const String DmsSharepointLastConnectError = "dms.sharepoint.lastConnectError";
            /// <summary>
            /// Set through Commands.DmsQuaritraSetEnabled. Its tenants key below has an Editable
            /// companion.
            /// </summary>
            public const String SettingsQuaritraEnabled = "settings.quaritraEnabled";
            public const String SettingsQuaritraEnabledEditable = "settings.quaritraEnabledEditable";
            public const String DmsQuaritraStatus = "dms.quaritra.status";
            public const String DmsQuaritraTenants = "dms.quaritra.tenants";
            public const String DmsQuaritraTenantsEditable = "dms.quaritra.tenantsEditable";
            public const String AppLicense = "app.license";
            public const String AppCapabilities = "app.capabilities";
            /// <summary>
            /// Holds the same string as Queries.UpdateStatus.
            /// </summary>
            public const String UpdateStatus = "update.status";
            public const String ExperimentalShowExperimentalSection = "experimental.showExperimentalSection";
            public const String ExperimentalIsInternalTabVisible = "experimental.isInternalTabVisible";
            /// <summary>
            /// Pairs with the windows.install and uninstall commands. The name matches
            /// EClassicMenuStatus and EContextMenuRowState, but nothing here ties the keys to those
            /// enums.
            /// </summary>
            public const String WindowsShellExtStatus = "windows.shellExtStatus";
            public const String WindowsClassicMenuStatus = "windows.classicMenuStatus";
            public const String WindowsDefaultMenuState = "windows.defaultMenuState";
            public const String WindowsWin11MenuState = "windows.win11MenuState";
        }
    }

    /// <summary>
    /// When serializing, StringEnumConverter writes the EnumMember text, so AdminProfileEditor
    /// becomes "adminProfileEditor". Incoming JSON integers still bind by number under the
    /// converter's defaults. An unset field holds Normal, because its value is 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAppMode
    {
        [EnumMember(Value = "normal")]
        Normal = 0,

        [EnumMember(Value = "adminProfileEditor")]
        AdminProfileEditor = 1,

    }

    /// <summary>
    /// Two strings use hyphens ("export-attempted", "export-outcome"), while the rest are single
    /// words. The other side must send exactly these texts.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EActivityKind
    {
        [EnumMember(Value = "imported")]
        Imported = 0,

        [EnumMember(Value = "scanned")]
        Scanned = 1,

        [EnumMember(Value = "cleaned")]
        Cleaned = 2,

        [EnumMember(Value = "undone")]
        Undone = 3,

        [EnumMember(Value = "converted")]
        Converted = 4,

        [EnumMember(Value = "export-attempted")]
        ExportAttempted = 5,

        [EnumMember(Value = "export-outcome")]
        ExportOutcome = 6,

        [EnumMember(Value = "bundled")]
        Bundled = 7,

    }

    /// <summary>
    /// An unset field holds Success, value 0. The strings overlap with EExportOutcomeStatus, but
    /// the numbers differ. For example, Saved is 4 here and 1 there, so casting Saved (4) to
    /// EExportOutcomeStatus yields Cancelled.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    ///<summary>
    /// Outcome classification for an activity-log entry.
    ///</summary>
    public enum EActivityStatus
    {
        [EnumMember(Value = "success")]
        Success = 0,

        [EnumMember(Value = "password-required")]
        PasswordRequired = 1,

        [EnumMember(Value = "password-invalid")]
        PasswordInvalid = 2,

        [EnumMember(Value = "failed")]
        Failed = 3,

        [EnumMember(Value = "saved")]
        Saved = 4,

        [EnumMember(Value = "skipped")]
        Skipped = 5,

        [EnumMember(Value = "cancelled")]
        Cancelled = 6,

        [EnumMember(Value = "unknown")]
        Unknown = 7,

        [EnumMember(Value = "not-attempted")]
        NotAttempted = 8,

        [EnumMember(Value = "draft-prepared")]
        DraftPrepared = 9,

    }

    /// <summary>
    /// Shares the list and table strings with EAttachmentSummaryKind, but List is 0 here and 1
    /// there. Casting List (0) across gives None, so map by string.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAddInSettingsDtoAttachmentSummaryFormat
    {
        [EnumMember(Value = "list")]
        List = 0,

        [EnumMember(Value = "table")]
        Table = 1,

    }

    /// <summary>
    /// An unset field holds Enabled, since Enabled is 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EAddInSettingsDtoNewOutlookMode
    {
        [EnumMember(Value = "enabled")]
        Enabled = 0,

        [EnumMember(Value = "disabled")]
        Disabled = 1,

    }

    /// <summary>
    /// Numbered 0 through 19 without gaps. Adding members at the end keeps existing numbers stable
    /// for any integer JSON already written.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EEmptyMetadataKind
    {
        [EnumMember(Value = "attached-files")]
        AttachedFiles = 0,

        [EnumMember(Value = "bookmarks")]
        Bookmarks = 1,

        [EnumMember(Value = "hyperlinks")]
        Hyperlinks = 2,

        [EnumMember(Value = "security")]
        Security = 3,

        [EnumMember(Value = "shared-document")]
        SharedDocument = 4,

        [EnumMember(Value = "custom-ui")]
        CustomUi = 5,

        [EnumMember(Value = "annotation")]
        Annotation = 6,

        [EnumMember(Value = "form-field")]
        FormField = 7,

        [EnumMember(Value = "vba-code")]
        VbaCode = 8,

        [EnumMember(Value = "ole-object")]
        OleObject = 9,

        [EnumMember(Value = "thumbnail")]
        Thumbnail = 10,

        [EnumMember(Value = "ink-annotation")]
        InkAnnotation = 11,

        [EnumMember(Value = "xml-comment")]
        XmlComment = 12,

        [EnumMember(Value = "structured-document-tag")]
        StructuredDocumentTag = 13,

        [EnumMember(Value = "smart-tag")]
        SmartTag = 14,

        [EnumMember(Value = "custom-xml")]
        CustomXml = 15,

        [EnumMember(Value = "create-document-data")]
        CreateDocumentData = 16,

        [EnumMember(Value = "data-connections")]
        DataConnections = 17,

        [EnumMember(Value = "scenarios")]
        Scenarios = 18,

        [EnumMember(Value = "custom-views")]
        CustomViews = 19,
    }

    /// <summary>
    /// password-required and password-invalid are 0 and 1 here but 1 and 2 in EActivityStatus, so
    /// the same text has different numbers in the two enums. The mip-prefixed kinds occupy 9
    /// through 16.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EIssueKind
    {
        [EnumMember(Value = "password-required")]
        PasswordRequired = 0,

        [EnumMember(Value = "password-invalid")]
        PasswordInvalid = 1,

        [EnumMember(Value = "load-error")]
        LoadError = 2,

        [EnumMember(Value = "unsupported-file")]
        UnsupportedFile = 3,

        [EnumMember(Value = "signed-document")]
        SignedDocument = 4,

        [EnumMember(Value = "limited-policy-support")]
        LimitedPolicySupport = 5,

        [EnumMember(Value = "improper-redaction")]
        ImproperRedaction = 6,

        [EnumMember(Value = "incomplete-check")]
        IncompleteCheck = 7,

        [EnumMember(Value = "engine-error")]
        EngineError = 8,

        [EnumMember(Value = "mip-protected")]
        MipProtected = 9,

        [EnumMember(Value = "mip-unavailable")]
        MipUnavailable = 10,

        [EnumMember(Value = "mip-sign-in-required")]
        MipSignInRequired = 11,

        [EnumMember(Value = "mip-consent-required")]
        MipConsentRequired = 12,

        [EnumMember(Value = "mip-access-denied")]
        MipAccessDenied = 13,

        [EnumMember(Value = "mip-transient")]
        MipTransient = 14,

        [EnumMember(Value = "mip-unsupported")]
        MipUnsupported = 15,

        [EnumMember(Value = "mip-protection-removed")]
        MipProtectionRemoved = 16,
    }

    /// <summary>
    /// Numbered 0 through 17 without gaps. Only the EnumMember strings appear in JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EKeyValueMetadataKind
    {
        [EnumMember(Value = "custom-property")]
        CustomProperty = 0,

        [EnumMember(Value = "document-variable")]
        DocumentVariable = 1,

        [EnumMember(Value = "extended-property")]
        ExtendedProperty = 2,

        [EnumMember(Value = "exif")]
        Exif = 3,

        [EnumMember(Value = "location")]
        Location = 4,

        [EnumMember(Value = "xmp")]
        Xmp = 5,

        [EnumMember(Value = "iptc")]
        Iptc = 6,

        [EnumMember(Value = "maker-note")]
        MakerNote = 7,

        [EnumMember(Value = "icc-profile")]
        IccProfile = 8,

        [EnumMember(Value = "presentation-tag")]
        PresentationTag = 9,

        [EnumMember(Value = "slide-tag")]
        SlideTag = 10,

        [EnumMember(Value = "defined-name")]
        DefinedName = 11,

        [EnumMember(Value = "defined-name-comment")]
        DefinedNameComment = 12,

        [EnumMember(Value = "header")]
        Header = 13,

        [EnumMember(Value = "footer")]
        Footer = 14,

        [EnumMember(Value = "worksheet-property")]
        WorksheetProperty = 15,

        [EnumMember(Value = "scenario-comment")]
        ScenarioComment = 16,

        [EnumMember(Value = "alternative-text")]
        AlternativeText = 17,

    }

    /// <summary>
    /// Strings are camelCase here, so NetDocuments is "netDocuments", while EFilesSource spells the
    /// same member "net-documents". "artefact" is spelled differently from "artifact" in
    /// DocumentAbandonArtifact and EArtifactAbandonReason. Keep each spelling as it is.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataExporterKind
    {
        [EnumMember(Value = "saveFile")]
        SaveFile = 0,

        [EnumMember(Value = "email")]
        Email = 1,

        [EnumMember(Value = "sharepoint")]
        Sharepoint = 2,

        [EnumMember(Value = "sharepointBulk")]
        SharepointBulk = 3,

        [EnumMember(Value = "imanage")]
        Imanage = 4,

        [EnumMember(Value = "imanageNewVersion")]
        ImanageNewVersion = 5,

        [EnumMember(Value = "imanageBulk")]
        ImanageBulk = 6,

        [EnumMember(Value = "netDocuments")]
        NetDocuments = 7,

        [EnumMember(Value = "netDocumentsBulk")]
        NetDocumentsBulk = 8,

        [EnumMember(Value = "quaritra")]
        Quaritra = 9,

        [EnumMember(Value = "artefact")]
        Artefact = 10,

    }

    /// <summary>
    /// Each of the five single-member category enums has its only member at 0. default(T) is
    /// therefore that member, and the converter rejects any string other than its EnumMember value
    /// when deserializing.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataCategoryChangesComments
    {
        [EnumMember(Value = "changes-comments")]
        ChangesComments = 0,

    }

    /// <summary>
    /// Single member. Accepts only "content".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataCategoryContent
    {
        [EnumMember(Value = "content")]
        Content = 0,

    }

    /// <summary>
    /// Single member. Accepts only "document-props".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataCategoryDocumentProps
    {
        [EnumMember(Value = "document-props")]
        DocumentProps = 0,

    }

    /// <summary>
    /// Single member. Accepts only "other".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataCategoryOther
    {
        [EnumMember(Value = "other")]
        Other = 0,

    }

    /// <summary>
    /// Single member. Accepts only "personal".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataCategoryPersonal
    {
        [EnumMember(Value = "personal")]
        Personal = 0,

    }

    /// <summary>
    /// An unset field holds Idle, value 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EClassicMenuStatus
    {
        [EnumMember(Value = "idle")]
        Idle = 0,

        [EnumMember(Value = "working")]
        Working = 1,

        [EnumMember(Value = "installed")]
        Installed = 2,

        [EnumMember(Value = "removed")]
        Removed = 3,

        [EnumMember(Value = "failed")]
        Failed = 4,

        [EnumMember(Value = "unsupported")]
        Unsupported = 5,

    }

    /// <summary>
    /// Strings are camelCase, for example "installedForUser", unlike the hyphenated strings in the
    /// status enums.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EContextMenuRowState
    {
        [EnumMember(Value = "notInstalled")]
        NotInstalled = 0,

        [EnumMember(Value = "installedForUser")]
        InstalledForUser = 1,

        [EnumMember(Value = "managedByMachine")]
        ManagedByMachine = 2,

        [EnumMember(Value = "blockedByPolicy")]
        BlockedByPolicy = 3,

        [EnumMember(Value = "unsupported")]
        Unsupported = 4,

    }

    /// <summary>
    /// An unset field holds Dev, value 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ECleanReleaseChannel
    {
        [EnumMember(Value = "dev")]
        Dev = 0,

        [EnumMember(Value = "alpha")]
        Alpha = 1,

        [EnumMember(Value = "beta")]
        Beta = 2,

        [EnumMember(Value = "win")]
        Win = 3,

        [EnumMember(Value = "lts")]
        Lts = 4,

    }

    /// <summary>
    /// An unset field holds Preserve, value 0. Two strings are hyphenated: "string-replace" and
    /// "image-replace".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ECleaningActionKind
    {
        [EnumMember(Value = "preserve")]
        Preserve = 0,

        [EnumMember(Value = "remove")]
        Remove = 1,

        [EnumMember(Value = "string-replace")]
        StringReplace = 2,

        [EnumMember(Value = "image-replace")]
        ImageReplace = 3,

        [EnumMember(Value = "flatten")]
        Flatten = 4,

    }

    /// <summary>
    /// An unset field holds Pdf, value 0.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EDocumentFamily
    {
        [EnumMember(Value = "pdf")]
        Pdf = 0,

        [EnumMember(Value = "word")]
        Word = 1,

        [EnumMember(Value = "slides")]
        Slides = 2,

        [EnumMember(Value = "excel")]
        Excel = 3,

        [EnumMember(Value = "image")]
        Image = 4,

    }

    /// <summary>
    /// Strings match the member names in lower case, for example Reclean becomes "reclean".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EArtifactAbandonReason
    {
        [EnumMember(Value = "undo")]
        Undo = 0,

        [EnumMember(Value = "cleanup")]
        Cleanup = 1,

        [EnumMember(Value = "reclean")]
        Reclean = 2,

    }

    /// <summary>
    /// An unset field holds None, value 0. See EAddInSettingsDtoAttachmentSummaryFormat for the
    /// shifted numbering of list and table.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    ///<summary>
    /// How the attachment summary block renders in an email or table of contents.
    ///</summary>
    public enum EAttachmentSummaryKind
    {
        [EnumMember(Value = "none")]
        None = 0,

        [EnumMember(Value = "list")]
        List = 1,

        [EnumMember(Value = "table")]
        Table = 2,

    }

    /// <summary>
    /// An unset field holds None, value 0. The only non-lowercase string is "pdfBundle".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EMetadataBundleKind
    {
        [EnumMember(Value = "none")]
        None = 0,

        [EnumMember(Value = "zip")]
        Zip = 1,

        [EnumMember(Value = "pdfBundle")]
        PdfBundle = 2,

    }

    /// <summary>
    /// Every string is a single lowercase word that matches its member name.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    ///<summary>
    /// Which category of post-export lifecycle action to log.
    ///</summary>
    public enum ELogExportAction
    {
        [EnumMember(Value = "save")]
        Save = 0,

        [EnumMember(Value = "email")]
        Email = 1,

        [EnumMember(Value = "open")]
        Open = 2,

    }

    /// <summary>
    /// An unset field holds Unknown, value 0, whereas an unset EActivityStatus holds Success.
    /// Convert between the two by string.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EExportOutcomeStatus
    {
        [EnumMember(Value = "unknown")]
        Unknown = 0,

        [EnumMember(Value = "saved")]
        Saved = 1,

        [EnumMember(Value = "failed")]
        Failed = 2,

        [EnumMember(Value = "skipped")]
        Skipped = 3,

        [EnumMember(Value = "cancelled")]
        Cancelled = 4,

        [EnumMember(Value = "not-attempted")]
        NotAttempted = 5,

        [EnumMember(Value = "draft-prepared")]
        DraftPrepared = 6,

    }

    /// <summary>
    /// The only member with a hyphen, "net-documents", differs from EMetadataExporterKind's
    /// "netDocuments", so string mapping between the two enums cannot reuse text for that member.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EFilesSource
    {
        [EnumMember(Value = "imanage")]
        Imanage = 0,

        [EnumMember(Value = "net-documents")]
        NetDocuments = 1,

        [EnumMember(Value = "sharepoint")]
        Sharepoint = 2,

        [EnumMember(Value = "quaritra")]
        Quaritra = 3,
    }
}
