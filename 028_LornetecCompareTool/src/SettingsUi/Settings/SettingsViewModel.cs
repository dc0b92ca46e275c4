extern alias activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;
using Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;
using Lornetec.CompareTool.SettingsUi.WebSettings.Settings;
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.WebFrameManagement;
using ElraVan.WebHost;
using Lornetec.Ioc;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using Lornetec.WebFrame;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.WebFrame.PreWarm;

namespace Lornetec.CompareTool.SettingsUi.Settings;

/// <summary>
///     Backend-to-browser orchestrator for the Settings window.
///     Responsible for: host wiring, settings registration, external-change
///     subscriptions, handler registration and disposal, session logging.
///     UI-event business logic lives in the typed command handlers under
///     Settings/CommandHandlers — one per domain.
///     The pre-warmed browser host is exposed via <see cref="PreWarmedToken"/>;
///     the live path (<see cref="Initialize"/>) surfaces the host through
///     <see cref="Form"/>.
/// </summary>
public class SettingsViewModel : IWebHostedSettingsViewModel, IDisposable
{
    #region Fields and Constructor
    
    private static readonly ILog s_log = LogManager.GetLogger(typeof(SettingsViewModel));
    private readonly string _sessionId = GuidExtensions.Identifier(8);

    // Host + binder wiring.
    private readonly SettingsCoreDependencies _core;
    private readonly LicenseDependencies _licenseDeps;
    private readonly RedlineDependencies _redlineDeps;
    private readonly DmsDependencies _dmsDeps;
    private readonly ChannelDependencies _channelDeps;
    private readonly WebFrameHostFactory _hostFactory;
    private WebFrameHost _browserHost;
    private SettingsBinder _binder;
    private bool _initialized;

    /// <summary>
    /// Pre-warm token for this Settings instance. Non-null once
    /// <see cref="BeginPreWarm"/> has run.
    /// </summary>
    public PreWarmedHostToken PreWarmedToken { get; private set; }

    /// <summary>
    /// Whether the token is still available to claim (not claimed and not disposed).
    /// </summary>
    public bool HasPreWarmedToken => PreWarmedToken is { IsClaimed: false, IsDisposed: false };

    // Shared-instance state for the redline browser-settings editor.
    private RedlineEditorContext _redlineContext;

    // Auth context — drives locked-state UX on authed / licensed panels.
    private readonly LicensingActivationContext _licensingActivation;

    // Command handlers — one per UI domain. Register once in WireUpHost.
    private readonly List<CommandHandlerBase> _handlers = [];

    // Channel-versions refresh-state broadcaster. Held as fields so Dispose
    // can unsubscribe.
    private ChannelVersionsProbe _channelVersionsProbe;
    private System.EventHandler _channelVersionsRefreshStartedHandler;
    private System.EventHandler _channelVersionsRefreshedHandler;

    // Licence-state subscription — license-status flips (activate, deactivate)
    // re-gate every licence-dependent setting, so we re-push them all on the event.
    private ILicenseEvents _subscribedLicenseEvents;

    // Update-check state, resolved from IoC.
    private readonly UpdateStatusHolder _updateStatusHolder;

    /// <summary>
    /// Constructor with settings dependencies injected by the factory.
    /// </summary>
    public SettingsViewModel(
        SettingsCoreDependencies core,
        LicenseDependencies licenseDeps,
        RedlineDependencies redlineDeps,
        DmsDependencies dmsDeps,
        ChannelDependencies channelDeps)
    {
        // Built here rather than injected, so the licensing schema and the licence handler share
        // this one context instance.
        _licensingActivation = new LicensingActivationContext();
        _updateStatusHolder = IocContainer.Instance.Get<UpdateStatusHolder>()
            ?? throw new InvalidOperationException("UpdateStatusHolder must be registered in IoC.");

        _core = core ?? throw new ArgumentNullException(nameof(core));
        // Null dependency groups are replaced by groups with all-null members, so the code below
        // reads members without checking the group; each member can still be null.
        _licenseDeps = licenseDeps ?? new LicenseDependencies(null, null, null, null);
        _redlineDeps = redlineDeps ?? new RedlineDependencies(null, null);
        _dmsDeps = dmsDeps ?? new DmsDependencies(null, null, null, null, null, null, null);
        _channelDeps = channelDeps ?? new ChannelDependencies(null);

        // Read from the parameter after the null check above, so core is known to be non-null
        // here.
        _hostFactory = core.WebFrameHostFactory;

        s_log.Debug($"[{_sessionId}] SettingsViewModel created");
    }
    #endregion

