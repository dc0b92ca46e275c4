/*
 * Connects a WebView to a transport host so a JavaScript bundle can exchange messages with .NET,
 * then points the view at the bundle address. The constructor registers a bridge object as
 * cefBridge and forwards the transport's log and error events to log4net. When the bundle signals
 * ready, it runs BeforeAppReady and then marks the transport ready. With a local files root set,
 * resource requests are answered from disk by OnBeforeResourceLoad. Each main-frame JavaScript
 * context gets a console-forwarding script and, if configured, a mount script that polls for the
 * bundle's entry point; Dispose detaches the view events and disposes the transport.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.WebFrame.Avalonia.BrowserHandlers;
using Newtonsoft.Json;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia;

using log4net;
using System.Reflection;
using WebViewControl;

public sealed class AvaloniaWebFrameHost : IDisposable
{
    /// <summary>
    /// The logger is named after this class, found through reflection on the current method's
    /// declaring type.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly WebView _webView;
    private readonly CefBridge _bridge;
    private readonly AvaloniaWebFrameHostOptions _options;
    /// <summary>
    /// Each of these three flags turns true only when the matching WebViewCefAccess call succeeds.
    /// InstallHandlers skips a handler whose flag is already set, so later retries never reassign
    /// it.
    /// </summary>
    private bool _dialogHandlerInstalled;
    private bool _dragHandlerInstalled;
    private bool _lifeSpanHandlerInstalled;
    /// <summary>
    /// Makes a second Dispose a no-op and makes NotifyHostMoved return without touching the
    /// browser.
    /// </summary>
    private bool _disposed;

    public AvaloniaWebFrameHost(WebView webView, string bundleAddress, AvaloniaWebFrameHostOptions? options = null)
    {
        _options = options ?? new AvaloniaWebFrameHostOptions();
        _webView = webView ?? throw new ArgumentNullException(nameof(webView));
        _webView.DisableBuiltinContextMenus = true;

        // The transport reaches the page by running script text in the view, so every outgoing
        // message becomes an ExecuteScript call.
        Transport = new TransportHost(script => _webView.ExecuteScript(script), _options.IncomingDates);
        _bridge = new CefBridge(Transport);
        // This name must match the window.cefBridge that the injected console and mount scripts
        // test for and call send on.
        _webView.RegisterJavascriptObject("cefBridge", _bridge);

        Transport.OnLogEvent += (_, e) => Log.Info($"[bundle:{e.Level}] {e.Message}");
        // Only the length of the bundle's error message is logged, not its text.
        Transport.OnError += (_, e) => Log.Error($"[bundle:{e.Source}] {e.Message.Length} chars");

        // Subscribed before Address is assigned at the end of the constructor, so the handler is
        // in place before the first load starts.
        Transport.OnAppReady += (_, _) =>
        {
            try { BeforeAppReady?.Invoke(this, EventArgs.Empty); }
            catch (Exception e) { Log.Error("BeforeAppReady handler threw; signalling ready anyway", e); }
            // SetReady always follows BeforeAppReady, whether or not a handler threw.
            Transport.SetReady();
        };

        // The resource hook is attached only when a local root is set; Dispose checks the same
        // condition before detaching it.
        if (_options.LocalFilesRoot != null)
        {
            _webView.BeforeResourceLoad += OnBeforeResourceLoad;
        }

        // The underlying browser may not exist yet, so handler installation is tried here
        // and again on every main-frame JavaScript context; it no-ops once installed.
        _webView.JavascriptContextCreated += OnJavascriptContextCreated;

        _webView.Navigated += OnNavigated;
        _webView.LoadFailed += OnLoadFailed;
        _webView.ResourceLoadFailed += OnResourceLoadFailed;
        _webView.UnhandledAsyncException += OnUnhandledAsyncException;

        // First attempt; any handler whose browser does not exist yet keeps its flag false and is
        // retried from OnJavascriptContextCreated.
        InstallHandlers();

        Log.Info($"Loading bundle: {bundleAddress}");
        // Assigning Address starts navigation, so it comes last, after every handler and event is
        // wired.
        _webView.Address = bundleAddress;
    }

    public TransportHost Transport { get; }

    /// <summary>
    /// Fires when the bundle reports that it is ready, before the transport is marked ready.
    /// A handler that throws is logged and readiness is signalled anyway.
    /// </summary>
    public event EventHandler? BeforeAppReady;

    public WebView WebView => _webView;

    public void ShowDevTools() => _webView.ShowDeveloperTools();

    public void Reload() => _webView.Reload();

    /// <summary>
    /// Notifies Chromium that the host window moved or changed shape outside the normal
    /// resize/show pipeline, then asks it to repaint the view.
    /// </summary>
    public void NotifyHostMoved()
    {
        if (_disposed)
        {
            return;
        }

        // Without an initialised browser there is no host to notify; the call is logged and
        // dropped, not queued for later.
        if (!_webView.IsBrowserInitialized)
        {
            Log.Info("NotifyHostMoved: browser not yet initialised");
            return;
        }

        try
        {
            // The host is reached through reflection; null means the non-public browser properties
            // did not yield a browser.
            var host = WebViewCefAccess.GetBrowserHost(_webView);
            if (host == null)
            {
                Log.Warn("NotifyHostMoved: browser host is null");
                return;
            }

            host.NotifyMoveOrResizeStarted();
            host.WasResized();
            // Toggling hidden/shown restarts the paint loop, and Invalidate forces a fresh frame.
            host.WasHidden(true);
            host.WasHidden(false);
            host.Invalidate(Xilium.CefGlue.CefPaintElementType.View);
        }
        catch (Exception ex)
        {
            // The failure is logged and swallowed, so a failed repaint never reaches the
            // window-move caller.
            Log.Error("NotifyHostMoved failed", ex);
        }
    }

    /// <summary>
    /// Serves requests that resolve under <c>LocalFilesRoot</c> from disk. When
    /// <c>CustomSchemeName</c> is set, only requests on that scheme are handled;
    /// <c>ServeFirst</c> gets the first chance to claim a request.
    /// </summary>
    private void OnBeforeResourceLoad(ResourceHandler resourceHandler)
    {
        // This repeats the constructor's condition, so the method does nothing when no local root
        // is set.
        if (_options.LocalFilesRoot == null)
        {
            return;
        }

        try
        {
            // A ServeFirst that returns true owns the response. A null delegate or a false result
            // falls through to the file resolver.
            if (_options.ServeFirst?.Invoke(resourceHandler) == true)
            {
                return;
            }

            // A URL that fails to parse throws here and ends in the catch block, which cancels the
            // request.
            var uri = new Uri(resourceHandler.Url);
            // With no CustomSchemeName, every scheme is served from disk. With one set, other
            // schemes return without a response and are left to the library.
            if (_options.CustomSchemeName is { } scheme && !uri.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            if (string.IsNullOrEmpty(relative))
            {
                relative = "index.html";
            }

            // The trailing separator makes the prefix check match whole directory names only, so
            // with root "wwwroot" a path under "wwwroot2" does not pass.
            var root = Path.GetFullPath(_options.LocalFilesRoot);
            if (!root.EndsWith(Path.DirectorySeparatorChar))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments, so a path like "../other.txt" ends outside the
            // root and fails the check below.
            var full = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));

            // Path-escape guard — refuse anything outside the configured root.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"Rejected out-of-root request: {resourceHandler.Url}");
                resourceHandler.Cancel();
                return;
            }

            // A missing file is cancelled here rather than handed on to the library.
            if (!File.Exists(full))
            {
                Log.Warn($"Bundle asset not found: {resourceHandler.Url} -> {full}");
                resourceHandler.Cancel();
                return;
            }

            // index.html is served with its crossorigin attributes stripped.
            if (full.EndsWith("index.html", StringComparison.OrdinalIgnoreCase))
            {
                // The test is on the path's suffix, so any file whose name ends in index.html, in
                // any subfolder, takes this text path.
                var html = File.ReadAllText(full);
                // The pattern takes leading whitespace, the word crossorigin and an optional
                // quoted value. Both a bare crossorigin and crossorigin="anonymous" are therefore
                // removed.
                html = Regex.Replace(html, @"\s+crossorigin(=[""'][^""']*[""'])?", "");
                resourceHandler.RespondWithText(html);
                return;
            }

            var ext = Path.GetExtension(full);
            // The stream is passed on with its extension, dot included, for the response. It is
            // not disposed in this method.
            var stream = new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.Read);
            resourceHandler.RespondWith(stream, ext);
        }
        catch (Exception ex)
        {
            // Any failure here, such as an unreadable file, cancels the request instead of leaving
            // it unanswered.
            Log.Error($"Failed to serve {resourceHandler.Url}", ex);
            resourceHandler.Cancel();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        // Set before detaching, so a reentrant call also returns at once.
        _disposed = true;

        if (_options.LocalFilesRoot != null)
        {
            // Mirrors the constructor's conditional subscription.
            _webView.BeforeResourceLoad -= OnBeforeResourceLoad;
        }
        _webView.JavascriptContextCreated -= OnJavascriptContextCreated;
        _webView.Navigated -= OnNavigated;
        _webView.LoadFailed -= OnLoadFailed;
        _webView.ResourceLoadFailed -= OnResourceLoadFailed;
        _webView.UnhandledAsyncException -= OnUnhandledAsyncException;

        // The WebView itself is not disposed; it remains the caller's to manage.
        Transport.Dispose();
    }

    /// <summary>
    /// An empty or null frame name counts as the main frame; any other name counts as a subframe.
    /// </summary>
    private static bool IsMainFrame(string frameName) => string.IsNullOrEmpty(frameName);

    /// <summary>
    /// Tries to install the dialog, drag and life-span handlers — safe to call on every
    /// <c>JavascriptContextCreated</c>; idempotent once they are in place.
    /// </summary>
    private void InstallHandlers()
    {
        // A handler is tried only when it is configured and not yet installed. A false result
        // leaves its flag false for the next context.
        if (!_dialogHandlerInstalled && _options.DialogHandler != null)
        {
            _dialogHandlerInstalled = WebViewCefAccess.TrySetDialogHandler(_webView, _options.DialogHandler);
        }
        if (!_dragHandlerInstalled && _options.DragHandler != null)
        {
            _dragHandlerInstalled = WebViewCefAccess.TrySetDragHandler(_webView, _options.DragHandler);
            Log.Debug($"Drag handler installed: {_dragHandlerInstalled}");
        }
        if (!_lifeSpanHandlerInstalled && _options.LifeSpanHandler != null)
        {
            _lifeSpanHandlerInstalled = WebViewCefAccess.TrySetLifeSpanHandler(_webView, _options.LifeSpanHandler);
        }
    }

    private void OnJavascriptContextCreated(string frameName)
    {
        // The library fires this for subframes too; only the main frame gets the
        // console bridge and the mount script.
        if (!IsMainFrame(frameName))
        {
            return;
        }

        // Retried here because the constructor's attempt may have found no browser yet.
        InstallHandlers();

        Log.Info("JS context created (main frame); injecting console bridge and mount script");
        // The console bridge is sent for every main-frame context; its window flag turns a repeat
        // on the same global into a no-op.
        _webView.ExecuteScript(BuildConsoleBridgeScript());
        // StagedAppName takes precedence: when both options are set, only the staged mount runs.
        if (!string.IsNullOrEmpty(_options.StagedAppName))
        {
            _webView.ExecuteScript(BuildStagedMountScript(_options.StagedAppName, _options.MountConfig));
            Log.Info($"Staged mount script dispatched for {_options.StagedAppName}");
            return;
        }
        if (!string.IsNullOrEmpty(_options.CustomMountFunction))
        {
            _webView.ExecuteScript(BuildMountScript(_options.CustomMountFunction));
            Log.Info("Mount script dispatched");
        }
    }

    private void OnNavigated(string url, string frameName)
    {
        if (IsMainFrame(frameName))
        {
            Log.Info($"Navigated (main frame): {url}");
        }
    }

    /// <summary>
    /// Subframe names are logged as they are; the main frame shows as "&lt;main&gt;".
    /// </summary>
    private void OnLoadFailed(string url, int errorCode, string frameName) =>
        Log.Error($"Load failed url={url} errorCode={errorCode} frame={(IsMainFrame(frameName) ? "<main>" : frameName)}");

    private void OnResourceLoadFailed(string resourceUrl) =>
        Log.Warn($"Resource load failed: {resourceUrl}");

    private void OnUnhandledAsyncException(UnhandledAsyncExceptionEventArgs e) =>
        Log.Error($"Unhandled JS async exception (frame={e.FrameName}): {e.Exception}");

    /// <summary>
    /// The returned script wraps console.debug, info, log, warn and error. Each wrapper calls the
    /// original, then sends an app.log command through cefBridge, mapping log to info. Window
    /// errors and unhandled rejections are sent at error level. An Error is reduced to its name, an
    /// optional key and its stack lines, without the message. Every step catches its own
    /// exceptions, so logging cannot break the page.
    /// </summary>
    private static string BuildConsoleBridgeScript()
    {
        return @"(function(){
            if (window.__shellConsoleBridged) return;
            window.__shellConsoleBridged = true;
            var levels = ['debug','info','log','warn','error'];
            var orig = {};
            levels.forEach(function(l){ orig[l] = console[l] ? console[l].bind(console) : function(){}; });
            // An Error as its type and frames: its message can quote a document or name a file, and app.log goes out in support zips.
            function errorText(a){
                var head = String(a), stack = a.stack || '';
                return (a.name || 'Error') + (typeof a.key === 'string' ? ' ' + a.key : '') + (stack.indexOf(head) === 0 ? stack.slice(head.length) : '');
            }
            function format(args){
                try {
                    return Array.prototype.map.call(args, function(a){
                        if (a instanceof Error) return errorText(a);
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
            window.addEventListener('error', function(e){ send('error', ['[window.error]', e.error instanceof Error ? errorText(e.error) : typeof e.error, 'at', e.filename + ':' + e.lineno + ':' + e.colno]); });
            window.addEventListener('unhandledrejection', function(e){ send('error', ['[unhandledrejection]', e.reason instanceof Error ? errorText(e.reason) : typeof e.reason]); });
            orig.info('[shell] console bridge installed');
        })();";
    }

    /// <summary>
    /// The script polls every 100 ms: attempt 0 checks at once, and once the check at attempt 100
    /// fails, it logs an error and stops. The function name is spliced into the script verbatim, so
    /// it must be a valid JavaScript member path on window.
    /// </summary>
    private static string BuildMountScript(string customMountFunction)
    {
        return $@"(function waitForInit(attempts){{
            console.log('[shell-mount] tick fn=' + (typeof window.{customMountFunction}) + ' bridge=' + (typeof window.cefBridge));
            if (typeof window.{customMountFunction} === 'function' && typeof window.cefBridge !== 'undefined') {{
                console.log('[shell-mount] calling {customMountFunction}()');
                window.{customMountFunction}();
            }} else if (attempts >= 100) {{
                console.error('{customMountFunction} did not appear within 10s; bundle mount aborted');
            }} else {{
                setTimeout(function(){{ waitForInit(attempts + 1); }}, 100);
            }}
        }})(0);";
    }

    /// <summary>
    /// BundleUtils.Stringify turns mountConfig into the argument of toBundle.mount, and with no
    /// config the call gets no argument. The window.__shellStagedApp marker makes a repeat for the
    /// same name return, while a different name stages again. Polling matches BuildMountScript.
    /// </summary>
    private static string BuildStagedMountScript(string stagedAppName, object? mountConfig)
    {
        var args = mountConfig != null ? BundleUtils.Stringify(mountConfig) : "";
        return $@"(function waitForInit(attempts){{
            if (window.bundledAppManager && typeof window.cefBridge !== 'undefined') {{
                // JavascriptContextCreated can re-fire on the same global; re-staging would
                // dispose the live transport mid-query.
                if (window.__shellStagedApp === '{stagedAppName}') return;
                window.__shellStagedApp = '{stagedAppName}';
                console.log('[shell-mount] staging {stagedAppName}');
                window.bundledAppManager.stage('{stagedAppName}');
                window.toBundle.mount({args});
            }} else if (attempts >= 100) {{
                console.error('bundledAppManager/cefBridge did not appear within 10s; {stagedAppName} mount aborted');
            }} else {{
                setTimeout(function(){{ waitForInit(attempts + 1); }}, 100);
            }}
        }})(0);";
    }
}
