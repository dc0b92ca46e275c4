/*
 * BindShell is the shell's process entry and a static home for the services the host hands in. Run
 * records the channel, hooks error logging and builds a single-instance name from editor mode plus
 * the store-root scope, then passes the launch files and a RunWindow callback to BindInstance.Run.
 * RunWindow stores options, token store, updater and mail exporter in static properties, starts
 * the updater, sets WebView settings, and only then starts the Avalonia desktop lifetime, so App
 * and its windows find every static already set.
 */
using System.Drawing;
using System.Globalization;
using System.Reflection;
using Avalonia;
using Lornetec.Bind.UI.Shell.Launch;
using Lornetec.Bind.UI.Shell.Updates;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Platform.Email;
using log4net;
using WebViewControl;

namespace Lornetec.Bind.UI.Shell;

public static class BindShell
{
    public const string SchemeName = "custom";
    public const string PageOrigin = "custom://bind/";

    /// <summary>Address the main window loads; the start screen adds a query.</summary>
    public static string BundleAddress { get; private set; } = PageOrigin + "index.html";
    public static BindShellOptions Options { get; private set; } = new();
    public static string AssetsRoot => Path.Combine(AppContext.BaseDirectory, "assets");

    /// <summary>The shell's own version, from the entry assembly's informational
    /// version.</summary>
    public static string AppVersion =>
        Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "0.0.0";
    public static IImanageTokenStore ImanageTokens { get; private set; }
    public static IBindUpdates Updates { get; private set; }

    /// <summary>The mail exporter the host hands in.</summary>
    public static IEmailExporter Mail { get; private set; }

    /// <summary>Whether the host requires licensing.</summary>
    public static bool LicensingRequired { get; private set; }
    public static string Channel { get; private set; } = "dev";
    internal static LaunchInbox Launches { get; } = new();

    /// <summary>Process entry: resolves the single instance, hands non-primary launches to
    /// the running window and exits; the primary process opens the window.</summary>
    public static int Run(
        string[] args, BindShellOptions options, IActivationChannel channel, IImanageTokenStore imanageTokens = null,
        BindUpdater updater = null, IEmailExporter mail = null, string releaseChannel = "dev",
        bool licensingRequired = false)
    {
        Channel = releaseChannel;
        Log.Info($"Lornetec Bind {AppVersion}; options {options}");
        ShellErrorLogging.Hook();
        //Instance scope from the store root (empty for the install root) keeps a test
        //folder's shell apart from the install's.
        var name = (options.AdminEditor ? "Lornetec.Bind.AdminEditor" : "Lornetec.Bind.SingleInstance") + options.InstanceScope;
        // The admin editor never takes launch files; otherwise each argument that is not an option
        // or a valued option's value becomes a full path.
        var files = options.AdminEditor ? Array.Empty<string>() : BindShellOptions.LaunchFiles(args);
        return BindInstance.Run(name, files, channel, Launches, () =>
            RunWindow(args, options, imanageTokens, updater, mail, licensingRequired), options.RestartWait);
    }

    private static int RunWindow(string[] args, BindShellOptions options, IImanageTokenStore imanageTokens,
        BindUpdater updater, IEmailExporter mail, bool licensingRequired)
    {
        Options = options;
        LicensingRequired = licensingRequired;
        ImanageTokens = imanageTokens;
        Updates = updater;
        Mail = mail;
        updater?.Start();
        // A missing bundle is only logged and startup carries on, so the window opens onto an
        // address with nothing behind it.
        if (!File.Exists(Path.Combine(AssetsRoot, "index.html")))
        {
            Log.Error("No bundle beside the shell: build the shell project (it builds and copies desktop-bundle)");
        }

        if (options.StartScreen)
        {
            BundleAddress += "?view=start";
        }

        WebView.Settings.BackgroundColor = Color.White;

        // A port of 0, which Parse also yields for a missing or unparsable value, leaves remote
        // debugging off.
        if (options.RemoteDebuggingPort > 0)
        {
            WebView.Settings.AddCommandLineSwitch(
                "remote-debugging-port", options.RemoteDebuggingPort.ToString(CultureInfo.InvariantCulture));
            // Lets DevTools clients from any origin attach to the debugging port.
            WebView.Settings.AddCommandLineSwitch("remote-allow-origins", "*");
            Log.Info($"CDP on port {options.RemoteDebuggingPort}");
        }

        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .AfterSetup(_ =>
            {
                // Runs after Avalonia setup, once its UI thread exists, unlike the earlier Hook
                // call in Run.
                ShellErrorLogging.HookUiThread();
            })
            .StartWithClassicDesktopLifetime(args);
    }

    /// <summary>
    /// The logger is named after BindShell, so every entry from this class shares that logger name.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
}
