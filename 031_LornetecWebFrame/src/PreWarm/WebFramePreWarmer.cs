using System;
using System.Diagnostics;
using log4net;
using Lornetec.WebFrame;

namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// Static entry point that spawns a <see cref="WebFrameHost"/> inside an offscreen
    /// hosting window, starts navigation, and returns a <see cref="PreWarmedHostToken"/>
    /// for later claim. Designed to be called from a pre-show dispatch such as
    /// <see cref="IPreWarmable.BeginPreWarm"/>.
    ///
    /// Use <see cref="PreWarmedHostToken.WhenReadyAsync(TimeSpan, System.Threading.CancellationToken)"/>
    /// if you need to block on AppReady before claiming.
    /// </summary>
    public static class WebFramePreWarmer
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Spawns a <see cref="WebFrameHost"/> for the given app name and starts
        /// navigation. Returns synchronously; the CEF chain continues to load off-screen.
        /// </summary>
        /// <param name="appName">App name used to construct the host.</param>
        /// <param name="useAsyncCefBridge">If true, host constructor will init the CefSharp async JS bridge.</param>
        /// <param name="useLocalDevServer">If true, host constructor will start a local dev HTTP server for the app content.</param>
        /// <param name="toggleDevtoolsCommand">Optional hotkey command for devtools.</param>
        /// <param name="handleKey">Optional key handler delegate.</param>
        /// <param name="configure">Optional callback invoked with the freshly constructed host BEFORE the hosting window is created. Used for late-binding OnCommand/OnQuery registrations that need to land before the page's first push.</param>
        /// <param name="mountConfig">Optional mount config object — forwarded to <see cref="WebFrameHost.SetMountConfig(object)"/> after the configure callback runs. Null leaves the host's mount config unset.</param>
        public static PreWarmedHostToken Begin(
            string appName,
            bool useAsyncCefBridge,
            bool useLocalDevServer = false,
            Lornetec.WPF.SafeCommand toggleDevtoolsCommand = null,
            KeyHandler handleKey = null,
            Action<WebFrameHost> configure = null,
            object mountConfig = null)
        {
            // The stopwatch is handed to the token, which stops it on AppReady.
            var sw = Stopwatch.StartNew();
            log.Info($"[PreWarm] Begin: {appName} (useLocalDevServer={useLocalDevServer})");

            WebFrameHost host = null;
            PreWarmHostingWindow hostingWindow = null;
            try
            {
                // The positional nulls and true are constructor arguments passed as they stand;
                // their meaning depends on WebFrameHost's signature.
                host = new WebFrameHost(
                    appName,
                    useLocalDevServer,
                    toggleDevtoolsCommand,
                    useAsyncCefBridge,
                    handleKey,
                    null,
                    null,
                    true,
                    null,
                    null,
                    null,
                    null);

                // Run the host callback BEFORE the hosting window is created — this is the
                // window in which OnCommand/OnQuery registrations land before the page
                // boots. A callback that throws aborts the pre-warm so the launch path can
                // fall back to the inline-spawn / claim-failure route.
                try
                {
                    configure?.Invoke(host);
                }
                catch (Exception ce)
                {
                    log.Error($"[PreWarm] {appName} configure callback threw — aborting", ce);
                    throw;
                }

                // Runs after configure so callback registrations exist before mount config is
                // applied.
                if (mountConfig != null) host.SetMountConfig(mountConfig);

                hostingWindow = new PreWarmHostingWindow();
                // Adopt starts handle creation; the form must be an ApplicationBrowserForm because
                // Adopt and Release take that type.
                if (host.Form is Lornetec.WebFrame.ApplicationBrowserForm abf)
                    hostingWindow.Adopt(abf);
                else throw new InvalidOperationException($"Pre-warm: WebFrameHost.Form is null or not ApplicationBrowserForm for {appName}.");

                return new PreWarmedHostToken(appName, host, hostingWindow, sw);
            }
            catch (Exception e)
            {
                log.Error($"[PreWarm] Begin failed for {appName}", e);
                // Cleanup is best-effort and silent so the original exception is the one rethrown.
                try { (hostingWindow as System.ComponentModel.Component)?.Dispose(); } catch { }
                try { host?.Dispose(); } catch { }
                throw;
            }
        }
    }
}
