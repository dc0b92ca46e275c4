using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Drawing;


using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.WebFrameManagement;
using ElraVan.WebHost;
using Lornetec.Ioc;
using log4net;
using NuGet.Versioning;
using Application = System.Windows.Forms.Application;
using Point = System.Drawing.Point;

namespace Lornetec.CompareTool.SettingsUi.WebSettings;

/// <summary>
/// Settings user control that renders the React/CefSharp-based settings UI.
/// Uses ClippingWindowsFormsHost for proper WPF/WinForms integration.
/// </summary>
public partial class WebSettingsUserControl : UserControl
{
    private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    // Web-enabled tab selection properties to watch
    private static readonly string[] WebEnabledTabProperties =
    {
        "TabViewerSelected",
        "TabGeneralSelected",
        "TabPreferencesSelected",
    };

    /// <summary>
    /// Either borrowed from SettingsWindowViewModel or created here; _ownsViewModel records which,
    /// and only an owned instance is disposed.
    /// </summary>
    private WebSettingsViewModel? _viewModel;
    private bool _ownsViewModel;
    private bool _isMounted;
    private bool _hasInitializedOnce;
    /// <summary>
    /// The bundle server flag seen at the last initialization; a different value on a later show
    /// triggers Reinitialize.
    /// </summary>
    private bool _lastBundleServerSetting;
    /// <summary>
    /// Viewer is the assumed default, so Viewer is never force-pushed by EnsureTabPushedToReact or
    /// reapplied in Reinitialize.
    /// </summary>
    private ESettingsTab _currentActiveTab = ESettingsTab.Viewer; // Default to Viewer tab

    /// <summary>
    /// Stores the initial tab to be set when the app is ready (push-state approach).
    /// Set before the React app is ready.
    /// </summary>
    private ESettingsTab? _pendingInitialTab;

    /// <summary>
    /// Gets the desktop settings provider from the parent SettingsWindowViewModel.
    /// </summary>
    private IDesktopSettingsProvider? GetDesktopSettingsProvider()
    {
        if (DataContext is SettingsWindowViewModel windowViewModel)
        {
            return windowViewModel.DesktopSettingsProvider;
        }

        Log.Warn("DataContext is not SettingsWindowViewModel, license-gated settings may not work correctly");
        return null;
    }