    /// <summary>
    /// The WinForms host form backing this view model, or null when the
    /// host has not been wired up yet.
    /// </summary>
    public System.Windows.Forms.Form Form => _browserHost?.Form;

    /// <summary>
    /// The browser host backing this view model, or null when not wired up yet.
    /// </summary>
    internal IWebFrameHost BrowserHost => _browserHost;

    #region Initialization

    /// <summary>
    /// Live (synchronous) initialization path. Creates the Settings host,
    /// wires it up and sets its mount configuration. Does nothing if the
    /// view model has already been initialized or pre-warmed.
    /// </summary>
    public void Initialize()
    {
        // Both the live path and BeginPreWarm set this flag, so after a pre-warm a later
        // Initialize call does nothing and never builds a second host.
        if (_initialized)
            return;

        s_log.Info($"[{_sessionId}] Initializing SettingsViewModel (live)");

        try
        {
            var frame = _hostFactory.Create(EBundledApplicationName.Settings);
            WireUpHost(frame);

            var locale = GeneralSettingsSchema.CultureToJsLanguageCode(Configuration.Settings.Culture.Value);
            frame.SetMountConfig(new SettingsConfig { Locale = locale });

            _initialized = true;
            s_log.Info($"[{_sessionId}] SettingsViewModel initialized");
        }
        catch (Exception ex)
        {
            s_log.Error("Failed to initialize SettingsViewModel", ex);
            throw;
        }
    }

    /// <summary>
    /// Kicks off a pre-warm of the Settings webview and returns the token
    /// for the pre-warmed host. Must run before <see cref="Initialize"/>.
    /// </summary>
    public PreWarmedHostToken BeginPreWarm()
    {
        // The order is enforced only one way: pre-warm after Initialize throws, while Initialize
        // after pre-warm returns quietly. A second BeginPreWarm call also throws, because the
        // first one set _initialized.
        if (_initialized)
        {
            throw new InvalidOperationException(
                "BeginPreWarm called after Initialize — pre-warm must run before any live-init path.");
        }

        s_log.Info($"[{_sessionId}] BeginPreWarm: starting pre-warm of Settings");

        // Locale is baked into the mount payload.
        var locale = GeneralSettingsSchema.CultureToJsLanguageCode(Configuration.Settings.Culture.Value);
        // WireUpHost is passed as a callback, so the host factory decides when the host is wired;
        // until it runs, _browserHost and _binder stay null. That is why the event handlers and
        // RequestNavigation check for null.
        var token = _hostFactory.BeginPreWarm(
            EBundledApplicationName.Settings,
            WireUpHost,
            new SettingsConfig { Locale = locale },
            false);

        PreWarmedToken = token;
        // Set as soon as the token is returned, not once wiring finishes, so the guard in
        // Initialize holds even while the pre-warm is still running.
        _initialized = true;

        return token;
    }

