/*
 * Hosts a web bundle in a CefSharp ChromiumWebBrowser inside a borderless, non-top-level WinForms
 * form and connects it to typed C# bridges. Startup is driven by two browser events: once the
 * browser is initialized and a page load has finished, OnAppReady asks the manager to stage the
 * app chosen by the enum, then runs CefSharp.BindObjectAsync for the from-bundle bridge. The
 * ResolveObject handler registers that bridge, and the bound-in-JavaScript event mounts the app
 * through the to-bridge with the current config. Script from the to-bridge and the manager goes
 * through BrowserExecuteScript, which logs it and skips it once the browser is disposed.
 */
using CefSharp;
using CefSharp.WinForms;
using CefSharp.JavascriptBinding;
using log4net;
using System;
using System.Windows.Forms;
using Lornetec.WPF;

namespace Lornetec.FrontendBundle
{
    public class BundledApplication<TBridgeFrom, TBridgeTo, TConfig> : IDisposable
        // TSTypings generates a set of abstract classes. So we constrain:
        where TBridgeFrom : AbstractBridgeFrom
        where TBridgeTo : AbstractBridgeTo
        where TConfig : class
    {
        public static readonly ILog Log = LogManager.GetLogger(System.Reflection.Assembly.GetExecutingAssembly(), "ViewerLogger");

        readonly ChromiumWebBrowser _browser;
        readonly ApplicationBrowserForm _appBrowserForm;

        /// <summary>
        /// Set once by the initialization event and never cleared, so after the first
        /// initialization only _bundleLoaded gates OnAppReady.
        /// </summary>
        bool _isBrowserInitialized = false;
        /// <summary>
        /// Set when a load finishes and cleared by Reload, so staging and binding run again after
        /// every completed load.
        /// </summary>
        bool _bundleLoaded = false;

        readonly TBridgeFrom _bridgeFrom;
        readonly TBridgeTo _bridgeTo;
        readonly BundledApplicationManager _manager;
        /// <summary>
        /// Not readonly because UpdateConfig replaces it; MountApp reads whatever object is held at
        /// mount time.
        /// </summary>
        TConfig _config;
        readonly BundledApplicationName _bundledApplicationName;

        /// <summary>
        /// Every step sits inside one try, so a null constructor argument or a failure at any later
        /// step is logged as fatal, partly built resources are cleaned up, and the original
        /// exception is rethrown.
        /// </summary>
        public BundledApplication(
            Func<TBridgeFrom> bridgeFromConstructor,
            Func<Action<string>, TBridgeTo> bridgeToConstructor,
            string bundleAddress,
            TConfig config,
            BundledApplicationName bundledApplicationName,
            SafeCommand toggleDevtools
        )
        {
            Log.Info("Preparing bundled application");

            try
            {
                if (bridgeFromConstructor == null)
                {
                    throw new ArgumentNullException(nameof(bridgeFromConstructor));
                }
                if (bridgeToConstructor == null)
                {
                    throw new ArgumentNullException(nameof(bridgeToConstructor));
                }

                _config = config;
                _bundledApplicationName = bundledApplicationName;

                try
                {
                    Log.Info($"Creating ChromiumWebBrowser for {bundledApplicationName}");
                    Log.Info($"Bundle address: {bundleAddress}");

                    // The keyboard handler gets both the toggle command and ShowBrowserDevTools,
                    // which is why the browser is built before the bridges and manager that depend
                    // on it.
                    _browser = new ChromiumWebBrowser(bundleAddress)
                    {
                        Dock = DockStyle.Fill,
                        MenuHandler = new ContextMenuHandler(),
                        DragHandler = new DefaultDragHandler(),
                        LifeSpanHandler = new DefaultLifeSpanHandler(),
                        KeyboardHandler = new DefaultKeyboardHandler(toggleDevtools, ShowBrowserDevTools),
                    };

                    _browser.BrowserSettings.BackgroundColor = Cef.ColorSetARGB(0xFF, 0xFF, 0xFF, 0xFF); // Default white.
                    
                    Log.Info("ChromiumWebBrowser created successfully");
                }
                catch (Exception browserException)
                {
                    Log.Error("Failed to create ChromiumWebBrowser", browserException);
                    Log.Error($"Browser address: {bundleAddress}");
                    Log.Error($"Application name: {bundledApplicationName}");
                    Log.Error($"Is64BitProcess: {Environment.Is64BitProcess}");
                    Log.Error($"Working Set: {Environment.WorkingSet / 1024 / 1024} MB");
                    
                    // Wraps the browser failure with a user-facing message but keeps it as the
                    // inner exception; the outer catch then logs it again and rethrows it
                    // unchanged.
                    throw new InvalidOperationException($"Failed to initialize comparison viewer. This may be caused by graphics driver issues, corrupted browser cache, or insufficient system resources. Original error: {browserException.Message}", browserException);
                }

                // Handlers are attached before any bridge exists; the startup path through
                // OnAppReady and MountApp uses the manager and bridges.
                _browser.StatusMessage += OnBrowserStatusMessage;
                _browser.ConsoleMessage += OnBrowserConsoleMessage;
                _browser.IsBrowserInitializedChanged += OnBrowserIsBrowserInitializedChanged;
                _browser.LoadingStateChanged += OnBrowserLoadingStateChanged;
                _browser.JavascriptObjectRepository.ObjectBoundInJavascript += OnBrowserCanBindObjects;
                _browser.JavascriptObjectRepository.ResolveObject += OnBrowserResolveObject;

                // The to-bridge gets BrowserExecuteScript as its only way to reach the page, so
                // its calls are logged and dropped once the browser is disposed.
                _bridgeTo = bridgeToConstructor(BrowserExecuteScript);
                _bridgeFrom = bridgeFromConstructor();
                // Any ready notification the bundle sends through the bound from-bridge is passed
                // straight to the to-bridge's SetReady.
                _bridgeFrom.OnApplicationReady = _bridgeTo.SetReady;

                _manager = new BundledApplicationManager(BrowserExecuteScript);

                // TopLevel false lets the form be embedded as a child control, and KeyPreview lets
                // the form see key events before the focused browser control.
                _appBrowserForm = new ApplicationBrowserForm
                {
                    KeyPreview = true,
                    TopLevel = false,
                    FormBorderStyle = FormBorderStyle.None,
                };
                _appBrowserForm.AddBrowser(_browser);

                Log.Info($"Bundled application created successfully for {bundledApplicationName}");
            }
            catch (Exception constructorError)
            {
                Log.Fatal($"Critical error creating bundled application for {bundledApplicationName}", constructorError);
                DisposeOnInitializationFailure();
                throw;
            }
        }

        /// <summary>
        /// Short text is returned as is; longer text keeps its head and tail. Example with
        /// defaults: a 1000-character script gives 200 leading chars, "...", 100 trailing chars and
        /// "(truncated 700 chars)". Text of exactly 500 characters is not cut.
        /// </summary>
        static string TruncateForLogging(string text, int startLength = 500, int truncateKeepStart = 200, int truncateKeepEnd = 100)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= startLength)
            {
                return text;
            }
            
