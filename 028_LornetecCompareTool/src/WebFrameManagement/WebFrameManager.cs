/*
 * Opens and closes web-frame tabs. Each opened tab gets its own child IoC scope, built from a
 * WebFrameIocModule that registers the requested frame type. The frame resolved from that scope
 * supplies the tab's title and content, and the tab keeps the scope. Frame types marked with
 * SingletonTabAttribute are tracked by type, so repeated opens return the same tab until
 * CloseTabAsync removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using Lornetec.Ioc;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Shell.Content;
using Lornetec.WebFrame;

namespace Lornetec.CompareTool.WebFrameManagement
{
    public class WebFrameManager : IWebFrameManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WebFrameManager));
        
        private readonly IocContainer _container;
        /// <summary>
        /// Holds only singleton tabs, keyed by frame type; non-singleton tabs are never stored
        /// here.
        /// </summary>
        private readonly Dictionary<Type, TabItemModel> _singletonTabs = new Dictionary<Type, TabItemModel>();

        public WebFrameManager(IocContainer iocContainer)
        {
            _container = iocContainer;
        }

        /// <summary>
        /// Opens a tab with the specified web frame type.
        /// </summary>
        public TabItemModel Open<TWebFrame>() where TWebFrame : class, IWebFrame
        {
            Type frameType = typeof(TWebFrame);
            bool isSingleton = frameType.GetCustomAttribute<SingletonTabAttribute>() != null;

            // A second Open of a singleton type returns the tracked tab without creating a new
            // scope.
            if (isSingleton && _singletonTabs.TryGetValue(frameType, out var existing))
            {
                Log.Info($"Returning existing singleton tab: {frameType.Name}");
                return existing;
            }

            // Non-singleton types, and singleton types not yet open, get a fresh child scope on
            // every call.
            var tab = CreateTab(() => new WebFrameIocModule<TWebFrame>());

            if (isSingleton)
            {
                _singletonTabs[frameType] = tab;
                Log.Info($"Created singleton tab: {frameType.Name}");
            }
            else
            {
                Log.Info($"Created new tab: {frameType.Name}");
            }

            return tab;
        }

        /// <summary>
        /// Closes a tab and cleans up resources.
        /// </summary>
        public async Task CloseTabAsync(TabItemModel tab)
        {
            // Remove from singleton tracking if applicable
            var entry = _singletonTabs.FirstOrDefault(kv => kv.Value == tab);
            // When no entry matches, FirstOrDefault returns a default pair whose Key is null, so
            // non-singleton tabs skip this step.
            if (entry.Key != null)
            {
                _singletonTabs.Remove(entry.Key);
                Log.Info($"Untracked singleton tab: {entry.Key}");
            }
            
            // Dispose container and web frame
            try
            {
                // Errors during disposal are logged and swallowed, so the returned task completes
                // normally even if cleanup fails.
                await tab.DisposeAsync();
            }
            catch (Exception ex)
            {
                Log.Error("Error disposing tab", ex);
            }
        }

        private TabItemModel CreateTab(Func<BaseIocModule> createModule)
        {
            var module = createModule();
            // The child scope holds the module's registrations in addition to the parent
            // container's.
            var childContainer = _container.StartChildScope(module);

            try
            {
                // IWebFrame is registered in the module to resolve as TWebFrame, so this yields
                // the requested frame type.
                var webFrame = childContainer.Resolve<IWebFrame>();
                
                // The tab receives the child scope along with its content.
                return new TabItemModel(new TabId(), webFrame.DisplayName,
                    new WebFrameTabContent(webFrame), childContainer);
            }
            catch
            {
                // If resolving the frame or building the tab fails, the scope is disposed before
                // the exception is rethrown, so no scope is left behind.
                childContainer.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Clears the singleton tracking only; this method does not dispose the tabs themselves.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Log.Info("Disposing WebFrameManager");
            _singletonTabs.Clear();
        }
    }
    
    internal class WebFrameIocModule<TWebFrame> : BaseIocModule
        where TWebFrame : class, IWebFrame
    {
        /// <summary>
        /// TWebFrame is registered both as itself and as IWebFrame, with per-lifetime registration.
        /// </summary>
        public override void Register(IocContainer container)
        {
            container.RegisterPerLifetime<TWebFrame>();
            container.RegisterPerLifetime<IWebFrame, TWebFrame>();
            container.RegisterPerLifetime(() => new TabId());
        }
    }
}