    private void WireUpHost(WebFrameHost frame)
    {
        // Stored first because RegisterAllHandlers reads the transport from this field, not from
        // the frame parameter.
        _browserHost = frame;

        // Binder wraps the transport.
        _binder = new SettingsBinder(frame.Transport.AssertNotNull());

        var setProvider = _core.SettingsProvider;
        var frontendProvider = _core.FrontendSettingsProvider;
        var featuresResolver = _licenseDeps.Features;
        var profilesService = _redlineDeps.RedlineProfilesService;

        // Register all settings using schema factories.
        var viewerSettings = ViewerSettingsSchema.CreateSettings(frontendProvider, featuresResolver);

        _binder.RegisterSettings(viewerSettings);

        var generalSettings = GeneralSettingsSchema.CreateSettings(
            _updateStatusHolder, setProvider, frontendProvider, featuresResolver);

        _binder.RegisterSettings(generalSettings);

        var sideBySideSettings = SideBySideSettingsSchema.CreateSettings();

        _binder.RegisterSettings(sideBySideSettings);

        var licensingSettings = LicensingSettingsSchema.CreateSettings(_licenseDeps.Validator, _licensingActivation);

        _binder.RegisterSettings(licensingSettings);

        var addInsSettings = AddInsSettingsSchema.CreateSettings(featuresResolver);

        _binder.RegisterSettings(addInsSettings);

        var troubleshootingSettings = TroubleshootingSettingsSchema.CreateSettings();

        _binder.RegisterSettings(troubleshootingSettings);

        var quickCompareSettings = QuickCompareSettingsSchema.CreateSettings(
            setProvider, featuresResolver, _dmsDeps.OutputExporters);

        _binder.RegisterSettings(quickCompareSettings);

        var dmsSettings = DmsSettingsSchema.CreateSettings(
            _dmsDeps.ImanageService, _dmsDeps.ImanageEndpointStore,
            _dmsDeps.NetDocsSession, _dmsDeps.SharePointService,
            _dmsDeps.SharePointAuth, featuresResolver);

        _binder.RegisterSettings(dmsSettings);

        // A failed resolve gives null instead of throwing, so the settings window still opens
        // without channel-version refresh events; the internal schema then receives null.
        var channelVersionsProbe = ResolveService<ChannelVersionsProbe>();

        if (channelVersionsProbe is not null)
        {
            _channelVersionsProbe = channelVersionsProbe;

            // The lambdas capture this instance and are kept in fields, so Dispose can detach the
            // exact same delegates. Without that the probe would keep the view model alive.
            _channelVersionsRefreshStartedHandler = (_, _) => _binder?.PushSetting("internal.channelVersionsLoading");

            _channelVersionsRefreshedHandler = (_, _) =>
            {
                // The versions are pushed before the loading flag, so the frontend already has the
                // new list when loading is reported as finished.
                _binder?.PushSetting("internal.channelVersions");
                _binder?.PushSetting("internal.channelVersionsLoading");
            };

            channelVersionsProbe.RefreshStarted += _channelVersionsRefreshStartedHandler;
            channelVersionsProbe.Refreshed += _channelVersionsRefreshedHandler;
        }

        var internalSettings = InternalSettingsSchema.CreateSettings(
            _channelDeps.ChannelManager, channelVersionsProbe);

        _binder.RegisterSettings(internalSettings);

        var previewSettings = PreviewSettingsSchema.CreateSettings();

        _binder.RegisterSettings(previewSettings);

        // Redline Profiles — registered only when a profiles service is provided.
        if (profilesService is not null)
        {
            _redlineContext = new RedlineEditorContext(profilesService);
            var profileSettings = RedlineProfileSettingsSchema.CreateSettings(
                profilesService, _redlineContext, featuresResolver);
            _binder.RegisterSettings(profileSettings);
        }
        else
        {
            s_log.Warn($"[{_sessionId}] IRedlineProfilesService not provided — Redline Profiles panel will use mock data");
        }

        // Wire up auto-push on settings change.
        _binder.OnSettingChanged += Binder_OnSettingChanged;

        // Refresh the settings panel when licence-status state flips.
        var licenseEvents = _licenseDeps.Events;

        if (licenseEvents is not null)
        {
            // Only the instance actually subscribed to is remembered, so Dispose unsubscribes from
            // that one even if the dependencies hold something else.
            _subscribedLicenseEvents = licenseEvents;
            licenseEvents.Changed += OnLicenseStrictSnapshotChanged;
        }

        _core.SettingsState.ExternalSettingChanged += AppSettings_ExternalSettingChanged;

        // Runs after every schema is registered and after _redlineContext is set, because the
        // handlers are given the binder and that context; the redline handler gets null when no
        // profiles service exists.
        RegisterAllHandlers();

        // Hooked last, so a ready signal can only start a full push once all settings and handlers
        // are in place.
        frame.AppReady += Frame_AppReady;
    }

