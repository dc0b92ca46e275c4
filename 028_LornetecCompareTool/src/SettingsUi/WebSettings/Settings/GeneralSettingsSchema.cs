/*
 * Defines the general and experimental settings that a web settings page reads by state key and
 * changes by command key. Each setting pairs a getter and setter over a configuration entry, and
 * where needed a toJs/fromJs converter that maps an enum to the string the page uses. Most static
 * settings are shared objects built once. The rest are built on each call to CreateSettings, bound
 * to the desktop and frontend providers and the licensed-features delegate passed to it.
 * Enumerating CreateSettings also stores the UpdateStatusHolder, and the update-status settings
 * throw until that has happened. UiRefreshTriggers and ReinitializeEssentials group state keys
 * whose change needs wider handling by the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Updater;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.CompareRunner;
using Lornetec.Dms;
using ExportInitialDirectoryPolicy = Lornetec.Dms.ExportInitialDirectoryPolicy;
using Lornetec.Docx.Common;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Office.Word;
using Lornetec.WebFrame.Abstractions.Settings;
using log4net;
using Lornetec.Velopack;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

using Config = Lornetec.CompareTool.Configuration;

/// <summary>
/// Every field here is static, so all pages built from CreateSettings share one UpdateStatusHolder,
/// one font cache and one experimental-section flag.
/// </summary>
public static class GeneralSettingsSchema
{
    /// <summary>
    /// Used only to warn about an unknown Word open mode or default comparison type arriving from
    /// the page; those values are then replaced or ignored rather than thrown.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(GeneralSettingsSchema));

    /// <summary>
    /// Kept as a constant because the setting with this key is built per CreateSettings call, while
    /// _uiRefreshTriggers needs the key without an instance.
    /// </summary>
    public const string DefaultComparisonTypeStateKey = "general.defaultComparisonType";
    /// <summary>
    /// Null until CreateSettings is enumerated; the update-status getters read it through
    /// UpdateStatusHolderOrThrow on every read.
    /// </summary>
    private static UpdateStatusHolder? _updateStatusHolder;

    /// <summary>
    /// The getter runs on each read rather than once, so the page sees the holder's current status,
    /// not a snapshot from startup.
    /// </summary>
    public static readonly ISetting UpdateStatus =
        new ReadOnlySetting("general.updateStatus", () => UpdateStatusHolderOrThrow().Status);

    /// <summary>
    /// Reads the holder's AvailableVersion on each read, in the same way as UpdateStatus.
    /// </summary>
    public static readonly ISetting UpdateAvailableVersion =
        new ReadOnlySetting(
            "general.updateAvailableVersion",
            () => UpdateStatusHolderOrThrow().AvailableVersion);

    /// <summary>
    /// Reads the holder's Progress on each read, so repeated reads during an update return the
    /// latest value.
    /// </summary>
    public static readonly ISetting UpdateProgress =
        new ReadOnlySetting("general.updateProgress", () => UpdateStatusHolderOrThrow().Progress);

    /// <summary>
    /// Evaluated on each read. A fresh updater is constructed every time just to query
    /// IsUpdatePossible, and updates also require a release channel other than Msi (MSI installs update through the MSI).
    /// </summary>
    public static readonly ISetting UpdatesSupported =
        new ReadOnlySetting<bool>(
            "general.updatesSupported",
            () => new VelopackUpdater(null).IsUpdatePossible &&
                  VersionProvider.CurrentReleaseChannel != ReleaseChannel.Msi);

    /// <summary>
    /// Read-only; there is no command key, so the page can display the version but never set it.
    /// </summary>
    public static readonly ISetting AppVersion =
        new ReadOnlySetting("general.appVersion", () => VersionProvider.DisplayVersion);

    /// <summary>
    /// The stored value is a SupportedCulture, while the page exchanges language code strings
    /// through CultureToJsLanguageCode and ParseLanguageCode.
    /// </summary>
    public static readonly ISetting Language =
        new Setting<SupportedCulture, string>(
            stateKey: "general.language",
            commandKey: "general.setLanguage",
            getter: () => Config.Settings.Culture.Value,
            setter: v =>
            {
                // The choice is persisted first. The event below fires only when the chosen
                // culture differs from the running culture, so picking the active language again
                // raises nothing.
                Config.Settings.Culture.Value = v;
                if (v != CultureManager.CurrentCulture)
                    CultureManager.RaiseLanguagePreferenceSavedForNextStartup(v);
            },
            toJs: CultureToJsLanguageCode,
            fromJs: ParseLanguageCode);

    /// <summary>
    /// Codes come from the same CultureToJsLanguageCode that Language uses as toJs, so each entry's
    /// code matches the value the Language setting reports for that culture. The display names are
    /// fixed strings, each written in its own language, and do not change with the UI culture.
    /// </summary>
    public static readonly ISetting AvailableLanguages =
        new ReadOnlySetting("general.availableLanguages",
            () => new[]
            {
                new { code = CultureToJsLanguageCode(SupportedCulture.EnUS), name = "English (US)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.EnGB), name = "English (UK)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.CyGB), name = "Cymraeg (cy)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.DaDK), name = "Dansk (da)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.DeDE), name = "Deutsch (de)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.EsES), name = "Español (es)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.FrFR), name = "Français (fr)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.ItIT), name = "Italiano (it)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.JaJP), name = "日本語 (ja)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.NlNL), name = "Nederlands (nl)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.PlPL), name = "Polski (pl)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.PtBR), name = "Português (pt)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.FilPH), name = "Tagalog (fil)" },
                new { code = CultureToJsLanguageCode(SupportedCulture.SvSE), name = "Svenska (sv)" },
            });

    /// <summary>
    /// Unknown values fall back to "start" in both directions. For example, an unexpected string
    /// "foo" from the page is stored as Start, and an enum value outside the three cases is shown
    /// as "start".
    /// </summary>
    public static readonly ISetting StartOnStartup =
        new Setting<WindowsStartOnStartupOptions, string>(
            stateKey: "general.startOnStartup",
            commandKey: "general.setStartOnStartup",
            getter: () => Config.Settings.StartOnStartupOption.Value,
            setter: v =>
            {
                // The option is saved before the startup service runs, so the service's check
                // reads the new value. If the container returns no service, the ?. skips the call
                // and only the saved option changes.
                Config.Settings.StartOnStartupOption.Value = v;
                IocContainer.Instance.Get<IStartOnStartupService>()?.CheckAndUpdateStartUpWithWindows();
            },
            toJs: option => option switch
            {
                WindowsStartOnStartupOptions.NotStart => "not-start",
                WindowsStartOnStartupOptions.Start => "start",
                WindowsStartOnStartupOptions.Silent => "silent",
                _ => "start",
            },
            fromJs: js => js switch
            {
                "not-start" => WindowsStartOnStartupOptions.NotStart,
                "start" => WindowsStartOnStartupOptions.Start,
                "silent" => WindowsStartOnStartupOptions.Silent,
                _ => WindowsStartOnStartupOptions.Start,
            });

    /// <summary>
    /// Inverts the IsReadOnly flag of the entry that StartOnStartup writes, so the page can disable
    /// the control when that entry cannot be changed.
    /// </summary>
    public static readonly ISetting StartOnStartupEditable =
        new ReadOnlySetting("general.startOnStartupEditable",
            () => !Config.Settings.StartOnStartupOption.IsReadOnly);

    public static readonly ISetting HotKeyEnabled =
        new Setting<bool>("general.hotKeyEnabled", "general.setHotKeyEnabled",
            () => Config.Settings.HotKeyEnabled.Value, v => Config.Settings.HotKeyEnabled.Value = v);

    /// <summary>
    /// A true value hides the welcome balloon, because the flag is stored negatively; the page
    /// shows it unchanged.
    /// </summary>
    public static readonly ISetting NotShowWelcomeBalloon =
        new Setting<bool>("general.notShowWelcomeBalloon", "general.setNotShowWelcomeBalloon",
            () => FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.Value,
            v => FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.Value = v);

    public static readonly ISetting NotShowWelcomeBalloonEditable =
        new ReadOnlySetting("general.notShowWelcomeBalloonEditable",
            () => !FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.IsReadOnly);

    /// <summary>
    /// The page words do not match the enum names: Yes travels as "always" and No as "never". Any
    /// unknown value, from either side, becomes Auto / "auto".
    /// </summary>
    public static readonly ISetting DefaultOcrOption =
        new Setting<OcrUiOption, string>(
            "general.defaultOcrOption", "general.setDefaultOcrOption",
            () => FeatureConfigurationRegistry.DefaultOcrOption.Value,
            v => FeatureConfigurationRegistry.DefaultOcrOption.Value = v,
            toJs: option => option switch
            {
                OcrUiOption.Yes => "always",
                OcrUiOption.No => "never",
                OcrUiOption.Auto => "auto",
                OcrUiOption.Ask => "ask",
                _ => "auto",
            },
            fromJs: js => js switch
            {
                "always" => OcrUiOption.Yes,
                "never" => OcrUiOption.No,
                "auto" => OcrUiOption.Auto,
                "ask" => OcrUiOption.Ask,
                _ => OcrUiOption.Auto,
            });

    /// <summary>
    /// Built per CreateSettings call so the captured delegate is asked at every read. With no
    /// delegate the result is true, so OCR counts as available when licensing is not supplied.
    /// </summary>
    private static ReadOnlySetting OcrAvailable(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting("general.ocrEnabled",
            () => features?.Invoke().OcrEnabled ?? true);

    /// <summary>
    /// The key says "Visible" though the member says Available; the page sees it under
    /// "general.pdfToDocxVisible". The value is true only in legal mode and false when no delegate
    /// is supplied.
    /// </summary>
    private static ReadOnlySetting PdfToDocxAvailable(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting("general.pdfToDocxVisible",
            () => features?.Invoke().IsLegalMode ?? false);

    /// <summary>
    /// An unknown string from the page is stored as Default, and an unmapped enum value is shown as
    /// "default". "docxLayout" is the one camel-cased wire value here.
    /// </summary>
    public static readonly ISetting DocxToPdfConversionEngine =
        new Setting<DocxToPdfConversionEngineDto, string>(
            "general.docxToPdfEngine", "general.setDocxToPdfEngine",
            () =>
            {
                var engine = Config.Settings.DocxToPdfConversionEngine.Value;
                return engine == DocxToPdfConversionEngineDto.Internal
                    ? DocxToPdfConversionEngineDto.Internal
                    : engine;
            },
            v => Config.Settings.DocxToPdfConversionEngine.Value = v,
            toJs: engine => engine switch
            {
                DocxToPdfConversionEngineDto.Default => "default",
                DocxToPdfConversionEngineDto.Internal => "internal",
                DocxToPdfConversionEngineDto.Office => "office",
                DocxToPdfConversionEngineDto.DocxLayout => "docxLayout",
                _ => "default",
            },
            fromJs: js => js switch
            {
                "default" => DocxToPdfConversionEngineDto.Default,
                "internal" => DocxToPdfConversionEngineDto.Internal,
                "office" => DocxToPdfConversionEngineDto.Office,
                "docxLayout" => DocxToPdfConversionEngineDto.DocxLayout,
                _ => DocxToPdfConversionEngineDto.Default,
            });

    /// <summary>
    /// Inverts IsReadOnly of the DocxToPdfConversionEngine entry, so a locked engine choice is
    /// shown but cannot be changed.
    /// </summary>
    public static readonly ISetting DocxToPdfConversionEngineEditable =
        new ReadOnlySetting("general.docxToPdfEngineEditable",
            () => !Config.Settings.DocxToPdfConversionEngine.IsReadOnly);

    /// <summary>
    /// Tied to IsLegalMode like PdfToDocxAvailable, so both conversion sections appear or disappear
    /// together. The value is false with no delegate.
    /// </summary>
    private static ISetting DocxToPdfVisible(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting("general.docxToPdfVisible",
            () => features?.Invoke().IsLegalMode ?? false);

    /// <summary>
    /// Same round-trip rule as the Docx-to-PDF engine: each of the four engines maps to a
    /// lower-case string, and anything unrecognised becomes Default.
    /// </summary>
    public static readonly ISetting PdfToDocxConversionEngine =
        new Setting<PdfToDocxConversionEngineDto, string>(
            "general.pdfToDocxEngine", "general.setPdfToDocxEngine",
            () => Config.Settings.PdfToDocxConversionEngine.Value,
            v => Config.Settings.PdfToDocxConversionEngine.Value = v,
            toJs: engine => engine switch
            {
                PdfToDocxConversionEngineDto.Default => "default",
                PdfToDocxConversionEngineDto.Apryse => "apryse",
                PdfToDocxConversionEngineDto.Internal => "internal",
                PdfToDocxConversionEngineDto.Office => "office",
                _ => "default",
            },
            fromJs: js => js switch
            {
                "default" => PdfToDocxConversionEngineDto.Default,
                "apryse" => PdfToDocxConversionEngineDto.Apryse,
                "internal" => PdfToDocxConversionEngineDto.Internal,
                "office" => PdfToDocxConversionEngineDto.Office,
                _ => PdfToDocxConversionEngineDto.Default,
            });

    public static readonly ISetting PdfToDocxConversionEngineEditable =
        new ReadOnlySetting("general.pdfToDocxEngineEditable",
            () => !Config.Settings.PdfToDocxConversionEngine.IsReadOnly);

    public static readonly ISetting PreserveWordComments =
        new Setting<bool>("general.preserveWordComments", "general.setPreserveWordComments",
            () => FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.Value,
            v => FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.Value = v);

    public static readonly ISetting PreserveWordCommentsEditable =
        new ReadOnlySetting("general.preserveWordCommentsEditable",
            () => !FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.IsReadOnly);

    /// <summary>
    /// Exposes the two-valued Word instance policy as a checkbox. Reading gives true only for
    /// SingleInstance, and writing false stores MultipleInstance.
    /// </summary>
    public static readonly ISetting UseSingleWordInstance =
        new Setting<bool>("general.useSingleWordInstance", "general.setUseSingleWordInstance",
            () => Config.Settings.WordApplicationInstancePolicy.Value == WordInteropInstancePolicy.SingleInstance,
            v => Config.Settings.WordApplicationInstancePolicy.Value =
                v ? WordInteropInstancePolicy.SingleInstance : WordInteropInstancePolicy.MultipleInstance);

    public static readonly ISetting UseSingleWordInstanceEditable =
        new ReadOnlySetting("general.useSingleWordInstanceEditable",
            () => !Config.Settings.WordApplicationInstancePolicy.IsReadOnly);

    /// <summary>
    /// Reads and writes the registry flag directly; its Editable partner below reports whether the
    /// page may change it.
    /// </summary>
    public static readonly ISetting ClearFilesAfterCompare =
        new Setting<bool>("general.clearFilesAfterCompare", "general.setClearFilesAfterCompare",
            () => FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.Value,
            v => FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.Value = v);

    public static readonly ISetting ClearFilesAfterCompareEditable =
        new ReadOnlySetting("general.clearFilesAfterCompareEditable",
            () => !FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.IsReadOnly);

    public static readonly ISetting OpenComparisonInNewTab =
        new Setting<bool>("general.openComparisonInNewTab", "general.setOpenComparisonInNewTab",
            () => FeatureConfigurationRegistry.OpenComparisonInNewTab.Value,
            v => FeatureConfigurationRegistry.OpenComparisonInNewTab.Value = v);

    public static readonly ISetting OpenComparisonInNewTabEditable =
        new ReadOnlySetting("general.openComparisonInNewTabEditable",
            () => !FeatureConfigurationRegistry.OpenComparisonInNewTab.IsReadOnly);

    /// <summary>
    /// Stored in UseCompareSelectorInWindow; its key also appears in UiRefreshTriggers, so a change
    /// here asks the caller to refresh the UI.
    /// </summary>
    public static readonly ISetting UseComparisonInWindow =
        new Setting<bool>("general.useComparisonInWindow", "general.setUseComparisonInWindow",
            () => FeatureConfigurationRegistry.UseCompareSelectorInWindow.Value,
            v => FeatureConfigurationRegistry.UseCompareSelectorInWindow.Value = v);

    /// <summary>
    /// Also a UI-refresh trigger; it writes ShowOpenCompareSelectorInWindow directly, with no
    /// converter.
    /// </summary>
    public static readonly ISetting ShowOpenComparisonWindowButton =
        new Setting<bool>("general.showOpenComparisonWindowButton", "general.setShowOpenComparisonWindowButton",
            () => FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value,
            v => FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value = v);

    public static readonly ISetting SmartFileOrdering =
        new Setting<bool>("general.smartFileOrdering", "general.setSmartFileOrdering",
            () => FeatureConfigurationRegistry.SmartFileOrderingEnabled.Value,
            v => FeatureConfigurationRegistry.SmartFileOrderingEnabled.Value = v);

    /// <summary>
    /// Page "default" maps to the None policy, and "previous" maps to PreviousLocation. Unknown
    /// values fall back to Older in both directions, not to None.
    /// </summary>
    public static readonly ISetting ExportDialogLocation =
        new Setting<ExportInitialDirectoryPolicy, string>(
            "general.exportDialogLocation", "general.setExportDialogLocation",
            () => FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value,
            v => FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value = v,
            toJs: policy => policy switch
            {
                ExportInitialDirectoryPolicy.Older => "older",
                ExportInitialDirectoryPolicy.Newer => "newer",
                ExportInitialDirectoryPolicy.None => "default",
                ExportInitialDirectoryPolicy.PreviousLocation => "previous",
                _ => "older",
            },
            fromJs: js => js switch
            {
                "older" => ExportInitialDirectoryPolicy.Older,
                "newer" => ExportInitialDirectoryPolicy.Newer,
                "default" => ExportInitialDirectoryPolicy.None,
                "previous" => ExportInitialDirectoryPolicy.PreviousLocation,
                _ => ExportInitialDirectoryPolicy.Older,
            });

    public static readonly ISetting ExportDialogLocationEditable =
        new ReadOnlySetting("general.exportDialogLocationEditable",
            () => !FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.IsReadOnly);

    /// <summary>
    /// Skipped travels as "none". Anything unrecognised becomes Start / "start", so a bad value
    /// puts the summary page first instead of dropping it.
    /// </summary>
    public static readonly ISetting SummaryPagePosition =
        new Setting<NewPagePosition, string>(
            "general.summaryPagePosition", "general.setSummaryPagePosition",
            () => FeatureConfigurationRegistry.SummaryPagePosition.Value,
            v => FeatureConfigurationRegistry.SummaryPagePosition.Value = v,
            toJs: pos => pos switch
            {
                NewPagePosition.Skipped => "none",
                NewPagePosition.Start => "start",
                NewPagePosition.End => "end",
                _ => "start",
            },
            fromJs: js => js switch
            {
                "none" => NewPagePosition.Skipped,
                "start" => NewPagePosition.Start,
                "end" => NewPagePosition.End,
                _ => NewPagePosition.Start,
            });

    public static readonly ISetting SummaryPagePositionEditable =
        new ReadOnlySetting("general.summaryPagePositionEditable",
            () => !FeatureConfigurationRegistry.SummaryPagePosition.IsReadOnly);

    public static readonly ISetting IncludeChangedPagesFirstPage =
        new Setting<bool>("general.includeChangedPagesFirstPage", "general.setIncludeChangedPagesFirstPage",
            () => FeatureConfigurationRegistry.IncludeChangedPagesFirstPage.Value,
            v => FeatureConfigurationRegistry.IncludeChangedPagesFirstPage.Value = v);

    public static readonly ISetting IncludeChangedPagesFirstPageEditable =
        new ReadOnlySetting("general.includeChangedPagesFirstPageEditable",
            () => !FeatureConfigurationRegistry.IncludeChangedPagesFirstPage.IsReadOnly);

    public static readonly ISetting DeparturesFullClauseText =
        new Setting<bool>("general.departuresFullClauseText", "general.setDeparturesFullClauseText",
            () => FeatureConfigurationRegistry.DeparturesFullClauseText.Value,
            v => FeatureConfigurationRegistry.DeparturesFullClauseText.Value = v);

    public static readonly ISetting DeparturesFullClauseTextEditable =
        new ReadOnlySetting("general.departuresFullClauseTextEditable",
            () => !FeatureConfigurationRegistry.DeparturesFullClauseText.IsReadOnly);

    /// <summary>
    /// A null from the page is stored as "ask". Other strings are stored as given, with no check
    /// against a known list.
    /// </summary>
    public static readonly ISetting AfterCompareAction =
        new Setting<string>("general.afterCompareAction", "general.setAfterCompareAction",
            () => FeatureConfigurationRegistry.AfterCompareAction.Value,
            v => FeatureConfigurationRegistry.AfterCompareAction.Value = v ?? "ask");

    public static readonly ISetting AfterCompareActionEditable =
        new ReadOnlySetting("general.afterCompareActionEditable",
            () => !FeatureConfigurationRegistry.AfterCompareAction.IsReadOnly);

    /// <summary>
    /// Only Edit has its own string; every other enum value is shown as "reviewing". Parsing goes
    /// through ParseWordOpenMode, which logs anything unknown.
    /// </summary>
    public static readonly ISetting WordOpenMode =
        new Setting<WordOpenMode, string>(
            "general.wordOpenMode", "general.setWordOpenMode",
            () => FeatureConfigurationRegistry.WordOpenMode.Value,
            v => FeatureConfigurationRegistry.WordOpenMode.Value = v,
            toJs: mode => mode switch
            {
                Config.WordOpenMode.Edit => "edit",
                _ => "reviewing",
            },
            fromJs: ParseWordOpenMode);

    public static readonly ISetting WordOpenModeEditable =
        new ReadOnlySetting("general.wordOpenModeEditable",
            () => !FeatureConfigurationRegistry.WordOpenMode.IsReadOnly);

    public static readonly ISetting ShowNativeOfficeCompare =
        new Setting<bool>("general.showNativeOfficeCompare", "general.setShowNativeOfficeCompare",
            () => FeatureConfigurationRegistry.ShowNativeInOffice.Value,
            v => FeatureConfigurationRegistry.ShowNativeInOffice.Value = v);

    public static readonly ISetting ShowNativeOfficeCompareEditable =
        new ReadOnlySetting("general.showNativeOfficeCompareEditable",
            () => !FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.IsReadOnly);

    /// <summary>
    /// The font name is stored as free text. AvailableFonts supplies the choices, but the setter
    /// itself accepts any string.
    /// </summary>
    public static readonly ISetting FreeTextFont =
        new Setting<string>("general.freeTextFont", "general.setFreeTextFont",
            () => FeatureConfigurationRegistry.FreeTextFontSetting.Value,
            v => FeatureConfigurationRegistry.FreeTextFontSetting.Value = v);

    public static readonly ISetting FreeTextFontEditable =
        new ReadOnlySetting("general.freeTextFontEditable",
            () => !FeatureConfigurationRegistry.FreeTextFontSetting.IsReadOnly);

    /// <summary>
    /// Filled on the first read of AvailableFonts and kept for the life of the process.
    /// </summary>
    private static string[]? _cachedFonts;

    public static readonly ISetting AvailableFonts =
        new ReadOnlySetting("general.availableFonts", () =>
        {
            // The ??= enumerates installed font families only once, so fonts installed after the
            // first read do not appear until restart.
            _cachedFonts ??= new InstalledFontCollection().Families
                .Select(f => f.Name)
                .ToArray();
            return _cachedFonts;
        });

    /// <summary>
    /// Reads SensitiveConfigurationRegistry instead of the feature registry; the Editable partner
    /// reads the same entry.
    /// </summary>
    public static readonly ISetting SendStatistics =
        new Setting<bool>("general.sendStatistics", "general.setSendStatistics",
            () => SensitiveConfigurationRegistry.SendStatistics.Value,
            v => SensitiveConfigurationRegistry.SendStatistics.Value = v);

    public static readonly ISetting SendStatisticsEditable =
        new ReadOnlySetting("general.sendStatisticsEditable",
            () => !SensitiveConfigurationRegistry.SendStatistics.IsReadOnly);

    /// <summary>
    /// Maps the behaviour enum onto a checkbox. Only AlwaysSend reads as true, so any other
    /// behaviour shows unchecked, and unchecking always stores NeverSend.
    /// </summary>
    public static readonly ISetting SendErrorReports =
        new Setting<bool>("general.sendErrorReports", "general.setSendErrorReports",
            () => SendExceptionSetting.Value == SendExceptionSetting.SendExceptionBehaviour.AlwaysSend,
            v => SendExceptionSetting.Value = v
                ? SendExceptionSetting.SendExceptionBehaviour.AlwaysSend
                : SendExceptionSetting.SendExceptionBehaviour.NeverSend);

    public static readonly ISetting SendErrorReportsEditable =
        new ReadOnlySetting("general.sendErrorReportsEditable",
            () => !SendExceptionSetting.IsReadOnly);

    /// <summary>
    /// Held only in memory. It is false at each start and is never written to configuration, unlike
    /// IsInternalTabVisible below.
    /// </summary>
    private static bool _showExperimentalSection;

    public static readonly ISetting ShowExperimentalSection =
        new Setting<bool>("experimental.showExperimentalSection", "experimental.setShowExperimentalSection",
            () => _showExperimentalSection,
            v => _showExperimentalSection = v);

    /// <summary>
    /// Unlike the show flag above, this writes
    /// FeatureConfigurationRegistry.InternalFeaturesEnabled, so it persists.
    /// </summary>
    public static readonly ISetting IsInternalTabVisible =
        new Setting<bool>("experimental.isInternalTabVisible", "experimental.setIsInternalTabVisible",
            () => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value,
            v => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value = v);

    /// <summary>
    /// Lazy builds the set on first access, reading StateKey from static settings that already
    /// exist. The comparison-type key is added through the constant, because that setting has no
    /// static instance.
    /// </summary>
    private static readonly System.Lazy<HashSet<string>> _uiRefreshTriggers = new(() =>
        new HashSet<string>
        {
            UseComparisonInWindow.StateKey,
            ShowOpenComparisonWindowButton.StateKey,
            OpenComparisonInNewTab.StateKey,
            DefaultOcrOption.StateKey,
            ShowNativeOfficeCompare.StateKey,
            DefaultComparisonTypeStateKey,
        });

    /// <summary>
    /// Keys whose change needs the caller to reinitialise essentials; both relate to language, so a
    /// language change also refreshes the language list.
    /// </summary>
    private static readonly System.Lazy<HashSet<string>> _reinitializeEssentials = new(() =>
        new HashSet<string>
        {
            Language.StateKey,
            AvailableLanguages.StateKey,
        });

    /// <summary>
    /// Returns the same HashSet instance on every access; callers share it.
    /// </summary>
    public static HashSet<string> UiRefreshTriggers => _uiRefreshTriggers.Value;

    /// <summary>
    /// Same sharing rule as UiRefreshTriggers: one set instance per process.
    /// </summary>
    public static HashSet<string> ReinitializeEssentials => _reinitializeEssentials.Value;

    /// <summary>
    /// An iterator, so nothing in the body runs until the result is enumerated. The null check and
    /// the storing of the holder happen on the first MoveNext, not at the call. Static settings are
    /// the same objects on every call, while the factory calls below create new settings bound to
    /// this call's providers and delegate.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(
        UpdateStatusHolder updateStatusHolder,
        IDesktopSettingsProvider? settingsProvider = null,
        IFrontendSettingsProvider? frontendSettingsProvider = null,
        Func<LicensedFeatures?>? features = null)
    {
        // Because of deferred execution, a null holder throws only when enumeration starts.
        ArgumentNullException.ThrowIfNull(updateStatusHolder);
        // Overwrites any holder from an earlier enumeration, so every update setting, including
        // ones yielded earlier, now reads this holder.
        _updateStatusHolder = updateStatusHolder;

        yield return Language;
        yield return AvailableLanguages;
        yield return StartOnStartup;
        yield return StartOnStartupEditable;
        yield return HotKeyEnabled;
        yield return NotShowWelcomeBalloon;
        yield return NotShowWelcomeBalloonEditable;
        yield return DefaultOcrOption;
        // Each factory call builds a new setting capturing this call's features delegate; a later
        // CreateSettings call does not change it.
        yield return OcrAvailable(features);
        yield return DocxToPdfConversionEngine;
        yield return DocxToPdfConversionEngineEditable;
        yield return DocxToPdfVisible(features);
        yield return PdfToDocxConversionEngine;
        yield return PdfToDocxConversionEngineEditable;
        yield return PdfToDocxAvailable(features);
        yield return PreserveWordComments;
        yield return PreserveWordCommentsEditable;
        yield return UseSingleWordInstance;
        yield return UseSingleWordInstanceEditable;
        yield return ClearFilesAfterCompare;
        yield return ClearFilesAfterCompareEditable;
        yield return OpenComparisonInNewTab;
        yield return OpenComparisonInNewTabEditable;
        yield return UseComparisonInWindow;
        yield return ShowOpenComparisonWindowButton;
        yield return SmartFileOrdering;
        // The getter, setter and Editable flag of the comparison type all resolve defaults afresh
        // from the provider and features at each read or write.
        yield return DefaultComparisonType(settingsProvider, features);
        yield return DefaultComparisonTypeEditable(settingsProvider, features);
        yield return AvailableComparisonTypes(features);
        yield return ExportDialogLocation;
        yield return ExportDialogLocationEditable;
        // These three are built from the frontend provider; the visibility flag depends on
        // licensing, not on the provider.
        yield return OutputFilenamePattern(frontendSettingsProvider);
        yield return OutputFilenamePatternEditable(frontendSettingsProvider);
        yield return OutputFilenamePatternVisible(features);
        yield return OutputContentSectionVisible(features);
        yield return LocalSaveDialogAffectsDms(features);
        yield return SummaryPagePosition;
        yield return SummaryPagePositionEditable;
        yield return IncludeChangedPagesFirstPage;
        yield return IncludeChangedPagesFirstPageEditable;
        yield return DeparturesFullClauseText;
        yield return DeparturesFullClauseTextEditable;
        yield return AfterCompareAction;
        yield return AfterCompareActionEditable;
        yield return WordOpenMode;
        yield return WordOpenModeEditable;
        yield return ShowNativeOfficeCompare;
        yield return ShowNativeOfficeCompareEditable;
        yield return FreeTextFont;
        yield return FreeTextFontEditable;
        yield return AvailableFonts;
        yield return SendStatistics;
        yield return SendStatisticsEditable;
        yield return SendErrorReports;
        yield return SendErrorReportsEditable;
        yield return ShowExperimentalSection;
        yield return IsInternalTabVisible;
        yield return AppVersion;
        // Yielded after the holder is stored at the start of enumeration, so reading them from
        // this sequence does not throw.
        yield return UpdateStatus;
        yield return UpdateAvailableVersion;
        yield return UpdateProgress;
        yield return UpdatesSupported;
    }

    /// <summary>
    /// Guards every update-status getter: it throws InvalidOperationException if one is read before
    /// any CreateSettings enumeration has stored a holder.
    /// </summary>
    private static UpdateStatusHolder UpdateStatusHolderOrThrow()
        => _updateStatusHolder
           ?? throw new InvalidOperationException(
               "GeneralSettingsSchema.CreateSettings must be called before update-status settings are read.");

    /// <summary>
    /// Only two cultures differ from ToLanguageCode: EnGB is sent as "en-GB" and FilPH as "tl".
    /// Every other culture uses its ToLanguageCode value.
    /// </summary>
    public static string CultureToJsLanguageCode(SupportedCulture culture) => culture switch
    {
        SupportedCulture.EnGB => "en-GB",
        SupportedCulture.FilPH => "tl",
        _ => culture.ToLanguageCode(),
    };

    /// <summary>
    /// Matching is exact and case-sensitive except for the two spellings of en-GB. Both "fil" and
    /// "tl" map to FilPH, so FilPH round-trips through "tl". Any other string, including an empty
    /// one, falls back to EnUS.
    /// </summary>
    public static SupportedCulture ParseLanguageCode(string languageCode) => languageCode switch
    {
        "en" => SupportedCulture.EnUS,
        "en-GB" or "en-gb" => SupportedCulture.EnGB,
        "cy" => SupportedCulture.CyGB,
        "da" => SupportedCulture.DaDK,
        "de" => SupportedCulture.DeDE,
        "es" => SupportedCulture.EsES,
        "fr" => SupportedCulture.FrFR,
        "it" => SupportedCulture.ItIT,
        "ja" => SupportedCulture.JaJP,
        "nl" => SupportedCulture.NlNL,
        "pl" => SupportedCulture.PlPL,
        "pt" => SupportedCulture.PtBR,
        "fil" or "tl" => SupportedCulture.FilPH,
        "sv" => SupportedCulture.SvSE,
        _ => SupportedCulture.EnUS,
    };

    /// <summary>
    /// Unknown strings go to UnknownWordOpenMode, which logs the value before falling back, so bad
    /// input is visible in logs instead of silently changing the mode.
    /// </summary>
    private static WordOpenMode ParseWordOpenMode(string js) => js switch
    {
        "edit" => Config.WordOpenMode.Edit,
        "reviewing" => Config.WordOpenMode.Reviewing,
        _ => UnknownWordOpenMode(js),
    };

    /// <summary>
    /// Always returns Reviewing after logging, matching the toJs side, where every non-Edit mode
    /// reads as "reviewing".
    /// </summary>
    private static WordOpenMode UnknownWordOpenMode(string js)
    {
        Logger.Warn($"Unknown Word open mode '{js}', defaulting to Reviewing.");
        return Config.WordOpenMode.Reviewing;
    }

    /// <summary>
    /// The page sees either a concrete comparison output in wire form or "rememberLast". Which one
    /// it sees depends on the resolved default layer and the user's strategy.
    /// </summary>
    private static ISetting DefaultComparisonType(
        IDesktopSettingsProvider? provider,
        Func<LicensedFeatures?>? features)
        => new Setting<string>(
            stateKey: DefaultComparisonTypeStateKey,
            commandKey: "general.setDefaultComparisonType",
            getter: () =>
            {
                // With no provider there is nothing to resolve, so the page always shows
                // "rememberLast".
                if (provider == null)
                    return "rememberLast";

                // Resolution combines the provider's stored defaults with what the licensed
                // features make accessible.
                var resolution = ResolveComparisonOutputDefaults(provider, features);
                // Because && binds tighter than ||, a concrete output is shown when an admin layer
                // applied, or when the user layer applied with the Fixed strategy. For example,
                // the user layer with strategy RememberLast shows "rememberLast" even though an
                // output is stored.
                return resolution.AppliedLayer is ComparisonOutputDefaultLayer.AdminEnforced
                    or ComparisonOutputDefaultLayer.AdminSuggested
                    || (resolution.AppliedLayer == ComparisonOutputDefaultLayer.UserDefault &&
                        provider.DefaultComparisonOutputStrategy == ComparisonOutputStrategy.Fixed)
                    ? ComparisonOutputCatalog.ToWire(resolution.Resolved)
                    : "rememberLast";
            },
            setter: v =>
            {
                // Writes are dropped when there is no provider or an admin enforces the default.
                // An admin-suggested default does not block the user.
                if (provider == null || ComparisonOutputDefaultsAreManaged(provider, features))
                    return;

                // Choosing "rememberLast" changes only the strategy and leaves the stored output
                // as it was, so switching back to Fixed later needs a new output.
                if (v == "rememberLast")
                {
                    provider.DefaultComparisonOutputStrategy = ComparisonOutputStrategy.RememberLast;
                    return;
                }

                // An unrecognised value is logged and ignored, so neither the output nor the
                // strategy changes.
                if (!ComparisonOutputCatalog.TryParse(v, out var output))
                {
                    Logger.Warn($"Ignoring unknown default comparison type '{v}'.");
                    return;
                }

                // The output is set before the strategy, so the strategy becomes Fixed only after
                // an output has been stored.
                provider.DefaultComparisonOutput = output;
                provider.DefaultComparisonOutputStrategy = ComparisonOutputStrategy.Fixed;
            });

    /// <summary>
    /// True when there is no provider. Otherwise true only when no admin enforces the default and
    /// the provider's output is not read-only, since &amp;&amp; binds tighter than ||.
    /// </summary>
    private static ISetting DefaultComparisonTypeEditable(
        IDesktopSettingsProvider? provider,
        Func<LicensedFeatures?>? features)
        => new ReadOnlySetting(
            "general.defaultComparisonTypeEditable",
            () => provider == null
                  || !ComparisonOutputDefaultsAreManaged(provider, features)
                  && !provider.DefaultComparisonOutputIsReadOnly);

    /// <summary>
    /// Invokes the features delegate on each call; with no delegate, the accessibility probe
    /// receives null.
    /// </summary>
    private static ComparisonOutputDefaultResolution ResolveComparisonOutputDefaults(
        IDesktopSettingsProvider provider,
        Func<LicensedFeatures?>? features)
        => ComparisonOutputDefaultResolver.Resolve(
            ComparisonOutputDefaults.From(provider),
            ComparisonOutputCatalog.AccessibilityProbe(features?.Invoke()));

    /// <summary>
    /// Only AdminEnforced counts as managed; AdminSuggested still leaves the setter and the
    /// Editable flag open to the user.
    /// </summary>
    private static bool ComparisonOutputDefaultsAreManaged(
        IDesktopSettingsProvider provider,
        Func<LicensedFeatures?>? features)
        => ResolveComparisonOutputDefaults(provider, features).AppliedLayer
            == ComparisonOutputDefaultLayer.AdminEnforced;

    /// <summary>
    /// Lists only outputs accessible under the current licensed features, and asks the delegate
    /// again on every read.
    /// </summary>
    private static ISetting AvailableComparisonTypes(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting(
            "general.availableComparisonTypes",
            () => ComparisonOutputCatalog.Accessible(features?.Invoke())
                .Select(output => (object)new
                {
                    // value uses the same ToWire form that DefaultComparisonType returns and
                    // accepts, so the page can match the current selection against this list.
                    value = ComparisonOutputCatalog.ToWire(output),
                    label = ComparisonOutputCatalog.Label(output),
                })
                .ToArray());

    /// <summary>
    /// Visible when no features delegate is supplied, so an unlicensed context still shows the
    /// filename pattern.
    /// </summary>
    public static ISetting OutputFilenamePatternVisible(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting<bool>(
            "general.outputFilenamePatternVisible",
            () => features?.Invoke().OutputSectionVisible ?? true);

    /// <summary>
    /// The != false comparison hides the section only when IsLegalMode is known to be false. With
    /// no delegate, null != false is true, so the section shows.
    /// </summary>
    public static ISetting OutputContentSectionVisible(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting<bool>(
            "general.outputContentSectionVisible",
            () => features?.Invoke().IsLegalMode != false);

    /// <summary>
    /// Reports true only in legal mode; with no delegate it is false.
    /// </summary>
    public static ISetting LocalSaveDialogAffectsDms(Func<LicensedFeatures?>? features)
        => new ReadOnlySetting<bool>(
            "general.localSaveDialogAffectsDms",
            () => features?.Invoke().IsLegalMode ?? false);

    /// <summary>
    /// With no provider the page reads an empty string, and writes are discarded.
    /// </summary>
    private static ISetting OutputFilenamePattern(IFrontendSettingsProvider? provider)
        => new Setting<string>(
            stateKey: "general.outputFilenamePattern",
            commandKey: "general.setOutputFilenamePattern",
            getter: () => provider?.OutputFilenamePatternGlobal ?? string.Empty,
            setter: v =>
            {
                // A null from the page is stored as an empty string, so the getter never passes
                // null on to the page.
                if (provider != null)
                    provider.OutputFilenamePatternGlobal = v ?? string.Empty;
            });

    /// <summary>
    /// Defaults to editable when no provider is supplied, matching the getter, which then returns
    /// an empty pattern.
    /// </summary>
    private static ISetting OutputFilenamePatternEditable(IFrontendSettingsProvider? provider)
        => new ReadOnlySetting("general.outputFilenamePatternEditable",
            () => provider?.OutputFilenamePatternGlobalEditable ?? true);
}