            var truncatedChars = text.Length - (truncateKeepStart + truncateKeepEnd);
            return $"{text.Substring(0, truncateKeepStart)}...{text.Substring(text.Length - truncateKeepEnd)} (truncated {truncatedChars} chars)";
        }

        void BrowserExecuteScript(string js)
        {
            Log.Info("Browser executing script: " + TruncateForLogging(js));
            
            // Once disposed, scripts are logged and dropped instead of being sent to a dead
            // browser, so late bridge or manager calls do not throw here.
            if (_browser.IsDisposed)
            {
                Log.Warn("Browser is disposed, cannot execute script");
                return;
            }
            
            _browser.ExecuteScriptAsync(js);
        }

        void TriggerBridgeBinding()
        {
            try
            {
                Log.Info("Triggering bridge binding");
                // The bridge name goes through BundleUtils.Stringify before it is placed in the
                // script; the JavaScript call that follows raises ResolveObject, which registers
                // _bridgeFrom.
                var javascriptToBindBridge = $"CefSharp.BindObjectAsync({BundleUtils.Stringify(BundleResources.FromBundleBridgeName)});";
                BrowserExecuteScript(javascriptToBindBridge);
                Log.Info("Bridge binding script executed successfully");
            }
            catch (Exception bindingException)
            {
                Log.Error("Failed to trigger bridge binding", bindingException);
                Log.Error($"Application name: {_bundledApplicationName}");
                // The null-conditional checks keep this diagnostic logging from throwing a second
                // exception when the browser is missing.
                Log.Error($"Browser disposed: {(_browser?.IsDisposed ?? true)}");
                Log.Error($"Browser initialized: {(_browser?.IsBrowserInitialized ?? false)}");
                
                // Surface a user-friendly error about bridge initialization failure
                throw new InvalidOperationException($"Failed to initialize the comparison viewer interface. Error: {bindingException.Message}. Please try reloading or contact support if the problem persists.", bindingException);
            }
        }

        public void Reload()
        {
            Log.Info("Reloading comparison bundled application");
            // Clearing the flag makes OnAppReady wait for the reload to finish before staging and
            // binding again.
            _bundleLoaded = false;
            _browser.Reload();
        }

        public void UpdateConfig(TConfig newConfig)
        {
            Log.Info("Updating bundled application configuration");
            // Only the reference is swapped; nothing is sent to the page until the next mount
            // after a bind.
            _config = newConfig;
            // No need to reload the bundle; the config is passed to the bridge on mount.
            // And when the `config` object is mutated this config will be visible to the bridge.
        }

        /// <summary>
        /// Called from both the initialization and loading events; whichever of the two conditions
        /// is met last triggers staging. Staging runs before binding, so the page's app manager
        /// prepares the named app before the bridge is requested.
        /// </summary>
        void OnAppReady()
        {
            if (!_isBrowserInitialized || !_bundleLoaded) return;

            // A name with no case here stages nothing but still triggers bridge binding.
            switch (_bundledApplicationName)
            {
                case BundledApplicationName.ComparisonViewer:
                    _manager.StageComparisonViewer();
                    break;
                case BundledApplicationName.FileManager:
                    _manager.StageFileManager();
                    break;
                case BundledApplicationName.FilterSettings:
                    _manager.StageFilterSettings();
                    break;
                case BundledApplicationName.TagsSettings:
                    _manager.StageTagsSettings();
                    break;
                case BundledApplicationName.Settings:
                    _manager.StageSettings();
                    break;
            }
            

            TriggerBridgeBinding();
        }

        void MountApp()
        {
            Log.Info("Mounting comparison bundled application");
            // The bridge sends the config to the page through BrowserExecuteScript; this runs each
            // time the from-bridge binds, including after reloads.
            _bridgeTo.Mount(_config);
        }

        void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            var message = $"Browser console [{_bundledApplicationName}]: {e.Message}";
            // Only Error, Fatal and Warning console messages reach the log; info and verbose page
            // output is dropped.
            switch (e.Level)
            {
                case LogSeverity.Error:
                    Log.Error(message);
                    break;
                case LogSeverity.Fatal:
                    Log.Fatal(message);
                    break;
                case LogSeverity.Warning:
                    Log.Warn(message);
                    break;
            }
        }

        void OnBrowserStatusMessage(object sender, StatusMessageEventArgs e)
        {
            Log.Info("Browser status update: " + e.Value);
        }

        void OnBrowserLoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            Log.Info("Browser loading state changed");
            // Load-start notifications are ignored; only the end of a load marks the bundle as
            // loaded.
            if (e.IsLoading) 
            {
                return;
            }

            // Each completed load while the browser is initialized stages the app and rebinds the
            // bridge again, which leads to another mount.
            _bundleLoaded = true;
            OnAppReady();
        }

        void OnBrowserIsBrowserInitializedChanged(object sender, EventArgs e)
        {
            // Any non-null change event is taken as initialization; the new value of
            // IsBrowserInitialized is not checked.
            if (e == null) return;

            Log.Info("Browser initialized");
            _isBrowserInitialized = true;
            OnAppReady();
        }

        public Form Form() => _appBrowserForm;

        public TBridgeFrom BridgeFrom => _bridgeFrom;
        public TBridgeTo BridgeTo => _bridgeTo;

        /// <summary>
        /// Also passed to the keyboard handler in the constructor.
        /// </summary>
        public void ShowBrowserDevTools()
        {
            _browser.ShowDevTools();
        }

        /// <summary>
        /// Forces a complete redraw of the browser surface.
        /// This is needed when the window has been occluded (hidden behind other windows) because
        /// Chromium doesn't receive redraw events and the GPU texture can become invalid.
        /// We use a hybrid approach: trigger JavaScript resize event (works for app content) AND
        /// the calling code must also use SetWindowPos (works for Chrome compositor).
        /// </summary>
        public void ForceRedraw()
        {
            // Exits quietly with a warning instead of throwing, so callers may call it at any
            // time, including before startup or after disposal.
            if (_browser == null || _browser.IsDisposed || !_isBrowserInitialized)
            {
                Log.Warn("Cannot force redraw - browser not ready");
                return;
            }

            try
            {
                // Dispatch a custom resize event that ResizeObserver will detect.
                // We need to actually change the document size to trigger ResizeObserver
                // because ResizeObserver only fires when content dimensions change, not on manual dispatch.
                var script = @"
                (function() {
                    var root = document.documentElement;
                    root.style.display = 'none';
                    void root.offsetHeight; // Force reflow
                    root.style.display = '';
                    // Dispatch resize event to trigger ResizeObserver
                    window.dispatchEvent(new Event('resize'));
                })();
            ";
                // Calls the browser directly rather than through BrowserExecuteScript, so this
                // script is not logged.
                _browser.ExecuteScriptAsync(script);
            }
            catch (Exception ex)
            {
                Log.Warn("Error forcing browser redraw", ex);
            }
        }

        /// <summary>
        /// Requests for names other than the from-bundle bridge get no registration here.
        /// </summary>
        void OnBrowserResolveObject(object sender, CefSharp.Event.JavascriptBindingEventArgs e)
        {
            var repo = e.ObjectRepository;

            // Check what is being requested and treat it differently
            if (e.ObjectName == BundleResources.FromBundleBridgeName)
            {
                var bind = new BindingOptions()
                {
                    // Use custom binder, supports enums
                    Binder = new BridgeEnumAwareBinder()
                };

                // The naming convention on the frontend is camelCase 
                // and the default behavior of `bridge.Register` is PascalCase
                repo.NameConverter = new CamelCaseJavascriptNameConverter();

                // Registered as an async object (third argument true), so on the page its methods
                // return promises; the camelCase converter set just above applies to this
                // registration.
                repo.Register(BundleResources.FromBundleBridgeName, _bridgeFrom, true, bind);
            }
        }

        /// <summary>
        /// Fires for each object bound into JavaScript; only the from-bundle bridge name starts the
        /// mount.
        /// </summary>
        void OnBrowserCanBindObjects(object sender, CefSharp.Event.JavascriptBindingCompleteEventArgs e)
        {
            // Called when an object binds into JavaScript
            // Not necessarily when this object was requested by the viewer.
            if (e.ObjectName == BundleResources.FromBundleBridgeName)
            {
                Log.Info("Browser bridge " + e.ObjectName + " was bound successfully");
                MountApp();
            }
        }

        /// <summary>
        /// Records browser state for diagnosis; the state reads sit in their own try so a failure
        /// there is logged as a warning and the final message is still written.
        /// </summary>
        void OnBrowserRenderProcessTerminated(object sender, EventArgs e)
        {
            Log.Error($"Browser render process terminated unexpectedly for {_bundledApplicationName}!");
            
            // This indicates a serious crash - the browser process has died
            // Log critical debugging information
            try
            {
                Log.Error($"Browser disposed: {(_browser?.IsDisposed ?? true)}");
                Log.Error($"Browser initialized: {_isBrowserInitialized}");
                Log.Error($"Resources loaded: {_bundleLoaded}");
            }
            catch (Exception logEx)
            {
                Log.Warn("Error logging browser state after render process termination", logEx);
            }

            Log.Info($"Comparison window should display an error to the user and offer recovery options");
        }

        /// <summary>
        /// Cleans up resources when BundledApplication constructor fails during initialization.
        /// This prevents resource leaks and ensures consistent cleanup behavior.
        /// Avoids calling Dispose() to prevent potential double-disposal exceptions.
        /// </summary>
        void DisposeOnInitializationFailure()
        {
            // The browser and the form are each disposed in their own try, so a failure disposing
            // the browser still lets the form be disposed. Both fields can be null here, for
            // example when a constructor argument was null or the browser itself failed to build.
            try
            {
                Log.Info("Cleaning up after initialization failure");
                
                // Dispose browser if it was created
                if (_browser != null)
                {
                    try
                    {
                        // Unhook event handlers to prevent potential issues during disposal
                        _browser.StatusMessage -= OnBrowserStatusMessage;
                        _browser.ConsoleMessage -= OnBrowserConsoleMessage;
                        _browser.IsBrowserInitializedChanged -= OnBrowserIsBrowserInitializedChanged;
                        _browser.LoadingStateChanged -= OnBrowserLoadingStateChanged;
                        
                        _browser.Dispose();
                        Log.Info("Browser disposed after initialization failure");
                    }
                    catch (Exception browserDisposeEx)
                    {
                        Log.Warn("Error disposing browser during cleanup", browserDisposeEx);
                    }
                }

                // Dispose form if it was created
                if (_appBrowserForm != null)
                {
                    try
                    {
                        _appBrowserForm.Dispose();
                        Log.Info("Form disposed after initialization failure");
                    }
                    catch (Exception formDisposeEx)
                    {
                        Log.Warn("Error disposing form during cleanup", formDisposeEx);
                    }
                }
            }
            catch (Exception cleanupEx)
            {
                Log.Error("Error during initialization failure cleanup", cleanupEx);
                // Don't rethrow - we're already in an exception path, let the original exception propagate
            }
        }

        public void Dispose()
        {
            try
            {
                Log.Info($"Disposing bundled application for {_bundledApplicationName}");
                
                // Form first, then browser; both use null-conditional calls, and any exception is
                // logged rather than thrown from Dispose.
                _appBrowserForm?.Dispose();
                _browser?.Dispose();
                
                Log.Info($"Bundled application disposed successfully");
            }
            catch (Exception disposeEx)
            {
                Log.Error("Error during bundled application disposal", disposeEx);
            }
        }
    }
}