    /// <summary>
    /// Constructs and registers every domain handler on the bus. The handler
    /// list is used at <see cref="Dispose"/> for uniform teardown.
    /// </summary>
    private void RegisterAllHandlers()
    {
        // The frame was stored first in WireUpHost, so this field is already set when this runs.
        var bus = _browserHost.Transport;
        var binder = _binder;

        _handlers.Add(new LicenseCommandHandler(bus, binder, s_log, _licensingActivation, _licenseDeps));
        _handlers.Add(new AddInsCommandHandler(bus, binder, s_log));
        _handlers.Add(new ChannelSwitchCommandHandler(bus, binder, s_log, _channelDeps, _updateStatusHolder));
        _handlers.Add(new ShellExtensionCommandHandler(bus, binder, s_log));
        _handlers.Add(new RunnerPoolCommandHandler(bus, binder, s_log, _core.SettingsProvider));
        _handlers.Add(new TelemetryCommandHandler(bus, binder, s_log));
        _handlers.Add(new QuickCompareCommandHandler(bus, binder, s_log));
        _handlers.Add(new DmsCommandHandler(bus, binder, s_log, _dmsDeps));
        _handlers.Add(new RedlineCommandHandler(bus, binder, s_log, _redlineContext, _redlineDeps));
        _handlers.Add(new StatusTagsCommandHandler(bus, binder, s_log, _core.FrontendSettingsProvider));
        _handlers.Add(new UpdateCheckCommandHandler(bus, binder, s_log, _updateStatusHolder));

        // Handlers are all built first and then registered in list order; that same list drives
        // the OnAppReady calls and disposal.
        foreach (var handler in _handlers)
        {
            handler.Register();
        }
    }

    /// <summary>
    /// Licence state changed — re-push all settings on the thread pool so the
    /// raising thread is not blocked.
    /// </summary>
    private void OnLicenseStrictSnapshotChanged(object sender, LicenseSnapshot _)
    {
        // The task is fire-and-forget. Exceptions are caught inside the callback because nothing
        // observes the task. _binder can become null through Dispose at the same time, hence the
        // null-conditional call.
        Task.Run(PushAllSettingsOnBackgroundThread);
    }

    private void PushAllSettingsOnBackgroundThread()
    {
        try
        {
            _binder?.PushAllSettings();
        }
        catch (Exception ex)
        {
            s_log.Warn("Pushing settings after a licence change failed.", ex);
        }
    }

    /// <summary>
    /// External setting changed from another window — push to frontend.
    /// </summary>
    private void AppSettings_ExternalSettingChanged(object sender, string setting)
    {
        s_log.Debug($"[{_sessionId}] External setting write: {setting}");
        _binder?.PushSetting(setting);
    }

