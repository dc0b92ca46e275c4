using System;
using System.IO;
using System.Reflection;
using log4net;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using WebViewControl;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Owns a bundled-UI host: a <see cref="WebView"/>, a CEF transport
    /// <see cref="Transport"/>, and the wiring between them. Navigates to the given
    /// bundle address and, when <see cref="AvaloniaWebFrameHostOptions.LocalFilesRoot"/>
    /// is set, serves the bundle's files from that folder.
    /// </summary>
    public sealed class AvaloniaWebFrameHost : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod()!.DeclaringType);

        private readonly WebView _webView;
        private readonly CefBridge _bridge;
        private readonly AvaloniaWebFrameHostOptions _options;
        private bool _dialogHandlerInstalled;
        private bool _disposed;

        public TransportHost Transport { get; }

        /// <summary>Underlying WebView for tests that need to drive native input as a user would.</summary>
        public WebView WebView => _webView;

        public AvaloniaWebFrameHost(
            WebView webView,
            string bundleAddress,
            AvaloniaWebFrameHostOptions? options = null)
        {
            // Options are copied by reference, so later changes to the options object still affect
            // resource serving and mount scripts; only LocalFilesRoot is checked once here for the
            // subscription.
            _options = options ?? new AvaloniaWebFrameHostOptions();
            _webView = webView ?? throw new ArgumentNullException(nameof(webView));
            // Transport replies reach the page by running script in the WebView, so the transport
            // is usable only once the browser can execute JavaScript.
            Transport = new TransportHost(script => _webView.ExecuteScript(script));
            _bridge = new CefBridge(Transport);
            // The name "cefBridge" is what the console bridge and both mount scripts test for on
            // window; renaming it here breaks logging and mounting.
            _webView.RegisterJavascriptObject("cefBridge", _bridge);

            Transport.OnLogEvent += (_, e) => Log.Info($"[bundle:{e.Level}] {e.Message}");
            Transport.OnError += (_, e) => Log.Error($"[bundle:{e.Source}] {e.Message}");
            // A throwing BeforeAppReady subscriber must not leave queries waiting forever, so its
            // exception is logged and SetReady still runs.
            Transport.OnAppReady += (_, _) =>
            {
                try { BeforeAppReady?.Invoke(this, EventArgs.Empty); }
                catch (Exception ex) { Log.Error("BeforeAppReady handler threw; signalling ready anyway", ex); }
                // SetReady runs after BeforeAppReady so handlers can act before waiting queries
                // are resolved against the JS reply.
                Transport.SetReady();
            };

            // Serve bundle files from LocalFilesRoot through WebView's resource loader.
            // Caller is responsible for registering the scheme
            // (see CustomSchemeRegistration.Register).
            if (_options.LocalFilesRoot != null)
                _webView.BeforeResourceLoad += OnBeforeResourceLoad;

            // Inject the console bridge and mount script whenever the main frame's
            // JS context is created.
            _webView.JavascriptContextCreated += OnJavascriptContextCreated;

            _webView.Navigated += OnNavigated;
            _webView.LoadFailed += OnLoadFailed;
            _webView.ResourceLoadFailed += OnResourceLoadFailed;
            _webView.UnhandledAsyncException += OnUnhandledAsyncException;

            // The browser may not exist yet at construction; the install is retried on each
            // main-frame context creation until it succeeds once.
            InstallDialogHandler();

            Log.Info("Loading bundle: " + bundleAddress);
            // Setting the address starts navigation, so every handler above is subscribed first to
            // avoid missing early context or load events.
            _webView.Address = bundleAddress;
        }

        /// <summary>Fires after the JS init signal but before SetReady() resolves waiting queries against the JS reply.</summary>
        public event EventHandler? BeforeAppReady;

        /// <summary>
        /// WebView reports the main frame with a null or empty frame name; any other name is a
        /// subframe.
        /// </summary>
        private static bool IsMainFrame(string frameName) => string.IsNullOrEmpty(frameName);

        private void InstallDialogHandler()
        {
            // Install happens at most once; a null DialogHandler keeps CEF defaults and is never
            // retried.
            if (_dialogHandlerInstalled || _options.DialogHandler == null)
                return;
            _dialogHandlerInstalled = WebViewCefAccess.TrySetDialogHandler(_webView, _options.DialogHandler);
        }

        private void OnJavascriptContextCreated(string frameName)
        {
            // Subframes get no bridge or mount, so iframes cannot trigger a second mount.
            if (!IsMainFrame(frameName))
                return;
            InstallDialogHandler();
            Log.Info("JS context created (main frame); injecting console bridge and mount script");
            // Bridge first so any mount errors are visible in the log.
            _webView.ExecuteScript(BuildConsoleBridgeScript());
            // StagedAppName wins over CustomMountFunction; with neither set only the console
            // bridge is injected.
            if (!string.IsNullOrEmpty(_options.StagedAppName))
            {
                // Stage + mount in one script so bundledAppManager's stage() runs before
                // mount()'s cefQuery. appName flows in via JS literal - caller is
                // responsible for trusting it (it comes from shell config, not the bundle).
                _webView.ExecuteScript(BuildStagedMountScript(_options.StagedAppName!, _options.MountConfig));
                Log.Info($"Staged mount script dispatched for {_options.StagedAppName}");
            }
            else if (!string.IsNullOrEmpty(_options.CustomMountFunction))
            {
                _webView.ExecuteScript(BuildMountScript(_options.CustomMountFunction!));
                Log.Info("Mount script dispatched");
            }
        }

        private void OnNavigated(string url, string frameName)
        {
            if (IsMainFrame(frameName))
                Log.Info("Navigated (main frame): " + url);
        }
        private void OnLoadFailed(string url, int errorCode, string frameName)
            => Log.Error($"Load failed url={url} errorCode={errorCode} frame={(IsMainFrame(frameName) ? "<main>" : frameName)}");
        private void OnResourceLoadFailed(string resourceUrl)
            => Log.Warn("Resource load failed: " + resourceUrl);
        private void OnUnhandledAsyncException(UnhandledAsyncExceptionEventArgs e)
            => Log.Error($"Unhandled JS async exception (frame={e.FrameName}): {e.Exception}");

        /// <summary>
        /// Wraps console.{debug,info,log,warn,error} so bundle-side logging is
        /// catchable from the C# log file.
        /// </summary>
        private static string BuildConsoleBridgeScript() => """
            (function(){
                if (window.__shellConsoleBridged) return;
                window.__shellConsoleBridged = true;
                var levels = ['debug','info','log','warn','error'];
                var orig = {};
                levels.forEach(function(l){ orig[l] = console[l] ? console[l].bind(console) : function(){}; });
                function format(args){
                    try {
                        return Array.prototype.map.call(args, function(a){
                            if (a instanceof Error) return (a.stack || a.message || String(a));
                            if (typeof a === 'object') { try { return JSON.stringify(a); } catch(_) { return String(a); } }
                            return String(a);
                        }).join(' ');
                    } catch(_) { return '<format-error>'; }
                }
                function send(level, args){
                    try {
                        if (window.cefBridge && typeof window.cefBridge.send === 'function') {
                            window.cefBridge.send(JSON.stringify({type:'command', name:'app.log', payload:{level:level, message:format(args)}}));
                        }
                    } catch(_) {}
                }
                levels.forEach(function(l){
                    console[l] = function(){ try { orig[l].apply(null, arguments); } catch(_) {} send(l === 'log' ? 'info' : l, arguments); };
                });
                window.addEventListener('error', function(e){ send('error', ['[window.error]', e.message, 'at', e.filename + ':' + e.lineno + ':' + e.colno]); });
                window.addEventListener('unhandledrejection', function(e){ send('error', ['[unhandledrejection]', (e.reason && (e.reason.stack || e.reason.message)) || String(e.reason)]); });
                orig.info('[shell] console bridge installed');
            })();
            """;

        /// <summary>
        /// Polls (10s max) for the bundle's mount function to appear (some bundles attach
        /// it from an async chunk) then calls it. Only fires when window.cefBridge is
        /// reachable, so cefQuery is functional at mount time.
        /// </summary>
        private static string BuildMountScript(string customMountFunction) => $$"""
            (function waitForInit(attempts){
                console.log('[shell-mount] tick fn=' + (typeof window.{{customMountFunction}}) + ' bridge=' + (typeof window.cefBridge));
                if (typeof window.{{customMountFunction}} === 'function' && typeof window.cefBridge !== 'undefined') {
                    console.log('[shell-mount] calling {{customMountFunction}}()');
                    window.{{customMountFunction}}();
                } else if (attempts >= 100) {
                    console.error('{{customMountFunction}} did not appear within 10s; bundle mount aborted');
                } else {
                    setTimeout(function(){ waitForInit(attempts + 1); }, 100);
                }
            })(0);
            """;

        /// <summary>
        /// stagedAppName and the config JSON are spliced into JavaScript as literal text, so a
        /// quote in the name ends the string literal early.
        /// </summary>
        private static string BuildStagedMountScript(string stagedAppName, object? mountConfig)
        {
            // With no MountConfig the mount call gets an empty argument list, i.e. mount() with
            // undefined config.
            var configJson = mountConfig != null ? BundleUtils.Stringify(mountConfig) : "";
            return $$"""
                (function waitForInit(attempts){
                    if (window.bundledAppManager && typeof window.cefBridge !== 'undefined') {
                        // JavascriptContextCreated can re-fire on the same global; re-staging would
                        // dispose the live transport mid-query.
                        if (window.__shellStagedApp === '{{stagedAppName}}') return;
                        window.__shellStagedApp = '{{stagedAppName}}';
                        console.log('[shell-mount] staging {{stagedAppName}}');
                        window.bundledAppManager.stage('{{stagedAppName}}');
                        window.toBundle.mount({{configJson}});
                    } else if (attempts >= 100) {
                        console.error('bundledAppManager/cefBridge did not appear within 10s; {{stagedAppName}} mount aborted');
                    } else {
                        setTimeout(function(){ waitForInit(attempts + 1); }, 100);
                    }
                })(0);
                """;
        }

        public void ShowDevTools() => _webView.ShowDeveloperTools();
        public void Reload() => _webView.Reload();

        /// <summary>
        /// Force Chromium to recompute paint regions for its parent window. Call from the
        /// AvaloniaWebView host's <c>TopLevel.PositionChanged</c> handler: WebView's
        /// built-in <c>WindowPositionChanged</c> only calls <c>NotifyMoveOrResizeStarted</c>
        /// + <c>Invalidate</c>, leaving Chromium to discover the <c>NSView</c>'s new origin
        /// lazily. On slow machines that lazy refresh races the user's first input and the
        /// first keyDown / mouseDown lands on a stale paint region.
        /// </summary>
        public void NotifyHostMoved()
        {
            // Called from window-move events that may arrive after disposal or before the browser
            // exists; both cases return without touching CEF.
            if (_disposed)
                return;
            if (!_webView.IsBrowserInitialized)
            {
                Log.Info("NotifyHostMoved: browser not yet initialised");
                return;
            }
            try
            {
                // Null here also covers any reflection lookup that fails to resolve.
                var host = WebViewCefAccess.GetBrowserHost(_webView);
                if (host == null)
                {
                    Log.Warn("NotifyHostMoved: browser host is null");
                    return;
                }
                host.NotifyMoveOrResizeStarted();
                host.WasResized();
                // Toggling visibility invalidates Chromium's paint cache: it re-queries
                // GetViewRect, which reads the host's NSView.frame.origin definitively.
                // This is the strongest single signal we can send from outside CEF.
                host.WasHidden(wasHidden: true);
                // Hide then show must be paired in this order; leaving the browser hidden would
                // stop painting.
                host.WasHidden(wasHidden: false);
                host.Invalidate(Xilium.CefGlue.CefPaintElementType.View);
            }
            catch (Exception ex)
            {
                // A repaint nudge failing is logged only, so a window-move handler never throws.
                Log.Error("NotifyHostMoved failed", ex);
            }
        }

        /// <summary>Serves assets directly from LocalFilesRoot for the configured scheme; falls through to default load for everything else.</summary>
        private void OnBeforeResourceLoad(ResourceHandler resourceHandler)
        {
            // Read again because options are mutable; a root cleared after construction makes this
            // a no-op.
            var root = _options.LocalFilesRoot;
            if (root == null)
                return;

            try
            {
                var uri = new Uri(resourceHandler.Url);
                // A null scheme name serves every scheme from the root, including http(s)
                // requests.
                var expectedScheme = _options.CustomSchemeName;
                if (expectedScheme != null && !uri.Scheme.Equals(expectedScheme, StringComparison.OrdinalIgnoreCase))
                    return;

                var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
                if (string.IsNullOrEmpty(relative))
                    relative = "index.html";

                var fullRoot = Path.GetFullPath(root);
                // The trailing separator stops a sibling like "C:\bundle2" passing the prefix
                // check for root "C:\bundle".
                if (!fullRoot.EndsWith(Path.DirectorySeparatorChar))
                    fullRoot += Path.DirectorySeparatorChar;
                // GetFullPath collapses ".." segments, so "../secret.txt" resolves outside the
                // root and is rejected below.
                var combined = Path.GetFullPath(Path.Combine(fullRoot,
                    relative.Replace('/', Path.DirectorySeparatorChar)));
                // Case-insensitive comparison tolerates case differences on Windows and macOS
                // paths.
                if (!combined.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn("Rejected out-of-root request: " + resourceHandler.Url);
                    resourceHandler.Cancel();
                    return;
                }
                if (!File.Exists(combined))
                {
                    Log.Warn("Bundle asset not found: " + resourceHandler.Url + " -> " + combined);
                    resourceHandler.Cancel();
                    return;
                }

                // Strip crossorigin from index.html only. WebView's static IsWebPage() check returns false
                // for custom schemes, which tells Chromium the page isn't a subject-to-CORS navigation, so
                // the auto-injected `crossorigin` attribute on tags breaks every load against our non-HTTP
                // origin (manifests as ERR_FAILED / ERR_BLOCKED_BY_ORB). Files are local; CORS is moot.
                if (combined.EndsWith("index.html", StringComparison.OrdinalIgnoreCase))
                {
                    var html = File.ReadAllText(combined);
                    // Removes both bare crossorigin and crossorigin="..." or crossorigin='...'
                    // with their leading whitespace.
                    html = System.Text.RegularExpressions.Regex.Replace(html, @"\s+crossorigin(=[""'][^""']*[""'])?", "");
                    resourceHandler.RespondWithText(html);
                    return;
                }

                var ext = Path.GetExtension(combined);
                // The stream is handed to RespondWith and is not disposed here; FileShare.Read
                // lets other readers open the file meanwhile.
                var stream = new FileStream(combined, FileMode.Open, FileAccess.Read, FileShare.Read);
                resourceHandler.RespondWith(stream, ext);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to serve " + resourceHandler.Url, ex);
                resourceHandler.Cancel();
            }
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            // Mirrors the conditional subscription in the constructor.
            if (_options.LocalFilesRoot != null)
                _webView.BeforeResourceLoad -= OnBeforeResourceLoad;
            _webView.JavascriptContextCreated -= OnJavascriptContextCreated;
            _webView.Navigated -= OnNavigated;
            _webView.LoadFailed -= OnLoadFailed;
            _webView.ResourceLoadFailed -= OnResourceLoadFailed;
            _webView.UnhandledAsyncException -= OnUnhandledAsyncException;
            // Only handlers and the transport are released; the WebView belongs to the caller and
            // stays alive.
            Transport.Dispose();
        }
    }
}
