/*
 * Hosts the Settings web bundle in an embedded Chromium browser inside a borderless, non-top-level
 * form, and drives it through a fixed startup sequence. Once the browser is initialized and its
 * page has finished loading, the app is staged and the page is asked to bind the cefBridge object.
 * When that binding completes, the stored SettingsConfig is serialized and passed to the page's
 * mount function. The page's later ready signal is forwarded to the transport only after the mount
 * step has run. Scripts reach the page only through ExecuteScript, which the transport and bundle
 * manager also use.
 */
using System;
using System.Windows.Forms;
using CefSharp;
using CefSharp.Event;
using CefSharp.JavascriptBinding;
using CefSharp.WinForms;
using Lornetec.FrontendBundle.Transport;
using Lornetec.WPF;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.FrontendBundle.Settings
{
    public class SettingsApplication : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly ChromiumWebBrowser browser;
        private readonly ApplicationBrowserForm _form;
        private readonly TransportHost transport;
        private readonly CefBridge cefBridge;
        private readonly SettingsCommandHandler commandHandler;
        private readonly BundledApplicationManager bundleManager;

        /// <summary>
        /// These two flags are set independently by browser events and never reset; mounting
        /// preparation waits until both are true.
        /// </summary>
        private bool browserReady;
        private bool resourceReady;
        /// <summary>
        /// Set by Initialize and read only when the bridge binding completes, so Initialize must
        /// run before that point or the mount is skipped.
        /// </summary>
        private SettingsConfig pendingConfig;
        /// <summary>
        /// Gates OnAppReady so a ready signal that arrives before this instance has mounted the app
        /// is ignored.
        /// </summary>
        private bool mounted;

        /// <summary>
        /// The transport host for bidirectional communication.
        /// Use this to access settings or send commands.
        /// </summary>
        public TransportHost Transport => transport;

        /// <summary>
        /// The command handler for processing scroll and layout events.
        /// Subscribe to OnWheelEvent and OnContentHeightChanged.
        /// </summary>
        public SettingsCommandHandler CommandHandler => commandHandler;

        /// <summary>
        /// The Windows Forms container hosting this application.
        /// </summary>
        public Form Form => _form;

        /// <summary>
        /// Create a new settings application.
        /// </summary>
        /// <param name="bundleAddress">URL to the Settings bundle HTML</param>
        /// <param name="toggleDevtoolsCommand">Optional command to toggle dev tools (default behavior if null)</param>
        public SettingsApplication(string bundleAddress, SafeCommand toggleDevtoolsCommand = null)
        {
            Log.Info("Creating SettingsApplication");

            try
            {
                browser = new ChromiumWebBrowser(bundleAddress)
                {
                    Dock = DockStyle.Fill,
                    MenuHandler = new ContextMenuHandler(),
                    DragHandler = new DefaultDragHandler(),
                    LifeSpanHandler = new DefaultLifeSpanHandler(),
                    KeyboardHandler = new DefaultKeyboardHandler(
                        toggleDevtools: toggleDevtoolsCommand,
                        showBrowserDevTools: ShowDevTools
                    )
                };

                // Set opaque white background to prevent transparency issues
                browser.BrowserSettings.BackgroundColor = Cef.ColorSetARGB(255, 255, 255, 255);

                // These handlers are detached in Dispose; the two readiness events together
                // trigger CheckReadyToMount.
                browser.IsBrowserInitializedChanged += OnBrowserInitializedChanged;
                browser.LoadingStateChanged += OnLoadingStateChanged;
                browser.ConsoleMessage += OnConsoleMessage;

                // The transport writes to the page by running script through ExecuteScript, so it
                // shares the browser's disposed-state guard.
                transport = new TransportHost(ExecuteScript);
                cefBridge = new CefBridge(transport);
                commandHandler = new SettingsCommandHandler();

                // Frontend commands reach the scroll and layout handler through the transport's
                // command handler chain.
                transport.AddCommandHandler(commandHandler.HandleCommand);
                transport.OnAppReady += OnAppReady;

                // ResolveObject supplies cefBridge when the page requests it, and
                // ObjectBoundInJavascript then starts the mount.
                browser.JavascriptObjectRepository.ObjectBoundInJavascript += OnObjectBoundInJavascript;
                browser.JavascriptObjectRepository.ResolveObject += OnResolveObject;

                bundleManager = new BundledApplicationManager(ExecuteScript);

                // TopLevel false lets a parent control host this form as a child; KeyPreview lets
                // the form see keystrokes before its child controls do.
                _form = new ApplicationBrowserForm
                {
                    KeyPreview = true,
                    TopLevel = false,
                    FormBorderStyle = FormBorderStyle.None
                };

                _form.AddBrowser(browser);

                Log.Info("SettingsApplication created successfully");
            }
            catch (Exception ex)
            {
                Log.Fatal("Failed to create SettingsApplication", ex);
                // Dispose catches and logs its own errors, so a cleanup failure on half-built
                // fields cannot replace the original exception rethrown below.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Initialize the settings app with configuration.
        /// This must be called before the React app can mount.
        /// </summary>
        /// <param name="config">Settings configuration</param>
        public void Initialize(SettingsConfig config)
        {
            Log.Info("Initializing Settings with config");
            // This only stores the config; nothing mounts here, and a call made after binding has
            // completed does not trigger a mount by itself.
            pendingConfig = config;
        }

        private void ExecuteScript(string script)
        {
            // Scripts sent after disposal are dropped with a warning instead of reaching a
            // disposed browser.
            if (browser.IsDisposed)
            {
                Log.Warn("Browser is disposed, cannot execute script");
                return;
            }
            // Fire-and-forget: no result or script error comes back to the caller.
            browser.ExecuteScriptAsync(script);
        }

        private void OnBrowserInitializedChanged(object sender, EventArgs a)
        {
            // The event fires on every change of the flag, so only the transition to initialized
            // counts.
            if (!browser.IsBrowserInitialized) return;

            Log.Info("Browser initialized");
            browserReady = true;
            CheckReadyToMount();
        }

        private void OnLoadingStateChanged(object sender, LoadingStateChangedEventArgs a)
        {
            // LoadingStateChanged fires at both the start and end of a load; only the end marks
            // resources ready, and every later load completion runs the mount check again.
            if (a.IsLoading) return;

            Log.Info("Browser resources loaded");
            resourceReady = true;
            CheckReadyToMount();
        }

        private void OnConsoleMessage(object sender, ConsoleMessageEventArgs a)
        {
            var message = $"Settings console: {a.Message}";

            // Fatal, Error, Warning and Info map to matching log levels; any other severity, such
            // as verbose, falls to Debug.
            switch (a.Level)
            {
                case LogSeverity.Fatal:
                    Log.Fatal(message);
                    break;
                case LogSeverity.Error:
                    Log.Error(message);
                    break;
                case LogSeverity.Warning:
                    Log.Warn(message);
                    break;
                case LogSeverity.Info:
                    Log.Info(message);
                    break;
                default:
                    Log.Debug(message);
                    break;
            }
        }

        private void CheckReadyToMount()
        {
            // Whichever of the two events arrives second passes this check, so their order does
            // not matter.
            if (!browserReady || !resourceReady) return;

            Log.Info("Staging Settings app");
            bundleManager.StageSettings();

            // Bind the CEF bridge
            var script = "CefSharp.BindObjectAsync('cefBridge');";
            // This binding request leads to OnResolveObject registering the bridge and then to
            // OnObjectBoundInJavascript, which calls TryMount.
            ExecuteScript(script);
        }

        private void TryMount()
        {
            if (pendingConfig == null)
            {
                Log.Warn("No config set, cannot mount");
                return;
            }

            // Mark as mounted BEFORE executing script to avoid race condition
            // where app:ready fires before this flag is set
            mounted = true;

            Log.Info("Mounting Settings app");

            // Camel-case names turn ShowHeader into showHeader, matching the property names the
            // page expects.
            var configJson = JsonConvert.SerializeObject(pendingConfig, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });

            // Optional chaining makes this a silent no-op if the page has not defined toBundle
            // yet.
            var script = $"window.toBundle?.mount({configJson});";
            ExecuteScript(script);
        }

        private void OnAppReady(object sender, EventArgs e)
        {
            // A ready signal left over from earlier page activity arrives before mounted is set
            // and is dropped here.
            if (!mounted)
            {
                Log.Warn("Settings app signaled ready but not mounted yet - ignoring stale signal");
                return;
            }

            Log.Info("Settings app signaled ready");
            // Only this call marks the transport ready, so it depends on both a mount and an
            // app:ready signal.
            transport.SetReady();
        }

        private void OnObjectBoundInJavascript(object sender, JavascriptBindingCompleteEventArgs e)
        {
            // Other bound object names are ignored, so only the bridge binding starts a mount.
            if (e.ObjectName == "cefBridge")
            {
                Log.Info("CefBridge bound successfully");
                TryMount();
            }
        }

        private void OnResolveObject(object sender, JavascriptBindingEventArgs e)
        {
            if (e.ObjectName == "cefBridge")
            {
                // The camel-case converter makes the bridge's C# members appear to script with
                // lower-case initial names.
                e.ObjectRepository.NameConverter = new CefSharp.JavascriptBinding.CamelCaseJavascriptNameConverter();
                e.ObjectRepository.Register("cefBridge", cefBridge, false);
            }
        }

        /// <summary>
        /// Show the Chrome DevTools window for debugging.
        /// Opens a separate window with full DevTools UI.
        /// </summary>
        public void ShowDevTools()
        {
            browser.ShowDevTools();
        }

        /// <summary>
        /// Force the Settings browser to repaint by triggering a reflow and resize.
        /// Use this when CEF rendering becomes unresponsive after dialogs or focus changes.
        /// </summary>
        public void ForceRedraw()
        {
            // Before the browser has initialized there is no page to reflow, so the call returns
            // without doing anything.
            if (browser == null || browser.IsDisposed || !browserReady)
                return;

            // Hiding the root element and then reading offsetHeight forces a synchronous layout;
            // restoring display and firing resize makes the page lay out and repaint again.
            var script = @"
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
        /// Detaches the browser events, then disposes the form before the browser; errors are
        /// logged instead of thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Log.Info("Disposing SettingsApplication");

                browser.IsBrowserInitializedChanged -= OnBrowserInitializedChanged;
                browser.LoadingStateChanged -= OnLoadingStateChanged;
                browser.ConsoleMessage -= OnConsoleMessage;

                _form?.Dispose();
                browser?.Dispose();

                Log.Info("SettingsApplication disposed");
            }
            catch (Exception ex)
            {
                Log.Error("Error disposing SettingsApplication", ex);
            }
        }
    }
}
