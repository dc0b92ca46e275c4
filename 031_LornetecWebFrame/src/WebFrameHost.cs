/*
 * Hosts a CefSharp browser inside a borderless, non-top-level WinForms form and drives a bundled
 * web app through a fixed start-up sequence. The constructor picks the bundle address, installs
 * the CEF handlers and subscribes to browser, transport and binding events. Once both browser
 * initialisation and a finished page load have been seen, TryStage runs once per load: it stages
 * the bundle (skipped when a custom mount function is set) and asks the page to bind 'cefBridge'.
 * Binding completion mounts the app, and the transport's ready signal then sets IsReady, raises
 * BeforeAppReady, marks the transport ready and raises AppReady. Every script, including transport
 * traffic, goes through ExecuteScript, which returns without running anything once disposed or
 * before initialisation. Reload clears the per-load flags so the sequence can run again.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp;
using CefSharp.Enums;
using CefSharp.Event;
using CefSharp.JavascriptBinding;
using CefSharp.WinForms;
using log4net;
using Newtonsoft.Json.Linq;
using Lornetec.WebFrame.Abstractions;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.WebFrame.BrowserHandlers;
using Lornetec.WPF;

namespace Lornetec.WebFrame
{
    /// <summary>
    /// Default concrete host. Constructor parameters:
    /// - <paramref name="downloadHandler"/>: optional IDownloadHandler. Null disables CEF downloads.
    /// - <paramref name="dialogHandler"/>: optional IDialogHandler. Null disables window.alert /
    ///   confirm / prompt.
    /// - <paramref name="installDefaultDragHandler"/>: default true; installs the
    ///   <see cref="DefaultDragHandler"/>. Set false to opt out.
    /// - <paramref name="customMountFunction"/>: name of a global JS function to invoke for mounting.
    ///   When null, uses bundle convention (window.toBundle.mount).
    /// - <paramref name="bundleResources"/>: where the JS bundle comes from. Null uses the local
    ///   dev server when requested, otherwise <paramref name="productionBundleUrl"/> or the
    ///   production bundle address.
    /// - <paramref name="lifeSpanHandler"/>: optional ILifeSpanHandler. Null falls back to
    ///   <see cref="DefaultLifeSpanHandler"/>.
    /// </summary>
    public class WebFrameHost : IWebFrameHost, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebFrameHost));
        /// <summary>
        /// Separate named logger that receives page console output at Info level and above, so
        /// browser console traffic can be routed apart from the host's own log.
        /// </summary>
        private static readonly ILog ConsoleLogger =
            LogManager.GetLogger(Assembly.GetExecutingAssembly(), "ViewerLogger");

        private readonly ChromiumWebBrowser _browser;
        private readonly ApplicationBrowserForm _form;
        private readonly TransportHost _transport;
        private readonly CefBridge _bridge;
        private readonly string _appName;
        private readonly bool _useAsyncCefBridge;
        private readonly string _customMountFunction;

        /// <summary>
        /// Written from CEF event callbacks and read by TryStage, so volatile keeps each write
        /// visible to the other path.
        /// </summary>
        private volatile bool _browserInitialized;
        private volatile bool _resourcesLoaded;
        /// <summary>
        /// 0 or 1 gate, changed only through Interlocked, so staging and binding run at most once
        /// per page load; Reload puts it back to 0.
        /// </summary>
        private int _bundleStaged;

        /// <summary>
        /// Set by MountApp and cleared by Reload; OnTransportAppReady ignores any ready signal that
        /// arrives while this is false.
        /// </summary>
        private bool _mounted;
        private bool _disposed;
        /// <summary>
        /// Read only when MountApp builds its script, so a config set after the bridge has bound
        /// has no effect until the next Reload and mount.
        /// </summary>
        private object _mountConfig;
        private readonly KeyHandler _handleKey;

        /// <summary>
        /// The transport host for this frame - the WebFrame app's PushEvent/PushState/Command/Query
        /// handlers register here. Stable for the host's lifetime.
        /// </summary>
        public TransportHost Transport => _transport;

        /// <summary>Low-level WinForms host for the embedded browser.</summary>
        public Form Form => _form;

        /// <summary>The keyboard handler supplied at construction. May be null.</summary>
        public KeyHandler HandleKey => _handleKey;

        /// <summary>True once the app has called toBundle.ready().</summary>
        public bool IsReady { get; private set; }

        public event EventHandler AppReady;
        public event EventHandler BeforeAppReady;
        public event EventHandler<WebFrameErrorEventArgs> ErrorOccurred;
        public event EventHandler DevToolsShown;

        public WebFrameHost(
            string appName,
            bool useLocalDevServer = false,
            SafeCommand toggleDevtoolsCommand = null,
            bool useAsyncCefBridge = true,
            KeyHandler handleKey = null,
            IDownloadHandler downloadHandler = null,
            IDialogHandler dialogHandler = null,
            bool installDefaultDragHandler = true,
            string customMountFunction = null,
            string productionBundleUrl = null,
            IBundleResourceProvider bundleResources = null,
            ILifeSpanHandler lifeSpanHandler = null)
        {
            _appName = appName;
            _useAsyncCefBridge = useAsyncCefBridge;
            _customMountFunction = customMountFunction;
            _handleKey = handleKey;

            // A provider wins; otherwise the dev server address is used when requested, then
            // productionBundleUrl, then BundleAddress.Production. With no provider,
            // useLocalDevServer false and productionBundleUrl null, the browser loads
            // BundleAddress.Production.
            var bundleUrl = bundleResources != null
                ? bundleResources.GetBundleAddress()
                : (useLocalDevServer ? "http://localhost:3002" : (productionBundleUrl ?? BundleAddress.Production));

            Log.Info($"Creating WebFrameHost for {appName} at {bundleUrl}");

            try
            {
                // The URL is passed at construction, so navigation starts without an explicit Load
                // call.
                _browser = new ChromiumWebBrowser(bundleUrl);
                _browser.Dock = DockStyle.Fill;

                _browser.MenuHandler = new DefaultContextMenuHandler();

                // Passing false leaves the browser with no drag handler at all.
                _browser.DragHandler = installDefaultDragHandler
                    ? new DefaultDragHandler()
                    : null;

                _browser.LifeSpanHandler = lifeSpanHandler ?? new DefaultLifeSpanHandler();

                // HandleKey is read through the property, so _handleKey must already be assigned
                // above for the keyboard handler to receive it.
                _browser.KeyboardHandler = new DefaultKeyboardHandler(
                    toggleDevtoolsCommand,
                    ShowDevTools,
                    HandleKey);

                _browser.DownloadHandler = downloadHandler;
                _browser.DialogHandler = dialogHandler;

                // White background is only applied when the browser exposes settings; a null
                // BrowserSettings is skipped rather than treated as an error.
                if (_browser.BrowserSettings != null)
                {
                    _browser.BrowserSettings.BackgroundColor = Cef.ColorSetARGB(255, 255, 255, 255);
                }

                _browser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
                _browser.LoadingStateChanged += OnLoadingStateChanged;
                _browser.ConsoleMessage += OnBrowserConsoleMessage;

                // The transport's outbound path is ExecuteScript, so pushed state, events and
                // query replies are dropped on the same disposed or uninitialised checks as any
                // other script.
                _transport = new TransportHost(ExecuteScript);
                _bridge = new CefBridge(_transport);

                _transport.OnAppReady += OnTransportAppReady;
                _transport.OnError += OnTransportError;

                // ResolveObject registers the bridge when the page requests it, and
                // ObjectBoundInJavascript then triggers mounting; both are needed for the start-up
                // sequence to reach MountApp.
                if (_browser.JavascriptObjectRepository != null)
                {
                    _browser.JavascriptObjectRepository.ObjectBoundInJavascript += OnObjectBound;
                    _browser.JavascriptObjectRepository.ResolveObject += OnResolveObject;
                }

                // TopLevel false lets the form sit inside another control as a child, and
                // KeyPreview lets the form see key events before the browser control.
                _form = new ApplicationBrowserForm
                {
                    KeyPreview = true,
                    TopLevel = false,
                    FormBorderStyle = FormBorderStyle.None
                };

                _form.AddBrowser(_browser);

                Log.Info($"WebFrame created successfully for {appName}");
            }
            catch (Exception ex)
            {
                // Fields not yet assigned stay null, and Dispose checks each for null, so it can
                // release whatever was built before the failure; the exception is then rethrown to
                // the caller.
                Log.Fatal($"Failed to create WebFrame for {appName}", ex);
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Configuration passed to toBundle.mount(config). Optional; default null calls
        /// toBundle.mount() with no arguments.
        /// </summary>
        public void SetMountConfig(object config)
        {
            // Used only when no custom mount function is set; the object is serialised into the
            // mount call at mount time.
            _mountConfig = config;
        }

        /// <summary>
        /// Fire-and-forget: no result comes back, and failures are logged rather than thrown, so
        /// callers cannot tell whether a script ran.
        /// </summary>
        private void ExecuteScript(string jsCode)
        {
            if (_disposed)
                return;

            // Works on a local copy of the field so the checks and the call below see the same
            // instance.
            var browser = _browser;
            if (browser == null || browser.IsDisposed || !browser.IsBrowserInitialized)
            {
                Log.Debug("Browser is not ready, cannot execute script");
                return;
            }

            try
            {
                browser.ExecuteScriptAsync(jsCode);
            }
            catch (ObjectDisposedException)
            {
                Log.Warn("Browser was disposed during script execution");
            }
            catch (Exception ex)
            {
                Log.Error("Error executing script", ex);
            }
        }

        /// <summary>
        /// IsBrowserInitializedChanged can report a change to false, so the handler proceeds only
        /// when the browser is actually initialised.
        /// </summary>
        private void OnBrowserInitializedChanged(object sender, EventArgs e)
        {
            if (_disposed)
                return;

            var browser = _browser;
            if (browser == null || !browser.IsBrowserInitialized)
                return;

            Log.Info("Browser initialized");
            _browserInitialized = true;
            TryStage();
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (_disposed)
                return;

            // Only the transition to not-loading counts; it fires again after every completed
            // load, including one started by Reload.
            if (e.IsLoading)
                return;

            Log.Info("Browser resources loaded");
            _resourcesLoaded = true;
            TryStage();
        }

        /// <summary>
        /// Needs both flags, in either order. Example: initialisation arrives first with
        /// _resourcesLoaded false, so it returns; the load then finishes, both are true,
        /// CompareExchange moves _bundleStaged from 0 to 1 and staging runs. A later load
        /// completion without Reload finds 1 and returns.
        /// </summary>
        private void TryStage()
        {
            if (_disposed)
                return;

            if (!_browserInitialized || !_resourcesLoaded)
                return;

            if (Interlocked.CompareExchange(ref _bundleStaged, 1, 0) != 0)
                return;

            // With a custom mount function the page is expected to set itself up, but the bridge
            // bind below is still requested.
            if (_customMountFunction != null)
            {
                Log.Info($"Skipping staging for {_appName} (custom mount function: {_customMountFunction})");
            }
            else
            {
                Log.Info($"Staging {_appName} app");
                BundledAppStager.Stage(_appName, ExecuteScript);
            }

            // Binding 'cefBridge' makes CEF raise ResolveObject, which registers the bridge, and
            // then ObjectBoundInJavascript, which mounts the app.
            const string bindScript = "CefSharp.BindObjectAsync('cefBridge');";
            ExecuteScript(bindScript);
        }

        private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            if (_disposed || e == null)
                return;

            var message = $"{_appName} console [{e.Level}]: {e.Message} (source: {e.Source}:{e.Line})";

            // Fatal page messages go to the console logger as Error; levels other than the four
            // listed reach only the host log at Debug and never the console logger.
            switch (e.Level)
            {
                case LogSeverity.Fatal:
                    Log.Fatal(message);
                    ConsoleLogger.Error(message);
                    break;
                case LogSeverity.Error:
                    Log.Error(message);
                    ConsoleLogger.Error(message);
                    break;
                case LogSeverity.Warning:
                    Log.Warn(message);
                    ConsoleLogger.Warn(message);
                    break;
                case LogSeverity.Info:
                    Log.Info(message);
                    ConsoleLogger.Info(message);
                    break;
                default:
                    Log.Debug(message);
                    break;
            }
        }

        private void OnTransportAppReady(object sender, EventArgs e)
        {
            if (_disposed)
                return;

            // Guards against a ready signal that belongs to a page that has not been mounted yet,
            // such as one raised between Reload and the next mount.
            if (!_mounted)
            {
                Log.Warn($"{_appName} app signaled ready but not mounted yet - ignoring stale signal");
                return;
            }

            Log.Info($"{_appName} app signaled ready");
            IsReady = true;

            // Fire BeforeAppReady BEFORE setting the JS-side ready flag and AppReady.
            // BeforeAppReady is the only hook that can attach handlers via BrowserReady
            // and have them receive the app's initial PushEvent burst - the burst goes
            // out the moment JS-side ready flips, so any UI code that subscribes after
            // AppReady would miss it.
            try { BeforeAppReady?.Invoke(this, EventArgs.Empty); }
            catch (Exception ex) { Log.Error("BeforeAppReady handler threw; signalling ready anyway", ex); }

            // SetReady both flips JS-side MessageQueue.isReady and drains anything that
            // accumulated while the app was loading.
            _transport?.SetReady();
            // Raised after SetReady, so AppReady subscribers run once the JS side is already
            // marked ready and queued messages have gone out.
            AppReady?.Invoke(this, EventArgs.Empty);
        }

        private void OnTransportError(object sender, TransportErrorEventArgs e)
        {
            if (_disposed || e == null)
                return;

            Log.Error($"Transport error: {e.Message} (source: {e.Source})");
            // Transport errors are logged and re-raised to host subscribers as
            // WebFrameErrorEventArgs carrying the same message and source.
            ErrorOccurred?.Invoke(this, new WebFrameErrorEventArgs(e.Message, e.Source));
        }

        private void OnObjectBound(object sender, JavascriptBindingCompleteEventArgs e)
        {
            if (_disposed || e == null)
                return;

            // Other bound object names are ignored, so only the bridge bind starts mounting.
            if (e.ObjectName == "cefBridge")
            {
                Log.Info("CefBridge bound successfully");
                MountApp();
            }
        }

        private void OnResolveObject(object sender, JavascriptBindingEventArgs e)
        {
            if (_disposed || e == null || _bridge == null)
                return;

            if (e.ObjectName == "cefBridge")
            {
                // The camel-case converter makes the bridge's .NET members appear to JS with
                // camel-case names.
                e.ObjectRepository.NameConverter = new CamelCaseJavascriptNameConverter();

                e.ObjectRepository.Register("cefBridge", _bridge, null);
            }
        }

        private void MountApp()
        {
            if (_disposed)
                return;

            // Set before the script runs, so a ready signal raised while the mount script executes
            // already passes the check in OnTransportAppReady.
            _mounted = true;

            Log.Info($"Mounting {_appName} app");

            string script;
            if (_customMountFunction != null)
            {
                // Polls every 50 ms for the global function; after 200 failed attempts (200 × 50
                // ms = 10 s) it logs a console error and stops. The function name is inserted into
                // the script text as given.
                script = $@"
                (function waitForInit(attempts) {{
                    if (typeof window.{_customMountFunction} === 'function') {{
                        window.{_customMountFunction}();
                    }} else if (attempts >= 200) {{
                        console.error('{_customMountFunction} did not appear within 10s; bundle mount aborted');
                    }} else {{
                        setTimeout(function() {{ waitForInit(attempts + 1); }}, 50);
                    }}
                }})(0);
            ";
            }
            else
            {
                // Optional chaining makes the call a no-op on the page when window.toBundle does
                // not exist.
                if (_mountConfig != null)
                {
                    script = "window.toBundle?.mount(" + BundleUtils.Stringify(_mountConfig) + ");";
                }
                else
                {
                    script = "window.toBundle?.mount();";
                }
            }

            ExecuteScript(script);
        }

        /// <summary>Push a state value.</summary>
        public void PushState(string name, object value)
        {
            // After disposal the value is dropped without error.
            if (_disposed || _transport == null)
                return;

            _transport.PushState(name, value);
        }

        /// <summary>Push an event with optional payload.</summary>
        public void PushEvent(string name, object payload = null)
        {
            if (_disposed || _transport == null)
                return;

            _transport.PushEvent(name, payload);
        }

        /// <summary>Register a handler for commands coming from the web app.</summary>
        public void OnCommand(string name, Action<string> handler)
        {
            if (_transport == null)
                return;

            Log.Debug($"Registered command handler: {name}");

            // The transport handler is wrapped so the payload reaches the caller as a string (or
            // null) and any exception from the caller's handler is logged and swallowed instead of
            // reaching the transport.
            _transport.OnCommand(name, (payload) =>
            {
                try
                {
                    var payloadStr = payload != null ? payload.ToString() : null;
                    handler(payloadStr);
                }
                catch (Exception ex)
                {
                    Log.Error($"Error handling command '{name}'", ex);
                }
            });
        }

        /// <summary>Register a handler for queries from the web app.</summary>
        public void OnQuery(string name, Func<string, Task<object>> handler)
        {
            if (_transport == null)
                return;

            Log.Debug($"Registered query handler: {name}");

            _transport.OnQuery(name, (queryId, payload) =>
            {
                // The handler runs on the thread pool, so the callback returns at once and the
                // caller's handler does not run on the thread that delivered the query.
                _ = Task.Run(async () =>
                {
                    // Checked when the task starts; a disposal after this point is not rechecked
                    // before resolving or rejecting.
                    if (_disposed || _transport == null)
                        return;

                    try
                    {
                        var payloadStr = payload != null ? payload.ToString() : null;
                        // ConfigureAwait(false) keeps the continuation, and so ResolveQuery, off
                        // any captured synchronisation context.
                        var result = await handler(payloadStr).ConfigureAwait(false);
                        _transport.ResolveQuery(queryId, result);
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Error handling query '{name}'", ex);
                        // The page receives only the exception message; the full exception stays
                        // in the log.
                        _transport.RejectQuery(queryId, ex.Message);
                    }
                });
            });
        }

        /// <summary>Show CEF dev tools for this browser.</summary>
        public void ShowDevTools()
        {
            if (_disposed)
                return;

            var browser = _browser;
            if (browser == null || browser.IsDisposed)
                return;

            try
            {
                browser.ShowDevTools();
                // Raised only when ShowDevTools returned without throwing.
                DevToolsShown?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error("Error showing dev tools", ex);
            }
        }

        /// <summary>Force a layout pass (resize event re-fire).</summary>
        public void ForceRedraw()
        {
            if (_disposed)
                return;

            var browser = _browser;
            // Uses the host's own initialised flag rather than the browser's property; before that
            // point the call does nothing.
            if (browser == null || browser.IsDisposed || !_browserInitialized)
                return;

            // Hiding the root element and reading offsetHeight forces a synchronous layout;
            // restoring display and dispatching a resize event then makes page code re-measure.
            const string script = @"
            (function() {
                var root = document.documentElement;
                root.style.display = 'none';
                void root.offsetHeight;
                root.style.display = '';
                window.dispatchEvent(new Event('resize'));
            })();
        ";

            ExecuteScript(script);
        }

        /// <summary>
        /// Grow the form to the parent's client rect if the parent is larger than the form.
        /// Never shrinks: CEF's child HWND (created when the form was first Shown with the
        /// actual container size at the time) won't get reconstructed when the form later
        /// shrinks below it - only the form window resizes. Letting the form always match
        /// max(parent, current) keeps the OSR view child covering the full container regardless
        /// of attach order.
        /// </summary>
        private void SyncFormToParent()
        {
            // Example: parent client rectangle 800×600 at (0,0) and form 1024×500 give a target of
            // 1024×600 at (0,0), so the form grows in height only and keeps its width.
            var form = _form;
            var parent = form?.Parent;
            if (form == null || parent == null) return;

            var target = parent.ClientRectangle;
            // Empty/zero rect (parent not yet laid out) - leave the form alone.
            if (target.Width <= 0 || target.Height <= 0) return;
            target.Width = Math.Max(target.Width, form.Width);
            target.Height = Math.Max(target.Height, form.Height);
            // Skips the assignment when nothing would change, which avoids an extra resize of the
            // form.
            if (form.Bounds == target) return;

            Log.Debug($"SyncFormToParent({_appName}): {form.Bounds} -> {target}");
            form.Bounds = target;
        }

        /// <summary>
        /// Notify CEF that the host form moved/resized and force a repaint.
        /// </summary>
        public void NotifyHostMoved()
        {
            // Each early exit is logged at Info so a missed notification can be traced in the log.
            if (_disposed)
            {
                Log.Info($"NotifyHostMoved({_appName}): disposed");
                return;
            }

            var browser = _browser;
            if (browser == null || browser.IsDisposed)
            {
                Log.Info($"NotifyHostMoved({_appName}): no browser / disposed");
                return;
            }
            if (!_browserInitialized)
            {
                Log.Info($"NotifyHostMoved({_appName}): browser not yet initialised");
                return;
            }

            try
            {
                var host = browser.GetBrowser()?.GetHost();
                if (host == null)
                {
                    Log.Warn($"NotifyHostMoved({_appName}): browser host is null");
                    return;
                }

                // Handles and visibility are gathered only for the debug line below; they do not
                // affect the steps that follow.
                var formHwnd = _form?.Handle ?? IntPtr.Zero;
                var browserHwnd = host.GetWindowHandle();
                bool formVisible = _form?.Visible ?? false;
                var parentHwnd = _form?.Parent?.Handle ?? IntPtr.Zero;
                Log.Debug($"NotifyHostMoved({_appName}): form=0x{formHwnd.ToInt64():x} parent=0x{parentHwnd.ToInt64():x} " +
                          $"browser=0x{browserHwnd.ToInt64():x} formVisible={formVisible}");

                // CEF builds its viewport OSR-buffer at the HWND's actual size, frozen at
                // view creation. Form.Load grows the form's Size before mount, but CEF
                // doesn't re-render. Grow the form in place to match the parent so CEF
                // copies the new pixel area on the next paint.
                SyncFormToParent();

                // Move or resize start, resize, screen info change, then a hide and show toggle
                // make CEF recompute the view and repaint; Invalidate(true) then repaints the
                // control and its children on the WinForms side.
                host.NotifyMoveOrResizeStarted();
                host.WasResized();
                host.NotifyScreenInfoChanged();
                host.WasHidden(true);
                host.WasHidden(false);

                browser.Invalidate(true);

                Log.Debug($"NotifyHostMoved({_appName}): complete");
            }
            catch (Exception ex)
            {
                Log.Error($"NotifyHostMoved({_appName}) failed", ex);
            }
        }

        /// <summary>Reload the bundled app in place.</summary>
        public void Reload()
        {
            if (_disposed)
                return;

            var browser = _browser;
            if (browser == null || browser.IsDisposed)
                return;

            Log.Info($"Reloading {_appName}");

            // Per-load state is cleared but _browserInitialized is kept, because the same browser
            // instance stays initialised; the next load completion alone then reruns staging,
            // binding and mounting.
            IsReady = false;
            _mounted = false;
            Interlocked.Exchange(ref _bundleStaged, 0);
            _resourcesLoaded = false;

            try
            {
                browser.Reload();
            }
            catch (Exception ex)
            {
                Log.Error("Error reloading browser", ex);
            }
        }

        /// <summary>
        /// Safe to call more than once: only the first call does work. _disposed is set first so
        /// event callbacks already in flight return early.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);

            if (_disposed)
                return;

            _disposed = true;

            Log.Info($"Disposing WebFrame for {_appName}");

            var browser = _browser;
            if (browser != null)
            {
                // Each unsubscribe is wrapped on its own so one failure cannot stop the rest of
                // the teardown.
                try { browser.IsBrowserInitializedChanged -= OnBrowserInitializedChanged; } catch { }
                try { browser.LoadingStateChanged -= OnLoadingStateChanged; } catch { }
                try { browser.ConsoleMessage -= OnBrowserConsoleMessage; } catch { }

                try
                {
                    var repo = browser.JavascriptObjectRepository;
                    if (repo != null)
                    {
                        repo.ObjectBoundInJavascript -= OnObjectBound;
                        repo.ResolveObject -= OnResolveObject;
                    }
                }
                catch { }
            }

            if (_transport != null)
            {
                try { _transport.OnAppReady -= OnTransportAppReady; } catch { }
                try { _transport.OnError -= OnTransportError; } catch { }
            }

            try
            {
                // Transport, form and browser are disposed in that order, each in its own try
                // block, so a failure disposing one still lets the others be disposed.
                _transport?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Error disposing transport host", ex);
            }

            try
            {
                _form?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Error disposing form", ex);
            }

            try
            {
                _browser?.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error("Error disposing browser", ex);
            }

            Log.Info($"WebFrame disposed for {_appName}");
        }
    }
}
