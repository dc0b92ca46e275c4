/*
 * Starts the desktop compare application. Setup first applies the telemetry switch and the OCR
 * selector migration on the calling thread, then queues the rest on a pool thread: runner pools,
 * the license timer, the awaited startup license check, the document-service login, the UI launch
 * through the dispatcher, and a fan-out of background jobs for updates, add-ins, the HTTP
 * listener, temp cleanup and policy logging. A splash monitor closes the startup splash once the
 * UI reports it is shown, or after ten seconds. License change events re-run the
 * NetDocuments/iManage login, which an interlocked flag limits to one attempt per instance. When
 * startup finishes, faulted or not, the app is marked ready.
 */
extern alias activation;
using System.Configuration;
using Lornetec.AppInsights;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.Notifications;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.Setup;
using static Lornetec.CompareTool.Setup.SetupShared;
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.Splash;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.NetDocuments;
using Lornetec.ExceptionHandling;
using Lornetec.HttpListener.Common;
using Lornetec.HttpListener.CompareTool;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.Json;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Validation;
using Lornetec.CompareTool.Profiles;
using Lornetec.Culture;
using Lornetec.Settings;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;
using System.Net.Http;
using System.Threading;
using static Lornetec.CompareTool.Setup.AppInstall;
using static Lornetec.CompareTool.Setup.OfficeVsto;
using Task = System.Threading.Tasks.Task;

namespace Lornetec.CompareTool;

using Settings = Lornetec.CompareTool.Configuration.Settings;

public class CompareToolInitializer
{
    /// <summary>
    /// One logger shared by all instances.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(CompareToolInitializer));

    private readonly StartupLicenseCheck _startupLicenseCheck;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    /// <summary>
    /// A factory rather than a value, so each call reads the licensed features at that moment;
    /// checks made after a license change see the new state.
    /// </summary>
    private readonly Func<LicensedFeatures> _licensedFeatures;
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IMainUiLauncher _mainUiLauncher;
    private readonly INotificationManager _notificationManager;
    private readonly NotificationState _notificationState;
    private readonly INetDocsSession _netDocsSession;
    private readonly IRunnersService _runnersService;
    private readonly ISystemInfoProvider _systemInfoProvider;
    private readonly IOfflineLicenseValidator _licenseValidator;
    private readonly DailyLicenseCheck _dailyLicenseCheck;
    private readonly VstoAddInService _vstoAddInService;
    private readonly AppFirstRunService _appFirstRunService;
    private readonly IStartupSplash _startupSplash;
    private readonly IImanageService _imanageService;
    private readonly RedlineProfileRepository _redlineProfileRepository;
    private readonly AspNetCoreHost _httpHost;
    private readonly HttpListenerStarter _httpListenerStarter;
    /// <summary>
    /// Stays 0 until the first login attempt made under a valid Pro license; Interlocked.Exchange
    /// then sets it to 1 so later calls skip the login.
    /// </summary>
    private int _netDocsInitialized;

    private readonly LanguageRestartPromptService _languageRestartPromptService;

    /// <summary>
    /// Upper bound for waiting on the selector window; after it the startup
    /// splash is closed anyway so the process never stays hanging at splash.
    /// </summary>
    private static readonly TimeSpan StartupSplashMaxWait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Closes the startup splash once the selector has been shown, or once
    /// <see cref="StartupSplashMaxWait"/> has passed.
    /// </summary>
    private async Task StartStartupSplashMonitor(Task selectorShown)
    {
        // The delay task is not cancelled when the selector wins. Only task identity is compared,
        // so a selector task that ended faulted would also count as shown.
        var completed = await Task.WhenAny(selectorShown, Task.Delay(StartupSplashMaxWait)).ConfigureAwait(false);
        var shown = completed == selectorShown;
        if (!shown)
            Log.Warn($"Selector not on screen after {StartupSplashMaxWait.TotalSeconds:0} s; closing the startup splash.");
        // The reason string only records which of the two outcomes closed the splash.
        _startupSplash.Close(shown ? "startup UI shown" : "timeout");
    }

