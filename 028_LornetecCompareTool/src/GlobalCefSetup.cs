#region usings

using log4net;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using ElraVan.WebHost;
using Lornetec.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using CefSharp;
using CefSharp.WinForms;
using Lornetec.WebFrame;
using System;
using System.Runtime.CompilerServices;
using System.IO;
using Directory = System.IO.Directory;

#endregion

namespace Lornetec.CompareTool
{
    /// <summary>
    /// Configures the embedded browser engine once per process, including cache, logging, crash
    /// dumps, the bundle scheme and static resource folders.
    /// </summary>
    public class GlobalCefSetup
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GlobalCefSetup));

        private readonly BundleSchemeHandlerFactory _schemeHandlerFactory;
        /// <summary>
        /// Static, so the one-shot guard applies across all instances; Cef.Initialize may only run
        /// once per process.
        /// </summary>
        private static bool _isInitialized;

        // Set by InitializeCef.
        public bool ShowCefDebugTools { get; private set; }

        // Set by InitializeCef. 0 means CDP disabled (no port specified and env var absent).
        public int RemoteDebuggingPort { get; private set; }

        public GlobalCefSetup(BundleSchemeHandlerFactory schemeHandlerFactory)
        {
            _schemeHandlerFactory = schemeHandlerFactory;
        }

        public void InitializeCef(bool showDebugTools = false, int remoteDebuggingPort = 0)
        {
            // A second call only logs a warning and returns; the earlier settings, including
            // ShowCefDebugTools and RemoteDebuggingPort, stay as they were.
            if (_isInitialized)
            {
                Log.Warn($"Cannot run {nameof(InitializeCef)} more than once");
                return;
            }

            // Env-var fallback for the remote debugging port.
            if (remoteDebuggingPort <= 0
                && int.TryParse(Environment.GetEnvironmentVariable("LORNETEC_CDP_PORT"),
                                out var envCdpPort)
                && envCdpPort > 0)
            {
                // The environment variable is used only when the caller passed zero or less and
                // the variable parses to a positive integer; an explicit positive port always
                // wins.
                remoteDebuggingPort = envCdpPort;
                Log.Info($"CDP remote debugging port {envCdpPort} picked up from LORNETEC_CDP_PORT");
            }

            var cefSettings = new CefSettings()
            {
                // Prevent a transparent flash before rendering by making the background white.
                // See https://github.com/cefsharp/CefSharp/issues/3872
                BackgroundColor = Cef.ColorSetARGB(255, 255, 255, 255),

                // We set this here too just in case the CefCommandLineArgs isn't properly
                // parsed somehow.
                CefCommandLineArgs = { ["background-color"] = "FFFFFFFF" }
            };


            // ChromiumSharp Cache AccessViolationException - use a dedicated cache folder
            // (i.e elravan) under the local application data directory.
            // https://github.com/cefsharp/CefSharp/issues/4142
            var cacheRoot = Path.Combine(ProductDirectories.ElraVanLocalAppData.Dir(), "elravan");
            // The cache, log and crash dump folders all share the same "elravan" base under local
            // application data.
            var cachePath = Path.Combine(cacheRoot, "cef");
            // The cache folder is created before it is handed to CEF so that the path exists when
            // initialisation starts.
            Directory.CreateDirectory(cachePath);
            cefSettings.CachePath = cachePath;

            cefSettings.BrowserSubprocessPath = SubprocessPathResolver.SubprocessPath;

            // CDP remote debugging port.
            if (remoteDebuggingPort > 0)
            {
                cefSettings.RemoteDebuggingPort = remoteDebuggingPort;
                Log.Info($"CDP remote debugging enabled on port {remoteDebuggingPort}");
            }

            // Enable CEF debug logging to diagnose process crashes during CefSharp.Init().
            if (Configuration.Settings.CefSharpLoggingEnabled.Value)
            {
                var cefLogDir = Path.Combine(ProductDirectories.ElraVanLocalAppData.Dir(), "elravan");
                Directory.CreateDirectory(cefLogDir);
                var cefLogPath = Path.Combine(cefLogDir, "cef.log");
                // Verbose logging is set both through the settings and as command-line switches,
                // so the log file is still written if either route is ignored.
                cefSettings.LogSeverity = LogSeverity.Verbose;
                cefSettings.LogFile = cefLogPath;
                cefSettings.CefCommandLineArgs["log-file"] = cefLogPath;
                cefSettings.CefCommandLineArgs["log-severity"] = "verbose";
                cefSettings.CefCommandLineArgs["v"] = "1";

                // Enable CEF crash dumps so we get a .dmp file with the faulting stack when CEF
                // restarts a crashed subprocess. The dump folder is under the same LocalAppData
                // base as the log.
                var crashDumpDir = Path.Combine(ProductDirectories.ElraVanLocalAppData.Dir(), "elravan", "cef_dumps");
                // The dump folder has to exist before CEF writes the first .dmp file into it.
                Directory.CreateDirectory(crashDumpDir);
                cefSettings.CefCommandLineArgs["enable-crash-reporter"] = "1";
                cefSettings.CefCommandLineArgs["crash-dumps-dir"] = crashDumpDir;

                // Disable GPU rendering while diagnosing.
                cefSettings.CefCommandLineArgs["disable-gpu"] = "1";
                cefSettings.CefCommandLineArgs["disable-gpu-compositing"] = "1";
            }
            else
            {
                // Suppress CefSharp internal debug logs when not needed.
                cefSettings.LogSeverity = LogSeverity.Disable;
            }

            cefSettings.RegisterScheme(new CefCustomScheme()
            {
                SchemeName = BundleResources.SchemeName,
                DomainName = BundleResources.DomainName,
                SchemeHandlerFactory = _schemeHandlerFactory
            });

            // This runs after the scheme is registered and so can override the earlier
            // command-line switches, including the GPU ones used while diagnosing.
            cefSettings.SetOffScreenRenderingBestPerformanceArgs();

            // Do not shut down CEF when all browser instances are destroyed.
            CefSharpSettings.ShutdownOnExit = false;

            // Register directories that contain static resources.
            var localFilesPath = BundleResources.LocalFilesRoot;
            // These directories are registered on the same factory that was just attached to the
            // custom scheme, and they are added before Cef.Initialize.
            _schemeHandlerFactory.RegisterDirectory(
                "static",
                Path.Combine(localFilesPath, "static"));
            _schemeHandlerFactory.RegisterDirectory(
                "monaco-editor",
                Path.Combine(localFilesPath, "monaco-editor"));
            _schemeHandlerFactory.RegisterDirectory(
                "log-viewer",
                Path.Combine(localFilesPath, "log-viewer"));

            // Stored before initialisation so the values can be read even when Cef.Initialize
            // fails.
            ShowCefDebugTools = showDebugTools;
            RemoteDebuggingPort = remoteDebuggingPort;

            var cefInitSucceeded = Cef.Initialize(cefSettings, performDependencyCheck: true, browserProcessHandler: null);

            // Marked as initialised even on failure, because CEF cannot be initialised a second
            // time in the same process.
            _isInitialized = true;

            // A false return means CEF could not be initialized, e.g. because the cache is locked.
            if (!cefInitSucceeded)
            {
                Log.Error($"Cef.Initialize failed (cache: {cachePath}); another Desktop process may still hold it. Viewer, Settings and Logs will not open.");
            }
        }
    }
}
