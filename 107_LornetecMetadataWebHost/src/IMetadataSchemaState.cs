/*
 * Declares the shape of one flat state object exchanged as JSON. Its keys are dotted names grouped
 * by prefix: app, settings, dms, domainRules, addIn, experimental, profiles, windows and update. A
 * JsonProperty attribute binds each key to one property. Most settings values have a sibling
 * boolean with an Editable suffix, for example settings.includeIndex beside
 * settings.includeIndexEditable. Nested values are typed with other DTO interfaces such as
 * ILicenseInfoDto, ICapabilitiesDto, IProfileLoadResultDto and IAddInSettingsDto, so reading or
 * writing this one object covers the whole state tree.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Every member uses NullValueHandling.Ignore, but that only changes output for members that
    /// can hold null. The strings, lists, dictionary and nested DTOs are left out of the JSON when
    /// null. The bool and enum members are non-nullable, so they are always written, even as false
    /// or the enum's default value; in the JSON, an unset flag looks the same as a false one. When
    /// reading, a JSON null for one of those members is skipped, and the property keeps its current
    /// value instead of raising an error. AppMetadataInfo holds its values as strings, not dates.
    /// </summary>
    public interface IMetadataSchemaState
    {
        //	"app.license": "ILicenseInfo",
	[JsonProperty("app.license", NullValueHandling = NullValueHandling.Ignore)]
	ILicenseInfoDto ? AppLicense { get; set; }
	//	"app.mode": "EAppMode",
	[JsonProperty("app.mode", NullValueHandling = NullValueHandling.Ignore)]
	EAppMode AppMode { get; set; }
	//	"app.wasTrialUsed": boolean,
	[JsonProperty("app.wasTrialUsed", NullValueHandling = NullValueHandling.Ignore)]
	bool AppWasTrialUsed { get; set; }
	//	"app.capabilities": "ICapabilities",
	[JsonProperty("app.capabilities", NullValueHandling = NullValueHandling.Ignore)]
	ICapabilitiesDto ? AppCapabilities { get; set; }
	//	"app.metadataInfo": { [kind]: Date },
	[JsonProperty("app.metadataInfo", NullValueHandling = NullValueHandling.Ignore)]
	Dictionary<string, string> ? AppMetadataInfo { get; set; }
	//	"settings.includeBookmarks": boolean,
	[JsonProperty("settings.includeBookmarks", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludeBookmarks { get; set; }
	//	"settings.includeBookmarksEditable": boolean,
	[JsonProperty("settings.includeBookmarksEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludeBookmarksEditable { get; set; }
	//	"settings.includeIndex": boolean,
	[JsonProperty("settings.includeIndex", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludeIndex { get; set; }
	//	"settings.includeIndexEditable": boolean,
	[JsonProperty("settings.includeIndexEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludeIndexEditable { get; set; }
	//	"settings.includePageNumbers": boolean,
	[JsonProperty("settings.includePageNumbers", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludePageNumbers { get; set; }
	//	"settings.includePageNumbersEditable": boolean,
	[JsonProperty("settings.includePageNumbersEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsIncludePageNumbersEditable { get; set; }
	//	"settings.pageNumberFormat": string,
	[JsonProperty("settings.pageNumberFormat", NullValueHandling = NullValueHandling.Ignore)]
	string ? SettingsPageNumberFormat { get; set; }
	//	"settings.pageNumberFormatEditable": boolean,
	[JsonProperty("settings.pageNumberFormatEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsPageNumberFormatEditable { get; set; }
	//	"settings.pageNumberPosition": "EPageNumberPosition",
	[JsonProperty("settings.pageNumberPosition", NullValueHandling = NullValueHandling.Ignore)]
	EPageNumberPosition SettingsPageNumberPosition { get; set; }
	//	"settings.pageNumberPositionEditable": boolean,
	[JsonProperty("settings.pageNumberPositionEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsPageNumberPositionEditable { get; set; }
	//	"settings.sendStatistics": boolean,
	[JsonProperty("settings.sendStatistics", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSendStatistics { get; set; }
	//	"settings.sendStatisticsEditable": boolean,
	[JsonProperty("settings.sendStatisticsEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSendStatisticsEditable { get; set; }
	//	"settings.sendErrorReports": boolean,
	[JsonProperty("settings.sendErrorReports", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSendErrorReports { get; set; }
	//	"settings.sendErrorReportsEditable": boolean,
	[JsonProperty("settings.sendErrorReportsEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSendErrorReportsEditable { get; set; }
	//	"settings.useLocalBundleServer": boolean,
	[JsonProperty("settings.useLocalBundleServer", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsUseLocalBundleServer { get; set; }
	//	"settings.customEmailSubject": string,
	[JsonProperty("settings.customEmailSubject", NullValueHandling = NullValueHandling.Ignore)]
	string ? SettingsCustomEmailSubject { get; set; }
	//	"settings.customEmailSubjectEditable": boolean,
	[JsonProperty("settings.customEmailSubjectEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsCustomEmailSubjectEditable { get; set; }
	//	"settings.customEmailBody": string,
	[JsonProperty("settings.customEmailBody", NullValueHandling = NullValueHandling.Ignore)]
	string ? SettingsCustomEmailBody { get; set; }
	//	"settings.customEmailBodyEditable": boolean,
	[JsonProperty("settings.customEmailBodyEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsCustomEmailBodyEditable { get; set; }
	//	"settings.netdocsEnabled": boolean,
	[JsonProperty("settings.netdocsEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsNetdocsEnabled { get; set; }
	//	"settings.netdocsCheckInEnabled": boolean,
	[JsonProperty("settings.netdocsCheckInEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsNetdocsCheckInEnabled { get; set; }
	//	"settings.netdocsCheckInEnabledEditable": boolean,
	[JsonProperty("settings.netdocsCheckInEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsNetdocsCheckInEnabledEditable { get; set; }
	//	"settings.sharePointEnabled": boolean,
	[JsonProperty("settings.sharePointEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSharePointEnabled { get; set; }
	//	"settings.sharePointEnabledEditable": boolean,
	[JsonProperty("settings.sharePointEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsSharePointEnabledEditable { get; set; }
	//	"settings.mipEnabled": boolean,
	[JsonProperty("settings.mipEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsMipEnabled { get; set; }
	//	"settings.mipEnabledEditable": boolean,
	[JsonProperty("settings.mipEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsMipEnabledEditable { get; set; }
	//	"settings.imanageEnabled": boolean,
	[JsonProperty("settings.imanageEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageEnabled { get; set; }
	//	"settings.imanageEnabledEditable": boolean,
	[JsonProperty("settings.imanageEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageEnabledEditable { get; set; }
	//	"settings.imanageServerUrl": string,
	[JsonProperty("settings.imanageServerUrl", NullValueHandling = NullValueHandling.Ignore)]
	string ? SettingsImanageServerUrl { get; set; }
	//	"settings.imanageServerUrlEditable": boolean,
	[JsonProperty("settings.imanageServerUrlEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageServerUrlEditable { get; set; }
	//	"settings.imanageAutoLoginEnabled": boolean,
	[JsonProperty("settings.imanageAutoLoginEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageAutoLoginEnabled { get; set; }
	//	"settings.imanageAutoLoginEnabledEditable": boolean,
	[JsonProperty("settings.imanageAutoLoginEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageAutoLoginEnabledEditable { get; set; }
	//	"settings.imanageUseSystemBrowserForSignin": boolean,
	[JsonProperty("settings.imanageUseSystemBrowserForSignin", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageUseSystemBrowserForSignin { get; set; }
	//	"settings.imanageUseSystemBrowserForSigninEditable": boolean,
	[JsonProperty("settings.imanageUseSystemBrowserForSigninEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsImanageUseSystemBrowserForSigninEditable { get; set; }
	//	"settings.quaritraEnabled": boolean,
	[JsonProperty("settings.quaritraEnabled", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsQuaritraEnabled { get; set; }
	//	"settings.quaritraEnabledEditable": boolean,
	[JsonProperty("settings.quaritraEnabledEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsQuaritraEnabledEditable { get; set; }
	//	"settings.emailAttachmentSummary": "EAttachmentSummaryKind",
	[JsonProperty("settings.emailAttachmentSummary", NullValueHandling = NullValueHandling.Ignore)]
	EAttachmentSummaryKind SettingsEmailAttachmentSummary { get; set; }
	//	"settings.emailAttachmentSummaryEditable": boolean,
	[JsonProperty("settings.emailAttachmentSummaryEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool SettingsEmailAttachmentSummaryEditable { get; set; }
	//	"dms.sharepoint.accounts": ISharePointAccount[],
	[JsonProperty("dms.sharepoint.accounts", NullValueHandling = NullValueHandling.Ignore)]
	List<ISharePointAccount> ? DmsSharepointAccounts { get; set; }
	//	"dms.sharepoint.status": "ISharePointStatus",
	[JsonProperty("dms.sharepoint.status", NullValueHandling = NullValueHandling.Ignore)]
	ISharePointStatus ? DmsSharepointStatus { get; set; }
	//	"dms.sharepoint.lastConnectError": string | null,
	[JsonProperty("dms.sharepoint.lastConnectError", NullValueHandling = NullValueHandling.Ignore)]
	string ? DmsSharepointLastConnectError { get; set; }
	//	"dms.quaritra.status": "IQuaritraStatus",
	[JsonProperty("dms.quaritra.status", NullValueHandling = NullValueHandling.Ignore)]
	IQuaritraStatus ? DmsQuaritraStatus { get; set; }
	//	"dms.quaritra.tenants": IQuaritraTenant[],
	[JsonProperty("dms.quaritra.tenants", NullValueHandling = NullValueHandling.Ignore)]
	List<IQuaritraTenant> ? DmsQuaritraTenants { get; set; }
	//	"dms.quaritra.tenantsEditable": boolean,
	[JsonProperty("dms.quaritra.tenantsEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool DmsQuaritraTenantsEditable { get; set; }
	//	"domainRules.config": "IDomainRulesConfig",
	[JsonProperty("domainRules.config", NullValueHandling = NullValueHandling.Ignore)]
	IDomainRulesConfigDto ? DomainRulesConfig { get; set; }
	//	"domainRules.configEditable": boolean,
	[JsonProperty("domainRules.configEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool DomainRulesConfigEditable { get; set; }
	//	"addIn.settings": "IAddInSettings",
	[JsonProperty("addIn.settings", NullValueHandling = NullValueHandling.Ignore)]
	IAddInSettingsDto ? AddInSettings { get; set; }
	//	"addIn.settingsEditable": boolean,
	[JsonProperty("addIn.settingsEditable", NullValueHandling = NullValueHandling.Ignore)]
	bool AddInSettingsEditable { get; set; }
	//	"addIn.settingsEditableDetails": "IAddInSettingsEditable",
	[JsonProperty("addIn.settingsEditableDetails", NullValueHandling = NullValueHandling.Ignore)]
	IAddInSettingsEditableDto ? AddInSettingsEditableDetails { get; set; }
	//	"experimental.showExperimentalSection": boolean,
	[JsonProperty("experimental.showExperimentalSection", NullValueHandling = NullValueHandling.Ignore)]
	bool ExperimentalShowExperimentalSection { get; set; }
	//	"experimental.isInternalTabVisible": boolean,
	[JsonProperty("experimental.isInternalTabVisible", NullValueHandling = NullValueHandling.Ignore)]
	bool ExperimentalIsInternalTabVisible { get; set; }
	//	"profiles.collection": "IProfileLoadResult",
	[JsonProperty("profiles.collection", NullValueHandling = NullValueHandling.Ignore)]
	IProfileLoadResultDto ? ProfilesCollection { get; set; }
	//	"windows.shellExtStatus": EShellExtStatus,
	[JsonProperty("windows.shellExtStatus", NullValueHandling = NullValueHandling.Ignore)]
	EShellExtStatus WindowsShellExtStatus { get; set; }
	//	"update.status": "IUpdateStatus",
	[JsonProperty("update.status", NullValueHandling = NullValueHandling.Ignore)]
	IUpdateStatus ? UpdateStatus { get; set; }
	//	"windows.classicMenuStatus": EClassicMenuStatus,
	[JsonProperty("windows.classicMenuStatus", NullValueHandling = NullValueHandling.Ignore)]
	EClassicMenuStatus WindowsClassicMenuStatus { get; set; }
	//	"windows.defaultMenuState": EContextMenuRowState,
	[JsonProperty("windows.defaultMenuState", NullValueHandling = NullValueHandling.Ignore)]
	EContextMenuRowState WindowsDefaultMenuState { get; set; }
	//	"windows.win11MenuState": EContextMenuRowState,
	[JsonProperty("windows.win11MenuState", NullValueHandling = NullValueHandling.Ignore)]
	EContextMenuRowState WindowsWin11MenuState { get; set; }
}
}