    public CompareToolInitializer(
        INotificationManager notificationManager,
        IDispatcherWrapper dispatcherWrapper,
        StartupLicenseCheck startupLicenseCheck,
        IMainUiLauncher mainUiLauncher,
        VstoAddInService vstoAddInService,
        ISystemInfoProvider systemInfoProvider,
        IRunnersService runnersService,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        NotificationState notificationState,
        INetDocsSession netDocsSession,
        AppFirstRunService appFirstRunService,
        IImanageService imanageService,
        RedlineProfileRepository redlineProfileRepository,
        AspNetCoreHost httpHost,
        LanguageRestartPromptService languageRestartPromptService,
        DailyLicenseCheck dailyLicenseCheck,
        IOfflineLicenseValidator licenseValidator,
        ILicenseEvents licenseEvents,
        IStartupSplash startupSplash)
    {
        _notificationManager = notificationManager;
        _licenseValidator = licenseValidator;
        _dailyLicenseCheck = dailyLicenseCheck;
        _dispatcherWrapper = dispatcherWrapper;
        _startupLicenseCheck = startupLicenseCheck;
        _mainUiLauncher = mainUiLauncher;
        _vstoAddInService = vstoAddInService;
        _systemInfoProvider = systemInfoProvider;
        _runnersService = runnersService;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _notificationState = notificationState;
        _netDocsSession = netDocsSession;
        _appFirstRunService = appFirstRunService;
        _imanageService = imanageService;
        _redlineProfileRepository = redlineProfileRepository;
        _httpHost = httpHost;
        // HttpListenerStarter receives the license feature factory, the license events and
        // InitializeHttpListener as the work to run when TryStart is called.
        _httpListenerStarter = new HttpListenerStarter(licensedFeatures, licenseEvents, InitializeHttpListener);
        // Each license change queues NetDocsLoginIfNecessary; the handler is attached in the
        // constructor and never detached here.
        licenseEvents.Changed += OnLicenseChanged;
        _languageRestartPromptService = languageRestartPromptService;
        _startupSplash = startupSplash;
    }

    /// <summary>
    /// Returns as soon as the startup task is queued, so callers cannot assume the UI, runners or
    /// listener are running when it returns.
    /// </summary>
    public void Setup(
        OtherDesktopOptions options,
        SessionLaunchSource launchSource)
    {
        // Runs first, before any background step is queued. An AppSettings value other than true
        // or false makes bool.Parse throw, which leaves Setup before the startup task is created.
        DisableTelemetryIfNecessary();

        // Runs synchronously on the calling thread, so the registry values are migrated before any
        // background work is queued.
        OcrSelectorMigration();

        _ = Task.Run(async () =>
            {
                // Runner pools and the license timer start before the license check awaited in
                // SetupUi, so neither waits for it.
                StartRunners();

                StartLicenseCheckTimer();

                await SetupUi(options, launchSource).ConfigureAwait(false);

                // Runs only after SetupUi, so the startup license check has completed before the
                // first login attempt.
                NetDocsLoginIfNecessary();

                // Not awaited: the monitor closes the splash on its own schedule while startup
                // goes on with the background jobs.
                _ = StartStartupSplashMonitor(LaunchUi(options, launchSource));

                InitializeJobsAfterLicenseCheck();

                _appFirstRunService.Handle();
            })
            .ContinueWith(startup =>
            {
                if (startup.IsFaulted)
                {
                    Log.Error("Startup failed.", startup.Exception);
                    _startupSplash.Close("startup failed");
                }
                AppSynchronization.MarkAppAsReady();
            });
    }

    /// <summary>
    /// Each job runs on its own discarded pool task, so none waits for another and their completion
    /// is never observed here.
    /// </summary>
    private void InitializeJobsAfterLicenseCheck()
    {
        _ = Task.Run(TriggerUpdateCheck);
        _ = Task.Run(InstallVstoAddins);
        _ = Task.Run(_httpListenerStarter.TryStart);
        _ = Task.Run(ClearTempFolders);
        _ = Task.Run(() =>
        {
            // One try covers both steps, so an exception in group policy logging also skips
            // logging of the admin redline profiles.
            try
            {
                LogGroupPolicySettings();
                LogAdminRedlineProfilePolicies();
            }
            catch (Exception e)
            {
                Log.Error("Unable to log settings configured by GP", e);
            }
        });
    }

