/*
 * Backs the tray icon. It exposes commands for opening the selector, settings and activation and
 * for exiting, plus tooltip and visibility properties derived from whether the licence is valid.
 * The licence state is read once at construction and then kept current from licence-change events.
 * Those events are marshalled onto the dispatcher before the derived properties are re-announced.
 * Dispose detaches that event handler.
 */
extern alias activation;
#region usings

using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.BackgroundWorker.Models;
using System;
using System.Windows.Input;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.WPF;
using System.Runtime.CompilerServices;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Validation;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Shell;

#endregion

namespace Lornetec.CompareTool;

public sealed class NotifyIconViewModel : ObservableObject, IDisposable
{
    private readonly IShellManager _shellManager;
    private readonly ILicenseEvents _licenseEvents;
    private readonly IMainUiLauncher _mainUiLauncher;
    private readonly IDispatcherWrapper _dispatcher;
    /// <summary>
    /// True while the licence is valid; ToolTip, ActivateStateVisible and CompareStateVisible are
    /// all derived from it.
    /// </summary>
    private bool _isCompareModeActive;
    private ICommand? _exitApplicationCommand;
    private readonly ICommand _launchSelectorCommand;
    private readonly ICommand _launchSettingsCommand;
    private readonly ICommand _launchActivatorCommand;
    private readonly ICommand _clickCommand;

    public NotifyIconViewModel(
        IShellManager shellManager,
        IOfflineLicenseValidator licenseValidator,
        ILicenseEvents licenseEvents,
        IMainUiLauncher mainUiLauncher,
        IDispatcherWrapper dispatcher)
    {
        _launchSelectorCommand = new SafeCommand(ActionLaunchSelector);
        // Clicking the icon does the same as the selector command.
        _clickCommand = new SafeCommand(ActionLaunchSelector);
        _launchActivatorCommand = new SafeCommand(ActionLaunchActivator);
        _launchSettingsCommand = new SafeCommand(ActionLaunchSettings);
        _shellManager = shellManager;
        _licenseEvents = licenseEvents;
        _mainUiLauncher = mainUiLauncher;
        _dispatcher = dispatcher;
        // The initial state is taken synchronously here; later updates arrive only through
        // Changed.
        _isCompareModeActive = licenseValidator.Validate().Status == LicenseStatus.Valid;

        _licenseEvents.Changed += LicenseEvents_Changed;
    }

    private void ActionLaunchSettings()
    {
        var loggingDto = LoggingDtoBuilder.BuildForSettingOpen("TrayIcon");
        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        _shellManager.OpenSettings();
    }

    public ICommand LaunchSelectorCommand => _launchSelectorCommand;

    public ICommand LaunchSettingsCommand => _launchSettingsCommand;

    public ICommand LaunchActivatorCommand => _launchActivatorCommand;

    public ICommand ClickCommand => _clickCommand;

    public ICommand ExitApplicationCommand =>
        _exitApplicationCommand ??= new SafeCommand(OnExitApplicationAsync);

    public string ToolTip => _isCompareModeActive ? "ElraVan\nClick to start a comparison" : "Click to activate ElraVan";

    public string IconPath => ThemeHelper.GetIconPath();

    public bool ActivateStateVisible => !_isCompareModeActive ;

    public bool CompareStateVisible => _isCompareModeActive;

    public void Dispose()
    {
        _licenseEvents.Changed -= LicenseEvents_Changed;
    }

    /// <summary>
    /// Raises change notifications for every property derived from the compare-mode flag, so
    /// bindings re-read them after the flag changes.
    /// </summary>
    private void UpdateProperties()
    {
        OnPropertyChanged(nameof(ToolTip));
        OnPropertyChanged(nameof(ActivateStateVisible));
        OnPropertyChanged(nameof(CompareStateVisible));
    }

    private void ActionLaunchSelector()
    {
        _mainUiLauncher.Launch(null, SessionLaunchSource.TrayIcon);
    }

    private void LicenseEvents_Changed(object? sender, LicenseSnapshot e)
    {
        // The flag is written and the notifications raised inside the dispatcher callback at
        // Background priority, so both happen on the dispatcher's thread whichever thread raised
        // Changed.
        _dispatcher.BeginInvoke(() =>
        {
            _isCompareModeActive = e.Status == LicenseStatus.Valid;
            UpdateProperties();
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private void ActionLaunchActivator()
    {
        // Goes through the same launcher as the selector, whose gate shows the activation dialog
        // when the licence is invalid; only the recorded launch source differs.
        _mainUiLauncher.Launch(null, SessionLaunchSource.NotifyIcon);
    }

    private void OnExitApplicationAsync()
    {
        // Hands the shell and an application shutdown callback to ShellExit rather than shutting
        // down directly.
        ShellExit.ExitAsync(_shellManager, () => System.Windows.Application.Current!.Shutdown());
    }
}
