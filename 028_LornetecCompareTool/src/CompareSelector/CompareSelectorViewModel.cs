/*
 * Collects the input documents for a comparison in one of five layouts (Single, Pairs, OneToMany,
 * ManyToOne, Timeline) and starts the comparison. Each layout is held by its own child view model,
 * and the Layout setter moves the file list from the outgoing child to the incoming one. A stash
 * keeps files beyond the two Single slots, so they are not lost while passing through Single.
 * Launch parameters are resolved into files, with failures reported before an optional quick
 * compare runs. Compare validates the selection and stores the descriptor and comparison id in
 * fields, then either advances the wizard, whose OnTransitedFrom reads them through
 * BuildLaunchParameters, or opens a new tab directly. Alongside the files it keeps the redline
 * profile, the redline author and the OCR option that go into the launch settings.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.BackgroundWorker;
using Lornetec.CompareTool.BackgroundWorker.FileProcessing;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.CompareSelector.OneToManyUi;
using Lornetec.CompareTool.CompareSelector.RecentDocuments;
using Lornetec.CompareTool.CompareSelector.SingleUi;
using Lornetec.CompareTool.CompareSelector.TimelineUi;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.DotLornetec;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.Services.VersionOrdering;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Messaging;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using Lornetec.Office;
using Lornetec.Office.InstallationInfo;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;
using Lornetec.WPF;
using log4net;
using LogLevel = Lornetec.ExceptionHandling.LogLevel;
using CompareVersionsMode = Lornetec.CompareTool.BackgroundWorker.CompareVersionsMode;
using CompareDescriptor = Lornetec.CompareTool.SettingsUi.QuickCompareSettings.CompareDescriptor;
using Lornetec.CompareTool.CompareSelector.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Wizard step view model. It implements IDataErrorInfo, so WPF binding validation calls the string
/// indexer, which only ever reports an error for RedlineAuthorValue.
/// </summary>
public sealed class CompareSelectorViewModel
    : StepViewModelBase, IDisposable, IDataErrorInfo
{
    /// <summary>
    /// Static so that the static helper OrderVersionHistory can log through it as well.
    /// </summary>
    private static readonly ILog Log =
        LogManager.GetLogger(typeof(CompareSelectorViewModel));
    private readonly IWindowConfigurationProvider _windowConfigurationProvider;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IDialogService _dialogService;
    private readonly IDispatcherWrapper _dispatcher;
    private readonly LornetecProjectFileLauncher _projectLauncher;
    private readonly IInputResourceIdentifierResolverService _inputResourceIdentifierResolverService;
    private readonly MultipleFilesInputDialogService _multiFileDialogService;
    private readonly IOfficeInstallationFinder _officeFinder;
    private readonly IRedlineProfilesService _redlineProfilesService;
    /// <summary>
    /// Invoked on every check rather than read once, so each license decision uses the features
    /// current at that moment.
    /// </summary>
    private readonly Func<LicensedFeatures> _licensedFeatures;
    private readonly SettingsState _settingsState;
    private readonly UserActionLicenseCheck _licenseCheck;
    private readonly IVersionedInputHandler _versionedInputHandler;
    private readonly IocContainer _iocContainer;
    private readonly TabId _tabId;
    private readonly DesktopFileTypesTools _desktopFileTypesTools;
    private readonly IShellManager _shellManager;
    private readonly IVersionOrdering _versionOrdering;
    private readonly InputPasswordProvider _inputPasswordProvider;
    private readonly VersionPickerCoordinator _versionPickerCoordinator;
    private readonly ICompareSelectorSessionMessenger _compareSelectorSessionMessenger;
    private readonly IGlobalMessenger _globalMessenger;
    /// <summary>
    /// Backing field for Comparing. Compare sets it true for the duration of a launch, which
    /// disables the Compare, Swap, Open project and drop controls.
    /// </summary>
    private bool _comparing;
    private bool _leftSourceButtonsEnabled = true;
    private bool _rightSourceButtonsEnabled = true;
    /// <summary>
    /// Set first in Dispose. The deferred profile-change callback checks it because the dispatcher
    /// can run that callback after disposal.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// One id per selector instance. It is sent with every launch and every compare-click tracking
    /// event, so all comparisons started from this selector share it.
    /// </summary>
    private readonly CompareSelectorSessionId _compareSelectorSessionId = CompareSelectorSessionId.Create();
    public CompareSelectorSessionId CompareSelectorSessionId => _compareSelectorSessionId;
    /// <summary>
    /// Per-session options that are not persisted. Launch parameters may turn HideChanges on, and
    /// ResetAfterInitiatingComparison replaces the whole value after each launch.
    /// </summary>
    private NonPersistentSettings _sessionSettings = new(false);
    private readonly SingleCompareSelectorControlViewModel _singleCompareSelectorControlViewModel;
    private readonly ComparisonPairsSelectorControlViewModel _comparisonPairsSelectorControlViewModel;
    private readonly TimelineSelectorControlViewModel _timelineSelectorControlViewModel;
    private readonly OneToManySelectorControlViewModel _oneToManySelectorControlViewModel;
    private readonly RecentFilesPaneViewModel _recentFilesPaneViewModel;
    private readonly IRelayCommand _openSettingsCommand;
    private bool _isInTabHost = true;
    private bool _keepOnTop;
    private RedlineProfilesSelectorViewModel _redlineProfilesSelectorViewModel;
    private readonly ComparisonOutputSelectorViewModel _comparisonOutputSelectorViewModel;
    private readonly string? _error;
    private readonly RelayCommand _initializeCompareCommand;
    private readonly RelayCommand _compareCommand;
    private readonly RelayCommand _openSettingsCmd;
    private readonly RelayCommand _openCompareTypeHelpCommand;
    private readonly RelayCommand _openRecentFilesPaneCommand;
    private string? _compareButtonContent;
    private OcrUiOption _selectedOcrOption;
    private string? _redlineAuthorValue;
    /// <summary>
    /// Redline profile settings currently in effect, assigned only by SeedDefaultFromProfile. It is
    /// first set during construction, through UpdateRedlineUi, before anything reads
    /// DefaultAuthorOption.
    /// </summary>
    private RedlineProfileSettings _selectedProfile;
    /// <summary>
    /// Only non-null while a Compare call is running; BuildLaunchParameters copies it into the
    /// settings Id, and Compare's finally block clears it.
    /// </summary>
    private ComparisonId? _comparisonId;
    private readonly KnowledgeBaseService _knowledgeBaseService;
    /// <summary>
    /// Assigned only inside the Layout setter; nearly every visibility, title and routing decision
    /// switches on it.
    /// </summary>
    private ComparisonLayout _layout;
    /// <summary>
    /// Full file list carried into Single layout. It lets files beyond the two Single slots survive
    /// a round trip back to a multi-file layout, and MergeSingleModeFilesWithStash combines it with
    /// the live Single files.
    /// </summary>
    private IList<IInputFile>? _singleModeFileStash;
    /// <summary>
    /// Layout that was active just before switching to Single. It lets a return to that layout skip
    /// an identical restore, and marks which layout's files must be emptied when Single is left for
    /// a different layout.
    /// </summary>
    private ComparisonLayout? _layoutBeforeSingle;
    /// <summary>
    /// Descriptor resolved by the most recent Compare. BuildLaunchParameters reads it, including
    /// during the wizard transition that Compare triggers.
    /// </summary>
    private CompareDescriptor? _explicitCompareDescriptor;

    /// <summary>
    /// Stores dependencies, builds the four layout child view models with this instance as their
    /// owner, then wires events, commands and messenger handlers. The children are built before
    /// RecentFilesPaneViewModel.Configure because its callback routes files to them.
    /// UpdateRedlineUi runs before SeedDefaultFromRedline because the latter reads
    /// _selectedProfile.
    /// </summary>
    public CompareSelectorViewModel(
        UserActionLicenseCheck licenseCheck,
        IDialogService dialogService,
        IDispatcherWrapper dispatcherWrapper,
        Func<LicensedFeatures> licensedFeatures,
        IDesktopSettingsProvider desktopSettingsProvider,
        LornetecProjectFileLauncher lornetecProjectFileLauncher,
        DesktopFileTypesTools desktopFileTypesTools,
        IShellManager shellManager,
        SettingsState settingState,
        IRedlineProfilesService redlineProfilesService,
        KnowledgeBaseService knowledgeBaseService,
        IOfficeInstallationFinder officeFinder,
        MultipleFilesInputDialogService multipleFilesInputDialogService,
        IInputResourceIdentifierResolverService inputResourceIdentifierResolverService,
        IVersionedInputHandler versionedInputHandler,
        IVersionOrdering versionOrdering,
        InputPasswordProvider inputPasswordProvider,
        VersionPickerCoordinator versionPickerCoordinator,
        ComparisonPairsSelectorControlViewModelBuilder comparisonPairsSelectorControlViewModelBuilder,
        TimelineSelectorControlViewModelBuilder timelineSelectorControlViewModelBuilder,
        OneToManySelectorControlViewModelBuilder oneToManySelectorControlViewModelBuilder,
        SingleCompareSelectorControlViewModelBuilder singleCompareSelectorControlViewModelBuilder,
        RecentFilesPaneViewModel recentFilesPaneViewModel,
        ICompareSelectorSessionMessenger sessionMessenger,
        IGlobalMessenger globalMessenger,
        IocContainer container,
        TabId tabId,
        IWindowConfigurationProvider windowConfigurationProvider) : base()
    {
        _dialogService = dialogService;
        _dispatcher = dispatcherWrapper;
        _licensedFeatures = licensedFeatures;
        _desktopSettingsProvider = desktopSettingsProvider;
        _projectLauncher = lornetecProjectFileLauncher;
        _desktopFileTypesTools = desktopFileTypesTools;
        _shellManager = shellManager;
        _settingsState = settingState;
        _redlineProfilesService = redlineProfilesService;
        _knowledgeBaseService = knowledgeBaseService;
        _officeFinder = officeFinder;
        _multiFileDialogService = multipleFilesInputDialogService;
        _inputResourceIdentifierResolverService = inputResourceIdentifierResolverService;
        _versionedInputHandler = versionedInputHandler;
        _versionOrdering = versionOrdering;
        _inputPasswordProvider = inputPasswordProvider;
        _versionPickerCoordinator = versionPickerCoordinator;
        _compareSelectorSessionMessenger = sessionMessenger;
        _globalMessenger = globalMessenger;
        _iocContainer = container;
        _tabId = tabId;
        _windowConfigurationProvider = windowConfigurationProvider;
        _licenseCheck = licenseCheck;
        _recentFilesPaneViewModel = recentFilesPaneViewModel;

        // The OCR dropdown has no Ask entry, so an Ask default starts out shown as Auto.
        _selectedOcrOption = MapToNonAuto(_desktopSettingsProvider.DefaultOcrOption);
        _singleCompareSelectorControlViewModel = singleCompareSelectorControlViewModelBuilder.Build(this);
        _comparisonPairsSelectorControlViewModel = comparisonPairsSelectorControlViewModelBuilder.Build(this);
        _timelineSelectorControlViewModel = timelineSelectorControlViewModelBuilder.Build(this);
        _oneToManySelectorControlViewModel = oneToManySelectorControlViewModelBuilder.Build(this);
        // The pane gets a callback that routes picked files by the current layout, plus a getter
        // for that layout.
        RecentFilesPaneViewModel.Configure(
            (target, files) =>
            {
                // An empty pick returns before routing, so the Load/Text view modes are left
                // untouched.
                if (files.Count == 0)
                {
                    return;
                }

                // The pane's Left/Right target becomes a Side for Single, Pairs and the OneToMany
                // family, while Timeline ignores the target and appends in order.
                switch (_layout)
                {
                    case ComparisonLayout.Single:
                        AddFilesToSingleSide(
                            target == RecentFilesPaneAddTarget.Left ? Side.Left : Side.Right,
                            files,
                            FileSelectionSource.RecentFiles);
                        break;
                    case ComparisonLayout.Pairs:
                        ComparisonPairsSelectorControlViewModel.AddFilesToSide(
                            target == RecentFilesPaneAddTarget.Left ? Side.Left : Side.Right,
                            files);
                        break;
                    case ComparisonLayout.OneToMany:
                    case ComparisonLayout.ManyToOne:
                        OneToManySelectorControlViewModel.AddFilesToVisualSide(
                            target == RecentFilesPaneAddTarget.Left ? Side.Left : Side.Right,
                            files);
                        break;
                    case ComparisonLayout.Timeline:
                        TimelineSelectorControlViewModel.AppendFiles(files);
                        break;
                }

                // Any side still showing a loading view without a file falls back to the text view
                // after the files are routed.
                PropagateQueuesAfterInput();
            },
            () => _layout);

        // These subscriptions are undone in Dispose; the handlers re-raise dependent properties
        // and re-seed the redline author.
        _settingsState.SettingsChanged += OnSettingsChanged;
        _settingsState.DefaultOcrChanged += OnDefaultOcrChanged;
        // LastModified and DocumentAuthor authors come from document metadata, so a metadata
        // change re-derives the author.
        SingleCompareSelectorControlViewModel.MetadataChanged += OnMetadataChanged;
        _comparisonOutputSelectorViewModel = new ComparisonOutputSelectorViewModel(
            this,
            desktopSettingsProvider,
            licensedFeatures,
            sessionMessenger,
            settingState);
        // Despite its field name, this command only raises CloseWindowRequested through the
        // dispatcher.
        _initializeCompareCommand = new RelayCommand(CloseWindow);
        // The returned task is discarded. Compare handles its own exceptions and contains no
        // await, so it runs to completion before returning.
        _compareCommand = new RelayCommand(() => Compare());
        _openSettingsCmd = new RelayCommand(OpenSettings);
        _openCompareTypeHelpCommand = new RelayCommand(OpenCompareTypeHelpPage);
        _openRecentFilesPaneCommand = new RelayCommand(ToggleRecentFilesPaneForCurrentLayout);
        _openSettingsCommand = new RelayCommand(OpenSettingsTab);

        // Sets _selectedProfile from the default profile and creates the profile selector;
        // profile-change subscription follows so later edits re-seed the author.
        UpdateRedlineUi();
        _redlineProfilesService.ProfilesChanged += OnProfilesChanged;
        // Needs _selectedProfile from UpdateRedlineUi; fills RedlineAuthorValue according to the
        // profile's default-author option.
        SeedDefaultFromRedline();

        // Every property listed here depends on OutputSelected, so a change of output re-raises
        // them.
        _compareSelectorSessionMessenger.Register<CompareSelectorViewModel, CompareSelectorOutputChangedMessage>(
            this,
            (_, _) =>
            {
                OnPropertyChanged(nameof(RedlineDefaultAuthorVisible));
                OnPropertyChanged(nameof(RedlineAuthorPlaceholderVisible));
                OnPropertyChanged(nameof(RedlineProfileVisible));
                OnPropertyChanged(nameof(OcrSectionVisible));
            });
        // The static lambda reaches the view model through the recipient argument instead of
        // capturing this. The notification is posted through the dispatcher wrapper.
        _compareSelectorSessionMessenger.Register<CompareSelectorViewModel, CompareSelectorDocumentChangedMessage>(
            this,
            static (recipient, _) =>
            {
                recipient._dispatcher.Run(() => recipient.OnPropertyChanged(nameof(CompareButtonEnabled)));
            });
    }

    public SingleCompareSelectorControlViewModel SingleCompareSelectorControlViewModel 
        => _singleCompareSelectorControlViewModel;

    public ComparisonPairsSelectorControlViewModel ComparisonPairsSelectorControlViewModel 
        => _comparisonPairsSelectorControlViewModel;

    public TimelineSelectorControlViewModel TimelineSelectorControlViewModel
        => _timelineSelectorControlViewModel;

    public OneToManySelectorControlViewModel OneToManySelectorControlViewModel
        => _oneToManySelectorControlViewModel;

    public RecentFilesPaneViewModel RecentFilesPaneViewModel => _recentFilesPaneViewModel;

    /// <summary>
    /// These selectors belong to the Single child but are also read in other layouts, for example
    /// by HasEmptySide, TrackCompareClick and the layout-change text message.
    /// </summary>
    private FileSelectorControlViewModel LeftFileSelectorControlViewModel =>
        SingleCompareSelectorControlViewModel.LeftFileSelectorControlViewModel;

    private FileSelectorControlViewModel RightFileSelectorControlViewModel =>
        SingleCompareSelectorControlViewModel.RightFileSelectorControlViewModel;

    public IRelayCommand OpenSettingsCommand => _openSettingsCommand;

    /// <summary>
    /// The equality guard keeps bindings from receiving change notifications when the value is set
    /// to what it already holds.
    /// </summary>
    public bool IsInTabHost
    {
        get => _isInTabHost;
        set
        {
            if (_isInTabHost == value)
            {
                return;
            }

            _isInTabHost = value;
            OnPropertyChanged(nameof(IsInTabHost));
        }
    }

    public bool KeepOnTop
    {
        get => _keepOnTop;
        set
        {
            if (_keepOnTop == value)
            {
                return;
            }

            _keepOnTop = value;
            OnPropertyChanged(nameof(KeepOnTop));
        }
    }

    public string WindowTitle => _windowConfigurationProvider.WindowTitle;

    public RedlineProfilesSelectorViewModel RedlineProfilesSelectorViewModel
    {
        get => _redlineProfilesSelectorViewModel;
        private set => _redlineProfilesSelectorViewModel = value;
    }

    public ComparisonOutputSelectorViewModel ComparisonOutputSelectorViewModel => _comparisonOutputSelectorViewModel;

    /// <summary>
    /// Combines the stored compare descriptor, settings built from the current UI state, the
    /// optional comparison id and the current layout's input context. Both the new-tab branch of
    /// Compare and OnTransitedFrom call it, so both paths launch with identical parameters.
    /// </summary>
    private (ComparisonLaunchSettings, ComparisonInputFileContext,
        CompareDescriptor?, TabId) BuildLaunchParameters()
    {
        var compareDescriptor = _explicitCompareDescriptor;

        var settings = BuildSessionLaunchSettings(compareDescriptor);

        if (_comparisonId != null)
        {
            // The record copy replaces only Id, and only when Compare was given an id, so the
            // settings keep their own Id otherwise.
            settings = settings with { Id = _comparisonId };
        }

        // The active layout's child view model decides how its files become the input context.
        var inputContext = GetLayoutViewModel(_layout).ResolveLaunchInputContext();

        return (settings, inputContext, compareDescriptor, _tabId);
    }

    /// <summary>
    /// ManyToOne reuses the OneToMany title; any unlisted layout value falls back to the normal
    /// title.
    /// </summary>
    public string Title => _layout switch
    {
        ComparisonLayout.Single     => Culture.CompareSelector.Title_Normal,
        ComparisonLayout.Pairs      => Culture.CompareSelector.Title_Bulk,
        ComparisonLayout.OneToMany  => Culture.CompareSelector.Title_OneToMany,
        ComparisonLayout.ManyToOne  => Culture.CompareSelector.Title_OneToMany,
        ComparisonLayout.Timeline   => Culture.CompareSelector.Title_Timeline,
        _                           => Culture.CompareSelector.Title_Normal
    };

    public string this[string columnName] => Validate(columnName);

    public string? Error => _error;

    /// <summary>
    /// Sets _disposed before anything else so a pending background profile-change callback returns
    /// early. It then detaches the event handlers added in the constructor and UpdateRedlineUi,
    /// disposes every child view model and drops all messenger registrations for this instance.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;

        _settingsState.SettingsChanged -= OnSettingsChanged;
        _settingsState.DefaultOcrChanged -= OnDefaultOcrChanged;
        _settingsState.DefaultRedlineProfileChanged -= OnDefaultRedlineProfileChanged;
        _redlineProfilesService.ProfilesChanged -= OnProfilesChanged;
        RedlineProfilesSelectorViewModel.ProfileSelected -= OnRedlineProfileSelected;
        RedlineProfilesSelectorViewModel.Dispose();
        SingleCompareSelectorControlViewModel.Dispose();
        ComparisonPairsSelectorControlViewModel.Dispose();
        TimelineSelectorControlViewModel.Dispose();
        OneToManySelectorControlViewModel.Dispose();
        RecentFilesPaneViewModel.Dispose();
        ComparisonOutputSelectorViewModel.Dispose();

        _compareSelectorSessionMessenger.UnregisterAll(this);
    }

    /// <summary>
    /// The pane is told which layout asked, so it can present files suited to that layout.
    /// </summary>
    public void ToggleRecentFilesPaneForCurrentLayout() =>
        RecentFilesPaneViewModel.Toggle(GetRecentFilesDialogSource());

    /// <summary>
    /// OneToMany and ManyToOne share one dialog source; a layout value outside the five known ones
    /// throws.
    /// </summary>
    private RecentFilesDialogSource GetRecentFilesDialogSource() =>
        _layout switch
        {
            ComparisonLayout.Single => RecentFilesDialogSource.Single,
            ComparisonLayout.Pairs => RecentFilesDialogSource.BulkPairs,
            ComparisonLayout.OneToMany or ComparisonLayout.ManyToOne => RecentFilesDialogSource.OneToMany,
            ComparisonLayout.Timeline => RecentFilesDialogSource.Timeline,
            _ => throw new ArgumentOutOfRangeException(nameof(_layout), _layout, null)
        };

    public event EventHandler? CloseWindowRequested;

    /// <summary>
    /// Seeds the profile before creating the selector so _selectedProfile already holds a profile
    /// if Initialize raises ProfileSelected. The handler is attached before Initialize for the same
    /// reason.
    /// </summary>
    private void UpdateRedlineUi()
    {
        SeedDefaultFromProfile(_redlineProfilesService.DefaultProfileName);

        RedlineProfilesSelectorViewModel = new RedlineProfilesSelectorViewModel(
            _redlineProfilesService,
            _settingsState);

        RedlineProfilesSelectorViewModel.ProfileSelected += OnRedlineProfileSelected;
        RedlineProfilesSelectorViewModel.Initialize();

        _settingsState.DefaultRedlineProfileChanged += OnDefaultRedlineProfileChanged;
    }

    /// <summary>
    /// A newly chosen profile can change the default-author option, so the profile is reloaded and
    /// the author recomputed in that order.
    /// </summary>
    private void OnRedlineProfileSelected(object? sender, RedlineProfileOption e)
    {
        SeedDefaultFromProfile(e.Name);
        SeedDefaultFromRedline();
    }

    /// <summary>
    /// Deferred at Background priority on the dispatcher. It re-reads the selected profile after
    /// the selector absorbed the change, falls back to the service's default profile name, and
    /// stops when neither yields a name.
    /// </summary>
    private void OnProfilesChanged(object? sender, ProfilesChangedEventArgs e)
    {
        _dispatcher.BeginInvoke(() =>
            {
                if (_disposed)
                {
                    return;
                }

                RedlineProfilesSelectorViewModel.HandleProfilesChanged(e);

                var profileName = RedlineProfilesSelectorViewModel.SelectedProfile?.Name
                    ?? _redlineProfilesService.DefaultProfileName;

                if (string.IsNullOrEmpty(profileName))
                {
                    return;
                }

                SeedDefaultFromProfile(profileName);
                SeedDefaultFromRedline();
            },
            DispatcherPriority.Background);
    }

    /// <summary>
    /// Changing the default profile in settings moves the selector back to the default, which in
    /// turn raises ProfileSelected.
    /// </summary>
    private void OnDefaultRedlineProfileChanged(object? sender, string defaultProfileName) =>
        RedlineProfilesSelectorViewModel.ResetToDefaultProfile();

    private void OnMetadataChanged(object? sender, EventArgs e) => SeedDefaultFromRedline();

    /// <summary>
    /// Keeps the dropdown in step with the settings default without writing back to the file-type
    /// tools.
    /// </summary>
    private void OnDefaultOcrChanged(object? sender, DefaultOcrChangedEventArgs e) =>
        RefocusSelectedOcrProperty(e.NewOption);

    /// <summary>
    /// A settings change can affect OCR, project-file, redline and DMS visibility. The handler
    /// re-raises those properties, refreshes DMS state on both Single selectors and the output
    /// selector, then recomputes the author.
    /// </summary>
    private void OnSettingsChanged(object? sender, EventArgs e)
    {
        OnPropertyChanged(nameof(OcrSectionVisible));
        OnPropertyChanged(nameof(OpenVisible));
        OnPropertyChanged(nameof(OcrSelected));
        OnPropertyChanged(nameof(OcrSectionVisible));
        OnPropertyChanged(nameof(RedlineDefaultAuthorVisible));
        OnPropertyChanged(nameof(RedlineAuthorPlaceholderVisible));
        OnPropertyChanged(nameof(RedlineProfileVisible));
        LeftFileSelectorControlViewModel.RefreshDms();
        RightFileSelectorControlViewModel.RefreshDms();
        ComparisonOutputSelectorViewModel.OnSettingsChanged();
        SeedDefaultFromRedline();
    }

    public void TrySwap() => SingleCompareSelectorControlViewModel.Swap();

    /// <summary>
    /// Stops without any action when the license does not allow project files. The selector window
    /// closes only if the launcher reports that a project was loaded.
    /// </summary>
    private void Open()
    {
        if (!_licenseCheck.AllowsProjectFile())
            return;

        var loaded = _projectLauncher.Open(null);

        if (loaded)
        {
            CloseWindow();
        }
    }

    /// <summary>
    /// Licenses the descriptor's comparison type when one is given, otherwise the selected output.
    /// Single validation receives the full launch settings, while the multi-file layouts validate
    /// only against the output type, and an unknown layout passes.
    /// </summary>
    private bool ValidateSelections(CompareDescriptor? compareDescriptor)
    {
        var type = compareDescriptor?.ComparisonType ?? OutputSelected;

        if (!_licenseCheck.AllowsComparison(type))
            return false;

        return _layout switch
        {
            ComparisonLayout.Single => SingleCompareSelectorControlViewModel.ValidateSelection(
                BuildSessionLaunchSettings(compareDescriptor)),
            ComparisonLayout.Pairs => ComparisonPairsSelectorControlViewModel.ValidateSelection(OutputSelected),
            ComparisonLayout.OneToMany => OneToManySelectorControlViewModel.ValidateSelection(OutputSelected),
            ComparisonLayout.ManyToOne => OneToManySelectorControlViewModel.ValidateSelection(OutputSelected),
            ComparisonLayout.Timeline   => TimelineSelectorControlViewModel.ValidateSelection(OutputSelected),
            _ => true
        };
    }

    /// <summary>
    /// Sets Comparing before validation so the Compare button is disabled while the launch is
    /// prepared. The button text goes Preparing, then Comparing, then back to Ready in the finally
    /// block. A failed validation returns early, and the finally block still runs.
    /// </summary>
    public async Task Compare(
        CompareDescriptor? compareDescriptor = null,
        ComparisonId? comparisonId = null)
    {
        TrackCompareClick(CompareSelectorSessionId);
        Comparing = true;
        CompareButtonContent = Culture.CompareSelector.CompareButton_Preparing;
        try
        {
            if (!ValidateSelections(compareDescriptor))
            {
                Comparing = false;
                CompareButtonContent = Culture.CompareSelector.CompareButton_Ready;
                return;
            }

            CompareButtonContent = Culture.CompareSelector.CompareButton_Comparing;

            // Without an explicit descriptor, one is built from the current output selection with
            // a default action.
            var resolvedCompareAction = compareDescriptor ?? GetDefaultCompareAction();

            // Both fields are stored before the transition because OnTransitedFrom reads them
            // through BuildLaunchParameters while NextStepCommand runs.
            _explicitCompareDescriptor = resolvedCompareAction;

            _comparisonId = comparisonId;

            // Inside a wizard, and unless the setting asks for a new tab, the wizard advances and
            // OnTransitedFrom hands the parameters to the next step. Otherwise a comparison tab is
            // opened directly with the same parameters.
            if (TransitionController != null && !_desktopSettingsProvider.OpenComparisonInNewTab)
            {
                TransitionController!.NextStepCommand.Execute(null);
            }
            else
            {
                var (settings, inputContext, descriptor, tabId) = BuildLaunchParameters();

                _shellManager.OpenComparisonFromSelectorContext(
                    settings, 
                    inputContext, 
                    descriptor, 
                    tabId);
            }

            // Runs only after a successful launch; on exceptions the selected files stay in place.
            ResetAfterInitiatingComparison();
        }
        catch (OfficeException exception)
        {
            WorkerExceptionsHandling.Handle(
                ex: exception, 
                dialogService: _dialogService, 
                parentType: GetType(),
                label: Culture.Shared.Comparison,
                logLevel: LogLevel.Error);
        }
        catch (Exception exception)
        {
            WorkerExceptionsHandling.Handle(
                ex: exception, 
                dialogService: _dialogService,
                parentType: GetType(), 
                label: Culture.Shared.Comparison,
                logLevel: LogLevel.UserWarning);
        }
        finally
        {
            Comparing = false;
            // Cleared so that a later transition or launch does not reuse this call's comparison
            // id.
            _comparisonId = null;
            CompareButtonContent = Culture.CompareSelector.CompareButton_Ready;
        }
    }

    /// <summary>
    /// Publishes the launch parameters in the transition's shared context under four keys.
    /// </summary>
    public override Task OnTransitedFrom(TransitionContext transitionContext)
    {
        var (settings, inputContext, descriptor, tabId) = BuildLaunchParameters();

        var sharedContext = transitionContext.SharedContext;
        sharedContext["launcherSettings"] = settings;
        sharedContext["inputContext"] = inputContext;
        sharedContext["descriptor"] = descriptor!;
        sharedContext["tabId"] = tabId;

        return base.OnTransitedFrom(transitionContext);
    }

    /// <summary>
    /// Announces the step with the Title_Normal text and an empty string, using the tab id resolved
    /// from the container rather than the injected _tabId.
    /// </summary>
    public override Task OnTransitedTo(TransitionContext transitionContext)
    {
        _globalMessenger.Send(new WizardStepChangedMessage(
            _iocContainer.Resolve<TabId>(),
            Culture.CompareSelector.Title_Normal,
            ""));

        return base.OnTransitedTo(transitionContext);
    }

    /// <summary>
    /// Logs the click, then sends a tracking event with both Single-side extensions (empty when a
    /// side has no file), the output, the session id and the layout. Any exception is logged and
    /// swallowed so tracking cannot stop the comparison.
    /// </summary>
    private void TrackCompareClick(CompareSelectorSessionId sessionId)
    {
        Log.Info("Compare button clicked");
        try
        {
            var output = OutputSelected;
            var leftExtension = LeftFileSelectorControlViewModel.InputFile?.OriginalFileName.Extension.ToRepr()
                ?? string.Empty;
            var rightExtension = RightFileSelectorControlViewModel.InputFile?.OriginalFileName.Extension.ToRepr()
                ?? string.Empty;

            var loggingDto = LoggingDtoBuilder.BuildForLaunchComparisonClick(
                leftExtension,
                rightExtension,
                output.ToString(),
                sessionId,
                _layout.ToString());
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
        catch (Exception exception)
        {
            Log.Error("TrackStatistics", exception);
        }
    }

    /// <summary>
    /// Called by the child view models after their inputs change, because both properties are
    /// computed from child state.
    /// </summary>
    public void RefreshUiAfterInputChanged()
    {
        OnPropertyChanged(nameof(CompareButtonEnabled));
        OnPropertyChanged(nameof(SwapButtonEnabled));
    }

    /// <summary>
    /// Resolves files named by launch parameters and loads them into the matching layout. The next
    /// empty side is read before loading and the source buttons are disabled while resolving.
    /// requestedCount counts only identifiers that are present and not empty descriptors.
    /// Afterwards, failures are reported and a quick compare may follow.
    /// </summary>
    public void TryToLoadFromLaunchParams(
        IComparisonLauncherParams launcherParams,
        FileSelectionSource selectionSource = FileSelectionSource.LaunchParams)
    {
        var nextEmptySide = NextEmptySide();
        SetSourceButtonsEnabled(false);

        var failures = new List<(string Identifier, string? Reason)>();
        var requestedCount = 0;

        switch (launcherParams)
        {
            case ComparisonPairLauncherParams pairParams:
                // An identifier that is null or an empty descriptor is neither counted nor loaded,
                // so it can never appear among the failures.
                var olderRequested = pairParams.OlderResourceIdentifier != null
                                     && !HasUnresolvedNdMarker(pairParams.OlderResourceIdentifier);
                var newerRequested = pairParams.NewerResourceIdentifier != null
                                     && !HasUnresolvedNdMarker(pairParams.NewerResourceIdentifier);
                requestedCount = (olderRequested ? 1 : 0) + (newerRequested ? 1 : 0);
                LoadPairLaunchParams(pairParams, selectionSource, failures);
                break;

            case ManyFileLauncherParams manyParams:
                requestedCount = manyParams.ResourceIdentifiers
                    .Count(id => id != null && !HasUnresolvedNdMarker(id));
                LoadManyFileLaunchParams(manyParams, nextEmptySide, selectionSource, failures);
                break;
        }

        SetSourceButtonsEnabled(true);
        ApplyLaunchSessionSettings(launcherParams);

        // Example: 3 files requested and 1 failed gives failedCount 1 and loadedCount 2, so the
        // user is asked whether to continue with the 2 loaded files.
        if (failures.Any())
        {
            var failedCount = failures.Count;
            var loadedCount = requestedCount - failedCount;
            var failedNames = string.Join(
                "\n",
                failures.Select(f => DescribeFailure(f.Identifier, f.Reason)).ToList());

            // When every requested file failed there is nothing to continue with, so an error
            // lists the names and the sides leave their loading view.
            if (failedCount == requestedCount)
            {
                _dialogService.Error(
                    string.Format(CultureInfo.CurrentCulture, Culture.Messages.Error_FilesNotFound_Format, failedNames));
                PropagateQueuesAfterInput();
            }
            else
            {
                var message = string.Format(
                    CultureInfo.CurrentCulture,
                    Culture.Messages.Warning_SomeFilesNotFound_Format,
                    failedCount,
                    requestedCount,
                    failedNames,
                    loadedCount);

                // A dismissed dialog yields null, which GetValueOrDefault turns into false, so it
                // counts as No: the loading views are cleared and no quick compare runs.
                if (!_dialogService.AskYesNoQuestion(message, null).GetValueOrDefault())
                {
                    PropagateQueuesAfterInput();
                    return;
                }
            }
        }

        var quickCompareAction = launcherParams.QuickCompareAction;

        // Only pair launch parameters carry a comparison id; many-file launches pass null.
        if (quickCompareAction != null)
        {
            RunQuickCompare(
                quickCompareAction,
                (launcherParams as ComparisonPairLauncherParams)?.ComparisonId);
        }
    }

    /// <summary>
    /// Forces Single layout and puts the older file on the left and the newer on the right. Each
    /// present identifier puts its side into the loading state before resolving. A failed side is
    /// recorded and left empty, and passwords are registered only for files that resolved.
    /// </summary>
    private void LoadPairLaunchParams(
        ComparisonPairLauncherParams pairParams,
        FileSelectionSource selectionSource,
        List<(string Identifier, string? Reason)> failures)
    {
        Layout = ComparisonLayout.Single;
        var pairInput = new FilePairInput(null, null);

        if (pairParams.OlderResourceIdentifier != null && !HasUnresolvedNdMarker(pairParams.OlderResourceIdentifier))
        {
            SingleCompareSelectorControlViewModel.SetLoadingState(Side.Left);
            var (olderFile, olderError) = TryResolveLaunchResourceIdentifier(pairParams.OlderResourceIdentifier);

            if (olderFile is null)
            {
                failures.Add((pairParams.OlderResourceIdentifier, olderError));
            }
            else
            {
                pairInput = pairInput with { Left = olderFile };

                if (!string.IsNullOrEmpty(pairParams.OlderPassword))
                {
                    _inputPasswordProvider.Add(olderFile, pairParams.OlderPassword);
                }
            }
        }

        if (pairParams.NewerResourceIdentifier != null && !HasUnresolvedNdMarker(pairParams.NewerResourceIdentifier))
        {
            SingleCompareSelectorControlViewModel.SetLoadingState(Side.Right);
            var (newerFile, newerError) = TryResolveLaunchResourceIdentifier(pairParams.NewerResourceIdentifier);

            if (newerFile is null)
            {
                failures.Add((pairParams.NewerResourceIdentifier, newerError));
            }
            else
            {
                pairInput = pairInput with { Right = newerFile };

                if (!string.IsNullOrEmpty(pairParams.NewerPassword))
                {
                    _inputPasswordProvider.Add(newerFile, pairParams.NewerPassword);
                }
            }
        }

        // Runs even when both sides failed, in which case the pair holds two nulls.
        AddFiles(pairInput, selectionSource);
    }

    /// <summary>
    /// Applies any requested layout first, then picks one of three paths: pre-matched pairs, the
    /// version picker for a single identifier, or a batch load. The batch path resolves all
    /// identifiers in parallel, may reorder them by version, and may switch to Timeline before
    /// adding.
    /// </summary>
    private void LoadManyFileLaunchParams(
        ManyFileLauncherParams launchParams,
        Side side,
        FileSelectionSource selectionSource,
        List<(string Identifier, string? Reason)> failures)
    {
        if (launchParams.Layout is { } requestedLayout)
        {
            Layout = requestedLayout;
        }

        if (launchParams.PreMatchedPairs)
        {
            LoadPreMatchedPairs(launchParams, selectionSource, failures);
            return;
        }

        var identifiers = launchParams.ResourceIdentifiers
            .Where(id => id != null && !HasUnresolvedNdMarker(id))
            .ToImmutableList();

        // The picker applies only to exactly one usable identifier; with more, the prompt flag is
        // ignored.
        if (launchParams.PromptVersionSelection && identifiers.Count == 1)
        {
            LoadWithVersionPicker(identifiers[0], selectionSource, failures, launchParams.PrefetchedVersions);
            return;
        }

        // One file shows loading on the next empty side. With several, the left shows loading when
        // there is at least one identifier and the right when there are at least two; with none,
        // neither does.
        if (identifiers.Count == 1)
        {
            side.Select(LeftFileSelectorControlViewModel, RightFileSelectorControlViewModel).ViewMode =
                FileSelectorViewMode.Load;
        }
        else
        {
            if (identifiers.ElementAtOrDefault(0) != null)
            {
                LeftFileSelectorControlViewModel.ViewMode = FileSelectorViewMode.Load;
            }

            if (identifiers.ElementAtOrDefault(1) != null)
            {
                RightFileSelectorControlViewModel.ViewMode = FileSelectorViewMode.Load;
            }
        }

        // Each identifier resolves on the thread pool while this thread blocks until all finish.
        // Task.WhenAll keeps input order, so results[index] belongs to identifiers[index].
        var tasks = identifiers.Select(ResolveLaunchResourceIdentifierAsync).ToArray();
        var results = tasks.Length != 0
            ? Task.WhenAll(tasks).ConfigureAwait(false).GetAwaiter().GetResult()
            : Array.Empty<(IInputFile?, string?)>();

        var resolved = new IInputFile?[results.Length];

        for (var index = 0; index < identifiers.Count; index++)
        {
            var (file, error) = results[index];

            if (file is null)
            {
                failures.Add((identifiers[index], error));
            }

            resolved[index] = file;
        }

        // Failed entries are dropped here, so the surviving files keep their relative order but
        // not their original indexes.
        var files = resolved.WhereNotNull().ToList();
        FlatOrdering? ordering = null;

        if (files.Count > 1)
        {
            // Ordering is attempted only for two or more files, and the reordered list is used
            // only when the ordering reports that it changed something.
            ordering = _versionOrdering.OrderFlatSafely(files, Log, "open-with/multi", null);

            if (ordering.WasReordered)
            {
                files = ordering.Ordered.ToList();
                Log.Info("Version ordering applied: " + ordering.Reason);
            }
        }

        // Switches to Timeline automatically only when no layout was requested, Single is active,
        // more than two files loaded and the version service reports that they all belong to one
        // DMS document.
        if (!launchParams.Layout.HasValue
            && !BulkCompareOn
            && files.Count > 2
            && _versionOrdering.IsSingleDmsDocument(files))
        {
            Layout = ComparisonLayout.Timeline;
            files = OrderVersionHistory(files);
        }

        AddBatchFiles(files, ordering, selectionSource);
    }

    /// <summary>
    /// Adds files in the shape BuildBatchInput chooses: a pair for exactly two files in Single,
    /// otherwise a multi-file input.
    /// </summary>
    internal void AddBatchFiles(List<IInputFile> files, FlatOrdering? ordering, FileSelectionSource source)
    {
        switch (BuildBatchInput(files, ordering, BulkCompareOn))
        {
            case FilePairInput pairInput:
                AddFiles(pairInput, source);
                break;
            case MultipleFilesInput multipleInput:
                AddFiles(multipleInput, source);
                break;
        }
    }

    /// <summary>
    /// Removes repeated versions, then prefers the grouped order when GroupOrderer reports a
    /// non-default confidence. If it reports the default confidence or throws, files are sorted
    /// instead: false orders before true, so DMS files with a non-empty Version come first, sorted
    /// by DottedVersionComparer, and all other files follow.
    /// </summary>
    internal static List<IInputFile> OrderVersionHistory(IReadOnlyList<IInputFile> newestFirst)
    {
        var distinctVersions = VersionOrderingMatcher.WithoutRepeats(newestFirst);

        try
        {
            var grouped = GroupOrderer.Order(distinctVersions, null);

            if (grouped.Confidence != default)
            {
                return grouped.Ordered.ToList();
            }
        }
        catch (Exception exception)
        {
            Log.Warn("Version ordering failed for a timeline; sorting by DMS version", exception);
        }

        return distinctVersions
            .OrderBy(f => !(f is IDmsInputFile { Version: { Length: > 0 } }))
            .ThenBy(f => (f as IDmsInputFile)?.Version, new DottedVersionComparer())
            .ToList();
    }

    /// <summary>
    /// A pair is returned only for exactly two files with bulk off; otherwise all files go into one
    /// multi-file input, which includes 0, 1 or 3 files. The pair uses the ordering's older/newer
    /// split when it has one and the list order otherwise.
    /// </summary>
    internal static IFileSelection BuildBatchInput(List<IInputFile> files, FlatOrdering? ordering, bool bulkCompareOn)
    {
        if (bulkCompareOn || files.Count != 2)
        {
            return new MultipleFilesInput(files);
        }

        var orderedPair = ordering?.Pair;

        if (orderedPair is null)
        {
            return new FilePairInput(files[0], files[1]);
        }

        return new FilePairInput(orderedPair.Older, orderedPair.Newer);
    }

    /// <summary>
    /// Resolves sequentially and keeps a null in place of each skipped or failed identifier, so
    /// every entry keeps its position for AddPreMatchedPairs. Pairs layout is set before adding so
    /// the files land in the pairs view.
    /// </summary>
    private void LoadPreMatchedPairs(
        ManyFileLauncherParams launchParams,
        FileSelectionSource selectionSource,
        List<(string Identifier, string? Reason)> failures)
    {
        var files = launchParams.ResourceIdentifiers
            .Select(id =>
            {
                if (id == null || HasUnresolvedNdMarker(id))
                {
                    return null;
                }

                var (file, error) = TryResolveLaunchResourceIdentifier(id);

                if (file is null)
                {
                    failures.Add((id, error));
                }

                return file;
            })
            .ToList();

        Layout = ComparisonLayout.Pairs;
        ComparisonPairsSelectorControlViewModel.AddPreMatchedPairs(files, BulkFileSource.CompareWithLatest);
    }

    /// <summary>
    /// Resolves the single identifier and adds it. The side it will occupy is read before the add
    /// so the loading state appears on that same side. Non-DMS files stop there; DMS files hand
    /// over to the version picker coordinator.
    /// </summary>
    private void LoadWithVersionPicker(
        string identifier,
        FileSelectionSource selectionSource,
        List<(string Identifier, string? Reason)> failures,
        IList<IInputFile>? prefetchedVersions = null)
    {
        var (file, error) = TryResolveLaunchResourceIdentifier(identifier);

        if (file is null)
        {
            failures.Add((identifier, error));
            return;
        }

        var loadingSide = SingleCompareSelectorControlViewModel.NextEmptySide;
        AddFiles(new MultipleFilesInput(new List<IInputFile> { file }), selectionSource);

        if (file is not IDmsInputFile)
        {
            return;
        }

        // While versions load, the side shows loading; when loading ends, the side's view mode is
        // settled; a confirmed choice replaces the inputs.
        _versionPickerCoordinator.AddVersions(
            file,
            loading =>
            {
                if (loading)
                {
                    SingleCompareSelectorControlViewModel.SetLoadingState(loadingSide);
                    return;
                }

                PropagateQueuesAfterInput();
            },
            selected => LoadSelectedVersions(selected, selectionSource),
            true,
            prefetchedVersions);
    }

    /// <summary>
    /// Replaces any current inputs with the chosen versions and forces Single first, so
    /// BuildOrderedInput's result is routed from a Single starting point.
    /// </summary>
    private void LoadSelectedVersions(IList<IInputFile> selected, FileSelectionSource selectionSource)
    {
        SingleCompareSelectorControlViewModel.RemoveAll();
        Layout = ComparisonLayout.Single;

        switch (BuildOrderedInput(selected, BulkCompareOn))
        {
            case FilePairInput pairInput:
                AddFiles(pairInput, selectionSource);
                break;
            case MultipleFilesInput multipleInput:
                AddFiles(multipleInput, selectionSource);
                break;
        }
    }

    /// <summary>
    /// Reverses the newest-first list into a new list without changing the input. Example: [v3, v2]
    /// gives a pair with v2 on the left and v3 on the right, while [v3, v2, v1] gives a multi-file
    /// input [v1, v2, v3].
    /// </summary>
    internal static IFileSelection BuildOrderedInput(IList<IInputFile> newestFirst, bool bulkCompareOn)
    {
        var oldestFirst = newestFirst.Reverse().ToList();

        if (bulkCompareOn || oldestFirst.Count != 2)
        {
            return new MultipleFilesInput(oldestFirst);
        }

        return new FilePairInput(oldestFirst[0], oldestFirst[1]);
    }

    private void SetSourceButtonsEnabled(bool enabled)
    {
        LeftSourceButtonsEnabled = enabled;
        RightSourceButtonsEnabled = enabled;
    }

    /// <summary>
    /// Can only switch HideChanges on; it returns to false when the session settings are recreated
    /// after a launch.
    /// </summary>
    private void ApplyLaunchSessionSettings(IComparisonLauncherParams launcherParams)
    {
        if (launcherParams.HideChanges)
        {
            _sessionSettings = _sessionSettings with { HideChanges = true };
        }
    }

    /// <summary>
    /// Shortens an identifier to a display name for the failure message. Example:
    /// "Docs%2FReport.docx%3Fv%3D2" decodes to "Docs/Report.docx?v=2", loses the query, then keeps
    /// "Report.docx" after the last slash or backslash. A null or empty identifier gives an empty
    /// string.
    /// </summary>
    private static string DescribeFailure(string? identifier, string? reason)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return identifier ?? "";
        }

        var decoded = Uri.UnescapeDataString(identifier);
        var queryStart = decoded.IndexOf('?');

        if (queryStart >= 0)
        {
            decoded = decoded.Substring(0, queryStart);
        }

        var lastSeparator = Math.Max(decoded.LastIndexOf('/'), decoded.LastIndexOf('\\'));
        // A separator in the last position would leave an empty name, so in that case the whole
        // decoded text is kept.
        var name = lastSeparator >= 0 && lastSeparator < decoded.Length - 1
            ? decoded.Substring(lastSeparator + 1)
            : decoded;

        // Names over 50 characters become 47 characters plus "...", exactly 50 in total.
        if (name.Length > 50)
        {
            name = name.Substring(0, 47) + "...";
        }

        if (!string.IsNullOrWhiteSpace(reason))
        {
            var shortReason = reason;
            // Any reason text from " http" onwards is cut, but only when that match is not at the
            // very start; the remaining reason is capped at 30 characters the same way as the
            // name.
            var urlStart = shortReason.IndexOf(" http", StringComparison.OrdinalIgnoreCase);

            if (urlStart > 0)
            {
                shortReason = shortReason.Substring(0, urlStart);
            }

            if (shortReason.Length > 30)
            {
                shortReason = shortReason.Substring(0, 27) + "...";
            }

            return name + " (" + shortReason + ")";
        }

        return name;
    }

    /// <summary>
    /// Uses the action's descriptor or the configured quick-compare descriptor. Outside legal mode
    /// only the Lornetec output is accepted. The output options are refreshed before the requested
    /// type is looked up, so availability reflects the loaded files. The compare starts only if the
    /// Compare button would be enabled.
    /// </summary>
    private void RunQuickCompare(CompareAction action, ComparisonId? comparisonId)
    {
        var descriptor = action.Descriptor ?? _desktopSettingsProvider.QuickCompare;

        if (descriptor is null)
        {
            ShowQuickCompareProblem(Culture.CompareSelector.OneClick_NotDefined);
            Log.Warn("Descriptor was null");
            return;
        }

        if (!_licensedFeatures().IsLegalMode
            && descriptor.ComparisonType != Lornetec.CompareRunner.ComparisonOutput.Lornetec)
        {
            ShowQuickCompareProblem(Culture.CompareSelector.OneClick_InvalidWorkflow);
            Log.Warn("Invalid descriptor");
            return;
        }

        ComparisonOutputSelectorViewModel.Refresh();
        var option = ComparisonOutputSelectorViewModel.FindOption(descriptor.ComparisonType);

        // A missing or disabled option stops the run with its tooltip as the warning, or with a
        // generic message when the option does not exist.
        if (option is null || !option.IsEnabled)
        {
            _dialogService.Warn(option?.ToolTip ?? "Cannot compare using this type for selected files.");
            Log.Warn($"Quick compare cannot run {descriptor.ComparisonType} on the loaded files.");
            return;
        }

        // Selecting the output before Compare matters because BuildSessionLaunchSettings takes its
        // comparison type from the output selector, not from the descriptor.
        ComparisonOutputSelectorViewModel.TrySetComparisonOutput(descriptor.ComparisonType);

        if (CompareButtonEnabled)
        {
            _ = Compare(descriptor, comparisonId);
        }
    }

    /// <summary>
    /// When the one-click settings tab is hidden, the user is only told to contact an
    /// administrator. Otherwise a Yes opens the quick-compare settings tab through the dispatcher.
    /// </summary>
    private void ShowQuickCompareProblem(string reason)
    {
        if (_desktopSettingsProvider.HideOneClickTab)
        {
            _dialogService.Warn(
                string.Format(CultureInfo.CurrentCulture, Culture.Messages.OneClick_ContactAdmin, reason));
            return;
        }

        var configure = _dialogService.AskYesNoQuestion(
            string.Format(CultureInfo.CurrentCulture, Culture.Messages.OneClick_Configure, reason),
            null).GetValueOrDefault();

        if (configure)
        {
            _dispatcher.Run(() => _shellManager.OpenSettings(SettingsTab.QuickCompare));
        }
    }

    /// <summary>
    /// Only ComparisonType and Action are set on top of the constructor values: the current output
    /// and a default exporter id.
    /// </summary>
    private CompareDescriptor GetDefaultCompareAction()
    {
        return new CompareDescriptor(
            Lornetec.CompareRunner.ComparisonOutput.Lornetec,
            default(ExporterId))
        {
            ComparisonType = OutputSelected,
            Action = default(ExporterId)
        };
    }

    private static bool HasUnresolvedNdMarker(string resourceIdentifier)
    {
        return ManyFileLauncherParams.IsEmptyResourceDescriptor(resourceIdentifier);
    }

    /// <summary>
    /// Returns the file with a null reason on success, and null with the exception message on an
    /// InputFileException. A null identifier gives null and null. The identifier is passed through
    /// LinkRedaction.ForLog before logging, and other exception types propagate to the caller.
    /// </summary>
    private (IInputFile?, string?) TryResolveLaunchResourceIdentifier(string? resourceIdentifier)
    {
        try
        {
            if (resourceIdentifier != null)
            {
                var resolved = _inputResourceIdentifierResolverService.Resolve(resourceIdentifier);

                return (resolved, null);
            }
        }
        catch (InputFileException exception)
        {
            Log.Error(
                $"Failed to parse resource identifier {LinkRedaction.ForLog(resourceIdentifier ?? string.Empty)}",
                exception);

            return (null, exception.Message);
        }

        return (null, null);
    }

    /// <summary>
    /// Wraps the resolver in Task.Run so LoadManyFileLaunchParams can resolve several identifiers
    /// in parallel.
    /// </summary>
    private Task<(IInputFile?, string?)> ResolveLaunchResourceIdentifierAsync(string resourceIdentifier) =>
        Task.Run(() => TryResolveLaunchResourceIdentifier(resourceIdentifier));

    /// <summary>
    /// Moves the file list from the old layout's child view model to the new one and keeps the
    /// Single stash consistent. Example: Pairs [a,b,c,d] to Single stashes all four and remembers
    /// Pairs without emptying it. Returning with a and b untouched gives back the same list, so
    /// Pairs is not rebuilt. Replacing b with e restores [a,e,c,d].
    /// </summary>
    public ComparisonLayout Layout
    {
        get => _layout;
        set
        {
            if (value == _layout)
                return;

            var oldLayout = _layout;
            var outgoingViewModel = GetLayoutViewModel(oldLayout);

            // Captured before the field is cleared, because it decides both whether the restore
            // can be skipped and which stale layout to empty.
            var layoutBeforeSingle = oldLayout == ComparisonLayout.Single
                ? _layoutBeforeSingle
                : null;

            _layoutBeforeSingle = null;

            IList<IInputFile> sourceFiles;

            // Single holds at most two live files, so files beyond them are recovered from the
            // stash.
            if (oldLayout == ComparisonLayout.Single)
            {
                var liveFiles = outgoingViewModel.ExtractInputFiles();

                sourceFiles = MergeSingleModeFilesWithStash(_singleModeFileStash, liveFiles);
            }
            else
            {
                sourceFiles = outgoingViewModel.ExtractInputFiles();
            }

            _singleModeFileStash = null;

            Log.Info(
                $"Layout changed: {oldLayout} -> {value} ({sourceFiles.Count(f => f != null)} file(s))");

            _layout = value;

            var incomingViewModel = GetLayoutViewModel(value);

            // Only a non-empty list is stashed; entering Single with no files leaves the stash
            // null.
            if (value == ComparisonLayout.Single && sourceFiles.Count > 0)
                _singleModeFileStash = sourceFiles;

            // The restore is skipped only when returning to the layout left for Single and that
            // layout still holds the same file instances, compared by reference, in the same
            // order.
            if (value != layoutBeforeSingle
                || !incomingViewModel.ExtractInputFiles()
                    .SequenceEqual<object>(sourceFiles, ReferenceEqualityComparer.Instance))
            {
                incomingViewModel.RestoreInputFiles(sourceFiles);
            }

            var layoutToClear = oldLayout == ComparisonLayout.Single
                ? layoutBeforeSingle
                : oldLayout;

            // Entering Single keeps the previous layout's files so that a return can reuse them.
            // Leaving to another layout empties the stale one, unless it shares its child view
            // model with the incoming layout, as OneToMany and ManyToOne do.
            if (value == ComparisonLayout.Single)
            {
                _layoutBeforeSingle = oldLayout;
            }
            else if (layoutToClear is { } staleLayout
                     && !ReferenceEquals(GetLayoutViewModel(staleLayout), incomingViewModel))
            {
                GetLayoutViewModel(staleLayout)
                    .RestoreInputFiles(new List<IInputFile>());
            }

            // The metadata-based author options only yield a value in Single, so the author is
            // recomputed for the new layout.
            SeedDefaultFromRedline();

            OnPropertyChanged(nameof(Layout));
            OnPropertyChanged(nameof(BulkCompareOn));
            OnPropertyChanged(nameof(IsSingleLayout));
            OnPropertyChanged(nameof(IsPairsLayout));
            OnPropertyChanged(nameof(IsOneToManyLayout));
            OnPropertyChanged(nameof(IsTimelineLayout));
            OnPropertyChanged(nameof(IsMultiCompare));
            OnPropertyChanged(nameof(SwapButtonEnabled));
            OnPropertyChanged(nameof(CompareButtonEnabled));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(SelectorMode));
            OnPropertyChanged(nameof(IsBulkMode));
            OnPropertyChanged(nameof(IsTimelineMode));
            OnPropertyChanged(nameof(IsSingleMode));
            RecentFilesPaneViewModel.NotifyLayoutChanged();
            ComparisonOutputSelectorViewModel.Refresh();

            // Text mode is reported only when the left selector shows a text blob and the new
            // layout is Single or Pairs.
            _compareSelectorSessionMessenger.Send(new TextInputUpdatedMessage
            {
                Side = Side.Left,
                Text = LeftFileSelectorControlViewModel.TextInputViewModel.TextContent ?? string.Empty,
                IsInTextMode = LeftFileSelectorControlViewModel.ViewMode == FileSelectorViewMode.TextBlob
                    && value is ComparisonLayout.Single or ComparisonLayout.Pairs,
            });

            // Timeline reports its own session value; every other layout reports the pairs
            // selector's session value.
            var loggingDto = LoggingDtoBuilder.BuildForOptionInBulkChange(
                nameof(Layout),
                oldLayout.ToString(),
                value.ToString(),
                value != ComparisonLayout.Timeline
                    ? ComparisonPairsSelectorControlViewModel.CompareMultiplePairsSession?.Value ?? ""
                    : TimelineSelectorControlViewModel.CompareMultiplePairsSession?.Value ?? "");
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
    }

    /// <summary>
    /// OneToMany and ManyToOne return the same child view model; an unknown layout throws.
    /// </summary>
    internal IInputFilePoolLayout GetLayoutViewModel(ComparisonLayout layout)
    {
        return layout switch
        {
            ComparisonLayout.Single => _singleCompareSelectorControlViewModel,
            ComparisonLayout.Pairs => _comparisonPairsSelectorControlViewModel,
            ComparisonLayout.OneToMany => _oneToManySelectorControlViewModel,
            ComparisonLayout.ManyToOne => _oneToManySelectorControlViewModel,
            ComparisonLayout.Timeline  => _timelineSelectorControlViewModel,
            _ => throw new InvalidOperationException($"Unknown layout: {layout}")
        };
    }

    /// <summary>
    /// Three layouts read as Bulk, but setting Bulk always selects Pairs, so setting Bulk while in
    /// OneToMany switches the layout to Pairs.
    /// </summary>
    public ComparisonSelectorMode SelectorMode
    {
        get => _layout switch
        {
            ComparisonLayout.Single    => ComparisonSelectorMode.Single,
            ComparisonLayout.Pairs     => ComparisonSelectorMode.Bulk,
            ComparisonLayout.OneToMany => ComparisonSelectorMode.Bulk,
            ComparisonLayout.ManyToOne => ComparisonSelectorMode.Bulk,
            ComparisonLayout.Timeline  => ComparisonSelectorMode.Timeline,
            _                          => ComparisonSelectorMode.Bulk
        };
        set => Layout = value switch
        {
            ComparisonSelectorMode.Single   => ComparisonLayout.Single,
            ComparisonSelectorMode.Timeline => ComparisonLayout.Timeline,
            _                               => ComparisonLayout.Pairs
        };
    }

    /// <summary>
    /// True for every non-Single layout, Timeline included. Setting true selects Pairs and setting
    /// false selects Single.
    /// </summary>
    public bool BulkCompareOn
    {
        get => IsMultiCompare;
        set => Layout = value ? ComparisonLayout.Pairs : ComparisonLayout.Single;
    }

    public bool IsSingleLayout => _layout == ComparisonLayout.Single;

    /// <summary>
    /// Always reads the Single selectors; IsIncomplete and IsEmpty add the IsSingleLayout check, so
    /// they are false in every other layout.
    /// </summary>
    public bool HasEmptySide => LeftFileSelectorControlViewModel.IsEmpty ||
                                RightFileSelectorControlViewModel.IsEmpty;

    public bool IsIncomplete => IsSingleLayout && HasEmptySide;

    public bool IsEmpty => IsSingleLayout && LeftFileSelectorControlViewModel.IsEmpty &&
                           RightFileSelectorControlViewModel.IsEmpty;

    public bool IsPairsLayout => _layout == ComparisonLayout.Pairs;

    public bool IsOneToManyLayout => _layout is ComparisonLayout.OneToMany or ComparisonLayout.ManyToOne;

    public bool IsTimelineLayout => _layout == ComparisonLayout.Timeline;

    public bool IsBulkMode => _layout is ComparisonLayout.Pairs or ComparisonLayout.OneToMany or ComparisonLayout.ManyToOne;

    public bool IsTimelineMode => _layout == ComparisonLayout.Timeline;

    public bool IsSingleMode => _layout == ComparisonLayout.Single;

    public bool IsMultiCompare => _layout != ComparisonLayout.Single;

    /// <summary>
    /// A lone DMS file may be expanded into a pair of its two latest versions before Single is
    /// forced and the pair added.
    /// </summary>
    public void AddFiles(FilePairInput pairInput, FileSelectionSource selectionSource)
    {
        if (pairInput.IsSingle)
        {
            var pairSide = TryPairLatestFromSingleIPairInput(pairInput.AsSingle());
            if (pairSide is not null)
                pairInput = pairSide;
        }

        Layout = ComparisonLayout.Single;
        SingleCompareSelectorControlViewModel.AddFiles(pairInput, selectionSource);
    }

    /// <summary>
    /// Routes by file count and layout, and the first matching case wins. Example: three files in
    /// Single switch to Pairs, while exactly two in Single open a dialog to arrange them. Any count
    /// of one or more is appended in Pairs, OneToMany or Timeline, and one file in Single goes to
    /// the next empty side. A null or empty list adds nothing.
    /// </summary>
    public void AddFiles(MultipleFilesInput selection, FileSelectionSource selectionSource)
    {
        switch (selection.Files?.Count)
        {
            case > 2 when IsSingleMode:
                Layout = ComparisonLayout.Pairs;
                ComparisonPairsSelectorControlViewModel.AddFilesToPairs(
                    selection.Files, BulkFileSource.Drop);
                break;

            case >= 1 when IsPairsLayout:
                ComparisonPairsSelectorControlViewModel.AddFilesToPairs(
                    selection.Files, BulkFileSource.Drop);
                break;

            case >= 1 when IsOneToManyLayout:
                OneToManySelectorControlViewModel.AppendFiles(selection.Files);
                break;

            case >= 1 when IsTimelineMode:
                TimelineSelectorControlViewModel.AppendFiles(selection.Files);
                break;

            case >= 2:
                var pairSelection = _multiFileDialogService.ShowDialog(
                    selection.Files,
                    LeftFileSelectorControlViewModel.InputFile, 
                    RightFileSelectorControlViewModel.InputFile,
                    false);

                // The user's arrangement comes back as a pair and re-enters the pair overload,
                // which keeps Single layout.
                if (pairSelection is not null)
                    AddFiles(pairSelection, selectionSource);
                break;

            case 1:
                SingleCompareSelectorControlViewModel.AddFileToSide(
                    selection.Files.First(), 
                    SingleCompareSelectorControlViewModel.NextEmptySide, 
                    selectionSource);
                break;
        }

        PropagateQueuesAfterInput();
    }

    /// <summary>
    /// One file goes straight to the given side. Several files switch to OneToMany, or ManyToOne
    /// when the side is Left, if the opposite side already holds a file, keeping that file as the
    /// single counterpart. Otherwise they switch to Pairs with the files on the given side.
    /// </summary>
    public void AddFilesToSingleSide(Side side, IList<IInputFile> files, FileSelectionSource selectionSource)
    {
        if (files.Count == 0)
        {
            return;
        }

        if (files.Count == 1)
        {
            SingleCompareSelectorControlViewModel.AddFileToSide(files[0], side, selectionSource);
            return;
        }

        // Read before the two Clear calls below, which would otherwise empty the sibling side.
        var sibling = side.OtherSide().Select(LeftFileSelectorControlViewModel,
            RightFileSelectorControlViewModel).ResolveSingleInputFile();

        LeftFileSelectorControlViewModel.Clear();
        RightFileSelectorControlViewModel.Clear();

        if (sibling is not null)
        {
            Layout = side == Side.Left ? ComparisonLayout.ManyToOne : ComparisonLayout.OneToMany;
            OneToManySelectorControlViewModel.RemoveAll();

            if (side == Side.Left)
            {
                // Loading on the left means the many files belong on the left, so the OneToMany
                // view is swapped before filling either side.
                OneToManySelectorControlViewModel.Swap();
            }

            OneToManySelectorControlViewModel.AddFilesToVisualSide(
                side.OtherSide(),
                [sibling]);
            OneToManySelectorControlViewModel.AddFilesToVisualSide(side, files);

            return;
        }

        Layout = ComparisonLayout.Pairs;
        ComparisonPairsSelectorControlViewModel.RemoveAll();
        ComparisonPairsSelectorControlViewModel.AddFilesToSide(side, files);
    }

    /// <summary>
    /// Any selector still in the loading view moves to the text view when no file arrived and stays
    /// in Load when one did; selectors in other modes are untouched.
    /// </summary>
    private void PropagateQueuesAfterInput()
    {
        new[] { LeftFileSelectorControlViewModel, RightFileSelectorControlViewModel }
            .Where(vm => vm.ViewMode == FileSelectorViewMode.Load)
            .ForEach(vm => vm.ViewMode = vm.InputFile is null ? FileSelectorViewMode.Text : FileSelectorViewMode.Load);
    }

    /// <summary>
    /// Applies only when the setting is on, Single is active, the file is a DMS file and both sides
    /// are empty. Then the first two entries the handler returns become the left and right file, in
    /// the handler's order; fewer than two means no pairing.
    /// </summary>
    private FilePairInput? TryPairLatestFromSingleIPairInput(IInputFile inputFile)
    {
        if (!_desktopSettingsProvider.IsLoadLatestDmsPairEnabled || BulkCompareOn)
        {
            return null;
        }

        if (inputFile is not IDmsInputFile dmsInputFile
            || !LeftFileSelectorControlViewModel.IsEmpty
            || !RightFileSelectorControlViewModel.IsEmpty)
        {
            return null;
        }

        var files = TryGetCompareVersionInputs(dmsInputFile);

        if (files is null || files.Count < 2)
        {
            return null;
        }

        var firstVersion = files[0];
        var secondVersion = files[1];

        return new FilePairInput(firstVersion, secondVersion);
    }

    /// <summary>
    /// Returns null when the handler finds nothing or throws. A failure is logged and raised for
    /// user-warning handling instead of propagating.
    /// </summary>
    private IList<IInputFile>? TryGetCompareVersionInputs(IDmsInputFile dmsInputFile)
    {
        IList<IInputFile>? files = null;

        try
        {
            var fileList = _versionedInputHandler.GetInputFiles(
                dmsInputFile.ResourcePath,
                CompareVersionsMode.Latest);

            var found = fileList.Files;

            if (found.Any())
            {
                files = found;
            }
        }
        catch (Exception exception)
        {
            Log.Error("Unable to handle the latest", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.UserWarning);
        }

        return files;
    }

    /// <summary>
    /// Prefers Left; when both sides are filled it still answers Left.
    /// </summary>
    private Side NextEmptySide()
    {
        if (LeftFileSelectorControlViewModel.IsEmpty)
            return Side.Left;

        if (RightFileSelectorControlViewModel.IsEmpty)
            return Side.Right;

        return Side.Left;
    }

    private void OpenCompareTypeHelpPage()
    {
        _knowledgeBaseService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.ComparisonTypeInfo);
    }

    /// <summary>
    /// Checks the license and records a tracking event, whereas OpenSettingsTab only sends a
    /// message and does neither.
    /// </summary>
    private void OpenSettings()
    {
        if (!_licenseCheck.Allows())
            return;

        _shellManager.OpenSettings(null);
        var loggingDto = LoggingDtoBuilder.BuildForSettingOpen("CompareSelector");
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    private void OpenSettingsTab()
    {
        _globalMessenger.Send(new OpenSettingsMessage(null));
    }

    /// <summary>
    /// Only an empty or blank RedlineAuthorValue under the Custom author option is an error. The
    /// empty string returned otherwise means the field is valid.
    /// </summary>
    private string Validate(string columnName)
    {
        var result = string.Empty;

        if (columnName == nameof(RedlineAuthorValue) && string.IsNullOrWhiteSpace(RedlineAuthorValue)
                                                     && _selectedProfile.DefaultAuthorOption == RedlineDefaultAuthorOptions.Custom)
        {
            result = Culture.CompareSelector.Validation_ValueCannotBeEmpty;
        }

        return result;
    }

    /// <summary>
    /// SwapCmd and OpenCmd create a new command on every read; the other commands are built once in
    /// the constructor.
    /// </summary>
    public RelayCommand SwapCmd => new(TrySwap);
    public RelayCommand CloseWindowCommand => _initializeCompareCommand;
    public RelayCommand CompareCommand => _compareCommand;
    public RelayCommand OpenSettingsCmd => _openSettingsCmd;
    public RelayCommand OpenCompareTypeHelpCmd => _openCompareTypeHelpCommand;
    public RelayCommand OpenRecentFilesPaneCommand => _openRecentFilesPaneCommand;
    public RelayCommand OpenCmd => new(Open);

    /// <summary>
    /// No equality guard, so each assignment raises a change notification even when the value is
    /// unchanged.
    /// </summary>
    public bool LeftSourceButtonsEnabled
    {
        get => _leftSourceButtonsEnabled;
        set
        {
            _leftSourceButtonsEnabled = value;
            OnPropertyChanged(nameof(LeftSourceButtonsEnabled));
        }
    }

    public bool RightSourceButtonsEnabled
    {
        get => _rightSourceButtonsEnabled;
        set
        {
            _rightSourceButtonsEnabled = value;
            OnPropertyChanged(nameof(RightSourceButtonsEnabled));
        }
    }

    private Lornetec.CompareRunner.ComparisonOutput OutputSelected
        => _comparisonOutputSelectorViewModel.OutputSelected.ComparisonOutput;

    /// <summary>
    /// A null backing value reads as the Ready text, so the button has a label before any compare.
    /// </summary>
    public string CompareButtonContent
    {
        get => _compareButtonContent ?? Culture.CompareSelector.CompareButton_Ready;
        set => SetProperty(ref _compareButtonContent, value);
    }

    /// <summary>
    /// False while a comparison is starting; otherwise the active layout's child decides, and an
    /// unknown layout allows comparing.
    /// </summary>
    public bool CompareButtonEnabled
    {
        get
        {
            var compareEnabled = !Comparing;

            if (compareEnabled)
            {
                compareEnabled
                    = _layout switch
                    {
                        ComparisonLayout.Single =>
                            SingleCompareSelectorControlViewModel.CanRunCompare,

                        ComparisonLayout.Pairs =>
                            ComparisonPairsSelectorControlViewModel.CanRunCompare,

                        ComparisonLayout.OneToMany =>
                            OneToManySelectorControlViewModel.CanRunCompare,

                        ComparisonLayout.ManyToOne =>
                            OneToManySelectorControlViewModel.CanRunCompare,

                        ComparisonLayout.Timeline  =>
                            TimelineSelectorControlViewModel.CanRunCompare,

                        _ => true
                    };
            }

            return compareEnabled;
        }
    }

    public bool OpenProjectButtonEnabled => !Comparing;

    public bool SwapButtonEnabled => SingleCompareSelectorControlViewModel.SwapButtonEnabled && !Comparing
                                                                                              && IsSingleLayout;

    public bool AllowDropEnabled => !Comparing;

    public bool OpenVisible => _desktopSettingsProvider.LornetecProjectFileExtensionEnabled;

    /// <summary>
    /// Each assignment re-raises every property derived from Comparing, with no equality guard.
    /// </summary>
    public bool Comparing
    {
        get => _comparing;
        set
        {
            _comparing = value;
            OnPropertyChanged(nameof(Comparing));
            OnPropertyChanged(nameof(SwapButtonEnabled));
            OnPropertyChanged(nameof(AllowDropEnabled));
            OnPropertyChanged(nameof(CompareButtonEnabled));
            OnPropertyChanged(nameof(CompareButtonContent));
            OnPropertyChanged(nameof(OpenProjectButtonEnabled));
        }
    }

    /// <summary>
    /// Redline profiles apply only to outputs other than the Lornetec output.
    /// </summary>
    public bool RedlineProfileVisible => OutputSelected != Lornetec.CompareRunner.ComparisonOutput.Lornetec;

    /// <summary>
    /// Requires the profile to allow the author dropdown, the output selector to be visible and the
    /// output to be other than Lornetec.
    /// </summary>
    public bool RedlineDefaultAuthorVisible
        => _selectedProfile.DefaultAuthorLauncherDropdownVisible
           && _comparisonOutputSelectorViewModel.IsVisible
           && OutputSelected != Lornetec.CompareRunner.ComparisonOutput.Lornetec;

    /// <summary>
    /// True when no redline author value is set.
    /// </summary>
    public bool RedlineAuthorPlaceholderVisible => string.IsNullOrEmpty(RedlineAuthorValue);

    /// <summary>
    /// Also raises RedlineAuthorPlaceholderVisible, which depends on this value.
    /// </summary>
    public string? RedlineAuthorValue
    {
        get => _redlineAuthorValue;
        set
        {
            if (value == _redlineAuthorValue)
                return;

            _redlineAuthorValue = value;
            OnPropertyChanged(nameof(RedlineAuthorValue));
            OnPropertyChanged(nameof(RedlineAuthorPlaceholderVisible));
        }
    }

    public string RedlineAuthorPlaceholder => Culture.CompareSelector.UnknownAuthor;

    /// <summary>
    /// Fills the author field from the profile's default-author option and does nothing for Default
    /// or when redline is not licensed. The metadata options take the Single layout's document
    /// metadata and become an empty string in other layouts. The Office options use Word's user
    /// name or initials, with an unknown-author fallback.
    /// </summary>
    private void SeedDefaultFromRedline()
    {
        if (_selectedProfile.DefaultAuthorOption == RedlineDefaultAuthorOptions.Default
            || !_licensedFeatures().RedlineEnabled)
        {
            return;
        }

        var officeUser = _officeFinder.GetInstallationInfo().GetWordUserNameAndInitials();
        var unknownAuthor = Culture.CompareSelector.UnknownAuthor;

        switch (_selectedProfile.DefaultAuthorOption)
        {
            case RedlineDefaultAuthorOptions.LastModified:
                RedlineAuthorValue = IsSingleLayout
                    ? SingleCompareSelectorControlViewModel.GetMetadataDerivedRedlineAuthor(
                          RedlineDefaultAuthorOptions.LastModified)
                      ?? unknownAuthor
                    : string.Empty;
                break;

            case RedlineDefaultAuthorOptions.DocumentAuthor:
                RedlineAuthorValue = IsSingleLayout
                    ? SingleCompareSelectorControlViewModel.GetMetadataDerivedRedlineAuthor(
                          RedlineDefaultAuthorOptions.DocumentAuthor)
                      ?? unknownAuthor
                    : string.Empty;
                break;

            case RedlineDefaultAuthorOptions.Custom:
                RedlineAuthorValue = _selectedProfile.DefaultAuthorCustomOptionValue;
                break;

            case RedlineDefaultAuthorOptions.OfficeUserName:
                RedlineAuthorValue = officeUser.HasValue ? officeUser.Value.Item1 : unknownAuthor;
                break;

            case RedlineDefaultAuthorOptions.OfficeUserInitials:
                RedlineAuthorValue = officeUser.HasValue
                    ? officeUser.Value.Item2
                    : Culture.CompareSelector.UnknownAuthor_Initials;
                break;

            case RedlineDefaultAuthorOptions.Default:
                break;
        }
    }

    /// <summary>
    /// Resolves the author sent with the launch, or null when redline settings are hidden, redline
    /// is disabled or the output is Lornetec. An empty field is re-derived for the metadata and
    /// Custom options. The Office options use the installed user name or initials over the typed
    /// value when Office reports them.
    /// </summary>
    private string? GetRedlineAuthor()
    {
        var features = _licensedFeatures();

        if (!features.RedlineSettingsVisible
            || OutputSelected == Lornetec.CompareRunner.ComparisonOutput.Lornetec
            || !features.RedlineEnabled)
        {
            return null;
        }

        if (_selectedProfile.DefaultAuthorOption == RedlineDefaultAuthorOptions.LastModified
            && string.IsNullOrEmpty(RedlineAuthorValue))
        {
            return IsSingleLayout
                ? SingleCompareSelectorControlViewModel.GetMetadataDerivedRedlineAuthor(
                    RedlineDefaultAuthorOptions.LastModified)
                : null;
        }

        if (_selectedProfile.DefaultAuthorOption == RedlineDefaultAuthorOptions.DocumentAuthor
            && string.IsNullOrEmpty(RedlineAuthorValue))
        {
            return IsSingleLayout
                ? SingleCompareSelectorControlViewModel.GetMetadataDerivedRedlineAuthor(
                    RedlineDefaultAuthorOptions.DocumentAuthor)
                : null;
        }

        if (_selectedProfile.DefaultAuthorOption == RedlineDefaultAuthorOptions.Custom
            && string.IsNullOrEmpty(RedlineAuthorValue))
        {
            return _selectedProfile.DefaultAuthorCustomOptionValue;
        }

        var officeUser = _officeFinder.GetInstallationInfo().GetWordUserNameAndInitials();

        return _selectedProfile.DefaultAuthorOption switch
        {
            RedlineDefaultAuthorOptions.OfficeUserName when officeUser.HasValue => officeUser.Value.Item1,
            RedlineDefaultAuthorOptions.OfficeUserInitials when officeUser.HasValue => officeUser.Value.Item2,
            _ => RedlineAuthorValue
        };
    }

    /// <summary>
    /// Shown only when the OCR default is Ask, OCR is licensed and the output is neither
    /// NativeOffice nor TextOnly.
    /// </summary>
    public bool OcrSectionVisible
        => _desktopSettingsProvider.DefaultOcrOption == OcrUiOption.Ask
            && _licensedFeatures().OcrEnabled
            && !OutputSelected.IsAnyOf(
                Lornetec.CompareRunner.ComparisonOutput.NativeOffice,
                Lornetec.CompareRunner.ComparisonOutput.TextOnly);

    /// <summary>
    /// No Ask entry is listed, which is why the selected value always passes through MapToNonAuto.
    /// </summary>
    public DropDownOptions<OcrUiOption> OcrOptions { get; } = new()
    {
        (OcrUiOption.Auto, Culture.Shared.Auto),
        (OcrUiOption.Yes,  Culture.Shared.Yes),
        (OcrUiOption.No,   Culture.Shared.No),
    };

    /// <summary>
    /// Example: Ask becomes Auto, while Yes, No and Auto pass through unchanged.
    /// </summary>
    private static OcrUiOption MapToNonAuto(OcrUiOption value) =>
        value is OcrUiOption.Ask ? OcrUiOption.Auto : value;

    /// <summary>
    /// The file-type tools are updated only when SetProperty reports an actual change.
    /// </summary>
    public DropDownOption<OcrUiOption> OcrSelected
    {
        get => OcrOptions.GetOption(MapToNonAuto(_selectedOcrOption));
        set
        {
            if (!SetProperty(ref _selectedOcrOption, value.Value))
                return;

            _desktopFileTypesTools.UpdateOcrMode(_selectedOcrOption);
        }
    }

    /// <summary>
    /// Updates the field and notifies without calling UpdateOcrMode, since the change came from
    /// settings.
    /// </summary>
    private void RefocusSelectedOcrProperty(OcrUiOption option)
    {
        _selectedOcrOption = MapToNonAuto(option);
        OnPropertyChanged(nameof(OcrSelected));
    }

    /// <summary>
    /// Loads the profile by name. Outside legal mode it overwrites fields of the returned object in
    /// place before storing it, then re-raises author visibility, which depends on the profile.
    /// </summary>
    private void SeedDefaultFromProfile(string profileName)
    {
        var profile = _redlineProfilesService.GetProfile(profileName);

        if (!_licensedFeatures().IsLegalMode)
        {
            MakeEditableProfileNotDangerous(profile);
        }

        _selectedProfile = profile;
        OnPropertyChanged(nameof(RedlineDefaultAuthorVisible));
    }

    /// <summary>
    /// Resets the markup scheme to the default, clears the custom author, sets the author option to
    /// Default and hides the author dropdown.
    /// </summary>
    private static void MakeEditableProfileNotDangerous(RedlineProfileSettings profile)
    {
        profile.RedlineMarkupScheme = RedlineSettings.Default;
        profile.DefaultAuthorCustomOptionValue = string.Empty;
        profile.DefaultAuthorOption = RedlineDefaultAuthorOptions.Default;
        profile.DefaultAuthorLauncherDropdownVisible = false;
    }

    /// <summary>
    /// ComparisonType always comes from the output selector, while Action and Files come from the
    /// given descriptor when there is one. Files otherwise defaults to a one-element list holding
    /// the default file type. The remaining options come from the profile, the OCR selection, the
    /// session and desktop settings.
    /// </summary>
    private ComparisonLaunchSettings BuildSessionLaunchSettings(
        CompareDescriptor? compareDescriptor)
    {
        var resolved = new CompareDescriptor(
            Lornetec.CompareRunner.ComparisonOutput.Lornetec,
            default(ExporterId))
        {
            ComparisonType = OutputSelected,
            Action = compareDescriptor?.Action ?? default(ExporterId),
            Files = compareDescriptor?.Files ??
                    new[] { default(CompareFileType) }.AsImmutableValueList()
        };

        return new ComparisonLaunchSettings(
            CompareSelectorSessionId,
            _selectedProfile.ToRedlineProfile(),
            resolved,
            _desktopSettingsProvider.SuppressCellRevisionMarkersEnabled,
            _selectedOcrOption,
            GetRedlineAuthor(),
            _sessionSettings.HideChanges,
            BulkCompareOn,
            false,
            _desktopSettingsProvider.PreserveWordCommentsInPdfConversion,
            _desktopSettingsProvider.StripPdfLineNumbersGlobal,
            _desktopSettingsProvider.WordOpenMode);
    }

    /// <summary>
    /// Keeps the user's current two Single files and appends the stashed files beyond index 1.
    /// Example: stash [a,b,c] with live [a,x] gives [a,x,c], while live [a,b] returns the stash
    /// itself. A missing live file becomes a null entry, and a null stash returns the live files.
    /// </summary>
    internal static IList<IInputFile> MergeSingleModeFilesWithStash(
        IList<IInputFile>? stash,
        IList<IInputFile> currentSingleFiles)
    {
        if (stash is null)
        {
            return currentSingleFiles;
        }

        var live0 = currentSingleFiles.ElementAtOrDefault(0);
        var live1 = currentSingleFiles.ElementAtOrDefault(1);

        if (ReferenceEquals(live0, stash.ElementAtOrDefault(0))
            && ReferenceEquals(live1, stash.ElementAtOrDefault(1)))
        {
            return stash;
        }

        var merged = new List<IInputFile> { live0, live1 };
        merged.AddRange(stash.Skip(2));

        return merged;
    }

    /// <summary>
    /// Restores the button, starts a fresh session (HideChanges off) and resets the output session
    /// choice. Inputs are cleared only when the setting asks for it, after which the author is
    /// recomputed for the empty selection.
    /// </summary>
    private void ResetAfterInitiatingComparison()
    {
        Comparing = false;
        CompareButtonContent = Culture.CompareSelector.CompareButton_Ready;

        _sessionSettings = new NonPersistentSettings(false);
        _comparisonOutputSelectorViewModel.ResetSessionSelection();

        if (!_desktopSettingsProvider.ClearFilesAfterCompare)
        {
            return;
        }

        ClearAllInputs();
        SeedDefaultFromRedline();
    }

    /// <summary>
    /// The Single sides are cleared directly, the multi-file views through the dispatcher; the
    /// stash is dropped so a later layout switch cannot bring cleared files back.
    /// </summary>
    private void ClearAllInputs()
    {
        LeftFileSelectorControlViewModel.Clear();
        RightFileSelectorControlViewModel.Clear();

        _dispatcher.Run(() => ComparisonPairsSelectorControlViewModel.RemoveAll());
        _dispatcher.Run(() => OneToManySelectorControlViewModel.RemoveAll());
        _dispatcher.Run(() => TimelineSelectorControlViewModel.RemoveAll());

        _singleModeFileStash = null;
    }

    /// <summary>
    /// Raised through the dispatcher; subscribers of CloseWindowRequested decide how the window
    /// closes.
    /// </summary>
    private void CloseWindow()
    {
        _dispatcher.Run(() => CloseWindowRequested?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    /// Orders a local file selection through the version service, passing a format string for
    /// reporting errors found during the analysis.
    /// </summary>
    public FlatOrdering ApplyVersionOrdering(List<IInputFile> files) =>
        _versionOrdering.OrderFlatSafely(
            files, Log, "local file selection", Culture.CompareSelector.SmartOrdering_ErrorDuringAnalysis_Format);
}
