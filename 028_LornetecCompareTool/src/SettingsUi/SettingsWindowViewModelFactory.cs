/*
 * Holds the dependencies needed to build settings view models and passes them to each new
 * SettingsWindowViewModel. Create builds a fresh window view model on every call, but the section
 * view models it passes are the same instances received at construction, so all windows built by
 * one factory share them. The factory also passes itself into each window view model, which gives
 * that view model access to GetOrCreateWebSettingsViewModel. That method builds one
 * WebSettingsViewModel under a lock on first use and returns it on every later call. Nothing
 * resets the cached instance, so it lives as long as the factory.
 */
using CefSharp;
using Lornetec.CompareTool;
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
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.WebFrameManagement;
using Lornetec.WPF;
using log4net;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.SettingsUi;

/// <summary>
/// Factory and singleton holder for settings ui view models
/// </summary>
public class SettingsWindowViewModelFactory
{
    /// <summary>
    /// Logger named after the declaring type, which is found through reflection rather than written
    /// out as a type name.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    /// <summary>
    /// The section view models below are injected once and handed unchanged to every window view
    /// model created here, so any state they hold carries from one window to the next.
    /// </summary>
    private readonly AddInsSettingsViewModel _addInsSettingsViewModel;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IDialogService          _dialogService;
    private readonly DmsSettingsUserControlViewModel _dmsSettingsUserControlViewModel;
    private readonly InternalSettingsViewModel _internalSettingsViewModel;
    private readonly LicensingSettingsViewModel _licensingSettingsViewModel;
    private readonly LicenseValidator          _licenseValidator;
    private readonly IOnboardingDialogService  _onboardingDialogService;
    private readonly PreviewSettingsViewModel _previewSettingsViewModel;
    private readonly QuickCompareSettingsViewModel _quickCompareSettingsViewModel;
    private readonly RedlineProfilesViewModel _redlineProfilesViewModel;
    private readonly SettingsState _settingsState;
    private readonly TroubleshootingSettingsViewModel _troubleshootingSettingsViewModel;
    private readonly IUpdateProgressDialogService _updateProgressDialogService;
    private readonly IWindowConfigurationProvider _windowConfigurationProvider;
    /// <summary>
    /// Passed both to the shared WebSettingsViewModel and to every SettingsWindowViewModel built by
    /// Create.
    /// </summary>
    private readonly WebFrameHostFactory _webFrameHostFactory;
    
    // Shared WebSettingsViewModel instance for singleton behavior
    private WebSettingsViewModel? _webSettingsViewModel;
    /// <summary>
    /// Guards the lazy creation of _webSettingsViewModel so that concurrent first callers cannot
    /// each build their own instance.
    /// </summary>
    private readonly object _webSettingsLock = new object();

    /// <summary>
    /// Only stores its arguments and checks none of them for null, so a missing dependency goes
    /// unnoticed until a later call passes it on.
    /// </summary>
    public SettingsWindowViewModelFactory(           LicenseValidator licenseValidator
        ,                                            IOnboardingDialogService onboardingDialogService
        ,                                            IDialogService dialogService
        ,                                            IUpdateProgressDialogService updateProgressDialogService
        ,                                            IWindowConfigurationProvider windowConfigurationProvider
        ,                                            DmsSettingsUserControlViewModel dmsSettingsUserControlViewModel
        ,                                            AddInsSettingsViewModel addInsSettingsViewModel
        ,                                            InternalSettingsViewModel internalSettingsViewModel
        ,                                            LicensingSettingsViewModel licensingSettingsViewModel
        ,                                            RedlineProfilesViewModel redlineProfilesViewModel
        ,                                            TroubleshootingSettingsViewModel troubleshootingSettingsViewModel
        ,                                            PreviewSettingsViewModel previewSettingsViewModel
        ,                                            QuickCompareSettingsViewModel quickCompareSettingsView
        ,                                            IDesktopSettingsProvider desktopSettingsProvider
        ,                                            IDispatcherWrapper dispatcherWrapper
        ,                                            SettingsState settingsState
        ,                                            WebFrameHostFactory webFrameHostFactory)
    {
        _licenseValidator         = licenseValidator;
        _onboardingDialogService  = onboardingDialogService;
        _dialogService            = dialogService;
        _updateProgressDialogService = updateProgressDialogService;
        _windowConfigurationProvider      = windowConfigurationProvider;
        _dmsSettingsUserControlViewModel = dmsSettingsUserControlViewModel;
        _addInsSettingsViewModel = addInsSettingsViewModel;
        _internalSettingsViewModel = internalSettingsViewModel;
        _licensingSettingsViewModel = licensingSettingsViewModel;
        _redlineProfilesViewModel = redlineProfilesViewModel;
        _troubleshootingSettingsViewModel = troubleshootingSettingsViewModel;
        _previewSettingsViewModel = previewSettingsViewModel;
        _quickCompareSettingsViewModel = quickCompareSettingsView;
        _desktopSettingsProvider = desktopSettingsProvider;
        _dispatcherWrapper           = dispatcherWrapper;
        _settingsState            = settingsState;
        _webFrameHostFactory = webFrameHostFactory;
    }

    /// <summary>
    /// Gets or creates a shared WebSettingsViewModel instance.
    /// </summary>
    /// <param name="toggleDevtoolsCommand">Command to toggle dev tools (required for WebSettingsViewModel constructor)</param>
    /// <returns>Shared WebSettingsViewModel instance</returns>
    public WebSettingsViewModel GetOrCreateWebSettingsViewModel(SafeCommand toggleDevtoolsCommand)
    {
        // The null check and the assignment both sit inside the lock, so two threads racing on the
        // first call still receive the same instance.
        lock (_webSettingsLock)
        {
            // A null field means no earlier call has built the instance; the else branch only
            // logs.
            if (_webSettingsViewModel == null)
            {
                _log.Info($"Creating shared WebSettingsViewModel instance");
                // toggleDevtoolsCommand is used only on this first call; later callers receive the
                // instance built with the first caller's command, and their own argument is
                // ignored.
                _webSettingsViewModel = new WebSettingsViewModel(
                    _desktopSettingsProvider,
                    toggleDevtoolsCommand,
                    _settingsState,
                    _webFrameHostFactory);
            }
            else
            {
                _log.Info($"Reusing existing shared WebSettingsViewModel instance");
            }
            
            return _webSettingsViewModel;
        }
    }
    

    /// <summary>
    /// Returns a new SettingsWindowViewModel on each call, wired to the shared dependencies; the
    /// web settings view model is not built here, but passing this lets the window view model
    /// request it.
    /// </summary>
    public SettingsWindowViewModel Create()
    {
        // The arguments are positional, so their order must match the SettingsWindowViewModel
        // constructor; swapping two arguments of the same type would still compile.
        return new SettingsWindowViewModel(
            _licenseValidator,
            _onboardingDialogService,
            _dialogService,
            _updateProgressDialogService,
            _windowConfigurationProvider,
            _dmsSettingsUserControlViewModel,
            _addInsSettingsViewModel,
            _internalSettingsViewModel,
            _licensingSettingsViewModel,
            _redlineProfilesViewModel,
            _troubleshootingSettingsViewModel,
            _previewSettingsViewModel,
            _quickCompareSettingsViewModel,
            _desktopSettingsProvider,
            _dispatcherWrapper,
            _settingsState,
            this,  // Pass factory to SettingsWindowViewModel
            _webFrameHostFactory);
    }
}