    private void ClearTempFolders()
    {
        try
        {
            // Exceptions are logged, not rethrown, since this runs on a discarded task.
            TmpDirCleaner.Run();
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    private void LogGroupPolicySettings()
    {
        // Reads the read-only registry values for the feature configuration and, below, for
        // Settings; each set is sent as a separate tracked request tagged "Feature" or "Compare",
        // after its excluded keys are filtered out.
        var featureConfigValues = RegistrySettingsHelper
            .GetReadOnlySettings(typeof(FeatureConfigurationRegistry));

        var featureUnconsumedSettings = featureConfigValues
            .Where(pair => !s_unconsumedFeatureSettingKeys.Contains(pair.Key))
            .ToList();

        var dtoFeature = LoggingDtoBuilder.BuildForGroupPolicySettings(featureUnconsumedSettings, "Feature");
        TrackInsightsPubSub.Instance.TrackCustomRequest(dtoFeature);

        var configValues = RegistrySettingsHelper.GetReadOnlySettings(typeof(Settings));
        // The activated product key is left out of the "Compare" set, so it is never sent with the
        // logged settings.
        var unconsumedSettingKeys = new List<string>
        {
            nameof(SensitiveConfigurationRegistry.ActivatedProductKey)
        };
        var unconsumedSettings = configValues.Where(pair => !unconsumedSettingKeys.Contains(pair.Key)).ToList();
        var dto = LoggingDtoBuilder.BuildForGroupPolicySettings(unconsumedSettings, "Compare");
        TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
    }

    private void LogAdminRedlineProfilePolicies()
    {
        // Only an Admin-tier license logs profiles; Validate is called again here rather than
        // reusing an earlier result.
        if (_licenseValidator.Validate().Tier != LicenseTier.Admin)
            return;

        var profiles = _redlineProfileRepository.GetAdminProfiles();

        foreach (var profile in profiles)
        {
            // One tracked request per admin profile, each carrying the profile converted to its
            // latest DTO form and serialised as JSON.
            var dto = LoggingDtoBuilder.BuildForAdminRedlineProfiles(profile.ToLatestDto().ToJson());
            TrackInsightsPubSub.Instance.TrackCustomRequest(dto);
        }
    }

    /// <summary>
    /// Raises the thread pool's minimum worker threads to about four per core
    /// (at least 32, never below the current minimum), so the runner pools are
    /// not held back by the pool's slow growth on a backlog.
    /// </summary>
    private static void EnsureThreadPoolCapacity()
    {
        ThreadPool.GetMinThreads(out int minWorker, out int minIo);
        // Example: with 8 cores and a current minimum of 8, target = max(max(32, 32), 8) = 32;
        // with 16 cores it is 64. The IO minimum is passed through unchanged.
        int target = Math.Max(Math.Max(Environment.ProcessorCount * 4, 32), minWorker);
        // SetMinThreads returns false when it rejects the values; the existing minimums then stay
        // in place and only a warning is logged.
        if (ThreadPool.SetMinThreads(target, minIo))
        {
            Log.Info($"Thread pool min threads: worker {minWorker} -> {target}, IO {minIo}");
        }
        else
        {
            Log.Warn($"Thread pool rejected min worker threads {target}; kept {minWorker}, IO {minIo}");
        }
    }

    private void StartRunners()
    {
        // Pool start runs on its own task so startup continues. A failure is reported as fatal
        // through ExceptionsPubSub but is not rethrown.
        _ = Task.Run(() =>
        {
            EnsureThreadPoolCapacity();
            try
            {
                _runnersService.StartPools(_desktopSettingsProvider.ToRunnerConfig());
            }
            catch (Exception e)
            {
                Log.Error("Failed to start the runner pools.", e);
                ExceptionsPubSub.Instance.RequestHandling(e, LogLevel.Fatal);
            }
        }, CancellationToken.None);
        // TryStart is also queued from InitializeJobsAfterLicenseCheck; what a second call does is
        // up to HttpListenerStarter.
        _ = Task.Run(_httpListenerStarter.TryStart);
    }

    private void StartLicenseCheckTimer()
    {
        try
        {
            // A failure here is logged and startup continues without the timer.
            _dailyLicenseCheck.Start();
        }
        catch (Exception e)
        {
            Log.Error("Failed to start license lifecycle timer.", e);
        }
    }

    private static async Task TriggerUpdateCheck()
    {
        try
        {
            var velopackUpdater = new VelopackUpdater();

            // Returns early when the install is not Velopack-based, or when the administrator has
            // turned automatic updates off.
            if (!velopackUpdater.IsUpdatePossible)
            {
                Log.Debug("Skipping update check as not a Velopack install.");
                return;
            }

            if (!Settings.AutomaticUpdatesEnabled.Value)
            {
                Log.Info("Automatic updated disabled by administrator.");
                return;
            }

            Log.Info($"Triggering background update check.");
            // The TryParse result is ignored: a missing or unparsable value leaves strategy at
            // default(UpdateStrategy).
            Enum.TryParse(ConfigurationManager.AppSettings["AutoUpdateStrategy"],
                out UpdateStrategy strategy);
            await velopackUpdater.TriggerUpdate(strategy);
        }
        catch (AbandonedMutexException e)
        {
            Log.Error("Update canceled by exiting application.", e);
        }
        catch (Exception e)
        {
            Log.Error("Failed to check for updates.", e);
        }
    }

    private void NetDocsLoginIfNecessary()
    {
        var licensedFeatures = _licensedFeatures();
        // Without a valid Pro license the || short-circuits and the flag stays 0, so a later
        // license change to Pro can still log in. Otherwise the exchange sets the flag and tests
        // its old value in one atomic step, so only the first qualifying call goes on.
        if (!licensedFeatures.IsValidPro || Interlocked.Exchange(ref _netDocsInitialized, 1) == 1)
            return;

        // The iManage silent connect runs synchronously on the calling thread, before the
        // NetDocuments session is queued.
        ImanageConnectIfNecessary();

        _ = Task.Run(() =>
        {
            // NetDocsEnabled is read again inside the task. If it is off, the flag is already 1,
            // so no later call will retry the login.
            if (!_licensedFeatures().NetDocsEnabled)
                return;
            _netDocsSession.Initialize();
        });
    }

    private void ImanageConnectIfNecessary()
    {
        try
        {
            var licensedFeatures = _licensedFeatures();
            if (licensedFeatures.ImanageAutoLogInEnabled)
            {
                _imanageService.TryConnectSilent();
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    private void InitializeHttpListener()
    {
        try
        {
            var httpListenerConfig = new HttpListenerConfig();
            var port = httpListenerConfig.CommunicationPort;

            // The probe blocks for up to about one second. A Windows Service listener leaves the
            // desktop app on the named pipe only; another desktop app triggers a warning
            // notification; only a free port lets this process start its own host.
            var listenerStatus = CheckPortAvailability(port);
            switch (listenerStatus)
            {
                case HttpListenerStatus.WindowsService:
                    Log.Info($"Windows Service HTTP listener detected on port {port}. Desktop will use named pipe only.");
                    return;

                case HttpListenerStatus.DesktopApp:
                    Log.Warn($"Another user's desktop app is already listening on port {port}. Multi-user support requires the Lornetec Windows Service.");
                    _notificationState.Message = new AppNotificationMessage(
                        NotificationType.Warning,
                        $"Port {port} is already in use by another user's Lornetec session. Office Add-in integration may not work correctly. Please ask your administrator to install the Lornetec Windows Service for multi-user support.",
                        "Lornetec");
                    return;
            }

            // A failed host start is shown to the user as an error notification carrying the
            // host's message; exceptions are only logged.
            var result = _httpHost.Run();
            if (!result.Success)
            {
                _notificationState.Message = new AppNotificationMessage(NotificationType.Error,
                    result.ErrorMessage,
                    "Lornetec");
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
    }

    private static HttpListenerStatus CheckPortAvailability(string port)
    {
        try
        {
            // Sends GET /ping with a one-second timeout and blocks on Result. Any exception or
            // non-success status gives None. A success body containing "service" in quotes gives
            // WindowsService; any other success body gives DesktopApp.
            using var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(1);
            var response = client.GetAsync("http://localhost:" + port + "/ping").Result;
            if (!response.IsSuccessStatusCode)
                return HttpListenerStatus.None;

            return response.Content.ReadAsStringAsync().Result.Contains("\"service\"")
                ? HttpListenerStatus.WindowsService
                : HttpListenerStatus.DesktopApp;
        }
        catch
        {
            return HttpListenerStatus.None;
        }
    }

    internal readonly record struct OcrSelectorMigrationPlan(bool SetOptionToAsk, bool ClearLegacyFlag);

    /// <summary>
    /// Pure decision. legacyVisible false gives (false, false). legacyVisible true with current Ask
    /// gives (false, true); with any other option it gives (true, true). The legacy flag is thus
    /// always cleared once seen.
    /// </summary>
    internal static OcrSelectorMigrationPlan PlanOcrSelectorMigration(
        bool legacyVisible, OcrUiOption current)
    {
        if (!legacyVisible)
            return new OcrSelectorMigrationPlan(false, false);

        bool setOptionToAsk = current != OcrUiOption.Ask;
        return new OcrSelectorMigrationPlan(setOptionToAsk, ClearLegacyFlag: true);
    }

    private static void OcrSelectorMigration()
    {
        try
        {
            var plan = PlanOcrSelectorMigration(
                FeatureConfigurationRegistry.OcrSelectorOptionsVisible.Value,
                FeatureConfigurationRegistry.DefaultOcrOption.Value);
            // The option is written before the flag is cleared. If clearing then fails, the next
            // start plans (false, true), since the option is already Ask, and only clears the
            // flag.
            if (plan.SetOptionToAsk)
            {
                Log.Info("Migrating OcrSelectorOptionsVisible=true to DefaultOcrOption=Ask (R2-01).");
                FeatureConfigurationRegistry.DefaultOcrOption.Value = OcrUiOption.Ask;
            }
            if (plan.ClearLegacyFlag)
                FeatureConfigurationRegistry.OcrSelectorOptionsVisible.Value = false;
        }
        catch (Exception migrationError)
        {
            // No registry permission, or a bad stored value; the legacy settings stay in effect.
            Log.Warn("OCR selector migration failed; continuing.", migrationError);
        }
    }

    private async Task SetupUi(
        OtherDesktopOptions options,
        SessionLaunchSource launchSource)
    {
        // The startup license check is awaited first; SetupProductInfoCallback then reads the
        // product through Validate after it has finished.
        await _startupLicenseCheck.Run(launchSource, IsSilentStart(options)).ConfigureAwait(false);

        // Initialize product info callback used by the ExceptionHandling package
        SetupProductInfoCallback();

        InitializedRelatedServicesAndLogSomeInfo();
    }

    private Task LaunchUi(
        OtherDesktopOptions options,
        SessionLaunchSource launchSource)
    {
        // RunContinuationsAsynchronously keeps the splash monitor's continuation off the
        // dispatcher thread that calls TrySetResult.
        var initializationTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _dispatcherWrapper.Run(() =>
        {
            LogUserEmailIfOption(options);
            // A silent start completes the task at once, so the splash closes right away with no
            // window shown.
            if (IsSilentStart(options))
            {
                initializationTcs.TrySetResult();
            }
            else
            {
                // The task completes only when the launcher invokes the callback; if it never
                // does, the splash monitor closes the splash after ten seconds.
                _mainUiLauncher.Launch(launchSource, () => initializationTcs.TrySetResult());
            }
        });

        return initializationTcs.Task;
    }

    /// <summary>
    /// Decided by StartupSplashPolicy; the start-on-startup setting is passed as a delegate, so it
    /// is read only if the policy asks for it.
    /// </summary>
    private bool IsSilentStart(OtherDesktopOptions options) => StartupSplashPolicy.IsSilentStart(options, () => _desktopSettingsProvider.WindowsStartOnStartupOptions);

    /// <summary>
    /// Keys left out of the "Feature" group policy log.
    /// </summary>
    private static readonly HashSet<string> s_unconsumedFeatureSettingKeys = new()
    {
        nameof(FeatureConfigurationRegistry.CustomCompareErrorMessage)
    };

    private void InitializedRelatedServicesAndLogSomeInfo()
    {
        Log.Info(_systemInfoProvider.ExtendedSystemInformation);
        Log.Info($"Error reporting: {(_desktopSettingsProvider.ErrorReporting ? "On" : "Off")}");
        Log.Info($"Product telemetry: {(_desktopSettingsProvider.SendStatistics ? "On" : "Off")}");
        Log.Info($"Time zone ID: {TimeZoneInfo.Local.Id}");
        Log.Info($"Time zone display name: {TimeZoneInfo.Local.DisplayName}");
    }

    private void SetupProductInfoCallback()
    {
        // A null product becomes an empty ProductId.
        var productId = _licenseValidator.Validate().Product;

        var productInfo = new ProductInfo
        {
            EuaUrl = "https://vendor.example/terms",
            ObtainUrl = "vendor.example/desktop/buy",
            ProductId = productId ?? string.Empty,
            TrialLengthDays = 5
        };

        ProductInfoProvider.Setup(() => productInfo);
    }

    private void LogUserEmailIfOption(OtherDesktopOptions options)
    {
        // No balloon on a silent startup or when the welcome balloon setting says not to show it.
        if (options.SilentStartUp || _desktopSettingsProvider.NotShowWelcomeBalloonNotification)
            return;
        _notificationManager.ShowBalloonMessage(Messages.TrayIcon_Tooltip, Shared.Lornetec, NotificationType.Info);
    }

    private void InstallVstoAddins()
    {
        // For an MSI install the shell components, manifests and add-ins are skipped, but
        // DesktopInitializationHelper.Startup still runs.
        if (AppInstaller == InstallerType.Msi)
        {
            DesktopInitializationHelper.Startup();
            Log.Info("Not installing Office VSTO add-ins as an MSI installation was detected.");
            return;
        }

        var installDefaultContextMenu = !Settings.UserRemovedDefaultContextMenu.Value;
        // A failed shell install is only logged; the add-in steps continue.
        if (!WindowsShell.Install(InstallScope.User, installDefaultContextMenu))
        {
            Log.Info("Windows Shell components not installed properly.");
        }

        var licensedFeatures = _licensedFeatures();
        // Without licensed add-ins the method returns here, before
        // DesktopInitializationHelper.Startup.
        if (!licensedFeatures.AddInsEnabled)
            return;

        var officeApps = new[]
        {
            VstoOfficeApp.Word,
            VstoOfficeApp.Outlook,
            VstoOfficeApp.Excel
        };

        var shouldLogDisabled = true;
        foreach (var vstoOfficeApp in officeApps)
        {
            // For each of the three Office apps, the add-in is extracted if needed and the latest
            // signed manifest is installed through WindowsCrypt in user scope.
            ExtractVstoAddinIfNecessary(vstoOfficeApp);
            shouldLogDisabled &= WindowsCrypt.Install(InstallScope.User, GetLatestSignedVstoManifest(vstoOfficeApp));
        }

        // Each add-in is installed only when its own setting is on, with true passed to the
        // install call.
        if (_desktopSettingsProvider.WordVstoAddInEnabledSetting)
        {
            Log.Info("Silently installing Word add-in ...");
            _vstoAddInService.InstallWordAddIn(true);
        }

        if (_desktopSettingsProvider.OutlookVstoAddInEnabledSetting)
        {
            Log.Info("Silently installing Outlook add-in ...");
            _vstoAddInService.InstallOutlookAddIn(true);
        }

        if (_desktopSettingsProvider.ExcelVstoAddInEnabledSetting)
        {
            Log.Info("Silently installing Excel add-in ...");
            _vstoAddInService.InstallExcelAddIn(true);
        }

        DesktopInitializationHelper.Startup();
    }

    private void OnLicenseChanged(object? sender, LicenseSnapshot snapshot)
    {
        // Queued on the pool so the code raising the license event is not blocked by the login
        // work.
        _ = Task.Run(NetDocsLoginIfNecessary);
    }

    private static void DisableTelemetryIfNecessary()
    {
        var skipTelemetryAppSetting = ConfigurationManager.AppSettings["SkipTelemetry"];
        if (skipTelemetryAppSetting is not null && bool.Parse(skipTelemetryAppSetting))
        {
            TelemetryClientProvider.IsActive = false;
        }
    }

    /// <summary>
    /// Result of the port probe in CheckPortAvailability.
    /// </summary>
    private enum HttpListenerStatus
    {
        None = 0,
        WindowsService = 1,
        DesktopApp = 2
    }
}
