/*
 * Adapts the application's configuration stores into the settings interfaces used by the desktop,
 * frontend and local-storage layers. Most members pass straight through to an entry in
 * FeatureConfigurationRegistry, FrontendConfigurationRegistry, SensitiveConfigurationRegistry,
 * Configuration.Settings or app.config AppSettings, and nothing is cached here, so each read sees
 * the current stored value. A few members add their own logic: they fall back when a value is
 * blank, parse stored strings into typed values, and skip writes that would change nothing.
 * Licence-dependent members call the injected delegate on every read. Apart from that delegate,
 * the only instance state is the last unparsable admin output value, which keeps a warning from
 * being logged over and over.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Lornetec.AppInsights;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Dms;
using Lornetec.Docx.Common;
using Lornetec.ExceptionHandling;
using Lornetec.LocalStorage;
using Lornetec.Office.Word;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool
{
    public class DesktopSettingsProvider : IDesktopSettingsProvider, IFrontendSettingsProvider, IDbPathProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DesktopSettingsProvider));

        /// <summary>
        /// Resolved anew on each read, so the licence-gated members see the current licence.
        /// </summary>
        private readonly Func<LicensedFeatures> _licensedFeatures;

        /// <summary>
        /// The delegate is only stored here, not invoked, so building the provider does not need a
        /// licence to be available yet.
        /// </summary>
        public DesktopSettingsProvider(Func<LicensedFeatures> licensedFeatures)
        {
            _licensedFeatures = licensedFeatures;
        }

        /// <summary>
        /// Joins the product's local app-data directory with a fixed file name. The file is neither
        /// created nor checked here.
        /// </summary>
        public string DbPath => ProductDirectories.ElraVanLocalAppData
            .Child("desktop-local-storage.db");

        /// <summary>
        /// Both of these flags come from app.config AppSettings rather than a registry, with false
        /// passed to ToBoolean.
        /// </summary>
        public bool ViewerFormatExportSetting => ConfigurationManager.AppSettings["ViewerFormatExportSetting"].ToBoolean(false);
        public bool OutputConfigSetting => ConfigurationManager.AppSettings["OutputConfigSettingVisible"].ToBoolean(false);
        public ComparisonOutput DefaultComparisonOutput
        {
            // The registry stores a DTO, and the getter converts it back to ComparisonOutput on
            // each read.
            get => FeatureConfigurationRegistry.DefaultComparisonOutput.Value.ToComparisonOutput();
            set
            {
                var setting = FeatureConfigurationRegistry.DefaultComparisonOutput;
                var newValue = value.ToDto();
                // If there is no explicit value yet and the incoming value equals the current one
                // (the default), it is stored through SetValueWithoutTelemetry. Any other case
                // goes through the ordinary Value setter. For example, with default D and no
                // explicit value, saving D takes the quiet path, while saving E, or saving D once
                // a value is explicit, takes the normal one.
                if (!setting.HasExplicitValue && setting.Value == newValue)
                {
                    setting.SetValueWithoutTelemetry(newValue);
                }
                else
                {
                    setting.Value = newValue;
                }
            }
        }

        public bool HasExplicitDefaultComparisonOutput => FeatureConfigurationRegistry.DefaultComparisonOutput.HasExplicitValue;
        public ComparisonOutputStrategy DefaultComparisonOutputStrategy
        {
            get => FeatureConfigurationRegistry.DefaultComparisonOutputStrategy.Value;
            set => FeatureConfigurationRegistry.DefaultComparisonOutputStrategy.Value = value;
        }

        public bool DefaultComparisonOutputIsReadOnly => FeatureConfigurationRegistry.DefaultComparisonOutput.IsReadOnly;
        public ComparisonOutput? AdminDefaultComparisonOutput
        {
            get
            {
                var raw = FeatureConfigurationRegistry.AdminDefaultComparisonOutput.Value;
                // A null, empty or whitespace-only admin value means there is no admin default.
                if (string.IsNullOrWhiteSpace(raw))
                {
                    return null;
                }

                // Only names the comparison output catalog recognises are returned. Anything else
                // falls through to null below.
                if (CompareSelector.ComparisonOutputCatalog.TryParse(raw, out var parsed))
                {
                    return parsed;
                }

                // Only the last reported raw value is remembered, so reading the same bad value
                // repeatedly logs one warning. Changing it from "a" to "b" logs again, and
                // switching back to "a" also logs again.
                if (_reportedUnparsableAdminOutput != raw)
                {
                    _reportedUnparsableAdminOutput = raw;
                    Log.Warn($"AdminDefaultComparisonOutput '{raw}' is not a known comparison type - ignoring it.");
                }

                return null;
            }
        }

        public AdminComparisonOutputStrategy AdminDefaultComparisonOutputStrategy => FeatureConfigurationRegistry.AdminDefaultComparisonOutputStrategy.Value;
        public bool SendStatistics => SensitiveConfigurationRegistry.SendStatistics.Value;
        public bool LornetecProjectFileExtensionEnabled => FeatureConfigurationRegistry.LornetecProjectFileExtensionEnabled.Value;
        public string MarkupSettings => FeatureConfigurationRegistry.MarkupSettingsConfig.Value;
        public bool IsOneDriveEnabled => FeatureConfigurationRegistry.IsOneDriveEnabled.Value;
        public bool IsSharePointHideMinorVersionsByDefaultEnabled => FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value;

        public bool IsMipEnabled => FeatureConfigurationRegistry.IsMipEnabled.Value;

        public string MipClientId => FeatureConfigurationRegistry.MipClientId.Value;

        public string MipAuthority => FeatureConfigurationRegistry.MipAuthority.Value;

        public bool ImanagePersistentSessionEnabled => FeatureConfigurationRegistry.ImanagePersistentSessionEnabled.Value;

        public bool WordVstoAddInEnabledSetting => FeatureConfigurationRegistry.WordVstoAddInEnabledSetting.Value;

        public bool OutlookVstoAddInEnabledSetting => FeatureConfigurationRegistry.OutlookVstoAddInEnabledSetting.Value;

        public bool ExcelVstoAddInEnabledSetting => FeatureConfigurationRegistry.ExcelVstoAddInEnabledSetting.Value;

        public bool ClearFilesAfterCompare => FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.Value;

        public string ChangesTheme => Configuration.Settings.ChangesTheme.Value;

        public WordInteropInstancePolicy WordInteropInstancePolicy => Configuration.Settings.WordApplicationInstancePolicy.Value;

        public DocxToPdfConversionEngineDto DocxToPdfConversionEngineDto => Configuration.Settings.DocxToPdfConversionEngine.Value;

        public PdfToDocxConversionEngineDto PdfToDocxConversionEngineDto => Configuration.Settings.PdfToDocxConversionEngine.Value;

        public TaskRunnerTypeOption TaskRunnerTypeOption => FeatureConfigurationRegistry.TaskRunnerType.Value;

        /// <summary>
        /// Only AlwaysSend counts as enabled. Every other SendExceptionBehaviour maps to false.
        /// </summary>
        public bool ErrorReporting => SendExceptionSetting.Value == SendExceptionSetting.SendExceptionBehaviour.AlwaysSend;

        public string? CustomErrorContactInfoSetting
        {
            get
            {
                var info = FeatureConfigurationRegistry.CustomErrorContactInfoSetting.Value;
                // An empty string becomes null so callers can test for "not configured" with a
                // single null check. Unlike FreeTextFont below, a whitespace-only value is
                // returned as is.
                return !string.IsNullOrEmpty(info) ? info : null;
            }
        }

        public ExportInitialDirectoryPolicy ExportInitialDirectoryPolicy => FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value;

        public bool ImanageOpenDocumentAfterExport => FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value;

        public WindowsStartOnStartupOptions WindowsStartOnStartupOptions => Configuration.Settings.StartOnStartupOption.Value;

        public string FreeTextFont
        {
            get
            {
                var font = FeatureConfigurationRegistry.FreeTextFontSetting.Value;
                // A null, empty or whitespace font falls back to the setting's own DefaultValue,
                // so callers never receive a blank font name.
                return !string.IsNullOrWhiteSpace(font) ? font : FeatureConfigurationRegistry.FreeTextFontSetting.DefaultValue;
            }
        }

        /// <summary>
        /// The user's QuickCompare descriptor wins. The admin one-click suggestion is parsed only
        /// when that Parse returns null, and if both return null the result is null.
        /// </summary>
        public QuickCompareSettings.CompareDescriptor? QuickCompare =>
            QuickCompareSettings.CompareDescriptor.Parse(FeatureConfigurationRegistry.QuickCompare.Value)
            ?? QuickCompareSettings.CompareDescriptor.Parse(FeatureConfigurationRegistry.AdminOneClickCompareSuggestion.Value);
        public string? CustomCompareErrorMessage => FeatureConfigurationRegistry.CustomCompareErrorMessage.Value;
        public bool CompareErrorWindowAllowsToEmailLogs => FeatureConfigurationRegistry.CompareErrorWindowAllowsToEmailLogs.Value;
        public bool NeverShareObfuscatedDocuments => Configuration.Settings.NeverShareObfuscatedDocuments.Value;
        public string? CustomEmailSupportMessage => FeatureConfigurationRegistry.CustomEmailSupportMessage.Value;
        public string? CustomEmailSubject => FeatureConfigurationRegistry.CustomEmailSubject.Value;
        /// <summary>
        /// The body is returned only when it was explicitly set, so any default value held by the
        /// registry entry never reaches callers.
        /// </summary>
        public string? CustomEmailBody => FeatureConfigurationRegistry.CustomEmailBody.HasExplicitValue
            ? FeatureConfigurationRegistry.CustomEmailBody.Value
            : null;
        public bool OpenComparisonInNewTab => FeatureConfigurationRegistry.OpenComparisonInNewTab.Value;
        /// <summary>
        /// Backed by the UsePortableCompareSelector registry entry.
        /// </summary>
        public bool UseUtilityCompareSelector => FeatureConfigurationRegistry.UsePortableCompareSelector.Value;
        public bool UseCompareSelectorInWindow
        {
            get => FeatureConfigurationRegistry.UseCompareSelectorInWindow.Value;
            set => FeatureConfigurationRegistry.UseCompareSelectorInWindow.Value = value;
        }

        public bool ShowOpenCompareSelectorInWindow
        {
            get => FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value;
            set => FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value = value;
        }

        public bool ShowLogsButton => FeatureConfigurationRegistry.ShowLogsButton.Value;
        public CompareWindowSummaryPolicy CompareWindowSummaryPolicySetting => FeatureConfigurationRegistry.CompareWindowSummaryPolicy.Value;
        public bool NetDocsCheckInOn => FeatureConfigurationRegistry.NetDocsCheckInOn.Value;
        public bool OneClickExportOptionsEnabled => FeatureConfigurationRegistry.OneClickExportOptionsEnabled.Value;
        public bool HideOneClickTab => FeatureConfigurationRegistry.HideOneClickTab.Value;
        public string? LastSystemVerificationRun => Configuration.Settings.LastSystemVerificationRun.Value;

        public DateTime? LornetecFirstLaunchDate
        {
            // The stored value is a string. An empty or unparsable one yields null instead of
            // throwing, and the round-trip "O" text written by the setter parses back here.
            get => DateTime.TryParse(Configuration.Settings.LornetecFirstLaunchDate.Value, out var value)
                ? value
                : null;
            set
            {
                // A null value is ignored, so the setter cannot clear a stored date. A date that
                // formats to the same "O" string as the stored one is also skipped, which avoids
                // rewriting an unchanged value.
                if (value is not { } date
                    || Configuration.Settings.LornetecFirstLaunchDate.Value == date.ToString("O", CultureInfo.InvariantCulture))
                {
                    return;
                }

                Configuration.Settings.LornetecFirstLaunchDate.Value = date.ToString("O", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Derived from whether the Lornetec output is accessible, not from a stored flag.
        /// </summary>
        public bool IsSideBySideComparisonTypeEnabled => OutputAccessibility.IsOutputAccessible(ComparisonOutput.Lornetec);
        public bool NotShowWelcomeBalloonNotification => FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.Value;
        public bool IsLoadLatestDmsPairEnabled => FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value;

        public string OutputFilenamePatternGlobal
        {
            get => FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value;
            set => FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value = value;
        }
        /// <summary>
        /// The Editable members are the negation of the entry's IsReadOnly, so the UI can disable
        /// editing of values it must not change.
        /// </summary>
        public bool OutputFilenamePatternGlobalEditable => !FrontendConfigurationRegistry.OutputFilenamePatternGlobal.IsReadOnly;

        public bool ThreePaneShowCommentsGlobal
        {
            get => FrontendConfigurationRegistry.ThreePaneShowCommentsGlobal.Value;
            set => FrontendConfigurationRegistry.ThreePaneShowCommentsGlobal.Value = value;
        }

        public bool ThreePaneShowCommentsGlobalEditable => !FrontendConfigurationRegistry.ThreePaneShowCommentsGlobal.IsReadOnly;

        public ViewerViewMode DefaultViewerViewMode
        {
            get => Configuration.Settings.DefaultViewerViewMode.Value;
            set => Configuration.Settings.DefaultViewerViewMode.Value = value;
        }

        public bool RememberViewerFilters
        {
            get => FrontendConfigurationRegistry.RememberViewerFilters.Value;
            set => FrontendConfigurationRegistry.RememberViewerFilters.Value = value;
        }
        public bool RememberViewerFiltersEditable => !FrontendConfigurationRegistry.RememberViewerFilters.IsReadOnly;
        public string PersistedViewerValues
        {
            get => FrontendConfigurationRegistry.PersistedViewerValues.Value;
            set => FrontendConfigurationRegistry.PersistedViewerValues.Value = value;
        }

        public string CustomStatusTags
        {
            get => FrontendConfigurationRegistry.CustomStatusTags.Value;
            set => FrontendConfigurationRegistry.CustomStatusTags.Value = value;
        }

        public bool CustomStatusTagsEditable => !FrontendConfigurationRegistry.CustomStatusTags.IsReadOnly;

        public NewPagePosition SummaryPagePosition
        {
            get => FeatureConfigurationRegistry.SummaryPagePosition.Value;
            set => FeatureConfigurationRegistry.SummaryPagePosition.Value = value;
        }

        /// <summary>
        /// Lets callers tell a value set explicitly apart from the registry default, since Value
        /// alone returns either one.
        /// </summary>
        public bool HasExplicitSummaryPagePosition => FeatureConfigurationRegistry.SummaryPagePosition.HasExplicitValue;

        public string AfterCompareAction
        {
            get => FeatureConfigurationRegistry.AfterCompareAction.Value;
            set => FeatureConfigurationRegistry.AfterCompareAction.Value = value;
        }

        /// <summary>
        /// Unlike the Editable members, this exposes IsReadOnly directly without negating it.
        /// </summary>
        public bool AfterCompareActionIsReadOnly => FeatureConfigurationRegistry.AfterCompareAction.IsReadOnly;

        public bool IncludeChangedPagesFirstPage => FeatureConfigurationRegistry.IncludeChangedPagesFirstPage.Value;

        public bool DeparturesFullClauseText => FeatureConfigurationRegistry.DeparturesFullClauseText.Value;

        public WordOpenMode WordOpenMode => FeatureConfigurationRegistry.WordOpenMode.Value;
        public OcrUiOption DefaultOcrOption => FeatureConfigurationRegistry.DefaultOcrOption.Value;
        public bool SuppressCellRevisionMarkersEnabled => FeatureConfigurationRegistry.SuppressCellRevisionMarkersEnabled.Value;
        public bool PreserveWordCommentsInPdfConversion => FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.Value;
        public bool StripPdfLineNumbersGlobal
        {
            get => FeatureConfigurationRegistry.StripPdfLineNumbersGlobal.Value;
            set => FeatureConfigurationRegistry.StripPdfLineNumbersGlobal.Value = value;
        }

        public DmsPreviousVersionStrategy DmsVersionSelectionStrategy => FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value;

        /// <summary>
        /// Backed by the SmartFileOrderingEnabled registry entry.
        /// </summary>
        public bool AutomaticVersionOrderingEnabled => FeatureConfigurationRegistry.SmartFileOrderingEnabled.Value;

        public bool InternalFeaturesEnabled
        {
            get => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value;
            set => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value = value;
        }

        /// <summary>
        /// Each licence-gated member invokes the delegate on every read, so a changed licence shows
        /// up on the next access without any refresh here.
        /// </summary>
        public CompareToolMode CompareToolMode => _licensedFeatures().Mode;

        public bool RedlineSettingsVisible => _licensedFeatures().RedlineSettingsVisible;

        /// <summary>
        /// The Integration tab is shown in legal mode only.
        /// </summary>
        public bool IsSettingsIntegrationTabVisible => _licensedFeatures().IsLegalMode;

        /// <summary>
        /// Forwards both the action and its source to the current licence, which decides per source
        /// whether the action is allowed.
        /// </summary>
        public bool IsActionEnabled(ExporterId action, ActionSource source) => _licensedFeatures().IsActionEnabled(action, source);

        /// <summary>
        /// Written only by the AdminDefaultComparisonOutput getter. It is null until the first
        /// unparsable value is seen.
        /// </summary>
        private string? _reportedUnparsableAdminOutput;
    }
}
