/*
 * Backs the general settings page with bindable properties that read and write application
 * settings held in several configuration stores and the desktop settings provider. Each drop-down
 * pairs a list of value and label options with a selected-option property. Its getter looks up the
 * option matching a backing field, and its setter stores the new value and may pass it on to other
 * services. The constructor reads the stored values once, builds the option lists and subscribes
 * to a static culture event, so Dispose must run to detach the instance. Most checkboxes are
 * disabled when their setting is read-only, with tooltips pointing to administrator configuration.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using Lornetec.AppInsights;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Viewer;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.Docx.Common;
using Lornetec.ExceptionHandling;
using Lornetec.Office.Word;
using Lornetec.WPF;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ExportInitialDirectoryPolicy = Lornetec.Dms.ExportInitialDirectoryPolicy;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings
{
    using Settings = Lornetec.Culture.Settings;

    /// <summary>
    /// Inherits property-change notification and SetProperty from the MVVM toolkit; Dispose exists
    /// to detach from the static culture event and should be called when the page is closed.
    /// </summary>
    public class GeneralSettingsViewModel : ObservableRecipient, IDisposable
    {
        /// <summary>
        /// Supplies OCR availability, the compare-selector preference and the engine and Word
        /// instance values that RefreshRunnerConfig turns into a runner configuration.
        /// </summary>
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        /// <summary>
        /// Receives change notifications after settings that other parts of the application react
        /// to, such as the default OCR option and the compare-selector and bulk options.
        /// </summary>
        private readonly SettingsState _settingsState;
        /// <summary>
        /// Reloaded with a new RunnerConfig whenever a conversion engine or the Word instance
        /// policy changes.
        /// </summary>
        private readonly IRunnersService _runnersService;
        /// <summary>
        /// Only its Mode is read, to decide whether the PDF-to-DOCX engine selector is shown.
        /// </summary>
        private readonly SafeGuard _safeGuard;
        
        /// <summary>
        /// Cached list of installed font family names, filled lazily by the FontOptions getter.
        /// </summary>
        private IList<string> _fontOptions;

        /// <summary>
        /// Every backing field is read from the stored settings before the option lists are built.
        /// The getters only look values up in those lists and never re-read the stores, so changes
        /// made elsewhere after construction are not shown by this instance.
        /// </summary>
        public GeneralSettingsViewModel(
            IDesktopSettingsProvider desktopSettingsProvider,
            SettingsState settingsState,
            IRunnersService runnersService,
            SafeGuard safeGuard)
        {
            // The language labels are fixed native names, not resource strings, so this list is
            // built once and is not rebuilt when the culture changes.
            Cultures = new DropDownOptions<SupportedCulture>
            {
                (SupportedCulture.EnUS,
                    $"English ({SupportedCulture.EnUS.ToLanguageCode()})"),
                (SupportedCulture.DeDE,
                    $"Deutsch ({SupportedCulture.DeDE.ToLanguageCode()})"),
                (SupportedCulture.EsES,
                    $"Español ({SupportedCulture.EsES.ToLanguageCode()})"),
                (SupportedCulture.FrFR,
                    $"Français ({SupportedCulture.FrFR.ToLanguageCode()})"),
                (SupportedCulture.JaJP,
                    $"日本語 ({SupportedCulture.JaJP.ToLanguageCode()})"),
                (SupportedCulture.NlNL,
                    $"Nederlands ({SupportedCulture.NlNL.ToLanguageCode()})"),
                (SupportedCulture.PlPL,
                    $"Polski ({SupportedCulture.PlPL.ToLanguageCode()})"),
                (SupportedCulture.PtBR,
                    $"Português ({SupportedCulture.PtBR.ToLanguageCode()})"),
                (SupportedCulture.FilPH,
                    $"Tagalog ({SupportedCulture.FilPH.ToLanguageCode()})"),
                (SupportedCulture.SvSE,
                    $"Svenska ({SupportedCulture.SvSE.ToLanguageCode()})")
            };

            // Reading the stored values into backing fields lets the selected-option setters
            // compare a new choice with the current one through SetProperty and skip repeated
            // writes.
            _culture = Configuration.Settings.Culture.Value;

            _selectedOcrOptionType = FeatureConfigurationRegistry.DefaultOcrOption.Value;

            // The stored Internal engine is never offered in the drop-down list, so it is shown as
            // Lornetec; without this mapping the getter would look up an option that the list does
            // not contain.
            _selectedDocxToPdfConversionEngine = Configuration.Settings.DocxToPdfConversionEngine.Value ==
                                                Docx.Common.DocxToPdfConversionEngineDto.Internal
                ? Docx.Common.DocxToPdfConversionEngineDto.Lornetec
                : Configuration.Settings.DocxToPdfConversionEngine.Value;

            _startOnStartupOption = Configuration.Settings.StartOnStartupOption.Value;
            
            _selectedExportPolicyOption = FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value;

            _selectedCompareWindowSummaryOption = FeatureConfigurationRegistry.CompareWindowSummaryPolicy.Value;
            
            _selectedChangeListVisibility = Configuration.Settings.ChangeListVisibility.Value;
            
            _selectedViewerNavigationShortcut = Configuration.Settings.ViewerChangeNavigationShortcuts.Value;

            // The services are assigned before UpdateDropDownOptions runs and before any binding
            // can read properties that use them, such as OcrEnabled.
            _desktopSettingsProvider = desktopSettingsProvider;
            _settingsState = settingsState;
            _runnersService = runnersService;
            _safeGuard = safeGuard;

            // The option lists must exist before the view binds, because every selected-option
            // getter calls GetOption on its list.
            UpdateDropDownOptions();

            // This list is built outside UpdateDropDownOptions, so the culture handler has to
            // rebuild it on its own.
            PdfToDocxConversionEngines = GetPdfToDocxConversionEngine();

            // Subscribe to the CultureChanged event
            CultureManager.LanguagePreferenceSavedForNextStartup += CultureManager_CultureChanged;
        }

        /// <summary>
        /// Runs whenever a language preference is saved, including when this instance's own
        /// SelectedCulture setter raises the event, and rebuilds the localized lists so their
        /// labels are read again from the Settings resources.
        /// </summary>
        private void CultureManager_CultureChanged(object sender, CultureManager.LanguagePreferenceSavedForNextStartupEventArgs e)
        {
            UpdateDropDownOptions();

            // An empty property name tells WPF bindings that every property has changed, so they
            // re-read all option lists and labels rebuilt just above.
            OnPropertyChanged(string.Empty);

            // This is necessary to update the text for PdfToDocxConversionEngines. In the view, I haven't found a way to
            // change the text of a combobox option when the culture is updated.
            PdfToDocxConversionEngines = GetPdfToDocxConversionEngine();
        }

        /// <summary>
        /// CultureManager's event is static, so until this unsubscribe runs the event keeps a
        /// reference to this instance and keeps calling its handler after the page is gone.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from the CultureChanged event to avoid memory leaks
            CultureManager.LanguagePreferenceSavedForNextStartup -= CultureManager_CultureChanged;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rebuilds every localized drop-down list except the culture list and the PDF-to-DOCX
        /// engine list. The backing fields are untouched, so each selection is kept and is found
        /// again in the new list by value.
        /// </summary>
        private void UpdateDropDownOptions()
        {
            OcrOptions = GetOcrOptions();

            DocxToPdfConversionEngines = GetDocxToPdfConversionEngine();

            StartOnStartupOptions = GetStartOnStartupOptions();

            ExportPolicyOptions = GetExportPolicyOptions();

            CompareWindowSummaryOptions = GetCompareWindowSummaryOptions();

            ChangeListVisibilityOptions = GetChangeListVisibilityOptions();
            
            ViewerNavigationShortcutOptions = GetViewerNavigationShortcutsOptions();
        }

        #region LANGUAGE

        public DropDownOptions<SupportedCulture> Cultures { get; }

        /// <summary>
        /// The setter stores the culture and raises the static preference event. That event calls
        /// CultureManager_CultureChanged on this and any other subscribed instance, which rebuilds
        /// the localized lists.
        /// </summary>
        public DropDownOption<SupportedCulture> SelectedCulture
        {
            get => Cultures.GetOption(_culture);
            set
            {
                // SetProperty returns false when the new value equals the backing field, so
                // choosing the current language again neither saves nor raises the event.
                if (!SetProperty(ref _culture, value.Value)) return;
                Configuration.Settings.Culture.Value = value.Value;
                CultureManager.RaiseLanguagePreferenceSavedForNextStartup(value.Value);
            }
        }
        
        #endregion

        #region OCR

        public DropDownOptions<OcrUiOption> OcrOptions { get; private set; }

        /// <summary>
        /// Each call creates new option objects with the labels current at that moment, which is
        /// why a culture change can refresh them by rebuilding the list.
        /// </summary>
        private static DropDownOptions<OcrUiOption> GetOcrOptions()
        {
            return new DropDownOptions<OcrUiOption>
            {
                (OcrUiOption.AlwaysOn, Settings.General_Ocr_Always),
                (OcrUiOption.Off, Settings.General_Ocr_Never),
                (OcrUiOption.Automatic, Settings.General_Ocr_Auto)
            };
        }

        /// <summary>
        /// After storing the choice, TriggerDefaultOcrChanged passes the new value to listeners
        /// through the settings state; reselecting the current option does neither.
        /// </summary>
        public DropDownOption<OcrUiOption> SelectedDefaultOcrOption
        {
            get => OcrOptions.GetOption(_selectedOcrOptionType);
            set
            {
                if (!SetProperty(ref _selectedOcrOptionType, value.Value)) return;
                FeatureConfigurationRegistry.DefaultOcrOption.Value = value.Value;
                _settingsState.TriggerDefaultOcrChanged(value.Value);
            }
        }
        
        /// <summary>
        /// OcrOptionsVisible and OcrEnabled both read the same provider flag, so the OCR section is
        /// hidden exactly when OCR is disabled.
        /// </summary>
        public bool OcrOptionsVisible => _desktopSettingsProvider.OcrEnabled;

        /// <summary>
        /// The setter does not compare with the stored value, so every assignment writes the
        /// setting, raises a notification and triggers a settings change.
        /// </summary>
        public bool OcrSelectorOptionsVisible
        {
            get => FeatureConfigurationRegistry.OcrSelectorOptionsVisible.Value;
            set
            {
                FeatureConfigurationRegistry.OcrSelectorOptionsVisible.Value = value;
                OnPropertyChanged(nameof(OcrSelectorOptionsVisible));
                _settingsState.TriggerSettingsChanged();
            }
        }

        public bool OcrEnabled => _desktopSettingsProvider.OcrEnabled;

        public string OcrDisabledTooltip => Settings.General_Ocr_Disabled_Tooltip;
        
        #endregion

        #region CONVERSION ENGINES

        public DropDownOptions<DocxToPdfConversionEngineDto> DocxToPdfConversionEngines { get; private set; }

        private static DropDownOptions<DocxToPdfConversionEngineDto> GetDocxToPdfConversionEngine()
        {
            return new DropDownOptions<DocxToPdfConversionEngineDto>
            {
                (DocxToPdfConversionEngineDto.Automatic, Settings.General_ConversionEngine_Default),
                (DocxToPdfConversionEngineDto.Lornetec, Settings.General_ConversionEngine_Lornetec),
                (DocxToPdfConversionEngineDto.MicrosoftWord, Shared.MicrosoftWord)
            };
        }
        
        /// <summary>
        /// Because the backing field holds the mapped value, choosing the same engine when Internal
        /// is stored does nothing. With Internal stored, the field holds the mapped engine, so
        /// selecting that engine makes SetProperty return false and Internal stays stored. Any
        /// other choice is written and the runners are reloaded.
        /// </summary>
        public DropDownOption<DocxToPdfConversionEngineDto> SelectedDocxToPdfConversionEngine
        {
            get => DocxToPdfConversionEngines.GetOption(_selectedDocxToPdfConversionEngine);
            set
            {
                if (!SetProperty(ref _selectedDocxToPdfConversionEngine, value.Value)) return;
                Configuration.Settings.DocxToPdfConversionEngine.Value = value.Value;
                // The engine is written to the settings before this call, because
                // RefreshRunnerConfig reads both engine values back from the desktop settings
                // provider instead of taking them as arguments.
                RefreshRunnerConfig();
            }
        }

        /// <summary>
        /// The engine drop-down is editable only when the stored setting is not read-only; the
        /// tooltip below switches to the administrator message in the read-only case.
        /// </summary>
        public bool DocxToPdfConversionEngineEnabled
            => !Configuration.Settings.DocxToPdfConversionEngine.IsReadOnly;

        public string DocxToPdfConversionEngineTooltip
        {
            get
            {
                if (!DocxToPdfConversionEngineEnabled)
                    return Settings.ConfiguredByAdmin;
                return Settings.General_ConversionEngine_Tooltip_Enabled;
            }
        }

        /// <summary>
        /// Builds one RunnerConfig from the Word instance policy and both conversion engines as
        /// reported by the desktop settings provider, after converting the DTO values to runner
        /// enums, and hands it to the runners service to reload.
        /// </summary>
        private void RefreshRunnerConfig()
        {
            var wordInstanceTypeSetting = _desktopSettingsProvider.WordInteropInstancePolicy;

            var requestedRunnerConfig = new RunnerConfig(wordInstanceTypeSetting,
                _desktopSettingsProvider.DocxToPdfConversionEngineDto.ToDocxToPdfConversionEngine(),
                _desktopSettingsProvider.PdfToDocxConversionEngineDto.ToPdfToDocxConversionEngine());
            _runnersService.Reload(requestedRunnerConfig);
        }

        public bool IsCheckBoxPreserveWordCommentsInPdfConversionEnabled =>
            !FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.IsReadOnly;

        /// <summary>
        /// The setter writes without comparing to the stored value, so reassigning the same value
        /// still raises the notification.
        /// </summary>
        public bool PreserveWordCommentsInPdfConversion
        {
            get => FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.Value;
            set
            {
                FeatureConfigurationRegistry.PreserveWordCommentsInPdfConversion.Value = value;
                OnPropertyChanged(nameof(PreserveWordCommentsInPdfConversion));
            }
        }

        /// <summary>
        /// The PDF-to-DOCX selector is shown only when the guard runs in Legal mode; the engine
        /// value is still stored and used for runner configuration in other modes.
        /// </summary>
        public bool PdfToDocxConversionEngineVisible =>
            _safeGuard.Mode == CompareToolMode.Legal;

        public bool PdfToDocxConversionEngineEnabled =>
            !Configuration.Settings.PdfToDocxConversionEngine.IsReadOnly;

        public string PdfToDocxConversionEngineTooltip
        {
            get
            {
                if (!PdfToDocxConversionEngineEnabled)
                    return Settings.ConfiguredByAdmin;
                return Settings.General_PdfToDocxEngine_Tooltip_Enabled;
            }
        }

        public DropDownOptions<PdfToDocxConversionEngineDto> PdfToDocxConversionEngines { get; private set; }

        /// <summary>
        /// Unlike the DOCX-to-PDF list, this one includes the Internal engine as a choice, so a
        /// stored Internal value is matched directly without mapping.
        /// </summary>
        private static DropDownOptions<PdfToDocxConversionEngineDto> GetPdfToDocxConversionEngine()
        {
            return new DropDownOptions<PdfToDocxConversionEngineDto>
            {
                (PdfToDocxConversionEngineDto.Automatic, Settings.General_PdfToDocxEngine_Default),
                (PdfToDocxConversionEngineDto.Apryse, Settings.General_PdfToDocxEngine_Apryse),
                (PdfToDocxConversionEngineDto.Internal, Settings.General_PdfToDocxEngine_Internal),
                (PdfToDocxConversionEngineDto.MicrosoftWord, Shared.MicrosoftWord)
            };
        }

        /// <summary>
        /// No backing field is kept here: the getter reads the engine through the desktop settings
        /// provider on every access. The setter has no equality check, so selecting the current
        /// engine still writes the setting and reloads the runners.
        /// </summary>
        public DropDownOption<PdfToDocxConversionEngineDto> SelectedPdfToDocxConversionEngine
        {
            get => PdfToDocxConversionEngines.GetOption(_desktopSettingsProvider.PdfToDocxConversionEngineDto);
            set
            {
                Configuration.Settings.PdfToDocxConversionEngine.Value = value.Value;
                // The write above must come first, because RefreshRunnerConfig builds the
                // configuration from the provider's engine values.
                RefreshRunnerConfig();
                OnPropertyChanged(nameof(SelectedPdfToDocxConversionEngine));
            }
        }

        /// <summary>
        /// Checked means SingleInstance; any other stored policy reads as unchecked, and unchecking
        /// always stores MultipleInstance.
        /// </summary>
        public bool UseSingleWordInstance
        {
            get => Configuration.Settings.WordApplicationInstancePolicy.Value == WordInteropInstancePolicy.SingleInstance;
            set
            {
                WordInteropInstancePolicy wordInstanceTypeSetting = value
                    ? WordInteropInstancePolicy.SingleInstance
                    : WordInteropInstancePolicy.MultipleInstance;

                Configuration.Settings.WordApplicationInstancePolicy.Value = wordInstanceTypeSetting;

                // If one instance type is being used, shutdown all running word instances and start again
                var requestedRunnerConfig = new RunnerConfig(wordInstanceTypeSetting,
                    _desktopSettingsProvider.DocxToPdfConversionEngineDto.ToDocxToPdfConversionEngine(),
                    _desktopSettingsProvider.PdfToDocxConversionEngineDto.ToPdfToDocxConversionEngine());
                _runnersService.Reload(requestedRunnerConfig);
                OnPropertyChanged(nameof(UseSingleWordInstance));
            }
        }

        public bool UseSingleWordInstanceEnabled =>
            !Configuration.Settings.WordApplicationInstancePolicy.IsReadOnly;

        #endregion

        public DropDownOptions<WindowsStartOnStartupOptions> StartOnStartupOptions { get; private set; }

        private static DropDownOptions<WindowsStartOnStartupOptions> GetStartOnStartupOptions()
        {
            return new DropDownOptions<WindowsStartOnStartupOptions>
            {
                (WindowsStartOnStartupOptions.Silent, Settings.General_Startup_SilentStart),
                (WindowsStartOnStartupOptions.Start, Settings.General_Startup_StartAutomatically),
                (WindowsStartOnStartupOptions.NotStart, Settings.General_Startup_NotStartWithWindows)
            };
        }
        
        /// <summary>
        /// Besides storing the choice, it raises notifications for the read-only flag and tooltip
        /// so bindings re-read both after the write.
        /// </summary>
        public DropDownOption<WindowsStartOnStartupOptions> SelectedStartOnStartupOption
        {
            get => StartOnStartupOptions.GetOption(_startOnStartupOption);
            set
            {
                if (!SetProperty(ref _startOnStartupOption, value.Value)) return;
                Configuration.Settings.StartOnStartupOption.Value = value.Value;
                OnPropertyChanged(nameof(SelectedStartOnStartupOptionSetByUser));
                OnPropertyChanged(nameof(SelectedStartOnStartupOptionTooltip));
            }
        }

        /// <summary>
        /// True means the user may change the option; when it is read-only the tooltip below
        /// returns the administrator message.
        /// </summary>
        public bool SelectedStartOnStartupOptionSetByUser
            => !Configuration.Settings.StartOnStartupOption.IsReadOnly;

        public string SelectedStartOnStartupOptionTooltip
        {
            get
            {
                if (!SelectedStartOnStartupOptionSetByUser)
                    return Settings.ConfiguredByAdmin;
                return Settings.General_Startup_Tooltip_Enabled;
            }
        }

        /// <summary>
        /// Reassigning the same value still writes the setting and raises a notification, since
        /// there is no equality check.
        /// </summary>
        public bool NotShowWelcomeBalloonNotification
        {
            get => FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.Value;
            set
            {
                FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.Value = value;
                OnPropertyChanged(nameof(NotShowWelcomeBalloonNotification));
            }
        }

        public bool NotShowWelcomeBalloonNotificationEnabled
            => !FeatureConfigurationRegistry.NotShowWelcomeBalloonNotification.IsReadOnly;

        public string NotShowWelcomeBalloonNotificationTooltip
        {
            get
            {
                if (!NotShowWelcomeBalloonNotificationEnabled)
                    return Settings.ConfiguredByAdmin;

                return Settings.General_Startup_DisableWelcomeNotification_Tooltip;
            }
        } 

        /// <summary>
        /// Skips both the write and the notification when the value is unchanged.
        /// </summary>
        public bool HotKeyEnabledChecked
        {
            get => Configuration.Settings.HotKeyEnabled.Value;
            set
            {
                if (value == Configuration.Settings.HotKeyEnabled.Value) return;
                Configuration.Settings.HotKeyEnabled.Value = value;
                OnPropertyChanged(nameof(HotKeyEnabledChecked));
            }
        }
        
        /// <summary>
        /// Writes and notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public bool ClearFilesAfterCompare
        {
            get => FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.Value;
            set
            {
                FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.Value = value;
                OnPropertyChanged(nameof(ClearFilesAfterCompare));
            }
        }

        public bool ClearFilesAfterCompareEnabled =>
            !FeatureConfigurationRegistry.ClearFilesAfterCompareSetting.IsReadOnly;

        public DropDownOptions<ExportInitialDirectoryPolicy> ExportPolicyOptions { get; private set; }

        /// <summary>
        /// The four options map to the older file's folder, the newer file's folder, the default
        /// documents folder and the last used location, as their labels indicate.
        /// </summary>
        private static DropDownOptions<ExportInitialDirectoryPolicy> GetExportPolicyOptions()
        {
            return new DropDownOptions<ExportInitialDirectoryPolicy>
            {
                (ExportInitialDirectoryPolicy.Older, Settings.General_ExportPolicy_OlderFilePath),
                (ExportInitialDirectoryPolicy.Newer, Settings.General_ExportPolicy_NewerFilePath),
                (ExportInitialDirectoryPolicy.None, Settings.General_ExportPolicy_DefaultMyDocuments),
                (ExportInitialDirectoryPolicy.PreviousLocation, Settings.General_ExportPolicy_PreviousLocation)
            };
        }

        /// <summary>
        /// The choice is only stored; no other service is notified here.
        /// </summary>
        public DropDownOption<ExportInitialDirectoryPolicy> SelectedExportPolicyOptions
        {
            get => ExportPolicyOptions.GetOption(_selectedExportPolicyOption);
            set
            {
                if (!SetProperty(ref _selectedExportPolicyOption, value.Value)) return;
                FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value = value.Value;
            }
        }

        public DropDownOptions<CompareWindowSummaryPolicy> CompareWindowSummaryOptions { get; private set; }

        private static DropDownOptions<CompareWindowSummaryPolicy> GetCompareWindowSummaryOptions()
        {
            return new DropDownOptions<CompareWindowSummaryPolicy>
            {
                (CompareWindowSummaryPolicy.ShowExpanded,
                    Settings.General_SummaryOptions_ShowExpanded),
                (CompareWindowSummaryPolicy.ShowCollapsed,
                    Settings.General_SummaryOptions_ShowCollapsed),
                (CompareWindowSummaryPolicy.Hidden,
                    Settings.General_SummaryOptions_Hidden),
                (CompareWindowSummaryPolicy.RememberBetweenSessions,
                    Settings.General_SummaryOptions_RememberBetweenSessions)
            };
        }

        /// <summary>
        /// After storing the new policy, the persisted ComparisonSummaryTopPanelExpanded value is
        /// cleared, so an expanded or collapsed state remembered under the previous policy is not
        /// carried into the new one.
        /// </summary>
        public DropDownOption<CompareWindowSummaryPolicy> SelectedCompareWindowSummaryOptions
        {
            get => CompareWindowSummaryOptions.GetOption(_selectedCompareWindowSummaryOption);
            set
            {
                if (!SetProperty(ref _selectedCompareWindowSummaryOption, value.Value)) return;
                FeatureConfigurationRegistry.CompareWindowSummaryPolicy.Value = value.Value;
                PersistedViewerValuesHelper.ClearProperties(nameof(SettingsPersistedViewerValues.ComparisonSummaryTopPanelExpanded));
            }
        }
        
        public bool IsSelectedCompareWindowSummaryEnabled => !FeatureConfigurationRegistry.CompareWindowSummaryPolicy.IsReadOnly;

        public DropDownOptions<ChangeListVisibilityType> ChangeListVisibilityOptions { get; private set; }

        private static DropDownOptions<ChangeListVisibilityType> GetChangeListVisibilityOptions()
        {
            return new DropDownOptions<ChangeListVisibilityType>
            {
                (ChangeListVisibilityType.Shown,
                    Settings.General_ChangeListVisibility_Shown),
                (ChangeListVisibilityType.Hidden,
                    Settings.General_ChangeListVisibility_Hidden),
                (ChangeListVisibilityType.RememberBetweenComparisons,
                    Settings.General_ChangeListVisibility_RememberBetweenComparisons)
            };
        }

        /// <summary>
        /// Similarly, changing the visibility clears the persisted OpenedSidePanel value so a
        /// previously remembered side panel state is dropped.
        /// </summary>
        public DropDownOption<ChangeListVisibilityType> SelectedChangeListVisibility
        {
            get => ChangeListVisibilityOptions.GetOption(_selectedChangeListVisibility);
            set
            {
                if (!SetProperty(ref _selectedChangeListVisibility, value.Value)) return;
                Configuration.Settings.ChangeListVisibility.Value = value.Value;
                PersistedViewerValuesHelper.ClearProperties(nameof(SettingsPersistedViewerValues.OpenedSidePanel));
            }
        }
        
        /// <summary>
        /// Both labels are static, so bindings read them without an instance, and they are not
        /// re-read when the culture-change handler notifies this instance.
        /// </summary>
        public static string ChangeListToggleContent => Settings.General_ChangeListToggleContent;
        public static string ChangeListToggleTooltip => Settings.General_ChangeListToggleTooltip;
        
        public DropDownOptions<ViewerChangeNavigationShortcutsType> ViewerNavigationShortcutOptions { get; private set; }
        
        private static DropDownOptions<ViewerChangeNavigationShortcutsType> GetViewerNavigationShortcutsOptions()
        {
            return new DropDownOptions<ViewerChangeNavigationShortcutsType>
            {
                (ViewerChangeNavigationShortcutsType.CtrlArrows,
                    Settings.General_Viewer_NavigationShortcuts_CtrlArrows),
                (ViewerChangeNavigationShortcutsType.F7F8,
                    Settings.General_Viewer_NavigationShortcuts_F7F8),
                (ViewerChangeNavigationShortcutsType.CtrlPN,
                    Settings.General_Viewer_NavigationShortcuts_CtrlPN)
            };
        }
        
        /// <summary>
        /// Stores the chosen navigation shortcut set; reselecting the current set writes nothing.
        /// </summary>
        public DropDownOption<ViewerChangeNavigationShortcutsType> SelectedViewerNavigationShortcut
        {
            get => ViewerNavigationShortcutOptions.GetOption(_selectedViewerNavigationShortcut);
            set
            {
                if (!SetProperty(ref _selectedViewerNavigationShortcut, value.Value)) return;
                Configuration.Settings.ViewerChangeNavigationShortcuts.Value = value.Value;
            }
        }

        /// <summary>
        /// Writes, notifies and triggers a settings change only when the value actually differs
        /// from the stored one.
        /// </summary>
        public bool ShowNativeInOffice
        {
            get => FeatureConfigurationRegistry.ShowNativeInOffice.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.ShowNativeInOffice.Value) return;
                FeatureConfigurationRegistry.ShowNativeInOffice.Value = value;
                OnPropertyChanged(nameof(ShowNativeInOffice));
                _settingsState.TriggerSettingsChanged();
            }
        }

        /// <summary>
        /// The enabled state follows the read-only flag of IsNativeOfficeOutputEnabled, which is a
        /// different registry entry from ShowNativeInOffice written above.
        /// </summary>
        public bool IsShowNativeInOfficeEnabled => !FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.IsReadOnly;

        /// <summary>
        /// BulkEnabled and BulkOnDefault follow the same pattern: the unchanged value is ignored,
        /// otherwise the setting is written, the property is notified and the settings state is
        /// told.
        /// </summary>
        public bool BulkEnabled
        {
            get => FeatureConfigurationRegistry.BulkEnabled.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.BulkEnabled.Value) return;
                FeatureConfigurationRegistry.BulkEnabled.Value = value;
                OnPropertyChanged(nameof(BulkEnabled));
                _settingsState.TriggerSettingsChanged();
            }
        }

        public bool BulkOnDefault
        {
            get => FeatureConfigurationRegistry.BulkOnDefault.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.BulkOnDefault.Value) return;
                FeatureConfigurationRegistry.BulkOnDefault.Value = value;
                OnPropertyChanged(nameof(BulkOnDefault));
                _settingsState.TriggerSettingsChanged();
            }
        }

        /// <summary>
        /// Only the BulkEnabled read-only flag is checked here.
        /// </summary>
        public bool IsBulkCompareEnabled => !FeatureConfigurationRegistry.BulkEnabled.IsReadOnly;
        
        /// <summary>
        /// Each read of this property creates a new command instance that wraps the same static
        /// handler.
        /// </summary>
        public RelayCommand BulkHelpCmd => new RelayCommand(OnBulkHelpCmd);

        private static void OnBulkHelpCmd()
        {
            // Hands the help article string for bulk compare to Process.Start, which opens it with
            // whatever handler the system associates with it.
            System.Diagnostics.Process.Start(HelpArticleProvider.Current[HelpArticleKey.BulkCompare]);
        }
        
        /// <summary>
        /// The list is built on first read. A null or empty cache, for example after a system with
        /// no fonts or after setting an empty list, is enumerated again on the next read.
        /// </summary>
        public IList<string> FontOptions
        {
            get
            {
                if (_fontOptions == null || _fontOptions.Count == 0)
                {
                    _fontOptions = GetFontOptions();
                }

                return _fontOptions;
            }
            set
            {
                // Equals on lists compares references, so assigning a different list with the same
                // names still replaces the cache and notifies.
                if (Equals(value, _fontOptions)) return;
                _fontOptions = value;
                OnPropertyChanged(nameof(FontOptions));
            }
        }
        
        /// <summary>
        /// Returns the family names in the order InstalledFontCollection reports them, one entry
        /// per installed family.
        /// </summary>
        private static List<string> GetFontOptions()
        {
            var fonts = new InstalledFontCollection();

            return fonts.Families.Select(f => f.Name).ToList();
        }

        /// <summary>
        /// Stores the font name as given; it is not checked against FontOptions here.
        /// </summary>
        public string SelectedFont
        {
            get => FeatureConfigurationRegistry.FreeTextFontSetting.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.FreeTextFontSetting.Value) return;
                FeatureConfigurationRegistry.FreeTextFontSetting.Value = value;
                OnPropertyChanged(nameof(SelectedFont));
            }
        }

        public bool IsSelectedFontEnabled => !FeatureConfigurationRegistry.FreeTextFontSetting.IsReadOnly;

        /// <summary>
        /// Maps the checkbox onto two of the exception-sending behaviours: checked stores
        /// AskEveryTime and unchecked stores NeverSend. Any other stored behaviour reads as
        /// unchecked, so saving the box turns it into one of these two.
        /// </summary>
        public bool ErrorReportsChecked
        {
            get => SendExceptionSetting.Value == SendExceptionSetting.SendExceptionBehaviour.AskEveryTime;
            set
            {
                SendExceptionSetting.Value = value
                    ? SendExceptionSetting.SendExceptionBehaviour.AskEveryTime
                    : SendExceptionSetting.SendExceptionBehaviour.NeverSend;
                OnPropertyChanged(nameof(ErrorReportsChecked));
            }
        }

        public bool StatisticsReportsChecked
        {
            get => SensitiveConfigurationRegistry.SendStatistics.Value;
            set
            {
                // The telemetry client is switched first, so the change takes effect in the
                // running session as well as being stored for later runs.
                TelemetryClientProvider.IsActive = value;
                SensitiveConfigurationRegistry.SendStatistics.Value = value;
                OnPropertyChanged(nameof(StatisticsReportsChecked));
            }
        }

        public string ErrorReportingSymbolTooltip => Settings.General_ErrorReportingSymbolTooltip;

        /// <summary>
        /// Returns null while error reporting is editable, so no tooltip appears, and the group
        /// policy message once the setting is read-only.
        /// </summary>
        public string ErrorReportingLabelTooltip
        {
            get
            {
                return IsErrorReportingEnabled
                    ? null
                    : Settings.GroupPolicyReadOnlySettingsMessage;
            }
        }

        public string StatisticsReportingSymbolTooltip => Settings.General_SettingsTelemetryTooltipMessage;

        /// <summary>
        /// Same rule as the error reporting label, based on whether the statistics setting is
        /// read-only.
        /// </summary>
        public string StatisticsReportingLabelTooltip
        {
            get
            {
                return IsStatisticsReportingEnabled
                    ? null
                    : Settings.GroupPolicyReadOnlySettingsMessage;
            }
        }
        
        /// <summary>
        /// Writes and notifies only when the value differs from the stored one.
        /// </summary>
        public bool IsInternalTabVisible
        {
            get => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.InternalFeaturesEnabled.Value) return;
                FeatureConfigurationRegistry.InternalFeaturesEnabled.Value = value;
                OnPropertyChanged(nameof(IsInternalTabVisible));
            }
        }

        public bool IsErrorReportingEnabled => !SendExceptionSetting.IsReadOnly;

        /// <summary>
        /// Always the inverse of IsErrorReportingEnabled, so the tooltip is active exactly when the
        /// checkbox is locked.
        /// </summary>
        public bool IsErrorReportingTooltipEnabled => SendExceptionSetting.IsReadOnly;

        public bool IsStatisticsReportingEnabled => !SensitiveConfigurationRegistry.SendStatistics.IsReadOnly;

        /// <summary>
        /// Goes through the desktop settings provider instead of a registry entry, and triggers a
        /// settings change on every assignment, even an unchanged one.
        /// </summary>
        public bool UseCompareSelectorInWindow
        {
            get => _desktopSettingsProvider.UseCompareSelectorInWindow;
            set
            {
                _desktopSettingsProvider.UseCompareSelectorInWindow = value;
                OnPropertyChanged(nameof(UseCompareSelectorInWindow));
                _settingsState.TriggerSettingsChanged();
            }
        }

        /// <summary>
        /// Writes and notifies on every assignment, with no equality check.
        /// </summary>
        public bool OpenComparisonInNewTab
        {
            get => FeatureConfigurationRegistry.OpenComparisonInNewTab.Value;
            set
            {
                FeatureConfigurationRegistry.OpenComparisonInNewTab.Value = value;
                OnPropertyChanged(nameof(OpenComparisonInNewTab));
            }
        }



        public bool OpenComparisonInNewTabEnabled
            => !FeatureConfigurationRegistry.OpenComparisonInNewTab.IsReadOnly;

        /// <summary>
        /// Like UseCompareSelectorInWindow, every assignment also triggers a settings change so
        /// that listeners on the settings state react at once.
        /// </summary>
        public bool ShowOpenCompareSelectorInWindow
        {
            get => FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value;
            set
            {
                FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.Value = value;
                OnPropertyChanged(nameof(ShowOpenCompareSelectorInWindow));
                _settingsState.TriggerSettingsChanged();
            }
        }

        public bool ShowOpenCompareSelectorInWindowEnabled
            => !FeatureConfigurationRegistry.ShowOpenCompareSelectorInWindow.IsReadOnly;
        
        /// <summary>
        /// Stores the flag and notifies; no other service is told about the change.
        /// </summary>
        public bool SmartFileOrderingEnabled
        {
            get => FeatureConfigurationRegistry.SmartFileOrderingEnabled.Value;
            set
            {
                FeatureConfigurationRegistry.SmartFileOrderingEnabled.Value = value;
                OnPropertyChanged(nameof(SmartFileOrderingEnabled));
            }
        }

        public string SmartFileOrderingTooltip => Settings.General_SmartFileOrdering_Tooltip;

        public string HotKeyEnabledLabel => Settings.General_HotKeyEnabledLabel;

        public string ErrorReportsDisabledLabel => Settings.General_ErrorReportsDisabledLabel;

        public string StatisticsReportsLabel => Settings.General_StatisticsReportsLabel;
        
        #region FIELDS

        /// <summary>
        /// These fields hold the values the drop-down getters look up and the values SetProperty
        /// compares against. They are filled once in the constructor and updated only through the
        /// matching setters.
        /// </summary>
        private SupportedCulture _culture;

        private OcrUiOption _selectedOcrOptionType;

        /// <summary>
        /// Holds the engine after mapping, so it can differ from the stored value when Internal is
        /// stored.
        /// </summary>
        private DocxToPdfConversionEngineDto _selectedDocxToPdfConversionEngine;

        private WindowsStartOnStartupOptions _startOnStartupOption;
        
        private ExportInitialDirectoryPolicy _selectedExportPolicyOption;
        
        private CompareWindowSummaryPolicy _selectedCompareWindowSummaryOption;
        
        private ChangeListVisibilityType _selectedChangeListVisibility;
        
        private ViewerChangeNavigationShortcutsType _selectedViewerNavigationShortcut;
        
        #endregion
    }
}