    private SettingsState? GetSettingsState()
    {
        try
        {
            // Any lookup failure is swallowed and yields null, so the view model is built without
            // settings state.
            return IocContainer.Instance.Get<SettingsState>();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the WebFrameHostFactory from the parent SettingsWindowViewModel.
    /// </summary>
    private WebFrameHostFactory? GetWebFrameHostFactory()
    {
        if (DataContext is SettingsWindowViewModel windowViewModel)
        {
            return windowViewModel.WebFrameHostFactory;
        }
        return null;
    }

    /// <summary>
    /// Gets the pre-initialized WebSettingsViewModel from the parent SettingsWindowViewModel.
    /// </summary>
    private WebSettingsViewModel? GetPreInitializedWebSettingsViewModel()
    {
        if (DataContext is SettingsWindowViewModel windowViewModel)
        {
            return windowViewModel.WebSettingsViewModel;
        }
        return null;
    }

    public WebSettingsUserControl()
    {
        InitializeComponent();

        this.IsVisibleChanged += OnIsVisibleChanged;
        this.Loaded += OnLoaded;
        this.SizeChanged += OnSizeChanged;

        // Subscribe to DataContext changes to detect when SettingsViewModel is ready
        this.DataContextChanged += (_, args) =>
        {
            Log.Info($"DataContext changed: {args.OldValue?.GetType().Name ?? "null"} -> {args.NewValue?.GetType().Name ?? "null"}");

            // Subscribe to SettingsViewModel property changes for tab sync
            if (args.OldValue is INotifyPropertyChanged oldVm)
            {
                // Unhooking the old context keeps a replaced view model from still driving tab
                // changes on this control.
                oldVm.PropertyChanged -= OnSettingsViewModelPropertyChanged;
            }
            if (args.NewValue is INotifyPropertyChanged newVm)
            {
                newVm.PropertyChanged += OnSettingsViewModelPropertyChanged;

                // Check for initial tab state
                UpdateActiveTab();
            }
        };
    }

    /// <summary>
    /// Handles property changes from SettingsViewModel to detect tab selection.
    /// </summary>
    private void OnSettingsViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Log all property changes to diagnose issues
        Log.Debug($"SettingsViewModel property changed: {e.PropertyName}");

        // Watch for any of our web-enabled tab selection properties changing
        foreach (var propName in WebEnabledTabProperties)
        {
            // Only the three tab selection properties reach UpdateActiveTab; every other change is
            // ignored.
            if (e.PropertyName == propName)
            {
                Log.Info($"Web-enabled tab property changed: {e.PropertyName}");
                UpdateActiveTab();
                return;
            }
        }
    }

    /// <summary>
    /// Checks which tab is currently selected and pushes the state to React.
    /// </summary>
    private void UpdateActiveTab()
    {
        var dataContext = DataContext;
        if (dataContext is null)
        {
            Log.Debug("UpdateActiveTab: DataContext is null");
            return;
        }



        // Reflection lets any data context exposing these property names work; a missing property
        // or non-bool value counts as not selected.
        var dataContextType = dataContext.GetType();
        ESettingsTab? newTab = null;

        // Get property info
        var viewerSelectedProp = dataContextType.GetProperty("TabViewerSelected");
        var generalSelectedProp = dataContextType.GetProperty("TabGeneralSelected");
        var preferencesSelectedProp = dataContextType.GetProperty("TabPreferencesSelected");

        // Check each web-enabled tab in order of preference
        var viewerValue = viewerSelectedProp?.GetValue(dataContext);
        // Viewer wins over General, and General over Preferences, when more than one reports true.
        if (viewerValue is bool viewerSelected && viewerSelected)
        {
            newTab = ESettingsTab.Viewer;
        }
        else
        {
            var generalValue = generalSelectedProp?.GetValue(dataContext);
            if (generalValue is bool generalSelected && generalSelected)
            {
                newTab = ESettingsTab.General;
            }
            else
            {
                var preferencesValue = preferencesSelectedProp?.GetValue(dataContext);
                if (preferencesValue is bool preferencesSelected && preferencesSelected)
                {
                    newTab = ESettingsTab.Preferences;
                }
            }
        }

        if (newTab.HasValue)
        {
            Log.Info($"UpdateActiveTab: Selected tab is '{newTab}'");
            SetActiveTab(newTab.Value);
        }
        else
        {
            Log.Debug("UpdateActiveTab: No web-enabled tab selected");
        }
    }

    /// <summary>
    /// Sets the active tab and pushes it to the React app.
    /// Uses push-state: if the app isn't ready, the tab is stored in _pendingInitialTab
    /// and will be pushed when OnAppReady fires.
    /// </summary>
    /// <param name="tab">The tab to set as active.</param>
    /// <param name="force">If true, push even if the tab hasn't changed.</param>
    private void SetActiveTab(ESettingsTab tab, bool force = false)
    {
        // Skip if tab hasn't changed (unless forced)
        if (_currentActiveTab == tab && !force)
        {
            // Repeating the current tab is skipped unless force is set, which avoids redundant
            // pushes to the page.
            Log.Debug($"SetActiveTab: Tab '{tab}' is already current, skipping");
            return;
        }

        _currentActiveTab = tab;
        Log.Info($"SetActiveTab: Setting active tab to '{tab}' (force={force})");

        if (_viewModel != null)
        {
            if (_viewModel.IsAppReady)
            {
                Log.Info($"SetActiveTab: App is ready, pushing tab '{tab}' to React");
                _viewModel.SetActiveTab(tab);
            }
            else
            {
                // Push-state: store the tab to be pushed when the app becomes ready.
                // Also update ViewModel.InitialTab in case Initialize() hasn't run yet.
                Log.Info($"SetActiveTab: App not ready, storing pending tab '{tab}'");
                // Both are set because Initialize may read InitialTab before the page loads, while
                // OnAppReady reads the pending value after it loads.
                _pendingInitialTab = tab;
                _viewModel.InitialTab = tab;
            }
        }
        else
        {
            // ViewModel not yet assigned — store for when it's created
            Log.Info($"SetActiveTab: ViewModel is null, storing pending tab '{tab}'");
            _pendingInitialTab = tab;
        }
    }

    /// <summary>
    /// Ensures the current active tab has been pushed to React.
    /// Called when the app becomes ready to guarantee the initial tab is set
    /// even if the state changed between ReloadBody and OnAppReady.
    /// </summary>
    private void EnsureTabPushedToReact()
    {
        // Viewer is skipped because it is already the page's default tab.
        if (_viewModel?.IsAppReady == true && _currentActiveTab != ESettingsTab.Viewer)
        {
            Log.Info($"EnsureTabPushedToReact: Forcing push of '{_currentActiveTab}' to React");
            _viewModel.SetActiveTab(_currentActiveTab);
        }
    }

    /// <summary>
    /// Called when the React app signals it's ready to receive events.
    /// Applies any pending tab that was set before the app was ready (push-state approach).
    /// </summary>
    private void OnWebSettingsAppReady(object? sender, EventArgs e)
    {
        Log.Info("OnAppReady: React app signaled ready");

        // Apply any tab that was requested before the app was ready
        if (_pendingInitialTab.HasValue)
        {
            Log.Info($"OnAppReady: Pushing pending tab '{_pendingInitialTab}' to React");
            // The pending value is cleared after one push so a later ready signal does not
            // override a newer selection.
            _viewModel?.SetActiveTab(_pendingInitialTab.Value);
            _pendingInitialTab = null;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Log.Info("OnLoaded: WebSettingsUserControl loaded");
        UpdateFormSize();
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        UpdateFormSize();
    }

    private void UpdateFormSize()
    {
        Log.Debug($"UpdateFormSize: Form={(_viewModel?.Form is not null ? "exists" : "null")}, Host size={winFormsHost.ActualWidth}x{winFormsHost.ActualHeight}");

        if (_viewModel?.Form is null)
        {
            Log.Debug("UpdateFormSize: Form is null");
            return;
        }

        // Guard against zero-size to prevent huge form sizes during collapsed rendering
        if (winFormsHost.ActualWidth <= 0 || winFormsHost.ActualHeight <= 0)
        {
            Log.Debug($"UpdateFormSize: Host has zero size ({winFormsHost.ActualWidth}x{winFormsHost.ActualHeight})");
            return;
        }

        // Convert WPF device-independent units to physical pixels for WinForms
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
        var form = _viewModel.Form;
        // Truncation drops fractions; for example 801 units at 1.25 scale gives 1001 pixels, not
        // 1001.25.
        int width = (int)(winFormsHost.ActualWidth * dpi.DpiScaleX);
        int height = (int)(winFormsHost.ActualHeight * dpi.DpiScaleY);

        Log.Debug($"UpdateFormSize: Setting form size to {width}x{height} (DPI: {dpi.DpiScaleX})");
        form.Width = width;
        form.Height = height;
        form.PerformLayout();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Visibility drives mounting: visible mounts and syncs the tab, hidden only hides the host
        // without unmounting.
        if ((bool)e.NewValue)
        {
            // Reset host visibility — it is hidden while this control is not visible.
            if (winFormsHost.Visibility != Visibility.Visible)
            {
                // Hiding the host while the tab is out of view keeps the native window from
                // painting over other WPF content.
                winFormsHost.Visibility = Visibility.Visible;
            }

            var currentLocalServerSetting = FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;

            // If bundle server setting changed while Settings was open, reinitialize
            if (_hasInitializedOnce && currentLocalServerSetting != _lastBundleServerSetting)
            {
                Log.Info($"Bundle server setting changed from {_lastBundleServerSetting} to {currentLocalServerSetting}, reinitializing...");
                Reinitialize();
            }
            else if (!_hasInitializedOnce)
            {
                // First time initialization: Use pre-initialized ViewModel from SettingsWindowViewModel if available
                var preInitializedViewModel = GetPreInitializedWebSettingsViewModel();
                if (preInitializedViewModel != null)
                {
                    Log.Info("Using pre-initialized WebSettingsViewModel from SettingsWindowViewModel");
                    _viewModel = preInitializedViewModel;
                    _ownsViewModel = false; // Parent owns it, we just borrow
                }
                else
                {
                    Log.Info("Creating new WebSettingsViewModel (no pre-initialized instance available)");
                    _viewModel = new WebSettingsViewModel(
                        GetDesktopSettingsProvider(),
                        null,
                        GetSettingsState(),
                        GetWebFrameHostFactory());
                    _ownsViewModel = true; // We own it, will dispose when Settings close
                }

                // Subscribed once per view model; Reinitialize unsubscribes before replacing it so
                // the handler is never doubled.
                _viewModel.OnAppReady += OnWebSettingsAppReady;

                // Push initial tab to ViewModel - it will be set when the app is ready
                if (_pendingInitialTab.HasValue)
                {
                    Log.Info($"Setting initial tab on ViewModel: {_pendingInitialTab}");
                    _viewModel.InitialTab = _pendingInitialTab;
                }

                _hasInitializedOnce = true;
                _lastBundleServerSetting = currentLocalServerSetting;
            }

            // Mount runs before UpdateActiveTab so that the view model exists when the tab state
            // is applied.
            Mount();
            UpdateActiveTab();

            // Ensure the active tab is pushed to React. The pending tab may have
            // already been consumed, or the app may already be ready — either way,
            // force a push so React always knows the current tab.
            EnsureTabPushedToReact();
        }
        else
        {
            // Hide the host while this control is not visible.
            winFormsHost.Visibility = Visibility.Hidden;
        }
    }

    /// <summary>
    /// Recreates the WebSettings when the bundle server setting changes.
    /// </summary>
    private void Reinitialize()
    {
        Log.Info("Reinitialize: Recreating WebSettings due to bundle server setting change");

        // Dispose existing ViewModel (only if we own it - parent owns pre-initialized instances)
        if (_viewModel is not null)
        {
            // Unsubscribed even for a borrowed instance, because the parent keeps it alive and it
            // would otherwise still call back into this control.
            _viewModel.OnAppReady -= OnWebSettingsAppReady;
            if (_ownsViewModel)
            {
                Log.Info("Reinitialize: Disposing owned ViewModel");
                _viewModel.Dispose();
            }
            _viewModel = null;
        }

        // Clear the host
        winFormsHost.Child = null;
        // Cleared so the next Mount attaches the new view model's form instead of skipping as
        // already mounted.
        _isMounted = false;

        // Create fresh ViewModel (we own this one, will dispose when Settings close)
        _viewModel = new WebSettingsViewModel(
            GetDesktopSettingsProvider(),
            null,
            GetSettingsState(),
            GetWebFrameHostFactory());
        _viewModel.OnAppReady += OnWebSettingsAppReady;
        _ownsViewModel = true;

        // Re-apply initial tab if it was set
        if (_pendingInitialTab.HasValue || _currentActiveTab != ESettingsTab.Viewer)
        {
            // A pending tab takes precedence over the last active one, since it was requested most
            // recently and not yet delivered.
            var tabToApply = _pendingInitialTab ?? _currentActiveTab;
            Log.Info($"Reinitialize: Setting initial tab on new ViewModel: {tabToApply}");
            _viewModel.InitialTab = tabToApply;
        }

        // Read again here rather than passed in, so it matches the value the new view model was
        // built under.
        _lastBundleServerSetting = FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;
    }


    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        Log.Debug($"OnDpiChanged: {oldDpi.DpiScaleX} -> {newDpi.DpiScaleX}");

        // Reapply the form size for the new DPI
        UpdateFormSize();

        // Force re-layout on DPI change - critical for dragging across monitors with different DPI
        this.InvalidateMeasure();
        this.InvalidateArrange();
        this.InvalidateVisual();
        _viewModel?.ForceRedraw();
    }


    private void Mount()
    {
        // Mount is reached on every visibility change; this guard keeps the form from being
        // reattached while it is already hosted.
        if (_isMounted)
        {
            Log.Debug("Mount: Already mounted, skipping");
            return;
        }

        if (_viewModel is null)
        {
            Log.Warn("Mount: Cannot mount - ViewModel not set");
            return;
        }

        Log.Info("Mount: Mounting WebSettings");

        // When Form is still null after Initialize, _isMounted stays false so the next show tries
        // again.
        _viewModel.Initialize();

        if (_viewModel.Form is not null)
        {
            // Detach from any previous parent to avoid WinForms reparenting error
            if (_viewModel.Form.Parent is not null)
            {
                Log.Info("Mount: Detaching Form from previous parent");
                // A form still parented elsewhere, such as under the parent window's own host,
                // cannot be adopted by a new host until it is released.
                _viewModel.Form.Parent = null;
            }

            _viewModel.Form.BackColor = Color.White;
            winFormsHost.Child = _viewModel.Form;
            _isMounted = true;
            Log.Info("Mount: Form attached to WindowsFormsHost");

            // Trigger a size refresh to ensure the form is properly sized
            UpdateFormSize();
        }
        else
        {
            Log.Warn("Mount: ViewModel.Form is null after Initialize");
        }
    }

    private void Unmount()
    {
        Log.Info("Unmount: Detaching form from WindowsFormsHost");
        winFormsHost.Child = null;
        _isMounted = false;
    }
}