    private static T ResolveService<T>() where T : class
    {
        try
        {
            return IocContainer.Instance.Get<T>();
        }
        catch (Exception ex)
        {
            s_log.Debug($"ResolveService<{typeof(T).Name}> failed: {ex.GetType().Name}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Frontend app is ready — push all settings and notify the handlers.
    /// </summary>
    private void Frame_AppReady(object sender, EventArgs e)
    {
        s_log.Info($"[{_sessionId}] App ready — pushing all settings");
        _binder?.PushAllSettings();

        foreach (var handler in _handlers)
        {
            // Each handler is isolated, so one failing does not stop the others from being
            // notified.
            try { handler.OnAppReady(); }
            catch (Exception ex) { s_log.Warn("Handler OnAppReady failed", ex); }
        }
    }

    /// <summary>
    /// Setting changed from frontend — trigger a settings refresh for UI-refresh keys.
    /// </summary>
    private void Binder_OnSettingChanged(object sender, SettingChangedEventArgs e)
    {
        s_log.Debug($"[{_sessionId}] Setting changed: {e.StateKey}");

        // Only keys listed in UiRefreshTriggers notify other windows; any other change stays
        // inside this window.
        if (GeneralSettingsSchema.UiRefreshTriggers.Contains(e.StateKey))
            _core.SettingsState.TriggerSettingsChanged();
    }

    /// <summary>
    /// Tell the frontend webview which section to display by pushing the
    /// <c>navigation.requestedSection</c> state key.
    /// </summary>
    public void RequestNavigation(string sectionId)
    {
        if (_browserHost is null)
        {
            s_log.Warn($"[{_sessionId}] RequestNavigation('{sectionId}') called before frame is wired");
            return;
        }

        var payload = new
        {
            sectionId,
            timestamp = Environment.TickCount
        };

        _browserHost.PushState("navigation.requestedSection", payload);
    }

    /// <summary>
    /// Forward to the underlying WebFrame host.
    /// </summary>
    public void ForceRedraw()
    {
        _browserHost?.ForceRedraw();
    }

    /// <summary>
    /// Forward to the underlying WebFrame host when the host window moves.
    /// </summary>
    public void NotifyHostMoved()
    {
        _browserHost?.NotifyHostMoved();
    }

    #endregion

    #region Disposal

    /// <summary>
    /// Perform disposal-specific cleanup and suppress finalization. Disposes
    /// every registered command handler, then unhooks view-model-level event
    /// subscriptions and disposes the shared SettingsBinder and the host.
    /// </summary>
    public void Dispose()
    {
        // No finalizer is declared here; the call only affects subclasses that add one.
        GC.SuppressFinalize(this);

        s_log.Info($"[{_sessionId}] Disposing SettingsViewModel");

        // Handlers first, before the binder is disposed.
        foreach (var handler in _handlers)
        {
            // A failing handler is logged and skipped, so the remaining handlers, the binder and
            // the host are still released.
            try { handler.Dispose(); }
            catch (Exception ex) { s_log.Warn("Handler dispose failed", ex); }
        }
        _handlers.Clear();

        // Channel-versions probe unsubscribe.
        if (_channelVersionsProbe is not null)
        {
            if (_channelVersionsRefreshStartedHandler is not null)
                _channelVersionsProbe.RefreshStarted -= _channelVersionsRefreshStartedHandler;
            if (_channelVersionsRefreshedHandler is not null)
                _channelVersionsProbe.Refreshed -= _channelVersionsRefreshedHandler;
            _channelVersionsProbe = null;
            _channelVersionsRefreshStartedHandler = null;
            _channelVersionsRefreshedHandler = null;
        }

        if (_subscribedLicenseEvents is not null)
        {
            _subscribedLicenseEvents.Changed -= OnLicenseStrictSnapshotChanged;
            _subscribedLicenseEvents = null;
        }

        _core.SettingsState.ExternalSettingChanged -= AppSettings_ExternalSettingChanged;

        if (_binder is not null)
        {
            _binder.OnSettingChanged -= Binder_OnSettingChanged;
            _binder.Dispose();
            _binder = null;
        }

        if (_browserHost is not null)
        {
            _browserHost.AppReady -= Frame_AppReady;
            _browserHost.Dispose();
            _browserHost = null;
        }

        // Cleared so this instance could be initialized again after disposal; PreWarmedToken is
        // not reset here.
        _initialized = false;
    }

    #endregion
}
