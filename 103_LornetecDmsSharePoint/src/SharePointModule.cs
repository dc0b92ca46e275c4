/*
 * Registers the SharePoint connector's services with the IoC container, every one as a singleton:
 * authentication, Graph client creation, sync-root lookup, share and file resolution, site
 * discovery sources, diagnostics, the top-level service and a factory for connection controllers.
 * Some registrations use lambdas so that one resolved instance can serve two interfaces, or so
 * that constructor arguments are resolved explicitly.
 */
using System.Collections.Generic;

using Autofac;

using Lornetec.Dms.SharePoint.Connections;
using Lornetec.Dms.SharePoint.Discovery;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Dms.SharePoint.Telemetry;
using Lornetec.Identity;
using Lornetec.Ioc;

namespace Lornetec.Dms.SharePoint;

public class SharePointModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        //Core
        container.RegisterSingleton<IAuthCoordinator>(() => new AuthCoordinator(Auth.SharePointIdentityProfile.Create()));
        // Hands back the singleton resolved for IAuthCoordinator instead of building a new object,
        // so both interfaces reach the same AuthCoordinator.
        container.RegisterSingleton<IInteractiveSignInController>(c => c.Resolve<IAuthCoordinator>());
        container.RegisterSingleton<IGraphClientFactory, GraphClientFactory>();
        container.RegisterSingleton<IOneDriveSyncRootCatalog, OneDriveSyncRootCatalog>();
        container.RegisterSingleton<IGraphShareResolver, GraphShareResolver>();
        container.RegisterSingleton<IFileResolver, FileResolver>();

        //Discovery. All sources are registered as singletons; SiteDiscovery takes
        //IEnumerable<ISiteDiscoverySource>.
        container.RegisterSingleton<ISiteDiscoverySource, LocalSyncRootSource>();
        container.RegisterSingleton<ISiteDiscoverySource, FollowedOrJoinedSource>();
        container.RegisterSingleton<ISiteDiscoverySource, RecentSource>();
        container.RegisterSingleton<ISiteDiscoverySource, AllRootSitesSource>();
        container.RegisterSingleton<ISiteDiscoverySource, SharePointEmbeddedContainersSource>();
        // Resolving IEnumerable<ISiteDiscoverySource> gathers the sources registered above, so
        // adding a source only needs another ISiteDiscoverySource registration.
        container.RegisterSingleton<ISiteDiscovery>(c =>
            new SiteDiscovery(
                c.Resolve<IEnumerable<ISiteDiscoverySource>>(),
                c.Resolve<IGraphClientFactory>()));

        //Diagnostics
        container.RegisterSingleton<IDiagnosticsService, DiagnosticsService>();

        //Top-level service
        container.RegisterSingleton<ISharePointService, SharePointService>();

        //Sub-connector controller factory. Controller construction takes the
        //state-changed callback and the parent window resolver per panel.
        container.RegisterSingleton<SharePointConnectionsControllerFactory>(c =>
        {
            // Both singletons are resolved once, when the factory is built, and captured by the
            // lambda. Every controller it creates therefore shares them, while pushState and
            // resolveParentHwnd vary per call.
            var sharePointService = c.Resolve<ISharePointService>();
            var authCoordinator = c.Resolve<IAuthCoordinator>();
            return new SharePointConnectionsControllerFactory((pushState, resolveParentHwnd) =>
                new SharePointConnectionsController(
                    sharePointService,
                    authCoordinator,
                    pushState,
                    resolveParentHwnd));
        });
    }
} // class SharePointModule
