/*
 * Starts the Windows shell process and registers its Windows services. Velopack install and update
 * hooks run first, and a Velopack failure never stops startup. The command line is then parsed
 * after removing "--silent". One-shot commands such as help, version, cache reset and
 * initialization run and exit right away. A normal launch loads any settings override, plans the
 * run options, prepares the CEF profile, starts the updater in normal mode and passes control to
 * ShellBootstrap with a callback that registers the legacy, platform and DMS modules, including
 * the NetDocuments services.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Autofac;
using Lornetec.Dms;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.Windows;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.UI.CommandLineOptions;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.UI.Setup;
using Lornetec.Sweeper.UI.Shell.Dms;
using Lornetec.Sweeper.UI.Shell.Dms.Browser;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Updater;
using Lornetec.Sweeper.UI.Shell.Setup;
using Lornetec.Sweeper.UI.Shell.Windows.Browser;
using Lornetec.Sweeper.UI.Shell.Windows.Dms;
using Lornetec.Sweeper.UI.Shell.Windows.Dms.Dialogs;
using Lornetec.Sweeper.UI.Shell.Windows.Setup;
using Lornetec.Ioc;
using Xilium.CefGlue;
using Lornetec.Utilities.NetStandard.NativeLibraries;
using Velopack;
using Velopack.Locators;

namespace Lornetec.Sweeper.UI.Shell.Windows;

public static class Program
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [STAThread]
    public static int Main(string[] args)
    {
        log.Info($"Bootstrap | ZaldeRex.exe args={Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(args)}");

        try
        {
            // Velopack runs before argument parsing so its hook callbacks can act on Velopack's
            // own arguments. Any exception is logged and startup continues without an updater.
            VelopackApp.Build()
                .OnAfterUpdateFastCallback(v =>
                {
                    // After an update the whole Sweeper CEF root is deleted, CefGlue profiles
                    // included. A plain cache reset keeps those profiles.
                    SweeperCefPaths.DeleteRoot(null, keepCefGlueProfiles: false);
                    ShellCefPaths.DeleteRoot();
                })
                .OnBeforeUninstallFastCallback(v => DeleteSweeperCefCache())
                .Run();
        }
        catch (Exception ex)
        {
            log.Warn("Velopack bootstrap failed; continuing without updater", ex);
        }

        // "--silent" is matched without regard to case and removed before parsing, so the parser
        // never sees it. The flag is passed separately to PlanLaunch. For example, ["--SILENT",
        // "a.docx"] becomes ["a.docx"] with silentExists true.
        var silentExists = Array.Exists(args, a =>
            string.Equals(a, "--silent", StringComparison.OrdinalIgnoreCase));
        var filteredArgs = silentExists
            ? Array.FindAll(args, a => !string.Equals(a, "--silent", StringComparison.OrdinalIgnoreCase))
            : args;

        ParseResult parsed;
        try
        {
            parsed = CommandLineOptionsParser.Parse(filteredArgs);
        }
        catch (ArgumentException exc)
        {
            // Only ArgumentException is turned into exit code 1 here. Any other parser exception
            // leaves Main.
            log.Fatal("Failed to parse command line: " + Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(args), exc);
            Console.Error.WriteLine("Invalid command line: " + exc.Message);
            return 1;
        }

        var opts = parsed.Options;

        // A true result means the command was one-shot. Its exit code is returned before any
        // settings, CEF or updater work.
        if (HandleParsedOptions(args, opts, out var exitCode))
        {
            return exitCode;
        }

        // load settings override file if specified
        var settingsOverridePath = parsed.SettingsOverridePath;
        // A settings override that fails to load is fatal and returns 1. Because this happens
        // before the try/finally below, unused overrides are reported only for runs that reach
        // ShellBootstrap.
        if (settingsOverridePath is not null)
        {
            try
            {
                Lornetec.Settings.SettingsOverrideProvider.Load(
                    settingsOverridePath,
                    Lornetec.Sweeper.UI.Settings.CleanOverridePolicy.Instance);
                log.Info($"Settings override layer active from {Lornetec.Settings.SettingsOverrideProvider.LoadedFromPath}");
            }
            catch (Exception ex)
            {
                log.Fatal($"Failed to load settings override from {settingsOverridePath}", ex);
                return 1;
            }
        }

        var runOpts = PlanLaunch(parsed, silentExists);

        // Only the admin profile editor uses an isolated CEF cache path. The path also depends on
        // the Chrome version of the CEF runtime.
        var isolateMode = runOpts.AppMode == ShellAppMode.AdminProfileEditor;
        var cefProfile = CefProfileDirectory.ForProcess(
            SweeperCefPaths.CefGlueCachePath(isolateMode, CefRuntime.ChromeVersion),
            isolateMode);
        // The with-expression copies the options and adds the profile's TryClaim as a delegate, so
        // the bootstrap decides when to claim the profile.
        runOpts = runOpts with { ClaimCefProfile = cefProfile.TryClaim };

        // The background updater is only started in Frontend mode.
        if (runOpts.AppMode == ShellAppMode.Normal)
        {
            InitializeUpdater();
        }

        try
        {
            // The same cefProfile instance reaches WindowsDmsModule through this callback, where
            // it is registered for resolution.
            return ShellBootstrap.Run(args, runOpts, ioc => RegisterPlatformServices(ioc, cefProfile));
        }
        finally
        {
            // Report overrides that were never read, however the run ended.
            Lornetec.Settings.SettingsOverrideProvider.ReportUnusedOverrides();
        }
    }

    /// <summary>
    /// Registers the legacy modules, the Windows platform module and the Windows DMS module
    /// with the container built by <see cref="ShellBootstrap"/>.
    /// </summary>
    internal static void RegisterPlatformServices(IocContainer ioc, CefProfileDirectory cefProfile)
    {
        // Legacy modules go through IocContainer.Load. The Windows modules are Autofac modules and
        // are registered on the underlying builder.
        ioc.Load(LegacyIocModules());
        ioc.Builder.RegisterModule(new WindowsPlatformModule());
        ioc.Builder.RegisterModule(new WindowsDmsModule(cefProfile));
    }

    /// <summary>
    /// Builds a new array on each call. The Quaritra module gets a lambda, so DefaultTenantUrl is
    /// read when the module calls it, not here.
    /// </summary>
    internal static BaseIocModule[] LegacyIocModules() =>
    [
        new LegacyNativeLibraryLoaderModule()
        ,new SharePointModule()
        ,new DmsWindowsModule()
        ,new QuaritraModule(() => QuaritraEnablement.DefaultTenantUrl)
    ];

    /// <summary>
    /// Returns true with an exit code when the process should stop after handling the options. It
    /// returns false for desktop and IPC launches and for any option type not listed, and those
    /// fall through to PlanLaunch.
    /// </summary>
    private static bool HandleParsedOptions(string[] args, ICommandLineOptions opts, out int exitCode)
    {
        switch (opts)
        {
            case ComponentInitializationOptions initOpts:
                exitCode = CleanInitializationHelper.HandleParams(initOpts);
                return true;
            // With an explicit path, only that root is deleted and its CefGlue profiles go too.
            // Without one, the next case keeps CefGlue profiles in the default root and also
            // deletes the shell CEF root.
            case CefCacheResetOptions { ExplicitPath: not null } cefReset:
                SweeperCefPaths.DeleteRoot(cefReset.ExplicitPath, keepCefGlueProfiles: false);
                exitCode = 0;
                return true;
            case CefCacheResetOptions:
                SweeperCefPaths.DeleteRoot(null, keepCefGlueProfiles: true);
                ShellCefPaths.DeleteRoot();
                exitCode = 0;
                return true;
            case VersionRequested:
                Console.WriteLine("ZaldeRex");
                exitCode = 0;
                return true;
            case HelpRequested:
                Console.WriteLine(CommandLineOptionsParser.GetHelpText());
                exitCode = 0;
                return true;
            case ZaldeRexDesktopOptions:
            case IpcMessageOptions:
                exitCode = 0;
                return false;
            // Every Velopack option exits with code 0. Only the uninstall option clears the CEF
            // cache.
            case VelopackOptions vo:
                log.Info("Velopack options received: " + Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(args));
                if (vo.Uninstall is not null)
                {
                    DeleteSweeperCefCache();
                }
                exitCode = 0;
                return true;
            // Unknown options print help to stderr and exit with code 1.
            case UnknownOptions:
                log.Error("ZaldeRex started with unknown command line args: " + Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(args));
                Console.Error.WriteLine("Unknown options: " + string.Join(" ", args));
                Console.Error.WriteLine(CommandLineOptionsParser.GetHelpText());
                exitCode = 1;
                return true;
            default:
                exitCode = 0;
                return false;
        }
    }

    /// <summary>
    /// Shared by the Velopack uninstall callback and by VelopackOptions with Uninstall. It runs
    /// user-scope cleanup first, then deletes the default CEF root but keeps CefGlue profiles.
    /// </summary>
    private static void DeleteSweeperCefCache()
    {
        CleanInitializationHelper.HandleParams(new ComponentInitializationOptions { CleanupInit = Scope.User });
        SweeperCefPaths.DeleteRoot(null, keepCefGlueProfiles: true);
    }

    private static ShellRunOptions PlanLaunch(ParseResult parsed, bool startSilently)
    {
        // A settings override forces RequiresPrimaryInstance in every branch below.
        var requiresPrimary = parsed.SettingsOverridePath is not null;
        switch (parsed.Options)
        {
            // The start is silent if either the stripped "--silent" or the parsed silent flag is
            // set. Any app mode other than AdminProfileEditor maps to Normal.
            case ZaldeRexDesktopOptions desktop:
                return new ShellRunOptions
                {
                    StartSilently = startSilently || desktop.SilentStartUp,
                    AppMode = desktop.AppMode == CommandLineOptions.AppMode.AdminProfileEditor
                        ? ShellAppMode.AdminProfileEditor
                        : ShellAppMode.Normal,
                    RestartWait = desktop.Restart,
                    RequiresPrimaryInstance = requiresPrimary,
                    ForwardToPrimary = false,
                    RemoteDebuggingPort = desktop.RemoteDebuggingPort
                };

            // This case must come before the general IPC case below, which catches every remaining
            // IPC message. The scheme is matched without regard to case.
            case IpcMessageOptions { IpcMessage: var raw } when raw.StartsWith(
                "zalderex://", StringComparison.OrdinalIgnoreCase):
                return new ShellRunOptions
                {
                    StartSilently = startSilently,
                    PendingIpcUri = raw,
                    RequiresPrimaryInstance = requiresPrimary
                };

            // Any other IPC payload is treated as a comma-joined file list. If it fails
            // validation, the launch still goes ahead with no files.
            case IpcMessageOptions { IpcMessage: var path }:
                return new ShellRunOptions
                {
                    StartSilently = startSilently,
                    FilePaths = ValidateFileArguments(path),
                    RequiresPrimaryInstance = requiresPrimary
                };

            // empty command line; assume attempt to launch with a command to see
            // if we're already running
            default:
                // ForwardToPrimary is true unless the start is silent.
                return new ShellRunOptions
                {
                    StartSilently = startSilently,
                    RequiresPrimaryInstance = requiresPrimary,
                    ForwardToPrimary = !startSilently
                };
        }
    }

    /// <summary>
    /// Legacy comma-joined file list must parse as a local-file clean request.
    /// Anything else is ignored and logged as a warning.
    /// </summary>
    private static string[] ValidateFileArguments(string commaJoinedPaths)
    {
        // Only a parsed CleanRequest whose source is Local is accepted, and its tokens are copied
        // into a new array.
        if (IpcMessageParser.TryParse(commaJoinedPaths, out var message, out var error)
            && message is IpcMessage.CleanRequest { Source: CleanSource.Local } request)
        {
            return request.Tokens.ToArray();
        }

        // A null error means parsing succeeded but the message was not a local clean request, so a
        // fixed reason is logged instead.
        log.Warn("Ignoring unusable file arguments '" + Lornetec.Utilities.NetStandard.Text.LinkRedaction.ForLog(commaJoinedPaths) + "': " + (error ?? "not a local file request"));

        return Array.Empty<string>();
    }

    private static void InitializeUpdater()
    {
        try
        {
            // Create Velopack locator with custom logger that routes to Log4Net
            var logger = new Lornetec.Velopack.Log4NetLoggerWrapper();
            var locator = new WindowsVelopackLocator(null, logger);
            // The update bucket comes from the "VelopackUpdateBucket" app setting. The updater is
            // published to ShellServices even when no update is possible.
            var updater = new VelopackUpdater(System.Configuration.ConfigurationManager.AppSettings["VelopackUpdateBucket"], locator);
            ShellServices.Updater = updater;
            if (updater.IsUpdatePossible)
            {
                // The update check runs in the background without being awaited. Its exceptions
                // are caught inside the task, because the outer catch covers only construction.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await updater.TriggerUpdate().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Background update check failed", ex);
                    }
                });
            }
        }
        catch (Exception ex)
        {
            log.Warn("Velopack updater init failed", ex);
        }
    }
}

/// <summary>
/// Registers the shared shell DMS module, the Win32 dialog API, the iManage token path provider,
/// the CEF profile, the hidden browser window and the NetDocuments services.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsDmsModule : Autofac.Module
{
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private readonly CefProfileDirectory cefProfile;

    internal WindowsDmsModule(CefProfileDirectory cefProfile)
    {
        this.cefProfile = cefProfile;
    }

    protected override void Load(ContainerBuilder builder)
    {
        // The shared module is registered first. Under Autofac's last-registration-wins rule, the
        // Windows registrations below take precedence for any service both register.
        builder.RegisterModule(new ShellDmsModule());

        builder.RegisterInstance(Win32DialogWindowApi.Instance).As<IDialogWindowApi>();

        builder.RegisterSingleton<IImanageTokenStorePathProvider, SweeperImanageTokenStorePathProvider>();

        // ExternallyOwned stops the container from disposing the profile, which Main creates and
        // passes in.
        builder.RegisterInstance(cefProfile).ExternallyOwned();
        builder.RegisterSingleton<IHiddenBrowserWindow, WindowsHiddenBrowserWindow>();

        RegisterNetDocs(builder);

        log.Info("WindowsDmsModule loaded (ShellDmsModule + NetDocs).");
    }

    private static void RegisterNetDocs(ContainerBuilder builder)
    {
        // NetDoc
        builder.RegisterSingleton<System.Net.Http.HttpClient>();
        builder.RegisterSingleton<INetDocsConfig, Lornetec.Sweeper.UI.Shell.Windows.Dms.NetDocsConfig>();
        // The session is exposed both as INetDocsSession and as its concrete type, and both
        // resolve to the same single instance.
        builder.RegisterType<NetDocsSession>().As<INetDocsSession>().AsSelf().SingleInstance();
        builder.RegisterSingleton<NetDocsService>();
        builder.RegisterSingleton<NetDocsApiV1Documents>();
        builder.RegisterSingleton<NetDocsApiV2Documents>();
        builder.RegisterSingleton<NetDocsPathResolver>();
        builder.RegisterSingleton<IServerEditDateProvider, NetDocsServerEditDateProvider>();
        builder.RegisterSingleton<NetDocsInputFileLoader>();
        // One prompter instance serves both the bulk-continue prompts and the platform transport
        // handlers.
        builder.RegisterType<MetadataNetDocsBulkContinuePrompter>()
            .As<INetDocsBulkContinuePrompter>()
            .As<IPlatformTransportHandlers>()
            .SingleInstance();
        builder.RegisterSingleton<INetDocsDmsIntegration, NetDocsDmsIntegration>();
    }
}
