/*
 * Backs the settings window: it holds the child settings view models passed to the constructor,
 * tracks the selected tab, and exposes commands for tab switching, deactivation and update checks.
 * Several properties read and write FeatureConfigurationRegistry values directly, so changes are
 * stored as soon as a binding sets them. Update checking runs CheckForUpdate on a thread-pool
 * task, which drives VelopackUpdater, shows dialogs, and passes change notifications for the
 * button text and enabled state to the dispatcher wrapper. Handlers for the shared
 * Updater.UpdaterState events are attached in the constructor and removed in Dispose, and
 * WindowLoaded starts two independent background jobs.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.Dms;
using ExportInitialDirectoryPolicy = Lornetec.Dms.ExportInitialDirectoryPolicy;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.Licensing;
using Lornetec.CompareTool.SettingsUi.AddInsSettings;
using Lornetec.CompareTool.SettingsUi.CloudStorageSettings;
using Lornetec.CompareTool.SettingsUi.InternalSettings;
using Lornetec.CompareTool.SettingsUi.LicensingSettings;
using Lornetec.CompareTool.SettingsUi.PreviewSettings;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.SettingsUi.RedlineSettings;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using Lornetec.CompareTool.SettingsUi.WebSettings;
using Lornetec.CompareTool.Setup;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WPF;
using log4net;
using SemanticVersion = Velopack.SemanticVersion;
using System;
using System.Configuration;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Globalization;
using System.Threading.Tasks;
using Lornetec.Velopack;

#nullable enable

namespace Lornetec.CompareTool.SettingsUi
{
    /// <summary>
    /// Call Dispose when the window closes so the handlers attached to Updater.UpdaterState are
    /// removed. Until then those events keep a reference to this instance and keep calling its
    /// handlers.
    /// </summary>
    public class SettingsWindowViewModel : LornetecViewModelBase, IDisposable
    {
        /// <summary>
        /// GetCurrentMethod inside a static field initializer returns the type's static
        /// initializer, so DeclaringType resolves to this class and the logger is named after it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        private readonly IDispatcherWrapper _dispatcher;
        private readonly IDialogService _dialogService;
        private readonly IOnboardingDialogService _onboardingDialogService;
        private readonly IUpdateProgressDialogService _updateProgressDialogService;
        private readonly SettingsState _settingsState;
        private readonly LicenseValidator _licenseValidator;
        /// <summary>
        /// Guards Dispose(bool) so the event handlers are detached only once, however many times
        /// Dispose is called.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Starts false. ShowDebugToolsCommand only ever sets it to true, but the public
        /// ShowDebugTools setter can also clear it.
        /// </summary>
        private bool _showDebugTools;
        private readonly WebFrameHostFactory _webFrameHostFactory;
        /// <summary>
        /// Nullable because Dispose clears it. Every use in this class goes through the
        /// null-conditional operator, so calls after disposal do nothing.
        /// </summary>
        private WebSettingsViewModel? _webSettingsViewModel;
        private readonly DmsSettingsUserControlViewModel _dmsSettingsUserControlViewModel;
        private readonly AddInsSettingsViewModel _addInsSettingsViewModel;
        private readonly InternalSettingsViewModel _internalSettingsViewModel;
        private readonly LicensingSettingsViewModel _licensingSettingsViewModel;
        private readonly RedlineProfilesViewModel _redlineProfilesViewModel;
        private readonly TroubleshootingSettingsViewModel _troubleshootingSettingsViewModel;
        private readonly PreviewSettingsViewModel _previewSettingsViewModel;
        private readonly QuickCompareSettingsViewModel _quickCompareSettingsViewModel;
        public IDesktopSettingsProvider DesktopSettingsProvider => _desktopSettingsProvider;
        public WebFrameHostFactory WebFrameHostFactory => _webFrameHostFactory;
        public WebSettingsViewModel? WebSettingsViewModel
        {
            get => _webSettingsViewModel;
            private set => _webSettingsViewModel = value;
        }

        /// <summary>
        /// Store every dependency and build the commands before the factory call at the end. That
        /// call casts ShowDebugToolsCommand to SafeCommand, so it relies on the command being
        /// assigned first. If it ran earlier, the property would still be null and the factory
        /// would receive null.
        /// </summary>
        public SettingsWindowViewModel(
            LicenseValidator licenseValidator,
            IOnboardingDialogService onboardingDialogService,
            IDialogService dialogService,
            IUpdateProgressDialogService updateProgressDialogService,
            IWindowConfigurationProvider windowConfigurationProvider,
            DmsSettingsUserControlViewModel dmsSettingsUserControlViewModel,
            AddInsSettingsViewModel addInsSettingsViewModel,
            InternalSettingsViewModel internalSettingsViewModel,
            LicensingSettingsViewModel licensingSettingsViewModel,
            RedlineProfilesViewModel redlineProfilesViewModel,
            TroubleshootingSettingsViewModel troubleshootingSettingsViewModel,
            PreviewSettingsViewModel previewSettingsViewModel,
            QuickCompareSettingsViewModel quickCompareSettingsView,
            IDesktopSettingsProvider desktopSettingsProvider,
            IDispatcherWrapper dispatcherWrapper,
            SettingsState settingsState,
            SettingsWindowViewModelFactory factory,
            WebFrameHostFactory webFrameHostFactory
            ) : base(windowConfigurationProvider)
        {
            log.Debug("Settings Window View Model Constructed");

            _dmsSettingsUserControlViewModel = dmsSettingsUserControlViewModel;
            _addInsSettingsViewModel = addInsSettingsViewModel;
            _internalSettingsViewModel = internalSettingsViewModel;
            _licensingSettingsViewModel = licensingSettingsViewModel;
            _redlineProfilesViewModel = redlineProfilesViewModel;
            _troubleshootingSettingsViewModel = troubleshootingSettingsViewModel;
            _previewSettingsViewModel = previewSettingsViewModel;
            _quickCompareSettingsViewModel = quickCompareSettingsView;

            _licenseValidator = licenseValidator;
            _onboardingDialogService = onboardingDialogService;
            _dialogService = dialogService;
            _updateProgressDialogService = updateProgressDialogService;
            _desktopSettingsProvider = desktopSettingsProvider;
            _dispatcher = dispatcherWrapper;
            _settingsState = settingsState;
            _webFrameHostFactory = webFrameHostFactory;

            // Starts with no check running, so CheckForUpdateCommand is enabled unless the updater
            // already reports an update in progress.
            _isCheckingForUpdate = false;

            // Reads the product name from the version resource of the App assembly file. The
            // null-forgiving operator assumes that resource defines a product name.
            ProductName = FileVersionInfo.GetVersionInfo(typeof(App).Assembly.Location).ProductName!;

            DeactivateCommand = new SafeCommand(_ => DeactivateAndRestart(), _ => true);
            // RelayCommand only re-runs this CanExecute predicate when NotifyCanExecuteChanged is
            // called. That is why every change to _isCheckingForUpdate or to the update state is
            // followed by such a call. The returned task is discarded, so CheckForUpdate catches
            // its own exceptions.
            CheckForUpdateCommand = new RelayCommand(
                () => { _ = Task.Run(CheckForUpdate); },
                // Disable the update button when the update process is in progress or check is in progress
                () => !_isCheckingForUpdate && !IsUpdateInProgress
                );

            ShowDebugToolsCommand = new SafeCommand(_ => ShowDebugToolsTab(), _ => true);
            // Each tab command assigns SelectedTab only when it differs. The setter then raises
            // the matching TabXxxSelected flags that the view binds to.
            GeneralSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.General) SelectedTab = Tabs.General; }, _ => true);
            QuickCompareSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.QuickCompare) SelectedTab = Tabs.QuickCompare; }, _ => true);
            PreferencesSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Preferences) SelectedTab = Tabs.Preferences; }, _ => true);
            MarkupSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Markup) SelectedTab = Tabs.Markup; }, _ => true);
            AddInsSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.AddIns) SelectedTab = Tabs.AddIns; }, _ => true);
            DmsSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Dms) SelectedTab = Tabs.Dms; }, _ => true);
            TroubleshootingSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Troubleshooting) SelectedTab = Tabs.Troubleshooting; }, _ => true);
            ExperimentalSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Experimental) SelectedTab = Tabs.Experimental; }, _ => true);
            LicensingSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Licensing) SelectedTab = Tabs.Licensing; }, _ => true);
            PreviewSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Preview) SelectedTab = Tabs.Preview; }, _ => true);
            ViewerSelectedCmd = new SafeCommand(_ => { if (SelectedTab != Tabs.Viewer) SelectedTab = Tabs.Viewer; }, _ => true);
            // Goes through the IsPreviewTabVisible setter, which stores the flag in
            // FeatureConfigurationRegistry rather than in a field here.
            ShowPreviewCommand = new SafeCommand(_ => { IsPreviewTabVisible = true; }, _ => true);

            // Copied once at construction. RedlineSettingsVisible raises no change notification,
            // so later provider changes do not reach the view.
            RedlineSettingsVisible = _desktopSettingsProvider.RedlineSettingsVisible;

            // These handlers must be detached in Dispose(bool) with the same method groups, or
            // this instance stays referenced by the updater state.
            Updater.UpdaterState.UpdateStateChanged += UpdaterState_UpdateStateChanged;
            Updater.UpdaterState.UpdateFinished += UpdaterState_UpdateFinished;

            // Fetch WebSettingsViewModel from the factory instance
            WebSettingsViewModel = factory.GetOrCreateWebSettingsViewModel((SafeCommand)ShowDebugToolsCommand);
        }

        public string Title => "Settings";

        /// <summary>
        /// When the updater finishes, the staged-update flag may have changed. Refresh
        /// AppAwaitsRestart and the button text, and re-evaluate whether the check command can run.
        /// </summary>
        private void UpdaterState_UpdateFinished(object? sender, EventArgs e)
        {
            _dispatcher.Run(() =>
                {
                    OnPropertyChanged(nameof(AppAwaitsRestart));
                    OnPropertyChanged(nameof(CheckForUpdateText));
                    CheckForUpdateCommand.NotifyCanExecuteChanged();
                });
        }

        /// <summary>
        /// Refreshes everything derived from the updater state: the progress flag, button text,
        /// version string and release channel. It also re-evaluates CanExecute, because
        /// IsUpdateInProgress takes part in it.
        /// </summary>
        private void UpdaterState_UpdateStateChanged(object? sender, UpdateStateChangedEventArgs e)
        {
            _dispatcher.Run(() =>
                {
                    OnPropertyChanged(nameof(IsUpdateInProgress));
                    OnPropertyChanged(nameof(CheckForUpdateText));
                    OnPropertyChanged(nameof(Version));
                    OnPropertyChanged(nameof(ReleaseChannel));
                    CheckForUpdateCommand.NotifyCanExecuteChanged();
                });
        }

        /// <summary>
        /// Override window title to add Settings label
        /// </summary>
        public override string WindowTitle => $"Settings - {base.WindowTitle}";

        public ICommand ShowDebugToolsCommand { get; }

        public ICommand ShowPreviewCommand { get; }
        /// <summary>
        /// Expression-bodied, so every read of this property creates a new RelayCommand that calls
        /// WindowLoaded.
        /// </summary>
        public RelayCommand WindowLoadedCommand => new RelayCommand(WindowLoaded);
        /// <summary>
        /// The setter has no equality check, so every assignment raises both notifications. It also
        /// forwards the value to WebSettingsViewModel, when one exists, to show or hide its
        /// experimental section.
        /// </summary>
        public bool ShowDebugTools
        {
            get => _showDebugTools;
            set
            {
                _showDebugTools = value;
                OnPropertyChanged(nameof(ShowDebugTools));
                // Notify the binding that the internal tools activated state has changed
                OnPropertyChanged(nameof(ShowInternalToolsActivator));
                
                // Propagate development features visibility to WebSettingsViewModel
                WebSettingsViewModel?.SetShowExperimentalSection(value);
            }
        }

        /// <summary>
        /// Mirrors ShowDebugTools. The ShowDebugTools setter raises its change notification as
        /// well.
        /// </summary>
        public bool ShowInternalToolsActivator => ShowDebugTools;

        /// <summary>
        /// Has no backing field: the value lives in
        /// FeatureConfigurationRegistry.PreviewSettingsEnabled. The setter returns early when the
        /// stored value already matches, so it neither writes nor notifies.
        /// </summary>
        public bool IsPreviewTabVisible
        {
            get => FeatureConfigurationRegistry.PreviewSettingsEnabled.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.PreviewSettingsEnabled.Value)
                {
                    return;
                }

                FeatureConfigurationRegistry.PreviewSettingsEnabled.Value = value;
                OnPropertyChanged(nameof(IsPreviewTabVisible));
            }
        }

        /// <summary>
        /// Both jobs run on the thread pool in parallel with no ordering between them. Their tasks
        /// are discarded, so the window does not wait for either one.
        /// </summary>
        private void WindowLoaded()
        {
            _ = Task.Run(ShowRemove_RunOut_Visibility);
            _ = Task.Run(PreInitializeWebSettingsViewModel);
        }

        private void ShowDebugToolsTab()
        {
            ShowDebugTools = true;
        }

        /// <summary>
        /// For MSI installs this returns without touching the add-ins view model. Otherwise, when a
        /// context-menu action can be registered, it checks the user-scope context menu entry and
        /// stores the negated result as the extension-installation flag. For example, if
        /// VerifyContextMenuFileEntry returns true, the flag becomes false.
        /// </summary>
        private void ShowRemove_RunOut_Visibility()
        {
            log.Debug("Settings Window View Model Constructed");

            if (AppInstall.AppInstaller == AppInstall.InstallerType.Msi)
            {
                return;
            }

            if (WindowsUtils.CanRegisterContextMenuAction())
            {
                var missingFileExplorerExtensionEntryInfos = WindowsShell.VerifyContextMenuFileEntry(SetupShared.InstallScope.User);
                var extensionInstallationEnabled = !missingFileExplorerExtensionEntryInfos;

                // This method runs from Task.Run, so the assignment to the bound view model is
                // handed to the dispatcher wrapper.
                _dispatcher.Run(() =>
                    {
                        AddInsSettingsViewModel.IsFileExplorerExtensionInstallationEnabled = extensionInstallationEnabled;
                    });
            }
        }


        public ICommand DeactivateCommand { get; }
        public IRelayCommand CheckForUpdateCommand { get; }

        /// <summary>
        /// Determines whether the Update button should be visible.
        /// Based on whether VelopackUpdateBucket is configured.
        /// </summary>
        public bool IsUpdateButtonVisible => !string.IsNullOrEmpty(ConfigurationManager.AppSettings["VelopackUpdateBucket"] ?? string.Empty);

        public bool IsUpdateInProgress => Updater.UpdaterState.IsUpdateInProgress;

        public string ProductName { get; }

        /// <summary>
        /// Prefixes the normalized semantic version with "v". For example, a current version of
        /// 1.2.3 is shown as "v1.2.3".
        /// </summary>
        public string Version =>  $"v{VersionProvider.CurrentVersion.ToNormalizedString()}";

        /// <summary>
        /// The Win channel shows as an empty string. Any other channel is looked up by its value in
        /// UpdaterHelper.UserFriendlyNameDictionary.
        /// </summary>
        public string ReleaseChannel
        {
            get
            {
                var releaseChannel = VersionProvider.CurrentReleaseChannel;
                return releaseChannel switch
                {
                    Velopack.ReleaseChannel.Win => string.Empty,
                    _ => UpdaterHelper.UserFriendlyNameDictionary[releaseChannel]
                };
            }
        }

        /// <summary>
        /// Written by CheckForUpdate on a thread-pool task. Read by the command's CanExecute
        /// predicate and by CheckForUpdateText.
        /// </summary>
        private bool _isCheckingForUpdate;

        /// <summary>
        /// Checked in a fixed priority: an update in progress wins, then a staged update, then a
        /// running check, then the default text. For example, with a staged update and no
        /// AvailableVersion the text is "Switch to new version".
        /// </summary>
        public string CheckForUpdateText
        {
            get
            {
                if (IsUpdateInProgress)
                    return Lornetec.Culture.Settings.CheckForUpdateText_Updating;

                if (AppAwaitsRestart)
                    return "Switch to " + (VersionProvider.AvailableVersion?.ToNormalizedString() ?? "new version");

                return _isCheckingForUpdate
                    ? Lornetec.Culture.Settings.CheckForUpdateText_Checking
                    :  Lornetec.Culture.Settings.CheckForUpdateText_Default;
            }
        }

        /// <summary>
        /// True once the updater reports a staged update. CheckForUpdateText and CheckForUpdate
        /// both branch on it.
        /// </summary>
        public bool AppAwaitsRestart => Updater.UpdaterState.HasStagedUpdate;

        /// <summary>
        /// Runs on a thread-pool task started by CheckForUpdateCommand. It rejects re-entry, tells
        /// the user when an update is already running, and restarts into a staged update. It then
        /// sets the checking flag, asks Velopack for the newest version, and either offers the
        /// update or reports that none is needed. The inner finally always clears the flag and
        /// re-enables the button. The outer catch is the last stop for failures, because the caller
        /// discards the task.
        /// </summary>
        private async Task CheckForUpdate()
        {
            try
            {
                // Second guard beside CanExecute, in case the command is invoked again before its
                // enabled state has refreshed.
                if (_isCheckingForUpdate)
                {
                    return;
                }

                if (IsUpdateInProgress)
                {
                    _dialogService.Info(Lornetec.Culture.Messages.Update_InProgress, GetType());
                    return;
                }

                var updater = new VelopackUpdater(null);

                // When an update is already staged, the app is restarted through the dispatcher
                // wrapper. A failing restart is logged and shown as an error dialog instead of
                // propagating.
                if (AppAwaitsRestart)
                {
                    try
                    {
                        _dispatcher.Run(() => updater.RestartApp());
                    }
                    catch (Exception restartException)
                    {
                        var errorMsg = Lornetec.Culture.Messages.Update_FailedToRestart;
                        log.Error(errorMsg, restartException);
                        _dialogService.Error(errorMsg, GetType());
                    }
                }

                // Set the flag before notifying, so the refreshed button shows the checking text
                // and CanExecute evaluates to false while the request runs.
                _isCheckingForUpdate = true;
                _dispatcher.Run(() =>
                {
                    OnPropertyChanged(nameof(CheckForUpdateText));
                    CheckForUpdateCommand.NotifyCanExecuteChanged();
                });

                try
                {
                    // ConfigureAwait(false) lets the continuation run on any thread-pool thread,
                    // which is why the notifications that follow are passed to the dispatcher
                    // wrapper.
                    var newAvailableUpdateVersion = await updater.CheckForUpdateAndReturnNewestAvailableVersion()
                        .ConfigureAwait(false);

                    // A non-null result means a newer version exists, and the user is asked
                    // whether to install it. Null means the app is current.
                    if (newAvailableUpdateVersion != null)
                    {
                        log.Info($"New version found ({newAvailableUpdateVersion.ToNormalizedString()})");
                        DisplayUpdateChoiceDialog(VersionProvider.CurrentVersion, newAvailableUpdateVersion,
                            updater);
                    }
                    else
                    {
                        _dispatcher.Run(() =>
                        {
                            OnPropertyChanged(nameof(CheckForUpdateText));
                            _dialogService.Info(Lornetec.Culture.Messages.Update_NotNeeded, GetType());
                        });
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to check for updates.", ex);
                    // The error text is built from the exception and a placeholder argument and is
                    // then shown in an error dialog.
                    var errorMsg = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Update_Check_Error_Format, ex,
                        "{{CONTACT_PLACEHORDER}}");
                    _dialogService.Error(errorMsg, GetType());
                }
                finally
                {
                    // Runs after success, no update and failure alike, so the button leaves the
                    // checking state and becomes clickable again.
                    _isCheckingForUpdate = false;
                    _dispatcher.Run(() =>
                    {
                        OnPropertyChanged(nameof(CheckForUpdateText));
                        CheckForUpdateCommand.NotifyCanExecuteChanged();
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as those from the in-progress
                // dialog or updater construction. These are only logged, because nothing awaits
                // this task.
                log.Error("Failed to check for updates.", ex);
            }
        }

        /// <summary>
        /// Formats the question with the new version first and the current version second, matching
        /// Update_Question_Format. The nullable answer starts an update only when it is exactly
        /// true. Answering "later" or closing the dialog leaves everything unchanged.
        /// </summary>
        private void DisplayUpdateChoiceDialog(SemanticVersion currentVersion, SemanticVersion newAvailableVersion,
            VelopackUpdater velopackUpdater)
        {
            var question = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Update_Question_Format,
                newAvailableVersion, currentVersion);
            var result = _dialogService.AskYesNoQuestion(
                question,
                GetType(),
                Lornetec.Culture.Messages.Update_Action_UpdateNow,
                Lornetec.Culture.Messages.Update_Action_UpdateLater);
            if (result == true)
            {
                log.Info("Setup update flag.");
                _updateProgressDialogService.UpdateAndRestart(velopackUpdater, typeof(SettingsWindowViewModel));
            }
        }

        /// <summary>
        /// Asks for confirmation first and only proceeds on an explicit true. Exceptions from the
        /// dialog itself are handed to ExceptionsPubSub instead of escaping the command.
        /// </summary>
        private void DeactivateAndRestart()
        {
            try
            {
                var result = _dialogService.AskYesNoQuestion(Lornetec.Culture.Messages.Confirm_DeactivateDesktop, GetType());
                if (result == true)
                {
                    // The deactivation sequence runs on a separate thread started by SafetyUtils,
                    // so the command returns right after the dialog closes.
                    SafetyUtils.StartThreadWithExceptionCatching(DeactivateAndShowLicensingForm);
                }
            }
            catch (Exception ex)
            {
                ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.Error);
            }
        }

        /// <summary>
        /// The order matters: the license is deactivated, the stored product key is cleared, all
        /// shells are asked to close, and only then is the activation dialog shown. As a result,
        /// that dialog opens with no activated key saved.
        /// </summary>
        private void DeactivateAndShowLicensingForm()
        {
            _licenseValidator.Deactivate();
            SensitiveConfigurationRegistry.ActivatedProductKey.Value = string.Empty;

            // WeakReferenceMessenger delivers this message to every recipient registered for
            // CloseAllShellsMessage.
            WeakReferenceMessenger.Default.Send(new CloseAllShellsMessage());
            _onboardingDialogService.ShowActivationDialogForm();
        }

        public DmsSettingsUserControlViewModel DmsSettingsUserControlViewModel => _dmsSettingsUserControlViewModel;

        public AddInsSettingsViewModel AddInsSettingsViewModel => _addInsSettingsViewModel;

        public InternalSettingsViewModel InternalSettingsViewModel => _internalSettingsViewModel;

        public LicensingSettingsViewModel LicensingSettingsViewModel => _licensingSettingsViewModel;

        /// <summary>
        /// Pairs each export directory policy with its localized label for the drop-down. GetOption
        /// in SelectedExportPolicyOptions finds the entry by policy value.
        /// </summary>
        public DropDownOptions<ExportInitialDirectoryPolicy> ExportPolicyOptions { get; } = new()
        {
            (ExportInitialDirectoryPolicy.Older, Lornetec.Culture.Settings.General_ExportPolicy_OlderFilePath),
            (ExportInitialDirectoryPolicy.Newer, Lornetec.Culture.Settings.General_ExportPolicy_NewerFilePath),
            (ExportInitialDirectoryPolicy.None, Lornetec.Culture.Settings.General_ExportPolicy_DefaultMyDocuments),
            (ExportInitialDirectoryPolicy.PreviousLocation, Lornetec.Culture.Settings.General_ExportPolicy_PreviousLocation),
        };

        /// <summary>
        /// Initialized once from the registry when the instance is created. Changes made to the
        /// registry elsewhere afterwards are not picked up.
        /// </summary>
        private ExportInitialDirectoryPolicy _selectedExportPolicy = FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value;
        /// <summary>
        /// A null selection, which a drop-down can send while it resets, is ignored, and so is a
        /// repeat of the current policy. Any other choice updates both the field and
        /// FeatureConfigurationRegistry before notifying.
        /// </summary>
        public DropDownOption<ExportInitialDirectoryPolicy> SelectedExportPolicyOptions
        {
            get => ExportPolicyOptions.GetOption(_selectedExportPolicy);
            set
            {
                if (value == null) return;
                if (_selectedExportPolicy == value.Value) return;
                _selectedExportPolicy = value.Value;
                FeatureConfigurationRegistry.ExportInitialDirectoryPolicy.Value = value.Value;
                OnPropertyChanged(nameof(SelectedExportPolicyOptions));
            }
        }

        /// <summary>
        /// Like IsPreviewTabVisible, this reads and writes
        /// FeatureConfigurationRegistry.InternalFeaturesEnabled directly and skips the write and
        /// notification when the value is unchanged.
        /// </summary>
        public bool IsInternalTabVisible
        {
            get => FeatureConfigurationRegistry.InternalFeaturesEnabled.Value;
            set
            {
                if (value == FeatureConfigurationRegistry.InternalFeaturesEnabled.Value)
                {
                    return;
                }

                FeatureConfigurationRegistry.InternalFeaturesEnabled.Value = value;
                OnPropertyChanged(nameof(IsInternalTabVisible));
            }
        }

        public LicenseValidator LicenseValidator => _licenseValidator;

        public RedlineProfilesViewModel RedlineProfilesViewModel => _redlineProfilesViewModel;

        public TroubleshootingSettingsViewModel TroubleshootingSettingsViewModel => _troubleshootingSettingsViewModel;

        public PreviewSettingsViewModel PreviewSettingsViewModel => _previewSettingsViewModel;

        public QuickCompareSettingsViewModel QuickCompareSettingsViewModel => _quickCompareSettingsViewModel;
        public ICommand GeneralSelectedCmd { get; }
        public ICommand QuickCompareSelectedCmd { get; }
        public ICommand PreferencesSelectedCmd { get; }
        public ICommand MarkupSelectedCmd { get; }
        public ICommand AddInsSelectedCmd { get; }
        public ICommand DmsSelectedCmd { get; }
        public ICommand TroubleshootingSelectedCmd { get; }
        public ICommand ExperimentalSelectedCmd { get; }
        public ICommand LicensingSelectedCmd { get; }
        public ICommand PreviewSelectedCmd { get; }
        public ICommand ViewerSelectedCmd { get; }

        private Tabs _selectedTab = Tabs.General;
        /// <summary>
        /// Starts on General. The setter raises SelectedTab and all eleven TabXxxSelected flags,
        /// because each flag is computed from it. A new Tabs member needs its own flag property and
        /// a notification here.
        /// </summary>
        public Tabs SelectedTab
        {
            get => _selectedTab;
            set
            {
                if (_selectedTab == value)
                {
                    return;
                }

                _selectedTab = value;
                OnPropertyChanged(nameof(SelectedTab));
                OnPropertyChanged(nameof(TabGeneralSelected));
                OnPropertyChanged(nameof(TabPreferencesSelected));
                OnPropertyChanged(nameof(TabAddInsSelected));
                OnPropertyChanged(nameof(TabMarkupSelected));
                OnPropertyChanged(nameof(TabDmsSelected));
                OnPropertyChanged(nameof(TabLicensingSelected));
                OnPropertyChanged(nameof(TabTroubleshootingSelected));
                OnPropertyChanged(nameof(TabExperimentalSelected));
                OnPropertyChanged(nameof(TabPreviewSelected));
                OnPropertyChanged(nameof(TabQuickCompareSelected));
                OnPropertyChanged(nameof(TabViewerSelected));
            }
        }
        /// <summary>
        /// Each flag compares SelectedTab with one member. Exactly one is true at a time, and the
        /// view binds tab highlighting to it.
        /// </summary>
        public bool TabGeneralSelected => SelectedTab == Tabs.General;
        public bool TabPreferencesSelected => SelectedTab == Tabs.Preferences;
        public bool TabAddInsSelected => SelectedTab == Tabs.AddIns;
        public bool TabMarkupSelected => SelectedTab == Tabs.Markup;
        public bool TabDmsSelected => SelectedTab == Tabs.Dms;
        public bool TabLicensingSelected => SelectedTab == Tabs.Licensing;
        public bool TabTroubleshootingSelected => SelectedTab == Tabs.Troubleshooting;
        public bool TabExperimentalSelected => SelectedTab == Tabs.Experimental;
        public bool TabPreviewSelected => SelectedTab == Tabs.Preview;
        public bool TabQuickCompareSelected => SelectedTab == Tabs.QuickCompare;
        public bool TabViewerSelected => SelectedTab == Tabs.Viewer;

        private bool _redlineSettingsVisible = false;
        /// <summary>
        /// Plain field with no change notification. The constructor sets it from the desktop
        /// settings provider.
        /// </summary>
        public bool RedlineSettingsVisible
        {
            get => _redlineSettingsVisible;
            set => _redlineSettingsVisible = value;
        }

        /// <summary>
        /// These read the desktop settings provider on every access and raise no change
        /// notifications of their own.
        /// </summary>
        public bool SbsSettingsVisible => _desktopSettingsProvider.IsSideBySideComparisonTypeEnabled;

        public bool IsIntegrationTabVisible => _desktopSettingsProvider.IsSettingsIntegrationTabVisible;

        public bool IsOneClickTabVisible => !_desktopSettingsProvider.HideOneClickTab;

        /// <summary>
        /// Standard dispose pattern: the real work is in Dispose(bool), and finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The default value of a Tabs field is General, which matches the initial _selectedTab.
        /// </summary>
        public enum Tabs
        {
            General,
            Preferences,
            AddIns,
            Markup,
            Dms,
            Licensing,
            Troubleshooting,
            Experimental,
            Preview,
            QuickCompare,
            Viewer
        }

        /// <summary>
        /// Detaches the updater handlers and drops the web settings view model only when called
        /// from Dispose. _disposed is set in every case, so a second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                log.Info("Disposing SettingsWindowViewModel");
                Updater.UpdaterState.UpdateStateChanged -= UpdaterState_UpdateStateChanged;
                Updater.UpdaterState.UpdateFinished -= UpdaterState_UpdateFinished;

                // After this, PreInitializeWebSettingsViewModel and the ShowDebugTools setter see
                // null and skip their calls.
                WebSettingsViewModel = null;
                log.Info("SettingsWindowViewModel disposed");
            }

            _disposed = true;
        }
        
        /// <summary>
        /// Pre-initializes WebSettingsViewModel in background
        /// before the user navigates to the WebSettings tab.
        /// </summary>
        private void PreInitializeWebSettingsViewModel()
        {
            try
            {
                log.Info("Pre-initializing WebSettingsViewModel in background");
                WebSettingsViewModel?.Initialize();
                log.Info("WebSettingsViewModel pre-initialization complete");
            }
            catch (Exception ex)
            {
                log.Error("Failed to pre-initialize WebSettingsViewModel", ex);
            }
        }
    }
}
