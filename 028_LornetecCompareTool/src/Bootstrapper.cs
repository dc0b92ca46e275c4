/*
 * Groups the application's startup steps as static methods that a caller runs one at a time, most
 * of them wrapped in StartupStep.Run with a step name and a fatal flag. Almost every step after
 * SetupContainer resolves services from IocContainer.Instance, so the container has to be loaded
 * first; CliActivation.Run shows one such order: product info, assembly resolver, container, then
 * exception handling. Exception handling forwards global runtime events into ExceptionsPubSub and
 * then subscribes the container's ExceptionsProcessor to it. Telemetry setup subscribes the sender
 * before it flushes the recorded startup steps. WPF startup then sets up theming, CEF, the shell
 * host, web-frame pre-warm, the global hot key and start-with-Windows.
 */
extern alias activation;
using Lornetec.AppInsights;
using Lornetec.CompareTool.AppInsightsAccess;
using Lornetec.CompareTool.BackgroundWorker.Communication;
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.CompareTool.MvvmWizard.Classes;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.Splash;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.ExceptionHandling;
using Lornetec.Ioc;
using activation::Lornetec.Licensing.Activation.Activator;
using Lornetec.Utilities.NetFramework;
using Lornetec.WebFrame.PreWarm;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Lornetec.CompareTool
{
    internal static class Bootstrapper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Bootstrapper));

        /// <summary>
        /// Keeps a reference to the hot key that RunWpfStartup builds, for as long as the class is
        /// loaded.
        /// </summary>
        private static HotKey GlobalHotKey;

        public static void SetupProductInfo()
        {
            // Falls back to a fixed id only when the ProductId setting is missing; an empty string
            // is kept, since ?? replaces null only.
            var productId = ConfigurationManager.AppSettings["ProductId"] ?? "lornetec-compare";
            var info = new ProductInfo
            {
                EuaUrl = "https://vendor.example/terms",
                ObtainUrl = "https://vendor.example/desktop/buy",
                ProductId = productId,
                TrialLengthDays = 5,
            };
            // Setup takes a factory, and the lambda returns the same info instance on every call.
            ProductInfoProvider.Setup(() => info);
        }

        public static void SetupAssemblyResolver()
        {
            // Registered for the whole AppDomain. In CliActivation.Run this runs before
            // SetupContainer, so assembly loads triggered while the container is built can already
            // go through this resolver.
            AppDomain.CurrentDomain.AssemblyResolve += SubprocessPathResolver.ResolveCefBinaries;
        }

        public static void InitializeLicense()
        {
            // Needs the container to be loaded already, because the activator is resolved from it.
            IocContainer.Instance.Get<LicenseActivator>().OnStartup();
        }

        public static void TryPushToExistingInstance(string ipcMessage)
        {
            try
            {
                Log.Debug("Wait for App to initialize...");
                // Two waits in sequence: first the local AppReady signal, then the named event of
                // the running instance's pipe server, so the message is pushed only after that
                // server reports ready.
                AppSynchronization.AppReady.WaitOne();

                Log.Debug("Waiting for NamedPipeServer...");
                // OpenExisting throws WaitHandleCannotBeOpenedException when no process has
                // created this event; only OperationCanceledException is caught below, so that
                // case reaches the caller.
                var appReadyEvent = EventWaitHandle.OpenExisting(NamedPipeServerConstants.Instance.ServerReadyEventName);
                appReadyEvent.WaitOne();

                var ipcClient = new NamedPipeClient(new EnvironmentPipeNameProvider(NamedPipeServerConstants.Instance), NamedPipeServerConstants.Instance);
                ipcClient.PushMessage(ipcMessage);
            }
            catch (OperationCanceledException)
            {}
        }

        public static void SetupContainer(IStartupSplash startupSplash)
        {
            // The splash may be null, as it is when CliActivation.Run calls this.
            IocContainer.Instance.LoadAndStart(
                new CompareToolModule(startupSplash)
            );
        }

        public static void SetupExceptionHandling()
        {
            Log.Debug("Hooking unhandled exceptions.");
            // The three runtime hooks only forward into ExceptionsPubSub; nothing processes those
            // requests until the processor is subscribed further down.
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                ExceptionsPubSub.Instance.RequestHandling((Exception)e.ExceptionObject, LogLevel.Error);
            Dispatcher.CurrentDispatcher.UnhandledException += (s, e) =>
                ExceptionsPubSub.Instance.RequestHandling(e.Exception, LogLevel.Error);
            // Transient Orleans faults only surface as unobserved task exceptions; those are suppressed
            // here, everything else goes through the normal exception handling.
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                // When TrySuppress accepts the exception, it is logged at debug level and never
                // forwarded.
                if (OrleansTransientExceptions.TrySuppress(e))
                {
                    Log.Debug("Suppressed transient Orleans task exception", e.Exception);
                    return;
                }

                ExceptionsPubSub.Instance.RequestHandling(e.Exception, LogLevel.Error);
            };

            // Resolved once and captured by both handlers, so every request reaches this same
            // processor instance; this is also why the container must exist before this method
            // runs.
            var exceptionProcessor = IocContainer.Instance.Get<ExceptionsProcessor>();
            ExceptionsPubSub.Instance.HandlingRequested += (a, args) =>
                exceptionProcessor.ProcessException(args.Exception, args.LogLevel);
            // The cast assumes this channel only ever carries an AccessViolationException.
            ExceptionsPubSub.Instance.HandlingAccessViolationRequested += (_, args) =>
                exceptionProcessor.ProcessAccessViolationException((AccessViolationException)args.Exception);
        }

        /// <summary>
        /// Velopack installs take the installed version into <see cref="VersionProvider"/>; other installs keep the
        /// assembly version. The result is logged.
        /// </summary>
        public static void SetupVersion()
        {
            Log.Info($"Version: {VersionProvider.TryResolveCurrent()}");
        }

        public static void SetupTelemetry()
        {
            // Telemetry is skipped only when SkipTelemetry parses as a boolean and is true. For
            // example, "True" skips it, while "yes" fails TryParse and a missing key yields false,
            // and both keep the settings path.
            var sendStatisticsDisabled = bool.TryParse(ConfigurationManager.AppSettings["SkipTelemetry"],
                out var skipTelemetry)
                                         && skipTelemetry;

            if (sendStatisticsDisabled)
            {
                // On this path no handlers are subscribed and the recorded startup steps are never
                // flushed.
                TelemetryClientProvider.IsActive = false;
            }
            else
            {
                // The user's SendStatistics setting decides IsActive. The handlers are subscribed
                // even when it is false; FlushToTelemetry then returns without sending anything or
                // marking itself flushed, so records keep accumulating.
                TelemetryClientProvider.IsActive = SensitiveConfigurationRegistry.SendStatistics.Value;

                var appInsightsAccess = IocContainer.Instance.Get<AppInsightsSender>();

                TrackInsightsPubSub.Instance.LoggingHandlingRequested += (a, e) =>
                    appInsightsAccess.ProcessLogging(e.LoggingDto);
                TrackInsightsPubSub.Instance.RefreshSystemInfoRequested += (a, e) =>
                    appInsightsAccess.ReloadSystemInfoPropertyDictionary();
                // Flush after the handlers are subscribed so the recorded startup steps reach the sender.
                StartupTelemetry.FlushToTelemetry();
            }
        }

        public static void DisableHardwareAccelerationIfNeeded()
        {
            // SoftwareOnly is a process-wide WPF render mode, so it affects every window the
            // application opens.
            if (!Configuration.Settings.HardwareAcceleratedRenderingEnabled.Value)
            {
                RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            }
        }

        public static void RunWpfStartup(OtherDesktopOptions options, SessionLaunchSource launchSource)
        {
            // The theme, WPF load, CEF, shell host and initializer steps are marked fatal; the
            // later pre-warm, hot key and start-with-Windows steps are not.
            StartupStep.Run("ThemeHelper.SetDefaultTheme", ThemeHelper.SetDefaultTheme, fatal: true);

            // The wizard resolves its views through the container's Get, passed as a method group.
            WizardSettings.Instance.ViewResolver =
                IocContainer.Instance.Get;

            StartupStep.Run("Utils.ForceWPFToLoad", Utils.ForceWPFToLoad, fatal: true);

            // CEF takes its debug flag and remote debugging port from the command-line options and
            // is initialized before the shell host and the initializer steps that follow.
            StartupStep.Run("GlobalCefSetup.InitializeCef", () =>
                IocContainer.Instance.Get<GlobalCefSetup>().InitializeCef(options.WithCefDebug, options.RemoteDebuggingPort), fatal: true);

            StartupStep.Run("AvaloniaHost.Setup", () => Shell.CompareShellHost.Setup(IocContainer.Instance.Get<Shell.ShellWindowRegistry>(), Log.Info), fatal: true);

            StartupStep.Run("CompareToolInitializer.Setup", () =>
                IocContainer.Instance.Get<CompareToolInitializer>().Setup(options, launchSource), fatal: true);

            // Web-frame pre-warm: start each registered consumer's host and hand its token to the registry.
            var preWarmRegistry = IocContainer.Instance.Get<WebFramePreWarmRegistry>();
            // Each IPreWarmable the container supplies gets its own non-fatal step, named
            // WebFramePreWarm.<AppName>.
            foreach (var preWarmable in IocContainer.Instance.Get<IEnumerable<IPreWarmable>>())
            {
                var appName = preWarmable.AppName;
                StartupStep.Run($"WebFramePreWarm.{appName}", () =>
                {
                    // A consumer that opts out is logged and never registered.
                    if (!preWarmable.ShouldPreWarm)
                    {
                        Log.Info($"[PreWarm] Skipped {appName}");
                        return;
                    }
                    // The token returned by BeginPreWarm is stored in the registry under the
                    // consumer's app name.
                    var token = preWarmable.BeginPreWarm();
                    preWarmRegistry.Register(appName, token);
                }, fatal: false);
            }

            StartupStep.Run("SetupGlobalHotKey", () =>
            {
                // The key and modifier are read once, here. The callback reads HotKeyEnabled on
                // every press, so turning the setting off stops launches without re-registering
                // the key.
                GlobalHotKey = new HotKey(Configuration.Settings.HotKeyKey.Value,
                                        Configuration.Settings.HotKeyModifier.Value,
                                        _ =>
                                        {
                                            if (!Configuration.Settings.HotKeyEnabled.Value)
                                                return;
                                            // Launch gets a null first argument and the
                                            // GlobalShortCut launch source.
                                            IocContainer.Instance.Get<IMainUiLauncher>().Launch(null, SessionLaunchSource.GlobalShortCut);
                                        },
                                        true);
            }, fatal: false);

            // The ?. skips the check when the container returns null for this service.
            StartupStep.Run("StartOnStartupService.CheckAndUpdateStartUpWithWindows", () =>
                IocContainer.Instance.Get<IStartOnStartupService>()?.CheckAndUpdateStartUpWithWindows(), fatal: false);
        }

        public static void SeedLegacySummaryPagePosition()
        {
            // Hands the container's desktop settings provider to the migration seed.
            Profiles.Migration.LegacySummaryPagePositionSeed.Run(
                IocContainer.Instance.Get<IDesktopSettingsProvider>());
        }

        public static void StartBackgroundCliListener()
        {
            Log.Info("[IPC] Starting background CLI listener...");
            try
            {
                // If resolving or starting the server throws, the exception is logged, the splash
                // is closed and a warning box is shown. The method then returns normally, so
                // startup continues.
                var ipcServerManager = IocContainer.Instance.Get<IpcServerManager>();
                Log.Info("[IPC] IpcServerManager resolved from IoC container");
                ipcServerManager.RunServer();
                Log.Info("[IPC] Background CLI listener started successfully");
            }
            catch (Exception ex)
            {
                Log.Error("[IPC] Failed to start background CLI listener", ex);
                // Alert the user that the shell/Office integration is degraded, instead of failing silently.
                var startupSplash = IocContainer.Instance.Get<IStartupSplash>();
                startupSplash.Close("integration service error");
                MessageBox.Show(
                    "ElraVan couldn't start its integration service.\n\n"
                    + "You can still compare documents from within ElraVan, but external integrations may not "
                    + "work in this session. This includes:\n"
                    + "• Windows Explorer context menu\n"
                    + "• Office add-ins\n"
                    + "• 'lornetec://' links and other apps launching Lornetec\n\n"
                    + "Try restarting ElraVan. If this message keeps appearing, please contact your "
                    + "administrator or Lornetec support with the latest log file.",
                    "ElraVan – Integration Service Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
    }
}
