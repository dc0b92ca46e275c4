/*
 * Backs a settings page for document-management integrations. Most boolean toggles read and write
 * FeatureConfigurationRegistry entries directly, call SettingsState.TriggerSettingsChanged only
 * when the value actually changes, and raise PropertyChanged for themselves and the display
 * properties that depend on them. A registry entry that is read-only counts as locked by group
 * policy, which swaps tooltips for the "configured by admin" text. The largest part keeps a list
 * of iManage endpoints filled from policy, then from user storage, then from a built-in cloud URL.
 * Each add, delete or default change rewrites the whole list through IImanageEndpointStore, and
 * the default is remembered as the store's selected endpoint.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.AppInsights;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Updater;
using Lornetec.Culture;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.SharePoint;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WPF;
using System.ComponentModel;

namespace Lornetec.CompareTool.SettingsUi.CloudStorageSettings
{
    using Settings = Lornetec.Culture.Settings;

    #pragma warning disable MVVMTK0034
    /// <summary>
    /// View model behind the DMS settings user control; it implements IDataErrorInfo so WPF
    /// bindings can ask it to validate the port field.
    /// </summary>
    public class DmsSettingsUserControlViewModel : LornetecViewModelBase, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Performs iManage connect, disconnect and connection tests for a given endpoint URL; its
        /// Connected flag and UserIdentity drive the status texts.
        /// </summary>
        private readonly IImanageService _imanageService;
        private readonly ISharePointService _sharePointService;
        private readonly IDialogService _dialogService;
        private readonly INetDocsSession _netDocsSession;
        /// <summary>
        /// Persists the user endpoint list and the selected (default) endpoint, and reports whether
        /// policy forces a fixed endpoint list.
        /// </summary>
        private readonly IImanageEndpointStore _endpointStore;
        private readonly KnowledgeBaseService _knowledgeBaseService;
        private readonly SettingsState _settingsState;

        /// <summary>
        /// True while a connect or connection test is running; LoginButtonContent switches its text
        /// on it.
        /// </summary>
        private bool _isConnecting;
        /// <summary>
        /// Starts true so the clear-authorization button is enabled when the page opens; it goes
        /// false only during a SharePoint logout.
        /// </summary>
        private bool _isClearAuthAvailable = true;
        /// <summary>
        /// Cached iManage logging state; null means it has not been read from Windows yet, so the
        /// first getter call loads it.
        /// </summary>
        private bool? _logging;
        /// <summary>
        /// Backs IDataErrorInfo.Error.
        /// </summary>
        private readonly string _generalValidationMessage;
        private readonly string _configuredByAdmin = Settings.ConfiguredByAdmin;
        /// <summary>
        /// Built lazily and cached so that RefreshEndpointCommandsCanExecute can notify the same
        /// instance the view bound to; a new command per getter call would never receive the
        /// notification.
        /// </summary>
        private RelayCommand<ImanageEndpoint>? _setDefaultEndpointCmd;
        private RelayCommand<ImanageEndpoint>? _deleteEndpointCmd;

        /// <summary>
        /// All services are injected. The endpoint commands are created before
        /// InitializeImanageEndpoints runs, and the cached default/delete command fields are still
        /// null at that point, which the null-conditional calls in
        /// RefreshEndpointCommandsCanExecute tolerate.
        /// </summary>
        public DmsSettingsUserControlViewModel(IWindowConfigurationProvider windowConfigurationProvider, IImanageService imanageService, ISharePointService sharePointService, KnowledgeBaseService knowledgeBaseService, SettingsState settingsState, IDialogService dialogService, INetDocsSession netDocsSession, IImanageEndpointStore imanageEndpointStore) : base(windowConfigurationProvider)
        {
            _imanageService = imanageService;
            _sharePointService = sharePointService;
            _knowledgeBaseService = knowledgeBaseService;
            _settingsState = settingsState;
            _dialogService = dialogService;
            _netDocsSession = netDocsSession;
            _endpointStore = imanageEndpointStore;
            // Connect and disconnect commands take the endpoint row as parameter; their CanExecute
            // depends on that row's IsConnected and on IsImanageEnabled, so both are re-notified
            // whenever either changes.
            ConnectEndpointCmd = new RelayCommand<ImanageEndpoint>(
                execute: DmsSettingsUserControlViewModel_Connect,
                canExecute: CanConnectEndpoint);

            DisconnectEndpointCmd = new RelayCommand<ImanageEndpoint>(
                execute: DmsSettingsUserControlViewModel_Disconnect,
                canExecute: CanDisconnectEndpoint);
            PreviousVersionStrategies = BuildPreviousVersionStrategies();
            // Fills Endpoints and picks the default before the CollectionChanged handler is
            // attached, so the initial fill does not trigger that handler; PopulateEndpoints
            // refreshes the command states itself.
            InitializeImanageEndpoints();
            // From now on any add or remove in the list re-evaluates whether set-default and
            // delete are allowed, since both depend on the endpoint count.
            Endpoints.CollectionChanged += DmsSettingsUserControlViewModel_Endpoints_CollectionChanged;
        }

        /// <summary>
        /// While a SharePoint logout is in progress the button shows the "done" text instead of the
        /// clear-authorization text.
        /// </summary>
        public string ClearAuthorizationButtonContent => IsClearAuthAvailable ? Settings.Dms_ClearAuthorization : Settings.Done;
        /// <summary>
        /// Returns a new command on every read, so the binding holds whichever instance it read
        /// last.
        /// </summary>
        public RelayCommand SharePointLoginCmd => new RelayCommand(DmsSettingsUserControlViewModel_SharePointLogin);

        /// <summary>
        /// Telemetry callback for the SharePoint login: builds a logging record from the interval
        /// it is given and the current iManage connection state, and publishes it through the
        /// shared TrackInsightsPubSub instance.
        /// </summary>
        private void DmsSettingsUserControlViewModel_SharePointLogin_Execute(TimeSpan similarCallInterval)
        {
            LoggingDto result = LoggingDtoBuilder.BuildForExecutionSharePointLogin(similarCallInterval, IsImanageConnected);
            TrackInsightsPubSub.Instance.TrackCustomRequest(result);
        }

        private void DmsSettingsUserControlViewModel_SharePointLogin()
        {
            // The benchmark object receives the callback above and is disposed when the block
            // ends, so the interactive authorization runs inside that measured scope.
            using (new TelemetryBenchmark(DmsSettingsUserControlViewModel_SharePointLogin_Execute))
            {
                _sharePointService.Authorize(false);
            }
        }

        public RelayCommand SharePointLogoutCmd => new RelayCommand(DmsSettingsUserControlViewModel_SharePointLogout);

        private void DmsSettingsUserControlViewModel_SharePointLogout_Execute(TimeSpan similarCallInterval)
        {
            LoggingDto result = LoggingDtoBuilder.BuildForExecutionSharePointLogout(similarCallInterval, IsImanageConnected);
            TrackInsightsPubSub.Instance.TrackCustomRequest(result);
        }

        /// <summary>
        /// Async void because it runs as a command handler. The using block spans the awaits, so
        /// the measured scope includes both the token cache clear and the 1.5 second pause.
        /// </summary>
        private async void DmsSettingsUserControlViewModel_SharePointLogout()
        {
            using (new TelemetryBenchmark(DmsSettingsUserControlViewModel_SharePointLogout_Execute))
            {
                // Disabling first makes the button show the "done" text and stops a second click
                // while the cache is cleared.
                IsClearAuthAvailable = false;
                await _sharePointService.ClearTokenCache();
                // Holds the "done" state for 1500 ms after the cache clear before the button
                // returns to its normal text.
                await Task.Delay(1500);
                IsClearAuthAvailable = true;
            }
        }


        /// <summary>
        /// The SharePoint tooltips and messages share one rule: when the SharePoint entry is locked
        /// by policy, they all show the admin text instead of their own.
        /// </summary>
        public string SharePointEnabledTooltip => IsNotSharePointEnabledByGroupPolicy ? Settings.Dms_SharePoint_Enable : _configuredByAdmin;
        public string SharePointHeavyUsageModeTooltip => IsNotSharePointEnabledByGroupPolicy ? Settings.Dms_SharePoint_EnableHeavyUsage : _configuredByAdmin;
        public string SharePointHeavyUsageModeInformationMessage => IsNotSharePointEnabledByGroupPolicy ? Settings.Dms_SharePoint_EnableHeavyUsage : _configuredByAdmin;
        public string SharePointHideMinorVersionsByDefaultTooltip => IsNotSharePointEnabledByGroupPolicy ? Settings.Dms_SharePoint_HideMinorVersions_Tooltip : _configuredByAdmin;
        public string SharePointHideMinorVersionsByDefaultInformationMessage => IsNotSharePointEnabledByGroupPolicy ? Settings.Dms_SharePoint_HideMinorVersions : _configuredByAdmin;
        public string WorldoxEnabledTooltip => IsNotWorldoxEnabledByGroupPolicy ? Settings.Dms_Worldox_Enable : _configuredByAdmin;

        public string RenvobexEnabledTooltip => IsNotRenvobexEnabledByGroupPolicy ? Settings.Dms_Renvobex_Enable : _configuredByAdmin;

        /// <summary>
        /// A read-only registry entry is treated as set by group policy; these flags are true when
        /// the user may still change the value.
        /// </summary>
        public bool IsNotSharePointEnabledByGroupPolicy => !FeatureConfigurationRegistry.IsSharePointEnabled.IsReadOnly;
        public bool IsNotWorldoxEnabledByGroupPolicy => !FeatureConfigurationRegistry.IsWorldoxEnabled.IsReadOnly;
        public bool IsNotRenvobexEnabledByGroupPolicy => !FeatureConfigurationRegistry.IsRenvobexEnabled.IsReadOnly;

        /// <summary>
        /// Same pattern as the other feature toggles: the registry entry is the only storage, so
        /// the getter always reflects the current registry value, and the setter writes, announces
        /// a settings change and raises PropertyChanged only when the value differs.
        /// </summary>
        public bool IsRenvobexEnabled
        {
            get => FeatureConfigurationRegistry.IsRenvobexEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsRenvobexEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsRenvobexEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();

                    OnPropertyChanged(nameof(IsRenvobexEnabled));
                }
            }
        }

        public bool IsWorldoxEnabled
        {
            get => FeatureConfigurationRegistry.IsWorldoxEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsWorldoxEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsWorldoxEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();

                    OnPropertyChanged(nameof(IsWorldoxEnabled));
                }
            }
        }


        public bool IsSharePointEnabled
        {
            get => FeatureConfigurationRegistry.IsSharePointEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsSharePointEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsSharePointEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();

                    OnPropertyChanged(nameof(IsSharePointEnabled));
                }
            }
        }

        public bool IsSharePointHeavyUsageModeEnabled
        {
            get => FeatureConfigurationRegistry.IsSharePointHeavyUsageModeEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsSharePointHeavyUsageModeEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsSharePointHeavyUsageModeEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();

                    OnPropertyChanged(nameof(IsSharePointHeavyUsageModeEnabled));
                }
            }
        }

        public bool IsSharePointHideMinorVersionsByDefaultEnabled
        {
            get => FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsSharePointHideMinorVersionsByDefaultEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();
                    OnPropertyChanged(nameof(IsSharePointHideMinorVersionsByDefaultEnabled));
                }
            }
        }

        /// <summary>
        /// Toggled by the SharePoint logout; the button text is derived from it, so both properties
        /// are raised together.
        /// </summary>
        public bool IsClearAuthAvailable
        {
            get => _isClearAuthAvailable;
            set
            {
                if (value != _isClearAuthAvailable)
                {
                    _isClearAuthAvailable = value;
                    OnPropertyChanged(nameof(IsClearAuthAvailable));
                    OnPropertyChanged(nameof(ClearAuthorizationButtonContent));
                }
            }
        }

        /// <summary>
        /// Starts the NetDocuments login; a new command is returned on every read.
        /// </summary>
        public RelayCommand NetDocsConnectCmd => new RelayCommand(DmsSettingsUserControlViewModel_NetDocsConnect);

        /// <summary>
        /// The connect button is shown only while no NetDocuments user name is known, that is
        /// before a successful login.
        /// </summary>
        public bool NetDocsConnectBtnVisible
        {
            get => _netDocsSession.UserName == null;
        }

        /// <summary>
        /// The status area follows the NetDocuments feature flag itself, not the login state.
        /// </summary>
        public bool NetDocsStatusVisible => FeatureConfigurationRegistry.NetDocsEnabled.Value;

        public bool IsNetDocsNotLockedByGroupPolicy => !FeatureConfigurationRegistry.NetDocsEnabled.IsReadOnly;

        /// <summary>
        /// Returns one fixed text while the session has no user name, and otherwise the connect
        /// text followed by " - v" and the user name.
        /// </summary>
        public string NetDocsStatus
        {
            get => _netDocsSession.UserName == null
                ? Settings.Dms_Logout
                : Settings.Dms_Connect + " - v" + _netDocsSession.UserName;
        }

        public bool IsNetDocsEnabled
        {
            get => FeatureConfigurationRegistry.NetDocsEnabled.Value;
            set
            {
                // Any attempt to change the value while NetDocuments is not detected shows an info
                // dialog and leaves the registry untouched, whatever value was requested.
                if (!NetDocsService.IsNetDocInstalled())
                {
                    _dialogService.Info(Lornetec.Culture.Messages.NetDocuments_NotDetected, typeof(SettingsWindow));
                }
                else if (value != FeatureConfigurationRegistry.NetDocsEnabled.Value)
                {
                    FeatureConfigurationRegistry.NetDocsEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();

                    // Enabling initializes the session; disabling leaves the session as it is.
                    if (value)
                    {
                        _netDocsSession.Initialize();
                    }

                    OnPropertyChanged(nameof(IsNetDocsEnabled));
                    // Status text and connect-button visibility both depend on the session, which
                    // Initialize may have changed, so they are re-read together with the flag.
                    OnPropertyChanged(nameof(NetDocsStatus));
                    OnPropertyChanged(nameof(NetDocsConnectBtnVisible));
                }
            }
        }

        /// <summary>
        /// Writes straight to the registry; unlike most toggles here it raises only its own
        /// PropertyChanged and does not call TriggerSettingsChanged.
        /// </summary>
        public bool NetDocsCheckInOn
        {
            get => FeatureConfigurationRegistry.NetDocsCheckInOn.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.NetDocsCheckInOn.Value)
                {
                    FeatureConfigurationRegistry.NetDocsCheckInOn.Value = value;
                    OnPropertyChanged(nameof(NetDocsCheckInOn));
                }
            }
        }

        public bool IsNetDocsCheckInOnEnabledByGroupPolicy => !FeatureConfigurationRegistry.NetDocsCheckInOn.IsReadOnly;

        /// <summary>
        /// Drives the UI that only makes sense with two or more endpoints; it is raised from
        /// RefreshEndpointCommandsCanExecute after every list change.
        /// </summary>
        public bool HasMultipleEndpoints => Endpoints.Count > 1;

        /// <summary>
        /// Connect is allowed only for a real row, only while the iManage feature is on, and only
        /// when that row is not already connected; for example a connected row with iManage on
        /// yields false.
        /// </summary>
        private bool CanConnectEndpoint(ImanageEndpoint? e)
        {
            if (e is null) return false;
            if (!IsImanageEnabled) return false;
            return !e.IsConnected;
        }

        /// <summary>
        /// Mirror of CanConnectEndpoint: allowed only for a connected row while iManage is enabled.
        /// </summary>
        private bool CanDisconnectEndpoint(ImanageEndpoint? e)
        {
            if (e is null) return false;
            if (!IsImanageEnabled) return false;
            return e.IsConnected;
        }

        /// <summary>
        /// Telemetry callback shared by the connect and login paths; it records the interval it is
        /// given together with the iManage connection state at the time it runs.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Connect_Execute(TimeSpan similarCallInterval)
        {
            LoggingDto result = LoggingDtoBuilder.BuildForExecutionImanageLogin(similarCallInterval, IsImanageConnected);
            TrackInsightsPubSub.Instance.TrackCustomRequest(result);
        }

        /// <summary>
        /// Connects one endpoint row. The row's URL must parse as a Uri, since new Uri throws on
        /// malformed text.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Connect(ImanageEndpoint? e)
        {
            if (e is null) return;

            using (new TelemetryBenchmark(DmsSettingsUserControlViewModel_Connect_Execute))
            {
                IsConnecting = true;
                OnPropertyChanged(nameof(LoginButtonContent));
                var url = new Uri(e.Url);
                // A failure response carries a message that is shown as an error dialog; the row's
                // IsConnected is then set from response.Succeeded either way, so a failed connect
                // leaves the row disconnected.
                var response = _imanageService.Connect(url);
                if (response is ImanageFailure failure)
                {
                    _dialogService.Error(failure.ErrorMessage);
                }
                e.IsConnected = response.Succeeded;
                IsConnecting = false;
            }
            // Status, visibility and tooltip properties are all derived from the service's
            // Connected flag, so each is raised after the attempt; the command states are
            // refreshed because the row's IsConnected changed.
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(IsImanageConnected));
            OnPropertyChanged(nameof(CanSwitchConfiguration));
            OnPropertyChanged(nameof(ConfigurationRadioButtonTooltipMsg));
            OnPropertyChanged(nameof(IsLoginVisible));
            OnPropertyChanged(nameof(IsLogoutVisible));
            ConnectEndpointCmd.NotifyCanExecuteChanged();
            DisconnectEndpointCmd.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Disconnects only the given row's URL and marks it disconnected without waiting for a
        /// result, then re-raises the same derived properties and command states as a connect.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Disconnect(ImanageEndpoint? e)
        {
            if (e is null) return;

            var url = new Uri(e.Url);
            _imanageService.DisconnectEndpoint(url);
            e.IsConnected = false;

            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(IsImanageConnected));
            OnPropertyChanged(nameof(CanSwitchConfiguration));
            OnPropertyChanged(nameof(ConfigurationRadioButtonTooltipMsg));
            OnPropertyChanged(nameof(IsLoginVisible));
            OnPropertyChanged(nameof(IsLogoutVisible));
            ConnectEndpointCmd.NotifyCanExecuteChanged();
            DisconnectEndpointCmd.NotifyCanExecuteChanged();
        }

        public RelayCommand<ImanageEndpoint> ConnectEndpointCmd { get; }
        public RelayCommand<ImanageEndpoint> DisconnectEndpointCmd { get; }

        /// <summary>
        /// Opens the integration help article through the knowledge base service; a new command is
        /// returned on every read.
        /// </summary>
        public RelayCommand OpenIntegrationHelpCmd => new RelayCommand(HandleOpenKnowledgeBaseArticle);
        /// <summary>
        /// Adds the typed URL as a new endpoint. Because the getter builds a new command each time,
        /// NewEndpointUrl raises PropertyChanged for this property so the view re-reads it.
        /// </summary>
        public RelayCommand AddEndpointCmd => new RelayCommand(() =>
                                                                    {
                                                                        // A null input becomes an empty string, which then
                                                                        // fails the HTTPS check below.
                                                                        var normalized = NewEndpointUrl?.Trim() ?? string.Empty;
                                                                        if (!IsValidEndpointUrl(normalized))
                                                                        {
                                                                            _dialogService.Error("Invalid URL");
                                                                            return;
                                                                        }

                                                                        var key = GetEndpointKey(normalized);

                                                                        if (Endpoints.Any(e => string.Equals(GetEndpointKey(e.Url), key, StringComparison.Ordinal)))
                                                                        {
                                                                            _dialogService.Info("This endpoint already exists.", null);
                                                                            return;
                                                                        }

                                                                        // The stored form drops query, fragment and trailing
                                                                        // slash but keeps the path's letter case, unlike the
                                                                        // comparison key.
                                                                        var displayName = NormalizeEndpointForSave(normalized);

                                                                        NormalizeUrlForStorage(displayName);

                                                                        // The row is added before saving so SaveEndpointsAll
                                                                        // writes the full list including it; the input box
                                                                        // is cleared after a successful add.
                                                                        Endpoints.Add(new ImanageEndpoint { Url = displayName });
                                                                        SaveEndpointsAll();
                                                                        NewEndpointUrl = string.Empty;

                                                                        // Reached only when the list was empty before this
                                                                        // add; the single row is made default and selected
                                                                        // and the list is saved again. No selected endpoint
                                                                        // is written to the store here, and on the next load
                                                                        // PopulateEndpoints falls back to the first stored
                                                                        // row as default.
                                                                        if (Endpoints.Count == 1)
                                                                        {
                                                                            foreach (var e in Endpoints)
                                                                            {
                                                                                e.IsDefault = false;
                                                                            }

                                                                            Endpoints[0].IsDefault = true;
                                                                            SelectedEndpoint = Endpoints[0];
                                                                            SaveEndpointsAll();
                                                                        }
                                                                    });
        /// <summary>
        /// Builds the comparison key used for duplicate checks and for matching the stored
        /// selection: parse, strip query and fragment, keep scheme, authority and path, trim
        /// trailing slashes, lower-case all of it.
        /// </summary>
        private static string GetEndpointKey(string url)
        {
            try
            {
                var b = new UriBuilder(new Uri(url)) { Fragment = string.Empty, Query = string.Empty };
                var key = b.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
                return key.ToLowerInvariant();
            }
            catch
            {
                // If the text does not parse as a Uri, the key is the raw text trimmed of
                // whitespace and trailing slashes and lower-cased, so duplicates can still be
                // compared.
                return url.Trim().TrimEnd('/').ToLowerInvariant();
            }
        }

        /// <summary>
        /// Same cut as GetEndpointKey but without lower-casing, giving the URL form that is
        /// displayed and saved; unparseable text is only trimmed.
        /// </summary>
        private static string NormalizeEndpointForSave(string url)
        {
            try
            {
                var b = new UriBuilder(new Uri(url)) { Fragment = string.Empty, Query = string.Empty };
                var normalized = b.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
                return normalized;
            }
            catch
            {
                return url.Trim().TrimEnd('/');
            }
        }
        /// <summary>
        /// Tests a URL without adding it. Non-HTTPS input is rejected with an error dialog before
        /// any service call.
        /// </summary>
        private async Task DmsSettingsUserControlViewModel_TestEndpoint(string url)
        {
            if (!IsValidEndpointUrl(url))
            {
                _dialogService.Error("Invalid URL");
                return;
            }

            // IsConnecting switches the login button text while the test runs; the finally block
            // restores it even if TestConnection throws.
            IsConnecting = true;
            OnPropertyChanged(nameof(LoginButtonContent));
            try
            {
                var response = _imanageService.TestConnection(url);
                // Success shows an info dialog; a failure shows the service's message when the
                // response is an ImanageFailure with a non-null message, and a generic text
                // otherwise.
                if (response.Succeeded)
                {
                    _dialogService.Info("Connection successful.", null);
                }
                else
                {
                    if (response is ImanageFailure failure)
                    {
                        _dialogService.Warn(failure.ErrorMessage ?? "Connection failed.");
                    }
                    else
                    {
                        _dialogService.Warn("Connection failed.");
                    }
                }
            }
            finally
            {
                IsConnecting = false;
                OnPropertyChanged(nameof(LoginButtonContent));
            }
        }

        public RelayCommand TestNewEndpointCmd => new RelayCommand(DmsSettingsUserControlViewModel_TestConnection);

        /// <summary>
        /// Makes the given row the only default and the selection, saves the list, and records it
        /// as the store's selected endpoint, which is how the default survives a reload.
        /// </summary>
        public RelayCommand<ImanageEndpoint> SetDefaultEndpointCmd => _setDefaultEndpointCmd ??= new RelayCommand<ImanageEndpoint>(e =>
                                                                                                                                   {
                                                                                                                                       if (e is null) return;
                                                                                                                                       // All flags are cleared first so that at most one
                                                                                                                                       // row ends up default.
                                                                                                                                       foreach (var x in Endpoints)
                                                                                                                                       {
                                                                                                                                           x.IsDefault = false;
                                                                                                                                       }

                                                                                                                                       e.IsDefault = true;
                                                                                                                                       SelectedEndpoint = e;
                                                                                                                                       SaveEndpointsAll();
                                                                                                                                       try
                                                                                                                                       {
                                                                                                                                           // A URL that cannot be parsed, or any store error,
                                                                                                                                           // is caught and ignored; the in-memory default and
                                                                                                                                           // the saved list stay as already set.
                                                                                                                                           _endpointStore.SetSelectedEndpoint(new Uri(e.Url));
                                                                                                                                       }
                                                                                                                                       catch { }
                                                                                                                                       RefreshEndpointCommandsCanExecute();
                                                                                                                                   }, e => CanSetDefaultEndpoint(e));

        /// <summary>
        /// Removes a row while keeping exactly one default. The default and selection state is
        /// captured before removal because the row is no longer in the list afterwards.
        /// </summary>
        public RelayCommand<ImanageEndpoint> DeleteEndpointCmd => _deleteEndpointCmd ??= new RelayCommand<ImanageEndpoint>(e =>
                                                                                                                               {
                                                                                                                                   if (e is null) return;

                                                                                                                                   var wasDefault = e.IsDefault;
                                                                                                                                   var wasSelected = ReferenceEquals(SelectedEndpoint, e);

                                                                                                                                   // Removal raises CollectionChanged, which already
                                                                                                                                   // refreshes command states; the list without the row
                                                                                                                                   // is then persisted.
                                                                                                                                   Endpoints.Remove(e);
                                                                                                                                   SaveEndpointsAll();

                                                                                                                                   // If the list became empty, the built-in cloud
                                                                                                                                   // endpoint is added back as default and selection,
                                                                                                                                   // so the list never stays empty.
                                                                                                                                   if (Endpoints.Count == 0)
                                                                                                                                   {
                                                                                                                                       var fallback = GetDefaultEndpoint();
                                                                                                                                       Endpoints.Add(fallback);

                                                                                                                                       foreach (var x in Endpoints)
                                                                                                                                       {
                                                                                                                                           x.IsDefault = false;
                                                                                                                                       }

                                                                                                                                       fallback.IsDefault = true;
                                                                                                                                       SelectedEndpoint = fallback;
                                                                                                                                       SaveEndpointsAll();
                                                                                                                                       RefreshEndpointCommandsCanExecute();
                                                                                                                                       return;
                                                                                                                                   }

                                                                                                                                   // Keep defaults consistent
                                                                                                                                   if (wasDefault)
                                                                                                                                   {
                                                                                                                                       // Deleting the default promotes the first remaining
                                                                                                                                       // row; for example with [A default, B, C], deleting
                                                                                                                                       // A makes B default and selected and stores B as the
                                                                                                                                       // selected endpoint.
                                                                                                                                       foreach (var x in Endpoints)
                                                                                                                                       {
                                                                                                                                           x.IsDefault = false;
                                                                                                                                       }

                                                                                                                                       var next = Endpoints.First();
                                                                                                                                       next.IsDefault = true;
                                                                                                                                       SelectedEndpoint = next;

                                                                                                                                       try
                                                                                                                                       {
                                                                                                                                           _endpointStore.SetSelectedEndpoint(new Uri(next.Url));
                                                                                                                                       }
                                                                                                                                       catch { }
                                                                                                                                   }
                                                                                                                                   else if (wasSelected)
                                                                                                                                   {
                                                                                                                                       // If you deleted the selected but not default, re-pick default as selection
                                                                                                                                       SelectedEndpoint = Endpoints.FirstOrDefault(x => x.IsDefault) ?? Endpoints.First();
                                                                                                                                   }

                                                                                                                                   RefreshEndpointCommandsCanExecute();
                                                                                                                               }, e => CanDeleteEndpoint(e));

        /// <summary>
        /// Re-evaluates CanExecute on the cached set-default and delete commands and re-raises
        /// HasMultipleEndpoints; both commands depend on the endpoint count and the policy flag.
        /// </summary>
        private void RefreshEndpointCommandsCanExecute()
        {
            _setDefaultEndpointCmd?.NotifyCanExecuteChanged();
            _deleteEndpointCmd?.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(HasMultipleEndpoints));
        }

        /// <summary>
        /// Setting a default is blocked when no row is given, when policy fixes the endpoints, when
        /// there are fewer than two rows, or when the row already is the default.
        /// </summary>
        private bool CanSetDefaultEndpoint(ImanageEndpoint? e)
        {
            if (e is null) return false;
            // Global gates
            if (IsCustomServiceSetByGroupPolicy) return false;
            // Only allow if more than one exists
            if (Endpoints.Count <= 1) return false;
            // No-op if already default
            if (e.IsDefault) return false;
            return true;
        }

        /// <summary>
        /// Deleting is blocked by policy or when one row or fewer remain, so the last endpoint
        /// cannot be removed through the command.
        /// </summary>
        private bool CanDeleteEndpoint(ImanageEndpoint? e)
        {
            if (e is null) return false;
            // Global gates
            if (IsCustomServiceSetByGroupPolicy) return false;
            // Only allow if more than one exists
            if (Endpoints.Count <= 1) return false;

            return true;
        }

        /// <summary>
        /// Login and logout visibility, the configuration tooltip and CanSwitchConfiguration are
        /// all derived from the service's single Connected flag rather than from any row.
        /// </summary>
        public bool IsLoginVisible => !IsImanageConnected;
        public bool IsLogoutVisible => IsImanageConnected;
        public string ConfigurationRadioButtonTooltipMsg => IsImanageConnected ? Settings.Dms_Logout : Settings.Dms_Imanage_Enable;

        public bool IsImanageConnected => _imanageService.Connected;

        public bool CanSwitchConfiguration => !IsImanageConnected;

        /// <summary>
        /// Shows one text while IsConnecting is true and the connect text otherwise.
        /// </summary>
        public string LoginButtonContent => IsConnecting ? Settings.Dms_SharePoint_Description : Settings.Dms_Connect;

        /// <summary>
        /// Shows the connect text plus the service's user identity while connected, and the logout
        /// text otherwise.
        /// </summary>
        public string Status => IsImanageConnected
            ? Settings.Dms_Connect + " - " + _imanageService.UserIdentity
            : Settings.Dms_Logout;

        /// <summary>
        /// Stored only in the iManage registry; no settings-changed notification is raised for it.
        /// </summary>
        public string CustomClientId
        {
            get => ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value;
            set
            {
                if (value != ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value)
                {
                    ImanageConfigurationRegistry.ImanageOnPremisesClientId.Value = value;
                    OnPropertyChanged(nameof(CustomClientId));
                }
            }
        }

        /// <summary>
        /// The port is kept as text; IDataErrorInfo checks that it parses to 1–65535, but the
        /// setter writes whatever the binding passes in.
        /// </summary>
        public string CustomPort
        {
            get => ImanageConfigurationRegistry.ImanageCommunicationPort.Value;
            set
            {
                if (value != ImanageConfigurationRegistry.ImanageCommunicationPort.Value)
                {
                    ImanageConfigurationRegistry.ImanageCommunicationPort.Value = value;
                    OnPropertyChanged(nameof(CustomPort));
                }
            }
        }

        /// <summary>
        /// Turning iManage on or off changes the connect and disconnect CanExecute results and
        /// CanManageEndpoints, so those are refreshed here along with the tooltip texts.
        /// </summary>
        public bool IsImanageEnabled
        {
            get => FeatureConfigurationRegistry.IsImanageEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsImanageEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsImanageEnabled.Value = value;

                    _settingsState.TriggerSettingsChanged();

                    OnPropertyChanged(nameof(IsImanageEnabled));
                    OnPropertyChanged(nameof(ImanageEnabledTooltip));
                    OnPropertyChanged(nameof(IsImanageNotReadonly));
                    OnPropertyChanged(nameof(CanManageEndpoints));
                    ConnectEndpointCmd.NotifyCanExecuteChanged();
                    DisconnectEndpointCmd.NotifyCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// UI expansion state for the endpoint management section; it is set once during
        /// initialization and otherwise only by the view.
        /// </summary>
        private bool _isManageEndpointsExpanded;
        public bool IsManageEndpointsExpanded
        {
            get => _isManageEndpointsExpanded;
            set
            {
                if (value == _isManageEndpointsExpanded) return;
                _isManageEndpointsExpanded = value;
                OnPropertyChanged(nameof(IsManageEndpointsExpanded));
            }
        }

        public string ImanageEnabledTooltip => IsImanageNotReadonly ? Settings.Dms_Imanage_Enable : _configuredByAdmin;

        public bool IsImanageNotReadonly => !FeatureConfigurationRegistry.IsImanageEnabled.IsReadOnly;

        public bool ImanageOpenDocumentAfterExport
        {
            get => FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value)
                {
                    FeatureConfigurationRegistry.ImanageOpenDocumentAfterExport.Value = value;

                    _settingsState.TriggerSettingsChanged();
                    OnPropertyChanged(nameof(ImanageOpenDocumentAfterExport));
                }
            }
        }

        /// <summary>
        /// True when the auto-login registry entry is not locked by policy, that is when the user
        /// may edit it.
        /// </summary>
        public bool ImanageAutoLogInReadonly => !FeatureConfigurationRegistry.ImanageAutoLogInEnabled.IsReadOnly;

        public bool ImanageAutoLogInEnabled
        {
            get => FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value)
                {
                    FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value = value;

                    _settingsState.TriggerSettingsChanged();
                    OnPropertyChanged(nameof(ImanageAutoLogInEnabled));
                }
            }
        }

        /// <summary>
        /// Reads the iManage logging state from Windows on first access and caches it; a missing
        /// value (null) counts as false.
        /// </summary>
        public bool IsImanageLoggingEnabled
        {
            get
            {
                _logging ??= WindowsUtils.GetImanageLogging().GetValueOrDefault();
                return _logging.Value;
            }
            set
            {
                // Compares against the cache, which is still null if the getter was never read, so
                // a first set always writes through to Windows.
                if (value == _logging)
                {
                    return;
                }

                WindowsUtils.SetImanageLogging(value);
                _logging = value;
                OnPropertyChanged(nameof(IsImanageLoggingEnabled));
            }
        }

        /// <summary>
        /// Raising LoginButtonContent here keeps the button text in step with every change of this
        /// flag.
        /// </summary>
        public bool IsConnecting
        {
            get => _isConnecting;
            set
            {
                if (value != _isConnecting)
                {
                    _isConnecting = value;
                    OnPropertyChanged(nameof(IsConnecting));
                    OnPropertyChanged(nameof(LoginButtonContent));

                }
            }
        }

        /// <summary>
        /// Connects like DmsSettingsUserControlViewModel_Connect but does not touch the row's
        /// IsConnected; on an ImanageSuccess it records the URL as the store's selected endpoint.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Login(ImanageEndpoint? e)
        {
            if (e is null) return;

            using (new TelemetryBenchmark(DmsSettingsUserControlViewModel_Connect_Execute))
            {
                IsConnecting = true;
                OnPropertyChanged(nameof(LoginButtonContent));

                var url = new Uri(e.Url);
                var response = _imanageService.Connect(url);
                if (response is ImanageFailure failure)
                {
                    _dialogService.Error(failure.ErrorMessage);
                }
                if (response is ImanageSuccess)
                {
                    _endpointStore.SetSelectedEndpoint(url);
                }
                IsConnecting = false;
            }

            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(IsImanageConnected));
            OnPropertyChanged(nameof(CanSwitchConfiguration));
            OnPropertyChanged(nameof(ConfigurationRadioButtonTooltipMsg));
            OnPropertyChanged(nameof(IsLoginVisible));
            OnPropertyChanged(nameof(IsLogoutVisible));
        }

        /// <summary>
        /// Disconnects the whole service only when it reports a connection, then re-raises every
        /// connection-dependent property including the login button text.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Logout()
        {
            if (IsImanageConnected)
            {
                _imanageService.Disconnect();
            }

            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(IsImanageConnected));
            OnPropertyChanged(nameof(CanSwitchConfiguration));
            OnPropertyChanged(nameof(ConfigurationRadioButtonTooltipMsg));
            OnPropertyChanged(nameof(IsLoginVisible));
            OnPropertyChanged(nameof(LoginButtonContent));
            OnPropertyChanged(nameof(IsLogoutVisible));
        }

        public void Dispose() => GC.SuppressFinalize(this);

        /// <summary>
        /// One row of the endpoint list; property setters raise PropertyChanged only on real
        /// changes so bindings and DisplayName stay current.
        /// </summary>
        public sealed class ImanageEndpoint : ObservableRecipient
        {
            private string _url = "";
            private bool _isDefault;
            private bool _isConnected;

            public bool IsConnected
            {
                get => _isConnected;
                set
                {
                    if (value == _isConnected) return;
                    _isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                }
            }

            public string Url
            {
                get => _url;
                set
                {
                    if (value == _url) return;
                    _url = value;
                    OnPropertyChanged(nameof(Url));
                }
            }

            /// <summary>
            /// DisplayName depends on this flag, so it is raised together with IsDefault.
            /// </summary>
            public bool IsDefault
            {
                get => _isDefault;
                set
                {
                    if (value == _isDefault) return;
                    _isDefault = value;
                    OnPropertyChanged(nameof(IsDefault));
                    OnPropertyChanged(nameof(DisplayName));
                }
            }

            public string DisplayName => IsDefault ? $"{Url} (default)" : Url;
        }

        /// <summary>
        /// Read-only reference; the list is cleared and refilled in place so existing bindings and
        /// the CollectionChanged subscription stay valid.
        /// </summary>
        public ObservableCollection<ImanageEndpoint> Endpoints { get; } = new();

        private ImanageEndpoint? _selectedEndpoint;
        /// <summary>
        /// Compared by reference, so assigning another row with the same URL still counts as a
        /// change.
        /// </summary>
        public ImanageEndpoint? SelectedEndpoint
        {
            get => _selectedEndpoint;
            set
            {
                if (ReferenceEquals(_selectedEndpoint, value)) return;
                _selectedEndpoint = value;
                OnPropertyChanged(nameof(SelectedEndpoint));
            }
        }

        private string _newEndpointUrl = string.Empty;
        /// <summary>
        /// CanAddNewEndpoint and CanTestNewEndpoint are computed from this text, so they are raised
        /// on every change; AddEndpointCmd is raised so the view picks up a fresh command instance.
        /// </summary>
        public string NewEndpointUrl
        {
            get => _newEndpointUrl;
            set
            {
                if (value != _newEndpointUrl)
                {
                    _newEndpointUrl = value;
                    OnPropertyChanged(nameof(NewEndpointUrl));
                    OnPropertyChanged(nameof(CanAddNewEndpoint));
                    OnPropertyChanged(nameof(CanTestNewEndpoint));
                    OnPropertyChanged(nameof(AddEndpointCmd));
                }
            }
        }

        private bool _isCustomServiceSetByGroupPolicy;
        /// <summary>
        /// Private setter: only the endpoint initialization derives it from the store. A change
        /// re-evaluates CanManageEndpoints and both cached endpoint commands.
        /// </summary>
        public bool IsCustomServiceSetByGroupPolicy
        {
            get => _isCustomServiceSetByGroupPolicy;
            private set
            {
                if (value != _isCustomServiceSetByGroupPolicy)
                {
                    _isCustomServiceSetByGroupPolicy = value;
                    OnPropertyChanged(nameof(IsCustomServiceSetByGroupPolicy));
                    OnPropertyChanged(nameof(CanManageEndpoints));
                    RefreshEndpointCommandsCanExecute();
                }
            }
        }

        /// <summary>
        /// Writes and raises on every set without comparing to the current value and without
        /// announcing a settings change.
        /// </summary>
        public bool ImanagePersistentSessionEnabled
        {
            get => FeatureConfigurationRegistry.ImanagePersistentSessionEnabled.Value;
            set
            {
                FeatureConfigurationRegistry.ImanagePersistentSessionEnabled.Value = value;
                OnPropertyChanged(nameof(ImanagePersistentSessionEnabled));
            }
        }
        public bool IsImanagePersistentSessionEnabled => !FeatureConfigurationRegistry.ImanagePersistentSessionEnabled.IsReadOnly;
        /// <summary>
        /// Endpoint editing needs the iManage feature on and no policy-forced endpoint list.
        /// </summary>
        public bool CanManageEndpoints => IsImanageEnabled && !IsCustomServiceSetByGroupPolicy;
        public bool CanAddNewEndpoint => IsValidEndpointUrl(NewEndpointUrl);
        public bool CanTestNewEndpoint => IsValidEndpointUrl(NewEndpointUrl);

        /// <summary>
        /// Takes the policy flag from the store, fills the list, and expands the management section
        /// only when the user may edit and there are at least two rows.
        /// </summary>
        public void InitializeImanageEndpoints()
        {
            IsCustomServiceSetByGroupPolicy = _endpointStore.IsPolicyEnforced;
            PopulateEndpoints();
            IsManageEndpointsExpanded = (!_endpointStore.IsPolicyEnforced) && HasMultipleEndpoints;
            if (!Endpoints.Any())
            {
                GetPrimaryEndpoint();
            }
        }

        /// <summary>
        /// Fills Endpoints from exactly one source in priority order: policy endpoints, then
        /// user-stored endpoints, then the built-in cloud endpoint. Each branch leaves one default
        /// row that is also the selection.
        /// </summary>
        private void PopulateEndpoints()
        {
            Endpoints.Clear();

            IsCustomServiceSetByGroupPolicy = _endpointStore.IsPolicyEnforced;

            var policy = _endpointStore.GetPolicyEndpoints();
            // Policy endpoints win: the first one becomes default and selection and is written as
            // the store's selected endpoint, and editing is locked by setting the policy flag to
            // true.
            if (policy.Count > 0)
            {
                foreach (var u in policy)
                {
                    Endpoints.Add(new ImanageEndpoint
                    {
                        Url = u.ToString()
                    });
                }

                foreach (var x in Endpoints)
                {
                    x.IsDefault = false;
                }

                var first = Endpoints.First();
                first.IsDefault = true;
                SelectedEndpoint = first;
                try
                {
                    _endpointStore.SetSelectedEndpoint(new Uri(first.Url));
                }
                catch { }

                IsCustomServiceSetByGroupPolicy = true;
                RefreshEndpointCommandsCanExecute();
                return;
            }

            // Without policy, the user's stored list is shown and the stored selection is matched
            // by comparison key so case or trailing-slash differences still find it.
            var stored = _endpointStore.GetUserEndpoints();
            if (stored.Count > 0)
            {
                foreach (var u in stored)
                {
                    Endpoints.Add(new ImanageEndpoint
                    {
                        Url = u.ToString()
                    });
                }

                var selected = _endpointStore.GetSelectedEndpoint();

                foreach (var x in Endpoints)
                {
                    x.IsDefault = false;
                }

                var found = Endpoints.FirstOrDefault(e =>
                                                         selected is not null &&
                                                         string.Equals(GetEndpointKey(e.Url), GetEndpointKey(selected.ToString()), StringComparison.Ordinal));

                (found ?? Endpoints.First()).IsDefault = true;
                SelectedEndpoint = found ?? Endpoints.First();
                IsCustomServiceSetByGroupPolicy = false;
                RefreshEndpointCommandsCanExecute();
                return;
            }

            // With neither source, the built-in cloud endpoint is added and saved so the next load
            // finds it in user storage.
            var fallback = GetDefaultEndpoint();
            Endpoints.Add(fallback);

            foreach (var x in Endpoints)
            {
                x.IsDefault = false;
            }

            fallback.IsDefault = true;
            SelectedEndpoint = fallback;
            SaveEndpointsAll();
            IsCustomServiceSetByGroupPolicy = false;
            RefreshEndpointCommandsCanExecute();
        }

        private static bool IsValidEndpointUrl(string? url)
        {
            // Simple client-side validation: require absolute HTTPS URL (not http/file/data/javascript).
            if (string.IsNullOrWhiteSpace(url)) return false;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
            return uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Returns a new instance each time with IsDefault already set; callers still clear the
        /// other rows' flags before relying on it.
        /// </summary>
        private static ImanageEndpoint GetDefaultEndpoint()
        {
            return new ImanageEndpoint
                   {
                       Url = "https://cloudimanage.com",
                       IsDefault = true
                   };
        }

        /// <summary>
        /// Returns only the host of a parseable URL, and the input unchanged when parsing fails.
        /// </summary>
        private static string NormalizeUrlForStorage(string url)
        {
            try
            {
                return new Uri(url).Host;
            }
            catch
            {
                return url;
            }
        }

        /// <summary>
        /// Saves every row's URL as a Uri, replacing the whole stored list, then announces a
        /// settings change; a row whose URL does not parse makes new Uri throw here.
        /// </summary>
        private void SaveEndpointsAll()
        {
            _endpointStore.SaveUserEndpoints(Endpoints.Select(e => new Uri(e.Url)));
            _settingsState.TriggerSettingsChanged();
        }

        /// <summary>
        /// Returns the selection, or the first row when nothing is selected, when the list has
        /// rows; otherwise creates the cloud endpoint, selects and saves it.
        /// </summary>
        private ImanageEndpoint GetPrimaryEndpoint()
        {
            var first = Endpoints.FirstOrDefault();
            if (first is not null) return SelectedEndpoint ?? first;

            // Fallback: create your primary cloud endpoint
            var primary = new ImanageEndpoint
                          {
                              Url = "https://cloudimanage.com",
                              IsDefault = true
                          };
            Endpoints.Add(primary);
            SelectedEndpoint = primary;
            SaveEndpointsAll();
            return primary;
        }

        /// <summary>
        /// Public indexer; it always returns an empty string. Code that goes through the
        /// IDataErrorInfo interface, as WPF validation does, reaches the explicit implementation
        /// below instead.
        /// </summary>
        public string this[string columnName]
        {
            get { return GetValidationErrorMessage(columnName); }
        }

        public string Error { get { return _generalValidationMessage; } }

        /// <summary>
        /// Besides the value itself, the editable flag and the tooltip that depends on it are
        /// raised.
        /// </summary>
        public bool IsLoadLatestPair
        {
            get => FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value;
            set
            {
                if (value != FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value)
                {
                    FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.Value = value;
                    _settingsState.TriggerSettingsChanged();
                    OnPropertyChanged(nameof(IsLoadLatestPair));
                    OnPropertyChanged(nameof(IsLoadLatestPairEditable));
                    OnPropertyChanged(nameof(IsLoadLatestPairTooltip));
                }
            }
        }

        public bool IsLoadLatestPairEditable => !FeatureConfigurationRegistry.IsLoadLatestDmsPairEnabled.IsReadOnly;

        /// <summary>
        /// When the entry is locked by policy the admin text is appended on a new line after the
        /// normal tooltip.
        /// </summary>
        public string IsLoadLatestPairTooltip
        {
            get
            {
                string baseTooltip = Settings.Dms_General_EnableAutoLatestVersions;
                return IsLoadLatestPairEditable
                    ? baseTooltip
                    : $"{baseTooltip}\n{_configuredByAdmin}";
            }
        }

        public DropDownOptions<DmsPreviousVersionStrategy> PreviousVersionStrategies { get; private set; }

        // Helper to create the standard tuples
        private static DropDownOptions<DmsPreviousVersionStrategy> BuildPreviousVersionStrategies()
        {
            // Two choices, immediate previous and previous major; each tuple pairs the strategy
            // value with two localized strings.
            return new DropDownOptions<DmsPreviousVersionStrategy>
                   {
                       (DmsPreviousVersionStrategy.ImmediatePrevious, Settings.General_ExportPolicy_PreviousLocation, Settings.Dms_General_PreviousVersionStrategy_Label),
                       (DmsPreviousVersionStrategy.PreviousMajor, Settings.General_ExportPolicy_OlderFilePath, Settings.Dms_General_PreviousVersionStrategy_Label)
                   };
        }

        /// <summary>
        /// The registry value is the only storage; the getter maps it back to the matching
        /// drop-down option on each read.
        /// </summary>
        public DropDownOption<DmsPreviousVersionStrategy>? SelectedPreviousVersionStrategy
        {
            get
            {
                var registryValue = FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value;
                return PreviousVersionStrategies.GetOption(registryValue);
            }
            set
            {
                // Null selections and reselecting the current option are ignored, so the registry
                // is written only on a real change.
                if (value == null || SelectedPreviousVersionStrategy == value) return;
                FeatureConfigurationRegistry.DmsVersionSelectionStrategy.Value = value.Value;
                // Trigger notification so the UI updates
                OnPropertyChanged(nameof(SelectedPreviousVersionStrategy));
            }
        }

        /// <summary>
        /// Validates only CustomPort: the text must parse as an integer from 1 to 65535. For
        /// example "443" gives an empty string, while "0" or "abc" gives the range message; every
        /// other column gets an empty string.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                var result = string.Empty;
                if (columnName == nameof(CustomPort))
                {
                    result = int.TryParse(CustomPort, out var port) && port >= 1 && port <= 65535
                        ? string.Empty
                        : $"Port must be 1–65535.";
                }
                return result;
            }
        }

        private string GetValidationErrorMessage(string columnName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Any add, remove or reset of the endpoint list re-evaluates the count-dependent commands
        /// and HasMultipleEndpoints.
        /// </summary>
        private void DmsSettingsUserControlViewModel_Endpoints_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshEndpointCommandsCanExecute();
        }

        /// <summary>
        /// Runs the NetDocuments login. An InputFileException shows its own message, any other
        /// exception shows a generic NetDocuments text, and in every case the status and
        /// connect-button visibility are re-read afterwards.
        /// </summary>
        private void DmsSettingsUserControlViewModel_NetDocsConnect()
        {
            try
            {
                _netDocsSession.Login();
            }
            catch (Dms.InputFile.InputFileException ex)
            {
                _dialogService.Info(ex.Message, typeof(SettingsWindow));
            }
            catch (Exception _)
            {
                _dialogService.Info(Settings.Dms_NetDocs_Description, typeof(SettingsWindow));
            }

            OnPropertyChanged(nameof(NetDocsStatus));
            OnPropertyChanged(nameof(NetDocsConnectBtnVisible));
        }

        /// <summary>
        /// Async void command wrapper that tests the URL currently typed into the new-endpoint box.
        /// </summary>
        private async void DmsSettingsUserControlViewModel_TestConnection()
        {
            await DmsSettingsUserControlViewModel_TestEndpoint(NewEndpointUrl);
        }

        private void HandleOpenKnowledgeBaseArticle()
        {
            _knowledgeBaseService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.IntegrationSettings);
        }
    }
    #pragma warning restore MVVMTK0034
}
