/*
 * Runs the desktop program's startup. It logs a bootstrap marker, parses the command line, and
 * tries to take the single-instance mutex, and that result (earlyAttempt) steers almost every
 * later branch. Version, help, license activation, installer hooks and an unknown-option report
 * each return an exit code without creating a window, while a second instance hands its message to
 * the running one and exits 0. Only the process that holds the mutex goes on through the ordered
 * StartupStep calls, an optional splash and the WPF App run loop. The mutex is released on the
 * license-activation path, on a failed settings-override load, and in the finally around the run
 * loop.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.Culture;
using Lornetec.Culture.il8n;
using Lornetec.Utilities.NetFramework;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Ioc;
using Lornetec.CompareTool.CommandLineOptions;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Splash;
using Lornetec.CompareTool.Updater;
using Lornetec.CompareTool.Setup;
using Lornetec.ExceptionHandling;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.CompareTool
{
    /// <summary>
    /// Entry point of the program
    /// </summary>
    public static class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        [STAThread]
        public static int Main(string[] args)
        {
            // This is logged before parsing, so even a run with a rejected command line leaves its
            // build identity and masked arguments in the log.
            EmitBootstrapMarker(args);

            ParseResult parseResult;
            // Only an ArgumentException counts as a bad command line: it is logged with masked
            // arguments, its message goes to standard error, and the process exits 1. No mutex has
            // been taken yet, so nothing needs releasing.
            try
            {
                parseResult = CommandLineOptionsParser.Parse(args);
            }
            catch (ArgumentException e)
            {
                Logger.Fatal($"Failed to parse command line: {string.Join(" ", RedactArgsForLog(args))}", e);
                Console.Error.WriteLine("Invalid command line: " + e.Message);
                return 1;
            }

            var options = parseResult.Options;
            var settingsOverridePath = parseResult.SettingsOverridePath;

            // Restart launches wait a bounded moment for the running instance to wrap up;
            // normal launches keep the instant check.
            var earlyCheckWait = options is OtherDesktopOptions { Restart: true } ? TimeSpan.FromSeconds(5) : TimeSpan.Zero;
            // True means this process now holds the single-instance mutex. A restart launch passes
            // a 5 second wait and any other launch passes a zero wait.
            var earlyAttempt = AppSynchronization.TryAcquireSingleInstanceMutex(earlyCheckWait);

            // Only the process that owns the mutex accepts an override layer. None was acquired
            // here, so returning 1 leaves nothing to release.
            if (settingsOverridePath != null && !earlyAttempt)
            {
                Logger.Fatal("--settings-override rejected: another ElraVan instance is already running.");
                return 1;
            }

            if (settingsOverridePath != null)
            {
                var overridePath = settingsOverridePath;

                try
                {
                    SettingsOverrideProvider.Load(overridePath, DesktopOverridePolicy.Instance);
                    Logger.Info($"Settings override layer active from {SettingsOverrideProvider.LoadedFromPath}");
                }
                catch (Exception e)
                {
                    // A load failure of any kind aborts startup with exit code 1. The mutex is
                    // released first because this return skips the finally around the run loop.
                    Logger.Fatal($"Failed to load settings override from {overridePath}", e);

                    if (earlyAttempt)
                    {
                        AppSynchronization.ReleaseSingleInstanceMutex();
                    }

                    return 1;
                }
            }

            // --activate-license is unique: it exits before any window is created rather than falling
            // through to App.Current.Run like the rest of the handlers below.
            if (options is ActivateLicenseOptions activateOptions)
            {
                try
                {
                    // Without the mutex another instance is running, so activation goes through
                    // the path meant for that case; with it, the key is activated here. The
                    // finally releases the mutex only when this process took it, which covers both
                    // returns and any exception.
                    if (!earlyAttempt)
                    {
                        return CliActivation.RunWhenAnotherInstanceRunning();
                    }

                    return CliActivation.Run(activateOptions.LicenseKey);
                }
                finally
                {
                    if (earlyAttempt)
                    {
                        AppSynchronization.ReleaseSingleInstanceMutex();
                    }
                }
            }

            // Cases that return end the process here with that exit code. Cases that break
            // continue to the ownership check after the switch.
            switch (options)
            {
                case VersionRequested _:
                    Logger.Info("Version Requested");
                    var v = VersionProvider.TryResolveCurrent();
                    // The return inside the using block still disposes the writer before Main
                    // exits.
                    using (var consoleWriter = new WinFormsConsoleWriter())
                    {
                        consoleWriter.WriteLine($"ElraVan Version {v}");
                        return 0;
                    }

                case HelpRequested _:
                    using (var consoleWriter = new WinFormsConsoleWriter())
                    {
                        Console.WriteLine(CommandLineOptionsParser.GetHelpText());
                        return 0;
                    }

                case ComponentInitializationOptions initOptions:
                    // This case handles the options and exits 0 whether or not the mutex was
                    // acquired.
                    DesktopInitializationHelper.HandleParams(initOptions);
                    return 0;

                case IpcMessageOptions ipcOptions:
                    var ipcMessage = ipcOptions.IpcMessage;
                    // A second instance only forwards the message and exits 0. The first instance
                    // starts the same push on a background task and goes on into full startup,
                    // where GetSessionLaunchSource marks the session as an IPC launch.
                    if (!earlyAttempt)
                    {
                        Bootstrapper.TryPushToExistingInstance(ipcMessage);
                        return 0;
                    }

                    Task.Run(() => Bootstrapper.TryPushToExistingInstance(ipcMessage));
                    break;

                case EmptyOptions _:
                    // The first instance runs the Velopack startup routine only on Velopack
                    // installs, then goes on into full startup either way.
                    if (earlyAttempt)
                    {
                        if (AppInstall.AppInstaller == AppInstall.InstallerType.Velopack)
                        {
                            VelopackStartup.Run();
                        }

                        break;
                    }
                    else
                    {
                        // A second instance only surfaces the running one instead of opening a redundant empty window.
                        Bootstrapper.TryPushToExistingInstance("lornetec://");
                        return 0;
                    }
                case UnknownOptions _:
                    // The error goes to standard error and the help text to standard output, and
                    // the process exits 1 whether or not it owns the mutex.
                    var argsD = string.Join(" ", args);
                    Logger.Error($"Desktop started with unknown command line args: {string.Join(" ", RedactArgsForLog(args))}");
                    using (var consoleWriter = new WinFormsConsoleWriter())
                    {
                        consoleWriter.WriteLine($"Unknown options: {argsD}", Console.Error);
                        consoleWriter.WriteLine(CommandLineOptionsParser.GetHelpText());
                        return 1;
                    }
                case VelopackOptions velopackOptions:
                {
                    // On any other installer type, Velopack hook arguments are rejected with exit
                    // code 1 before the mutex is even looked at.
                    if (AppInstall.AppInstaller != AppInstall.InstallerType.Velopack)
                    {
                        var joinedArgs = string.Join(" ", args);
                        Logger.Info($"non-velopack Desktop install started with velopack command line args: {joinedArgs}");
                        using (var consoleWriter = new WinFormsConsoleWriter())
                        {
                            consoleWriter.WriteLine($"These options are not available for non-velopack installs: {joinedArgs}", Console.Error);
                            return 1;
                        }
                    }

                    // The mutex owner runs the hooks and exits 0 without starting the application.
                    if (earlyAttempt && AppInstall.AppInstaller == AppInstall.InstallerType.Velopack)
                    {
                        VelopackStartup.HandleHooks(velopackOptions);
                        return 0;
                    }

                    // The single-instance mutex is held by a running instance: this one cannot run Velopack startup
                    // hooks, and falling through would needlessly load and initialize the rest of the app.
                    if (!earlyAttempt && AppInstall.AppInstaller == AppInstall.InstallerType.Velopack)
                    {
                        // The break reaches the ownership check after the switch, which returns 0.
                        Logger.Warn($"Skipping velopack hook: another Desktop instance holds the single-instance mutex. Args: {string.Join(" ", RedactArgsForLog(args))}");
                        break;
                    }

                    break;
                }

                default:
                    break;
            }

            // Any path that gets here without the mutex exits 0 without building the UI, for
            // example the default case or a skipped Velopack hook.
            if (!earlyAttempt)
            {
                return 0;
            }

            // A splash is created only when the policy allows it, and the settings reader is
            // handed to the policy as a method rather than as its result. A shown splash uses the
            // target built by BuildStartupTarget.
            var startupSplash = StartupSplashPolicy.ShouldShow(options, ReadStartOnStartupSetting)
                ? StartupSplash.Show(BuildStartupTarget())
                : null;
            if (startupSplash != null)
            {
                // Closes the splash if an unhandled exception reaches the AppDomain, so it does
                // not stay on screen over a crash.
                AppDomain.CurrentDomain.UnhandledException += (s, e) => startupSplash.Close("unhandled exception");
            }

            // The steps run in this order: culture, product info, assembly resolver and the
            // container (which receives the splash) come before exception handling, the license
            // and the rest. Steps marked fatal: true are flagged that way to StartupStep, and the
            // others use its default.
            StartupStep.Run("InitCulture", () => { CultureManager.InitializeCulture(Configuration.Settings.Culture.Value); });
            StartupStep.Run("SetupProductInfo", Bootstrapper.SetupProductInfo, fatal: true);
            StartupStep.Run("SetupAssemblyResolver", Bootstrapper.SetupAssemblyResolver, fatal: true);
            StartupStep.Run("SetupContainer", () => Bootstrapper.SetupContainer(startupSplash), fatal: true);

            // Options of any other type, such as IPC or empty options, get a default
            // OtherDesktopOptions, so the later handlers always receive a non-null value.
            var otherDesktopOptions = options as OtherDesktopOptions ?? new OtherDesktopOptions();

            // Handles the SharePoint add-on commands and exits if one was requested.
            SharePointCliCommands.HandleAndExitIfRequested(otherDesktopOptions, earlyAttempt);

            StartupStep.Run("SetupExceptionHandling", Bootstrapper.SetupExceptionHandling, fatal: true);
            StartupStep.Run("InitializeLicense", Bootstrapper.InitializeLicense, fatal: true);
            StartupStep.Run("SeedLegacySummaryPagePosition", Bootstrapper.SeedLegacySummaryPagePosition);
            StartupStep.Run("StartBackgroundCliListener", Bootstrapper.StartBackgroundCliListener);
            StartupStep.Run("SetupTelemetry", Bootstrapper.SetupTelemetry);
            StartupStep.Run("DisableHardwareAccelerationIfNeeded", Bootstrapper.DisableHardwareAccelerationIfNeeded);
            StartupStep.Run("SetupVersion", Bootstrapper.SetupVersion);

            // The splash switches to its live state only after every startup step above has run.
            startupSplash?.ShowLive(Messages.Splash_Starting, VersionProvider.DisplayVersion);

            var application = new App();
            // Exceptions on the UI thread go to the shared exception handler and are marked
            // handled, so the WPF dispatcher does not end the process because of them.
            application.DispatcherUnhandledException += (s, e) =>
            {
                ExceptionsPubSub.Instance.RequestHandling(e.Exception);
                e.Handled = true;
            };
            var sessionLaunchSource = GetSessionLaunchSource(options);

            // This runs in the Startup event. A failure there is logged, closes the splash, shows
            // an error through the dialog service from the container built by SetupContainer, and
            // shuts the application down with code -1.
            application.Startup += (s, e) =>
            {
                try
                {
                    Bootstrapper.RunWpfStartup(otherDesktopOptions, sessionLaunchSource);
                }
                catch (Exception ex)
                {
                    Logger.Fatal("Fatal error in RunWpfStartup", ex);
                    startupSplash?.Close("fatal error");
                    IocContainer.Instance.Get<IDialogService>().Error(Messages.Error_InitializeUIFailed);
                    Application.Current.Shutdown(-1);
                }
            };
            application.Exit += (s, e) =>
            {
                // On exit, the override layer reports the overrides that were never used.
                SettingsOverrideProvider.ReportUnusedOverrides();
            };
            application.InitializeComponent();

            try
            {
                // Run blocks until the application shuts down. An exception that escapes the run
                // loop is logged, closes the splash, shows a message box and gives exit code -1.
                application.Run();
                return 0;
            }
            catch (Exception ex)
            {
                Logger.Fatal("Fatal error during application startup", ex);
                startupSplash?.Close("fatal error");
                MessageBox.Show(Messages.Error_ApplicationFailedToStart_Body,
                    Messages.Error_StartupError_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return -1;
            }
            finally
            {
                // This runs whether Run returns or throws: the exit tasks run first, then the
                // mutex held since the early check is released.
                BeforeProcessExit.Run();
                AppSynchronization.ReleaseSingleInstanceMutex();
            }
        }

        /// <summary>
        /// Writes one info line with the assembly version, file version, informational version, a
        /// build sha and the masked arguments, and any missing attribute is written as unknown.
        /// </summary>
        private static void EmitBootstrapMarker(string[] args)
        {
            var asm = System.Reflection.Assembly.GetExecutingAssembly();
            var version = asm.GetName().Version?.ToString() ?? "unknown";
            var fileVersion = asm.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>()?.Version ?? "unknown";
            var infoVersion = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "unknown";

            // The build sha follows the '+' in the informational version.
            var shaMarker = infoVersion.IndexOf('+');
            // Takes at most 10 characters after the first '+'. For example, in
            // "1.2.3+abcdef1234567890" the '+' is at index 5, so the range 6..16 gives
            // "abcdef1234". Without a '+' the sha is empty.
            var buildSha = shaMarker >= 0 ? infoVersion[(shaMarker + 1)..Math.Min(infoVersion.Length, shaMarker + 11)] : "";

            Logger.Info($"Bootstrap | ElraVan.exe version={version} fileVersion={fileVersion} sha={buildSha} info={infoVersion} args={string.Join(" ", RedactArgsForLog(args))}");
        }

        /// <summary>
        /// Reads the start-with-Windows setting for the splash policy; falls back to
        /// <see cref="WindowsStartOnStartupOptions.Silent"/> when the setting can't be read.
        /// </summary>
        private static WindowsStartOnStartupOptions ReadStartOnStartupSetting()
        {
            try
            {
                return Configuration.Settings.StartOnStartupOption.Value;
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not read the start-with-Windows setting; no startup splash for a Windows-startup launch.", ex);
                return WindowsStartOnStartupOptions.Silent;
            }
        }

        private static Lornetec.CompareTool.Shell.ShellTarget BuildStartupTarget()
        {
            // The target pairs the screen that ScreenFor picks, based on whether saved window
            // geometry exists, with the current cursor position. It is pinned on
            // ShellPlacement.Launch before it is returned to the splash.
            var target = new Lornetec.CompareTool.Shell.ShellTarget(
                Lornetec.CompareTool.Shell.ShellPlacement.ScreenFor(HasSavedGeometry()),
                Lornetec.CompareTool.Shell.ShellPlacement.CursorPosition());
            Lornetec.CompareTool.Shell.ShellPlacement.Launch.Pin(target);
            return target;
        }

        // An unreadable saved geometry counts as none.
        private static bool HasSavedGeometry()
        {
            try
            {
                return Lornetec.CompareTool.Shell.ShellPlacement.HasSavedGeometry();
            }
            catch (Exception ex)
            {
                Logger.Warn("Could not read the saved window geometry; the startup splash goes on the primary monitor.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns a copy of <paramref name="args"/> with anything that may hold a credential - a license key or a
        /// link token - masked, for writing to the logs.
        /// </summary>
        private static string[] RedactArgsForLog(string[] args)
        {
            // Each argument first goes through LinkRedaction.ForLog, and the loop below then looks
            // for the option name among those mapped values.
            var redacted = args.Select(LinkRedaction.ForLog).ToArray();

            // The license key follows `--activate-license` as a bare value, so mask it explicitly.
            for (var i = 0; i < redacted.Length - 1; i++)
            {
                // The loop stops one short of the end so that i + 1 stays in range. For
                // ["--activate-license", "KEY"] the result is ["--activate-license", "***"], and a
                // trailing --activate-license with no value masks nothing.
                if (redacted[i] == "--activate-license")
                {
                    redacted[i + 1] = "***";
                }
            }

            return redacted;
        }

        private static SessionLaunchSource GetSessionLaunchSource(ICommandLineOptions options)
        {
            // Only IPC-message options count as an IPC launch; every other option type, including
            // the default substituted during startup, maps to Default.
            switch (options)
            {
                case IpcMessageOptions:
                    return SessionLaunchSource.Ipc;
                default:
                    return SessionLaunchSource.Default;
            }
        }
    }
}
