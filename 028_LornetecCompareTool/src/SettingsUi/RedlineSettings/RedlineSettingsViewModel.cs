/*
 * Presents one redline profile for editing: after InitializeRedlineProfile, every bound property
 * reads from and writes into the selected RedlineProfileSettings instance in place, and the
 * matching Is*Editable or Is*Enabled properties turn false when the profile reports that property
 * as enforced. The view model subscribes to its own PropertyChanged, so every change notification
 * it raises also raises ProfileChangedEventHandler, which its owner uses to save. The toggle
 * collections call the same RaiseProfileChanged directly, and the markup style editors reach it
 * through OnMarkupSettingsChanged. Drop-down settings map enum values to localized labels through
 * fixed DropDownOptions lists, and ExcelRedlineSettings is replaced by copies made with a with
 * expression.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareRunner;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities;
using Lornetec.WPF;
using Lornetec.Culture;
using log4net;
using static System.Reflection.MethodBase;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings
{
    public sealed class RedlineSettingsViewModel : ObservableRecipient, IDisposable, IDataErrorInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A public delegate field rather than an event; RaiseProfileChanged invokes it without a
        /// null check, so a handler must be attached before any setting changes, or a
        /// NullReferenceException follows.
        /// </summary>
        public EventHandler<RedlineProfileSettings> ProfileChangedEventHandler;
        
        /// <summary>
        /// Set by InitializeRedlineProfile; the profile-backed properties dereference it, so none
        /// of them may be read before that call.
        /// </summary>
        private RedlineProfileSettings _redlineProfileSettings;
        private ObservableCollection<RedlineBooleanSettingViewModel<RedlineProfileSettings>> _settings;
        private ObservableCollection<RedlineBooleanSettingViewModel<PowerPointRedlineSettings>> _powerPointSettings;
        private ObservableCollection<RedlineEnumSettingViewModel> _styleSettings;
        private TextStyleSettingsViewModel _insertionMarkupViewModel;
        private TextStyleSettingsViewModel _deletionMarkupViewModel;
        private TextStyleSettingsViewModel _moveFromMarkupViewModel;
        private TextStyleSettingsViewModel _moveToMarkupViewModel;
        private CellStyleSettingsViewModel _cellStyleSettingsViewModel;
        private WordMarkupRevisedLineSectionViewModel _revisedLineMarkupViewModel;
        private DropDownOptions<ComparisonResolution> _comparisonResolutionOptions;        
        private DropDownOptions<RedlineCommentOption> _commentOptions;
        private DropDownOptions<SummaryPagePosition> _summaryPageOptions;        
        private DropDownOptions<ViewerViewMode> _defaultViewModeOptions;        
        private DropDownOptions<RedlineTrackChangesBehaviour> _wordTrackChangesDialogOptions;
        private DropDownOptions<RedlineDefaultAuthorOptions> _defaultAuthorOptions;        
        /// <summary>
        /// Never reassigned, so Error is always empty and validation is reported only per property
        /// through the indexer.
        /// </summary>
        private readonly string _error = string.Empty;
        private DropDownOptions<ExcelRedlineCompareType> _excelRedlineCompareTypes;

        public RedlineSettingsViewModel()
        {            
            // The markup style editors start blank here and are filled from the profile in
            // InitializeMarkupStyleProperties.
            InsertionMarkupViewModel = new TextStyleSettingsViewModel();
            DeletionMarkupViewModel = new TextStyleSettingsViewModel();
            MoveFromMarkupViewModel = new TextStyleSettingsViewModel();
            MoveToMarkupViewModel = new TextStyleSettingsViewModel();
            CellStyleSettingsViewModel = new CellStyleSettingsViewModel();
            RevisedLineMarkupViewModel = new WordMarkupRevisedLineSectionViewModel();
            
            // The option lists do not depend on the profile, so they are built once per instance.
            InitializeRedlineDropdownOptions();

            // Self-subscription: each OnPropertyChanged this class raises ends in
            // RaiseProfileChanged, which is how plain setters such as FlattenDynamicContent get
            // the profile saved.
            PropertyChanged += OnPropertyChanged;
        }

        private void InitializeRedlineDropdownOptions()
        {
            ComparisonResolutionOptions = RedlineComparisonResolutions();
            CommentOptions = RedlineCommentOptions();
            SummaryPageOptions = SummaryPageDefaultOptions();
            DefaultViewModeOptions = RedlineDefaultViewModes();
            WordTrackChangesDialogOptions = WordTrackChangesDialogDefaultOptions();
            DefaultAuthorOptions = RedlineDefaultAuthors();
            ExcelRedlineCompareTypes = ExcelRedlineCompareOptions();
        }

        /// <summary>
        /// Assigning the profile rebuilds the three toggle collections against it but raises no
        /// notification, so bindings already reading these collections are not refreshed by a later
        /// assignment.
        /// </summary>
        private RedlineProfileSettings SelectedRedlineProfileSettings
        {
            get { return _redlineProfileSettings; }
            set
            {
                _redlineProfileSettings = value;

                // Each entry names a bool property of RedlineProfileSettings as a string; the
                // toggle reads it by reflection, so a name that does not exist throws when the
                // profile is loaded.
                this.Settings = new ObservableCollection<RedlineBooleanSettingViewModel<RedlineProfileSettings>>
                {
                    MakeBooleanSetting(
                        "CompareBulletsAndNumberings",
                        Lornetec.Culture.Settings.Redline_CompareBulletsAndNumberings_Label,
                        Lornetec.Culture.Settings.Redline_CompareBulletsAndNumberings_Tooltip),
                    MakeBooleanSetting(
                        "CompareTablesOfContents",
                        Lornetec.Culture.Settings.Redline_CompareTablesOfContents_Label,
                        Lornetec.Culture.Settings.Redline_CompareTablesOfContents_Tooltip),
                    MakeBooleanSetting(
                        "CompareImages",
                        Lornetec.Culture.Settings.Redline_CompareImages_Label,
                        Lornetec.Culture.Settings.Redline_CompareImages_Tooltip),
                    MakeBooleanSetting(
                        "CompareTextBoxes",
                        Lornetec.Culture.Settings.Redline_CompareTextBoxes_Label,
                        Lornetec.Culture.Settings.Redline_CompareTextBoxes_Tooltip),
                    MakeBooleanSetting(
                        "CompareHeaders",
                        Lornetec.Culture.Settings.Redline_CompareHeaders_Label,
                        Lornetec.Culture.Settings.Redline_CompareHeaders_Tooltip),
                    MakeBooleanSetting(
                        "CompareFooters",
                        Lornetec.Culture.Settings.Redline_CompareFooters_Label,
                        Lornetec.Culture.Settings.Redline_CompareFooters_Tooltip),
                    MakeBooleanSetting(
                        "CompareFootnotesAndEndnotes",
                        Lornetec.Culture.Settings.Redline_CompareFootnotesAndEndnotes_Label,
                        Lornetec.Culture.Settings.Redline_CompareFootnotesAndEndnotes_Tooltip),
                    MakeBooleanSetting(
                        "CompareFootnoteNumbering",
                        Lornetec.Culture.Settings.Redline_CompareFootnoteNumbering_Label,
                        Lornetec.Culture.Settings.Redline_CompareFootnoteNumbering_Tooltip),
                    MakeBooleanSetting(
                        "CompareTables",
                        Lornetec.Culture.Settings.Redline_CompareTables_Label,
                        Lornetec.Culture.Settings.Redline_CompareTables_Tooltip),
                    MakeBooleanSetting(
                        "CompareWatermarks",
                        Lornetec.Culture.Settings.Redline_CompareWatermarks_Label,
                        Lornetec.Culture.Settings.Redline_CompareWatermarks_Tooltip),
                    MakeBooleanSetting(
                        "CompareMathEquations",
                        Lornetec.Culture.Settings.Redline_CompareMathEquations_Label,
                        Lornetec.Culture.Settings.Redline_CompareMathEquations_Tooltip),
                    MakeBooleanSetting(
                        "CompareCoverPage",
                        Lornetec.Culture.Settings.Redline_CompareCoverPage_Label,
                        Lornetec.Culture.Settings.Redline_CompareCoverPage_Tooltip),
                    MakeBooleanSetting(
                        "CompareHiddenText",
                        Lornetec.Culture.Settings.Redline_CompareHiddenText_Label,
                        Lornetec.Culture.Settings.Redline_CompareHiddenText_Tooltip)
                };
                // The four style toggles all edit flags of the same StyleChangeConfig value on
                // this profile, and each change saves through RaiseProfileChanged.
                StyleSettings = new ObservableCollection<RedlineEnumSettingViewModel>
                {
                    new RedlineEnumSettingViewModel(SelectedRedlineProfileSettings,
                        StyleChangeConfig.TextStyling,
                        Lornetec.Culture.Settings.Redline_Styling_TextStyling_Label,
                        Lornetec.Culture.Settings.Redline_Styling_TextStyling_Tooltip,
                        profileChanged: RaiseProfileChanged),
                    new RedlineEnumSettingViewModel(SelectedRedlineProfileSettings,
                        StyleChangeConfig.FontChanges,
                        Lornetec.Culture.Settings.Redline_Styling_FontChanges_Label,
                        Lornetec.Culture.Settings.Redline_Styling_FontChanges_Tooltip,
                        profileChanged: RaiseProfileChanged),
                    new RedlineEnumSettingViewModel(SelectedRedlineProfileSettings,
                        StyleChangeConfig.LayoutChanges,
                        Lornetec.Culture.Settings.Redline_Styling_LayoutChanges_Label,
                        Lornetec.Culture.Settings.Redline_Styling_LayoutChanges_Tooltip,
                        profileChanged: RaiseProfileChanged),
                    new RedlineEnumSettingViewModel(SelectedRedlineProfileSettings,
                        StyleChangeConfig.Miscellaneous,
                        Lornetec.Culture.Settings.Redline_Styling_Miscellaneous_Label,
                        Lornetec.Culture.Settings.Redline_Styling_Miscellaneous_Tooltip,
                        profileChanged: RaiseProfileChanged)
                };

                // Names refer to PowerPointRedlineSettings properties; the last four pass enabled
                // false with their own not-supported tooltip, so they stay disabled whatever the
                // profile enforces and show that text instead of the admin text.
                PowerPointSettings = new ObservableCollection<RedlineBooleanSettingViewModel<PowerPointRedlineSettings>>
                {
                    MakePowerPointRedlineBooleanSettings(
                        "CompareText",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareText_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareText_Tooltip
                        ),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareTables",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareTables_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareTables_Tooltip),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareImages",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareImages_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareImages_Tooltip),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareSpeakerNotes",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareSpeakerNotes_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareSpeakerNotes_Tooltip),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareSlideNumbers",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareSlideNumbers_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareSlideNumbers_Tooltip),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareGroupedShapesAndSmartArt",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareGroupShapes_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareGroupShapes_Tooltip),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareMasterSlide",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareMasterSlide_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareMasterSlide_Tooltip,
                        false,
                        Lornetec.Culture.Settings.Redline_PowerPoint_NotSupported_MasterSlide),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareCharts",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareCharts_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareCharts_Tooltip,
                        false,
                        Lornetec.Culture.Settings.Redline_PowerPoint_NotSupported_Charts),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareComments",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareComments_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareComments_Tooltip,
                        false,
                        Lornetec.Culture.Settings.Redline_PowerPoint_NotSupported_Comments),
                    MakePowerPointRedlineBooleanSettings(
                        "CompareTextStyling",
                        Lornetec.Culture.Settings.Redline_Ppt_CompareTextStyles_Label,
                        Lornetec.Culture.Settings.Redline_Ppt_CompareTextStyles_Tooltip,
                        false,
                        Lornetec.Culture.Settings.Redline_PowerPoint_NotSupported_TextStyling)
                };
                // Every style toggle's Value change re-raises StyleChangesAllSelected, so the
                // select-all value follows each single toggle.
                foreach (RedlineEnumSettingViewModel viewModel in StyleSettings)
                {
                    viewModel.PropertyChanged += OnLinkedStylePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Builds a toggle bound by name to a bool property of the selected profile and wired to
        /// save through RaiseProfileChanged.
        /// </summary>
        private RedlineBooleanSettingViewModel<RedlineProfileSettings> MakeBooleanSetting(
            string propertyName,
            string label,
            string tooltip)
        {
            return new RedlineBooleanSettingViewModel<RedlineProfileSettings>
            (SelectedRedlineProfileSettings,
                propertyName,
                label,
                tooltip,
                profileChanged: RaiseProfileChanged,
                isEnabled:!SelectedRedlineProfileSettings.IsPropertyEnforced(propertyName));
        }

        private RedlineBooleanSettingViewModel<PowerPointRedlineSettings> MakePowerPointRedlineBooleanSettings(
            string propertyName,
            string label,
            string tooltip,
            bool enabled = true,
            string? disabledTooltip = null)
        {
            // Enforcement is checked on the parent profile using the nested property's bare name,
            // while reads and writes go to the nested PowerPointRedlineSettings object.
            var isPropertyEnforced = SelectedRedlineProfileSettings.IsPropertyEnforced(propertyName);
            // Worked cases: enabled true but enforced gives false with the admin tooltip; enabled
            // false gives false whatever is enforced, and then the passed disabledTooltip is
            // shown.
            var isEditable = enabled && !isPropertyEnforced;
            
            return new RedlineBooleanSettingViewModel<PowerPointRedlineSettings>
            (SelectedRedlineProfileSettings.PowerPointRedlineSettings,
                propertyName,
                label,
                tooltip,
                profileChanged: RaiseProfileChanged,
                isEnabled:isEditable,
                disabledTooltip: disabledTooltip);
        }

        private void OnLinkedStylePropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only Value changes affect the summary; other child notifications are ignored.
            if (e.PropertyName == nameof(RedlineEnumSettingViewModel.Value))
            {
                OnPropertyChanged(nameof(RedlineSettingsViewModel.StyleChangesAllSelected));
            }
        }

        /// <summary>
        /// Needs to be called after the object has been constructed.
        /// Note that we don't take this in the constructor because those changes will not propagate until the binding
        /// has been bound. The profile may not have changed to trigger this event.
        /// </summary>
        public void InitializeRedlineProfile(RedlineProfileSettings redlineProfileSettings)
        {
            // Rebuilds the toggles first, then restores the markup styles from the same profile
            // and attaches their change handlers.
            SelectedRedlineProfileSettings = redlineProfileSettings;
            InitializeMarkupStyleProperties();
        }

        public ObservableCollection<RedlineBooleanSettingViewModel<RedlineProfileSettings>> Settings
        {
            get { return _settings; }
            private set { _settings = value; }
        }

        public ObservableCollection<RedlineBooleanSettingViewModel<PowerPointRedlineSettings>> PowerPointSettings
        {
            get { return _powerPointSettings; }
            private set { _powerPointSettings = value; }
        }

        public ObservableCollection<RedlineEnumSettingViewModel> StyleSettings
        {
            get => _styleSettings;
            set => _styleSettings = value;
        }

        public TextStyleSettingsViewModel InsertionMarkupViewModel
        {
            get => _insertionMarkupViewModel;
            set => _insertionMarkupViewModel = value;
        }

        public TextStyleSettingsViewModel DeletionMarkupViewModel
        {
            get => _deletionMarkupViewModel;
            set => _deletionMarkupViewModel = value;
        }

        public TextStyleSettingsViewModel MoveFromMarkupViewModel
        {
            get => _moveFromMarkupViewModel;
            set => _moveFromMarkupViewModel = value;
        }

        public TextStyleSettingsViewModel MoveToMarkupViewModel
        {
            get => _moveToMarkupViewModel;
            set => _moveToMarkupViewModel = value;
        }

        public CellStyleSettingsViewModel CellStyleSettingsViewModel
        {
            get => _cellStyleSettingsViewModel;
            set => _cellStyleSettingsViewModel = value;
        }

        public WordMarkupRevisedLineSectionViewModel RevisedLineMarkupViewModel
        {
            get => _revisedLineMarkupViewModel; 
            set => _revisedLineMarkupViewModel = value;
        }

        public bool ReadOnly => SelectedRedlineProfileSettings.ReadOnly;
        public bool IsEditable => !ReadOnly;
        /// <summary>
        /// Enforcement of the whole RedlineMarkupScheme makes all markup style editors read-only
        /// together.
        /// </summary>
        public bool IsMarkupEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.RedlineMarkupScheme));

        private void RaiseProfileChanged()
        {
            // Passes the profile as the event argument; the owner saves the instance it already
            // holds.
            ProfileChangedEventHandler(this, SelectedRedlineProfileSettings);
        }

        /// <summary>
        /// Keyed on StyleChangesEnabled, a different name from the StyleChangeConfig key that the
        /// single style toggles check.
        /// </summary>
        public bool IsStylingEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.StyleChangesEnabled));

        /// <summary>
        /// Tri-state summary of the style toggles: true when all are on, null when only some are,
        /// false when none are; e.g. two of four on gives null.
        /// </summary>
        public bool? StyleChangesAllSelected
        {
            get
            {
                if (StyleSettings.All(vm => vm.Value))
                {
                    return true;
                }

                if (StyleSettings.Any(vm => vm.Value))
                {
                    return null;
                }

                return false;
            }
            set
            {
                // A null assignment, the mixed state, is ignored; true or false is pushed to every
                // toggle, each of which saves through profileChanged and re-raises this property
                // through OnLinkedStylePropertyChanged.
                if (value is bool selectAll)
                {
                    foreach (RedlineEnumSettingViewModel viewModel in StyleSettings)
                    {
                        viewModel.Value = selectAll;
                    }
                    // Raised once more after the loop, which through the self-subscription also
                    // raises profile-changed once more.
                    OnPropertyChanged(nameof(RedlineSettingsViewModel.StyleChangesAllSelected));
                }
            }
        }

        public bool MovesEnabled
        {
            get => SelectedRedlineProfileSettings.MovesEnabled;
            set
            {
                if (SelectedRedlineProfileSettings.MovesEnabled == value) return;                
                SelectedRedlineProfileSettings.MovesEnabled = value;
                OnPropertyChanged();
                // Toggling moves also changes what DetectMovesIntoLargerEdits reports and whether
                // it can be edited, hence the two extra notifications.
                OnPropertyChanged(nameof(DetectMovesIntoLargerEdits));
                OnPropertyChanged(nameof(IsDetectMovesIntoLargerEditsEditable));
            }
        }

        public bool IsMovesEnabledEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(MovesEnabled));

        public bool DetectMovesIntoLargerEdits
        {
            // Masked by MovesEnabled: with moves off the getter reports false even if the stored
            // flag is true, and the stored flag comes back once moves are turned on again.
            get => MovesEnabled && SelectedRedlineProfileSettings.DetectMovesIntoLargerEdits;
            set
            {
                // Compares and stores the raw flag, not the masked value the getter reports.
                if (SelectedRedlineProfileSettings.DetectMovesIntoLargerEdits == value) return;                
                SelectedRedlineProfileSettings.DetectMovesIntoLargerEdits = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Editable only while moves are on and the property is not enforced.
        /// </summary>
        public bool IsDetectMovesIntoLargerEditsEditable => MovesEnabled && !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(DetectMovesIntoLargerEdits));

        public bool CaseInsensitiveComparison
        {
            // IgnoreCase reads as true and every other CaseSensitivity value as false.
            get => SelectedRedlineProfileSettings.CaseSensitivity == CaseSensitivity.IgnoreCase;
            set
            {
                // Maps true to IgnoreCase and false to CaseSensitive, then writes through
                // SelectedCaseSensitivity so that property's binding is notified before this one.
                CaseSensitivity v = value ? CaseSensitivity.IgnoreCase : CaseSensitivity.CaseSensitive;
                if (v == SelectedRedlineProfileSettings.CaseSensitivity) return;                
                SelectedCaseSensitivity = v;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// nameof on the CaseSensitivity type gives the text CaseSensitivity, the same as the
        /// profile property's name.
        /// </summary>
        public bool IsCaseInsensitiveComparisonEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(CaseSensitivity));

        public CaseSensitivity SelectedCaseSensitivity
        {
            get => SelectedRedlineProfileSettings.CaseSensitivity;
            set
            {
                if (SelectedRedlineProfileSettings.CaseSensitivity == value) return;                
                SelectedRedlineProfileSettings.CaseSensitivity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain pass-through: the equality guard stops redundant notifications, and the
        /// notification alone, through the self-subscription, gets the profile saved; the bool
        /// settings that follow work the same way.
        /// </summary>
        public bool FlattenDynamicContent
        {
            get => SelectedRedlineProfileSettings.FlattenDynamicContent;
            set
            {
                if (SelectedRedlineProfileSettings.FlattenDynamicContent == value) return;                
                SelectedRedlineProfileSettings.FlattenDynamicContent = value;
                OnPropertyChanged();
            }
        }
        public bool IsFlattenDynamicContentEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(FlattenDynamicContent));

        public bool IgnoreChangesToQuotationMarks
        {
            get => SelectedRedlineProfileSettings.IgnoreChangesToQuotationMarks;
            set
            {
                if (SelectedRedlineProfileSettings.IgnoreChangesToQuotationMarks == value) return;                
                SelectedRedlineProfileSettings.IgnoreChangesToQuotationMarks = value;
                OnPropertyChanged();
            }
        }
        public bool IsIgnoreChangesToQuotationMarksEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(IgnoreChangesToQuotationMarks));

        public bool DeduplicateHeaderFooterChanges
        {
            get => SelectedRedlineProfileSettings.DeduplicateHeaderFooterChanges;
            set
            {
                if (SelectedRedlineProfileSettings.DeduplicateHeaderFooterChanges == value) return;                
                SelectedRedlineProfileSettings.DeduplicateHeaderFooterChanges = value;
                OnPropertyChanged();
            }
        }
        public bool IsDeduplicateHeaderFooterChangesEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(DeduplicateHeaderFooterChanges));

        public bool IgnoreWhitespaceChanges
        {
            get => SelectedRedlineProfileSettings.IgnoreWhitespaceChanges;
            set
            {
                if (SelectedRedlineProfileSettings.IgnoreWhitespaceChanges == value) return;                
                SelectedRedlineProfileSettings.IgnoreWhitespaceChanges = value;
                OnPropertyChanged();
            }
        }
        public bool IsIgnoreWhitespaceChangesEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(IgnoreWhitespaceChanges));

        public bool IgnoreRunnersInChangedPagesOnly
        {
            get => SelectedRedlineProfileSettings.IgnoreRunnersInChangedPagesOnly;
            set
            {
                if (SelectedRedlineProfileSettings.IgnoreRunnersInChangedPagesOnly == value) return;                
                SelectedRedlineProfileSettings.IgnoreRunnersInChangedPagesOnly = value;
                OnPropertyChanged();
            }
        }
        public bool IsIgnoreRunnersInChangedPagesOnlyEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(IgnoreRunnersInChangedPagesOnly));

        public bool ThreePaneShowComments
        {
            get => SelectedRedlineProfileSettings.ThreePaneShowComments;
            set
            {
                if (SelectedRedlineProfileSettings.ThreePaneShowComments == value) return;                
                SelectedRedlineProfileSettings.ThreePaneShowComments = value;
                OnPropertyChanged();
            }
        }
        public bool IsThreePaneShowCommentsEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ThreePaneShowComments));

        public bool StripPdfLineNumbers
        {
            get => SelectedRedlineProfileSettings.StripPdfLineNumbers;
            set
            {
                if (SelectedRedlineProfileSettings.StripPdfLineNumbers == value) return;                
                SelectedRedlineProfileSettings.StripPdfLineNumbers = value;
                OnPropertyChanged();
            }
        }
        public bool IsStripPdfLineNumbersEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(StripPdfLineNumbers));

        public bool ShowChangesReport
        {
            get => SelectedRedlineProfileSettings.ShowChangesReport;
            set
            {
                if (SelectedRedlineProfileSettings.ShowChangesReport == value) return;                
                SelectedRedlineProfileSettings.ShowChangesReport = value;
                OnPropertyChanged();
            }
        }
        public bool IsShowChangesReportEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ShowChangesReport));

        /// <summary>
        /// Option list for the resolution drop-down; the selected item is derived from the profile
        /// on every read.
        /// </summary>
        public DropDownOptions<ComparisonResolution> ComparisonResolutionOptions
        {
            get => _comparisonResolutionOptions;
            private set => _comparisonResolutionOptions = value;
        }

        /// <summary>
        /// Each tuple pairs an enum value with its localized label.
        /// </summary>
        private DropDownOptions<ComparisonResolution> RedlineComparisonResolutions()
        {
            return new DropDownOptions<ComparisonResolution>
            {
                (ComparisonResolution.CharacterLevel, Lornetec.Culture.Settings.Redline_ComparisonResolution_CharacterLevel),
                (ComparisonResolution.WordLevel, Lornetec.Culture.Settings.Redline_ComparisonResolution_WordLevel)
            };
        }

        /// <summary>
        /// nameof on the ComparisonResolution type yields the same text as the profile property of
        /// that name.
        /// </summary>
        public bool IsComparisonResolutionEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ComparisonResolution));

        public DropDownOption<ComparisonResolution> SelectedComparisonResolution
        {
            get
            {
                // Looks up the option matching the profile's stored value; no option object is
                // cached, so the selection follows the profile.
                return ComparisonResolutionOptions.GetOption(SelectedRedlineProfileSettings.ComparisonResolution);
            }
            set
            {
                // Null selections are ignored, as are ones equal to the current option, so only a
                // real change writes to the profile and saves.
                if (value == null || Equals(SelectedComparisonResolution, value)) return;                
                SelectedRedlineProfileSettings.ComparisonResolution = value.Value;
                OnPropertyChanged();
            }
        }

        public DropDownOptions<RedlineCommentOption> CommentOptions
        {
            get => _commentOptions;
            private set => _commentOptions = value;
        }

        private DropDownOptions<RedlineCommentOption> RedlineCommentOptions()
        {
            return new DropDownOptions<RedlineCommentOption>
            {
                (RedlineCommentOption.CompareComments, Lornetec.Culture.Settings.Redline_CommentOption_CompareComments),
                (RedlineCommentOption.ShowOriginalAndModified, Lornetec.Culture.Settings.Redline_CommentOption_ShowOriginalAndModified),
                (RedlineCommentOption.ShowOriginal, Lornetec.Culture.Settings.Redline_CommentOption_ShowOriginal),
                (RedlineCommentOption.ShowModified, Lornetec.Culture.Settings.Redline_CommentOption_ShowModified),
                (RedlineCommentOption.HideAll, Lornetec.Culture.Settings.Redline_CommentOption_HideAll)
            };
        }

        public bool IsCommentOptionEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.CommentOption));

        public DropDownOption<RedlineCommentOption> SelectedCommentOption
        {
            get
            {
                return CommentOptions.GetOption(SelectedRedlineProfileSettings.CommentOption);
            }
            set
            {
                if (value == null || Equals(SelectedCommentOption, value))
                {
                    return;
                }
                SelectedRedlineProfileSettings.CommentOption = value.Value;
                OnPropertyChanged();
            }
        }

        public bool PreserveAcceptedComments
        {
            get => SelectedRedlineProfileSettings.PreserveAcceptedComments;
            set
            {
                if (SelectedRedlineProfileSettings.PreserveAcceptedComments == value) return;                
                SelectedRedlineProfileSettings.PreserveAcceptedComments = value;
                OnPropertyChanged();
            }
        }
        public bool IsPreserveAcceptedCommentsEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(PreserveAcceptedComments));
        public DropDownOptions<SummaryPagePosition> SummaryPageOptions
        {
            get => _summaryPageOptions;
            private set => _summaryPageOptions = value;
        }

        private DropDownOptions<SummaryPagePosition> SummaryPageDefaultOptions()
        {
            return new DropDownOptions<SummaryPagePosition>
            {
                (SummaryPagePosition.Skipped, Lornetec.Culture.Settings.Redline_SummaryPage_Skipped),
                (SummaryPagePosition.Start, Lornetec.Culture.Settings.Redline_SummaryPage_Start),
                (SummaryPagePosition.End, Lornetec.Culture.Settings.Redline_SummaryPage_End),
                (SummaryPagePosition.Both, Lornetec.Culture.Settings.Redline_SummaryPage_Both)
            };
        }

        /// <summary>
        /// The enforcement key is DefaultSummaryPagePosition, the profile property that this
        /// selection writes.
        /// </summary>
        public bool IsSummaryPagePositionEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.DefaultSummaryPagePosition));

        public DropDownOption<SummaryPagePosition> SelectedSummaryPagePosition
        {
            get
            {
                return SummaryPageOptions.GetOption(SelectedRedlineProfileSettings.DefaultSummaryPagePosition);
            }
            set
            {
                if (value == null || Equals(SelectedSummaryPagePosition, value))
                {
                    return;
                }
                SelectedRedlineProfileSettings.DefaultSummaryPagePosition = value.Value;
                OnPropertyChanged();
            }
        }

        public DropDownOptions<ViewerViewMode> DefaultViewModeOptions
        {
            get => _defaultViewModeOptions;
            private set => _defaultViewModeOptions = value;
        }

        private DropDownOptions<ViewerViewMode> RedlineDefaultViewModes()
        {
            return new DropDownOptions<ViewerViewMode>
            {
                (ViewerViewMode.Inline, Lornetec.Culture.Settings.Redline_DefaultViewMode_Inline),
                (ViewerViewMode.ThreePane, Lornetec.Culture.Settings.Redline_DefaultViewMode_ThreePane)
            };
        }

        public bool IsDefaultViewModeEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.DefaultViewMode));

        /// <summary>
        /// Same lookup-and-write pattern as the other drop-downs, storing the chosen mode as the
        /// profile's DefaultViewMode.
        /// </summary>
        public DropDownOption<ViewerViewMode> SelectedDefaultViewMode
        {
            get { return DefaultViewModeOptions.GetOption(SelectedRedlineProfileSettings.DefaultViewMode); }
            set
            {
                if (value == null || Equals(SelectedDefaultViewMode, value))
                {
                    return;
                }

                SelectedRedlineProfileSettings.DefaultViewMode = value.Value;
                OnPropertyChanged();
            }
        }

        public DropDownOptions<RedlineTrackChangesBehaviour> WordTrackChangesDialogOptions
        {
            get => _wordTrackChangesDialogOptions;
            private set => _wordTrackChangesDialogOptions = value;
        }

        /// <summary>
        /// Unknown is the value listed with the always-ask label, so a profile storing Unknown
        /// shows that choice.
        /// </summary>
        private DropDownOptions<RedlineTrackChangesBehaviour> WordTrackChangesDialogDefaultOptions()
        {
            return new DropDownOptions<RedlineTrackChangesBehaviour>
            {
                ( RedlineTrackChangesBehaviour.Unknown, Lornetec.Culture.Settings.Redline_WordTrackChanges_AlwaysAsk ),
                ( RedlineTrackChangesBehaviour.Open, Lornetec.Culture.Settings.Redline_WordTrackChanges_Open ),
                ( RedlineTrackChangesBehaviour.Save, Lornetec.Culture.Settings.Redline_WordTrackChanges_Save )
            };
        }

        public bool IsWordTrackChangesDialogOptionEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(SelectedRedlineProfileSettings.DefaultTrackChangesBehaviour));
        
        public DropDownOption<RedlineTrackChangesBehaviour> SelectedWordTrackChangesDialogOption
        {
            get
            {
                return WordTrackChangesDialogOptions.GetOption(SelectedRedlineProfileSettings.DefaultTrackChangesBehaviour);
            }
            set
            {
                if (value == null || Equals(SelectedWordTrackChangesDialogOption, value))
                {
                    return;
                }
                SelectedRedlineProfileSettings.DefaultTrackChangesBehaviour = value.Value;
                OnPropertyChanged();
            }
        }

        public DropDownOptions<RedlineDefaultAuthorOptions> DefaultAuthorOptions
        {
            get => _defaultAuthorOptions;
            private set => _defaultAuthorOptions = value;
        }

        private DropDownOptions<RedlineDefaultAuthorOptions> RedlineDefaultAuthors()
        {
            return new DropDownOptions<RedlineDefaultAuthorOptions>
            {
                (RedlineDefaultAuthorOptions.LastModified, Lornetec.Culture.Settings.Redline_DefaultAuthor_LastModified),
                (RedlineDefaultAuthorOptions.DocumentAuthor, Lornetec.Culture.Settings.Redline_DefaultAuthor_DocumentAuthor),
                (RedlineDefaultAuthorOptions.OfficeUserName, Lornetec.Culture.Settings.Redline_DefaultAuthor_OfficeUserName),
                (RedlineDefaultAuthorOptions.OfficeUserInitials, Lornetec.Culture.Settings.Redline_DefaultAuthor_OfficeUserInitials),
                (RedlineDefaultAuthorOptions.Custom, Lornetec.Culture.Settings.Redline_DefaultAuthor_Custom),
                (RedlineDefaultAuthorOptions.Default, Lornetec.Culture.Settings.Redline_DefaultAuthor_Default)
            };
        }
        
        public DropDownOption<RedlineDefaultAuthorOptions> SelectedDefaultAuthorOption
        {
            get
            {
                return DefaultAuthorOptions.GetOption(SelectedRedlineProfileSettings.DefaultAuthorOption);
            }
            set
            {
                if (value == null || Equals(SelectedDefaultAuthorOption, value))
                {
                    return;
                }
                SelectedRedlineProfileSettings.DefaultAuthorOption = value.Value;
                OnPropertyChanged();
                // Changing the author option also changes whether the custom text applies, hence
                // the IsDefaultAuthorSetToCustom notification.
                OnPropertyChanged(nameof(IsDefaultAuthorSetToCustom));
            }
        }

        /// <summary>
        /// Editability of the author choice is keyed on the custom value's property name, not on
        /// DefaultAuthorOption.
        /// </summary>
        public bool IsDefaultAuthorOptionEditable => !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(DefaultAuthorCustomOptionValue));

        /// <summary>
        /// True only when the option found for the stored value is Custom.
        /// </summary>
        public bool IsDefaultAuthorSetToCustom => SelectedDefaultAuthorOption.Value == RedlineDefaultAuthorOptions.Custom;

        /// <summary>
        /// Free-text author; the guard compares strings by value with ==, and an empty string and
        /// null count as different.
        /// </summary>
        public string DefaultAuthorCustomOptionValue
        {
            get => SelectedRedlineProfileSettings.DefaultAuthorCustomOptionValue;
            set
            {
                if (SelectedRedlineProfileSettings.DefaultAuthorCustomOptionValue == value) return;                
                SelectedRedlineProfileSettings.DefaultAuthorCustomOptionValue = value;
                OnPropertyChanged();
            }
        }

        public bool DefaultAuthorLauncherDropdownVisible
        {
            get => SelectedRedlineProfileSettings.DefaultAuthorLauncherDropdownVisible;
            set
            {
                if (SelectedRedlineProfileSettings.DefaultAuthorLauncherDropdownVisible == value) return;                
                SelectedRedlineProfileSettings.DefaultAuthorLauncherDropdownVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer that WPF bindings query per property name; every check lives in
        /// Validate.
        /// </summary>
        public string this[string columnName] => Validate(columnName);

        private string Validate(string propertyName)
        {
            // The only rule: the custom author text may not be blank while Custom is chosen; e.g.
            // whitespace with Custom returns the error, while the same text with LastModified
            // returns an empty string.
            if (propertyName == nameof(DefaultAuthorCustomOptionValue) &&
                string.IsNullOrWhiteSpace(DefaultAuthorCustomOptionValue) &&
                SelectedDefaultAuthorOption.Value == RedlineDefaultAuthorOptions.Custom)
            {
                return Lornetec.Culture.Settings.Redline_Validation_ValueCannotBeEmpty;
            }
            
            // An empty string means no error for IDataErrorInfo.
            return string.Empty;
        }        

        public string Error => _error;

        // PowerPoint Settings
        public PowerPointRedlineSettings PowerPointRedlineSettings => 
            SelectedRedlineProfileSettings.PowerPointRedlineSettings;
        
        /// <summary>
        /// Both shortcuts re-read the nested settings from the profile on every access, so once an
        /// Excel setter replaces the object, the next read sees the new one.
        /// </summary>
        public ExcelRedlineSettings ExcelRedlineSettings => 
            SelectedRedlineProfileSettings.ExcelRedlineSettings;
        
        /// <summary>
        /// PowerPoint flags are changed on the nested object in place, unlike ExcelRedlineSettings,
        /// which is replaced by a copy.
        /// </summary>
        public bool PowerPointShowShapeMoves
        {
            get => PowerPointRedlineSettings.ShowShapeMoves;
            set
            {
                if(PowerPointRedlineSettings.ShowShapeMoves == value) return;                        
                PowerPointRedlineSettings.ShowShapeMoves = value;
                OnPropertyChanged();
            }
        }

        public bool PowerPointAutoAdjustLayoutToResolveOverlappingEdits
        {
            get => PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits;
            set
            {
                if(PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits == value) return;            
                PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits = value;
                OnPropertyChanged();
            }
        }

        public bool PowerPointShowMatchesInGreyscale
        {
            get => PowerPointRedlineSettings.ShowMatchesInGreyscale;
            set
            {
                if(PowerPointRedlineSettings.ShowMatchesInGreyscale == value) return;                        
                PowerPointRedlineSettings.ShowMatchesInGreyscale = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Enforcement uses the nested property's bare name on the parent profile;
        /// ShowMatchesInGreyscale is also the name passed by IsShowMatchesInGreyscaleEnabled, so
        /// both get the same answer.
        /// </summary>
        public bool IsPowerPointShowMatchesInGreyscaleEnabled => 
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(PowerPointRedlineSettings.ShowMatchesInGreyscale));

        public bool IsAutoAdjustLayoutToResolveOverlappingEditsEnabled => 
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(PowerPointRedlineSettings.AutoAdjustLayoutToResolveOverlappingEdits));
        
        public bool IsShowShapeMovesEnabled => 
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(PowerPointRedlineSettings.ShowShapeMoves));
        
        public bool IsFilenameOutputFormatEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(FilenameOutputFormat));

        public string FilenameOutputFormat
        {
            // Null is shown as empty text.
            get => SelectedRedlineProfileSettings.FilenameOutputFormat ?? string.Empty;
            set
            {
                // The guard compares against the raw stored value: with null stored, receiving an
                // empty string counts as a change, so the empty string is written and a save
                // follows.
                if (value == SelectedRedlineProfileSettings.FilenameOutputFormat)
                {
                    return;
                }
                SelectedRedlineProfileSettings.FilenameOutputFormat = value;
                OnPropertyChanged();
            }
        }

        private void InitializeMarkupStyleProperties()
        {
            // The profile's own scheme is used when present, otherwise the library default.
            var markupSettings = SelectedRedlineProfileSettings.RedlineMarkupScheme ?? Lornetec.Docx.Common.Settings.RedlineSettings.Default;

            try
            {
                SetMarkupStylesFrom(markupSettings);
            }
            catch (Exception exc)
            {
                // A failure while restoring is logged and swallowed, leaving some or all editors
                // blank; the handlers below are attached regardless.
                Log.Error("Unable to restore MarkupSettingsConfig", exc);
            }

            // Handlers are attached only after restoring, so no change raised during restoring
            // reaches OnMarkupSettingsChanged and writes the scheme back.
            InsertionMarkupViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
            DeletionMarkupViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
            MoveFromMarkupViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
            MoveToMarkupViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
            CellStyleSettingsViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
            RevisedLineMarkupViewModel.SettingsChangedEventHandler += OnMarkupSettingsChanged;
        }

        /// <summary>
        /// Rebuilds the whole markup scheme from all six editors on any single change, so the
        /// profile always holds a complete scheme.
        /// </summary>
        private void OnMarkupSettingsChanged(object sender, EventArgs e)
        {            
            var currentSettings = new Lornetec.Docx.Common.Settings.RedlineSettings
            {
                TextDeletion = DeletionMarkupViewModel.ToRedlineTextStyle(),
                TextInsertion = InsertionMarkupViewModel.ToRedlineTextStyle(),
                TextMoveFrom = MoveFromMarkupViewModel.ToRedlineTextStyle(),
                TextMoveTo = MoveToMarkupViewModel.ToRedlineTextStyle(),
                RevisedLine = RevisedLineMarkupViewModel.ToMarkSettings(),
                CellInsert = RedlineHighlightStyle.From(_cellStyleSettingsViewModel.SelectedCellIns.CellColorPalette),
                CellDelete = RedlineHighlightStyle.From(_cellStyleSettingsViewModel.SelectedCellDel.CellColorPalette),
                CellMerge = RedlineHighlightStyle.From(_cellStyleSettingsViewModel.SelectedCellMerge.CellColorPalette),
                CellSplit = RedlineHighlightStyle.From(_cellStyleSettingsViewModel.SelectedCellSplit.CellColorPalette),
            };

            // Replaces the scheme object instead of editing it.
            SelectedRedlineProfileSettings.RedlineMarkupScheme = currentSettings;

            // The name raised here is the handler's own; what counts is that the self-subscription
            // turns it into profile-changed and so into a save.
            OnPropertyChanged(nameof(OnMarkupSettingsChanged));
        }

        /// <summary>
        /// Inverse of OnMarkupSettingsChanged: the cell style editor receives the whole scheme, the
        /// others only their part.
        /// </summary>
        private void SetMarkupStylesFrom(Lornetec.Docx.Common.Settings.RedlineSettings markupSettings)
        {
            InsertionMarkupViewModel.UpdateFromRedlineTextStyle(markupSettings.TextInsertion);
            DeletionMarkupViewModel.UpdateFromRedlineTextStyle(markupSettings.TextDeletion);
            MoveFromMarkupViewModel.UpdateFromRedlineTextStyle(markupSettings.TextMoveFrom);
            MoveToMarkupViewModel.UpdateFromRedlineTextStyle(markupSettings.TextMoveTo);
            CellStyleSettingsViewModel.UpdateFromRedlineSettings(markupSettings);
            RevisedLineMarkupViewModel.FromMarkSettings(markupSettings.RevisedLine);
        }

        public DropDownOptions<ExcelRedlineCompareType> ExcelRedlineCompareTypes
        {
            get => _excelRedlineCompareTypes;
            private set => _excelRedlineCompareTypes = value;
        }
        
        /// <summary>
        /// Three compare modes; the choice is stored in ExcelRedlineSettings.RedlineCompareType.
        /// </summary>
        private  DropDownOptions<ExcelRedlineCompareType> ExcelRedlineCompareOptions()
        {
            return new DropDownOptions<ExcelRedlineCompareType>
            {
                (ExcelRedlineCompareType.ValuesAndFormulas, Lornetec.Culture.Settings.Redline_ExcelCompare_ValuesAndFormulas),
                (ExcelRedlineCompareType.ValuesOnly, Lornetec.Culture.Settings.Redline_ExcelCompare_ValuesOnly),
                (ExcelRedlineCompareType.FormulasOnly, Lornetec.Culture.Settings.Redline_ExcelCompare_FormulasOnly)
            };
        }

        public DropDownOption<ExcelRedlineCompareType> SelectedExcelRedlineCompareType
        {
            get
            {
                // Reads through the nested ExcelRedlineSettings of the current profile.
                return ExcelRedlineCompareTypes.GetOption(ExcelRedlineSettings.RedlineCompareType);
            }
            set
            {
                if (value == null || Equals(SelectedExcelRedlineCompareType, value))
                {
                    return;
                }

                // with builds a copy that differs only in RedlineCompareType, and the profile's
                // ExcelRedlineSettings is replaced by it; the Excel setters below do the same for
                // their own member.
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { RedlineCompareType = value.Value };
                OnPropertyChanged();
            }
        }

        public bool IsExcelRedlineCompareTypeEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.RedlineCompareType));
        
        public bool IsExcelDetectRowEditsEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.DetectRowEdits));
        
        public bool IsExcelDetectColumnEditsEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.DetectColumnEdits));
        
        public bool IsShowMatchesInGreyscaleEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.ShowMatchesInGreyscale));
        
        public bool IsFormulaChangeNotesVisibleEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.FormulaChangeNotesVisible));
        
        public bool IsMaximumChangesPerSheetEnabled =>
            !SelectedRedlineProfileSettings.IsPropertyEnforced(nameof(ExcelRedlineSettings.MaximumCellEditsPerSheet));

        public bool ExcelDetectRowEdits
        {
            get => ExcelRedlineSettings.DetectRowEdits;
            set
            {
                // The guard reads the current value through the getter, so only a real change
                // builds a new settings copy.
                if (ExcelDetectRowEdits == value)
                {
                    return;
                }
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { DetectRowEdits = value };
                OnPropertyChanged();
            }
        }
        
        public bool ExcelDetectColumnEdits
        {
            get => ExcelRedlineSettings.DetectColumnEdits;
            set
            {
                if (ExcelDetectColumnEdits == value)
                {
                    return;
                }
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { DetectColumnEdits = value };
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the stored ShowMatchesInGreyscale value itself and writes it back by copy; whether
        /// it can be edited is reported by IsShowMatchesInGreyscaleEnabled.
        /// </summary>
        public bool IsExcelRedlineGreyscaleEnabled
        {
            get => ExcelRedlineSettings.ShowMatchesInGreyscale;
            set
            {
                if (IsExcelRedlineGreyscaleEnabled == value)
                {
                    return;
                }
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { ShowMatchesInGreyscale = value };
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the stored FormulaChangeNotesVisible value; whether it can be edited is reported
        /// by IsFormulaChangeNotesVisibleEnabled.
        /// </summary>
        public bool IsExcelShowFormulaNotesEnabled
        {
            get => ExcelRedlineSettings.FormulaChangeNotesVisible;
            set
            {
                if (IsExcelShowFormulaNotesEnabled == value)
                {
                    return;
                }
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { FormulaChangeNotesVisible = value };
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Turns the per-sheet limit on or off; the limit's value is ExcelMaximumChangesPerSheet.
        /// </summary>
        public bool IsExcelMaximumChangesPerSheetEnabled
        {
            get =>  ExcelRedlineSettings.IsExcelMaximumChangesPerSheetEnabled;
            set
            {
                if(value == ExcelRedlineSettings.IsExcelMaximumChangesPerSheetEnabled)
                {
                    return;
                }

                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { IsExcelMaximumChangesPerSheetEnabled = value };
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// There is no range check, so any int, zero or negative included, is stored as given.
        /// </summary>
        public int ExcelMaximumChangesPerSheet
        {
            get =>  ExcelRedlineSettings.MaximumCellEditsPerSheet;
            set
            {
                if (ExcelMaximumChangesPerSheet == value)
                {
                    return;
                }
                
                SelectedRedlineProfileSettings.ExcelRedlineSettings = ExcelRedlineSettings with { MaximumCellEditsPerSheet = value };
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Detaches only the markup handlers attached in InitializeMarkupStyleProperties; the owner
        /// removes its ProfileChangedEventHandler itself after calling this.
        /// </summary>
        public void Dispose()
        {
            InsertionMarkupViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
            DeletionMarkupViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
            MoveFromMarkupViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
            MoveToMarkupViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
            CellStyleSettingsViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
            RevisedLineMarkupViewModel.SettingsChangedEventHandler -= OnMarkupSettingsChanged;
        }
        
        /// <summary>
        /// Each notification this object raises ends here, so any property change raises
        /// profile-changed.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseProfileChanged();
        }
    }
}
