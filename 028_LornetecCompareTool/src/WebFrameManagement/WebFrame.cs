/*
 * Builds and owns the hosts that web-based frames run in. Each WebFrame subclass gets a typed
 * WebFrameHost from the injected factory, listens for its AppReady event, and on Dispose
 * unsubscribes and disposes the host once. WebFrameHostFactory reads the local-bundle-server flag
 * from feature configuration on every call. It passes the keyboard registry's key-up handler to
 * each host, and it forwards pre-warm requests to the delegate supplied at construction.
 */
using System;
using System.Windows;
using Lornetec.CompareTool.Keyboard;
using ElraVan.WebHost;
using Lornetec.WebFrame;
using Lornetec.WebFrame.PreWarm;
using Lornetec.WPF;
using log4net;

namespace Lornetec.CompareTool.WebFrameManagement
{
    /// <summary>
    /// Base class for WebFrame implementations.
    /// Provides common lifecycle management, event handling, resource cleanup, and logging.
    /// </summary>
    public abstract class WebFrame<TTransport> : IWebFrame
        where TTransport : class
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(WebFrame<TTransport>));
        
        /// <summary>
        /// The frame owns this host: it is created in the constructor and disposed in Dispose.
        /// </summary>
        protected readonly WebFrameHost<TTransport> Host;
        
        /// <summary>
        /// Set in Dispose so that a second call returns early and the host is disposed only once.
        /// </summary>
        private volatile bool _disposed;

        // Explicit interface implementation to satisfy IWebFrame contract
        IWebFrameHost IWebFrame.Host => Host;

        public abstract string DisplayName { get; }

        /// <summary>
        /// Constructor using WebFrameHostFactory for dependency injection scenarios.
        /// </summary>
        protected WebFrame(WebFrameHostFactory factory)
        {
            // Each frame gets its own host instance from the factory.
            Host = factory.Create<TTransport>();
            Host.AppReady += OnAppReady;
        }

        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            if (_disposed) return;
            _disposed = true;

            // Unsubscribing before Host.Dispose means an AppReady raised while the host is
            // disposing no longer reaches this frame.
            Host.AppReady -= OnAppReady;
            Host.Dispose();
        }

        /// <summary>
        /// Subclasses do their start-up work here, reached only through the Host.AppReady
        /// subscription made in the constructor.
        /// </summary>
        protected abstract void OnAppReady(object sender, EventArgs e);
    }
    public class WebFrameHostFactory
    {
        private readonly KeyboardCommandRegistry _keyboardRegistry;
        private readonly PreWarmStart _beginPreWarm;

        /// <summary>
        /// The parameter order here differs from BeginPreWarm's, so arguments are matched by
        /// position in the call below.
        /// </summary>
        internal delegate PreWarmedHostToken PreWarmStart(
            string appName,
            bool useAsyncCefBridge,
            bool useLocalDevServer,
            SafeCommand toggleDevtoolsCommand,
            KeyHandler handleKey,
            Action<WebFrameHost> configure,
            object mountConfig);
        internal WebFrameHostFactory(
            KeyboardCommandRegistry keyboardRegistry,
            PreWarmStart beginPreWarm)
        {
            _keyboardRegistry = keyboardRegistry;
            _beginPreWarm = beginPreWarm;
        }

        public WebFrameHost Create(
            EBundledApplicationName appName,
            SafeCommand toggleDevtoolsCommand = null,
            bool useAsyncCefBridge = true)
        {
            // The flag is read on each call, so a change to the setting affects hosts created
            // afterwards but not ones that already exist.
            bool useLocalDevServer = Configuration.FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;

            // The enum name, via ToString, is the app identifier the host is given.
            return new WebFrameHost(
                appName.ToString(),
                useLocalDevServer,
                toggleDevtoolsCommand,
                useAsyncCefBridge,
                _keyboardRegistry.TryHandleKeyUp);
        }

        /// <summary>
        /// Unlike the overload above, no application name is passed.
        /// </summary>
        public WebFrameHost<TTransport> Create<TTransport>(
            SafeCommand toggleDevtoolsCommand = null,
            bool useAsyncCefBridge = true)
            where TTransport : class
        {
            bool useLocalDevServer = Configuration.FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;

            return new WebFrameHost<TTransport>(
                useLocalDevServer,
                toggleDevtoolsCommand,
                useAsyncCefBridge,
                _keyboardRegistry.TryHandleKeyUp);
        }

        public PreWarmedHostToken BeginPreWarm(
            EBundledApplicationName appName,
            Action<WebFrameHost> configure,
            object mountConfig,
            bool useAsyncCefBridge = true)
        {
            bool useLocalDevServer = Configuration.FeatureConfigurationRegistry.UseLocalBundleServerEnabled.Value;

            // No devtools toggle command is supplied for pre-warmed hosts; null goes in its slot.
            return _beginPreWarm(
                appName.ToString(),
                useAsyncCefBridge,
                useLocalDevServer,
                null,
                _keyboardRegistry.TryHandleKeyUp,
                configure,
                mountConfig);
        }
    }
}
