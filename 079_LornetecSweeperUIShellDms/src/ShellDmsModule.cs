/*
 * Wires the shell's document-management services into Autofac: iManage sign-in, session and REST
 * services, the SharePoint file manager and adapters, and the Renvobex 365 sign-in, dialog,
 * import, export and cleanup services. Load registers the dialog browser setup first, then the
 * iManage services, then calls the SharePoint and Renvobex 365 helpers before registering the
 * iManage integration and the combined file selector and exporter. Those two receive each
 * integration through ResolveOptional, so an integration with no registration arrives as null
 * instead of failing resolution. Nearly every registration is a single instance, so state such as
 * sign-in and tokens is shared for the container's lifetime.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Lornetec.Dms;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Sessions;
using Lornetec.Dms.Imanage.Tools;
using Lornetec.FileManager;
using Lornetec.FileManager.Avalonia;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.UI.Ipc.Resolvers;
using Lornetec.Sweeper.UI.Shell.Dms;
using Lornetec.Sweeper.UI.Shell.Dms.Browser;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using Lornetec.Sweeper.UI.Shell.Dms.QuaritraDialogs;
using Lornetec.Sweeper.UI.Shell.Dms.ImanageDialogs;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Setup;
using Lornetec.Sweeper.Types;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Ioc;
using SharePointFileDescriptor = Lornetec.Dms.SharePoint.Adapters.SharePointFileDescriptor;
using SharePointInputFileLoader = Lornetec.Dms.SharePoint.Adapters.SharePointInputFileLoader;
using SharePointInputFileSelector = Lornetec.Dms.SharePoint.Adapters.SharePointInputFileSelector;
using SharePointOutputExporter = Lornetec.Dms.SharePoint.Adapters.SharePointOutputExporter;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Autofac module that registers every DMS connection the shell uses: iManage, SharePoint and
    /// Renvobex 365. It also registers the combined file selector and exporter built from those
    /// connections.
    /// </summary>
    public sealed class ShellDmsModule : Module
    {
        /// <summary>
        /// File extensions that are shown as openable in Renvobex 365 file pickers.
        /// </summary>
        internal static readonly IReadOnlyCollection<string> QuaritraOpenExtensions =
            SupportedFormats.All.Select(extension => extension.ToString().ToLowerInvariant()).ToArray();

        protected override void Load(ContainerBuilder builder)
        {
            builder
                .Register<IDmsDialogBrowserSetup>(c =>
                {
                    // ResolveOptional yields null when no IDialogWindowApi is registered. The
                    // no-op setup then stands in, so consumers such as the Renvobex 365 dialog
                    // client always receive a non-null IDmsDialogBrowserSetup.
                    var dialogs = c.ResolveOptional<IDialogWindowApi>();
                    return dialogs == null
                        ? new NoOpDmsDialogBrowserSetup()
                        : new DmsDialogBrowserSetup(dialogs);
                })
                .SingleInstance();

            builder.RegisterSingleton<IImanageConfig, SweeperImanageConfig>();
            builder.RegisterSingleton<IImanageEndpointProvider, SweeperImanageEndpointProvider>();
            builder.RegisterSingleton<IImanageOAuthPolicy, SweeperImanageOAuthPolicy>();
            builder.RegisterSingleton<IImanageLoginUiPump, AvaloniaImanageLoginUiPump>();
            // One singleton is exposed under both interfaces, so the confirmer used during iManage
            // login and the one supplying platform transport handlers are the same object.
            builder
                .RegisterType<MetadataImanageSystemBrowserConfirmer>()
                .As<IImanageSystemBrowserConfirmer>()
                .As<IPlatformTransportHandlers>()
                .SingleInstance();
            builder.RegisterSingleton<IImanageAuthBrowser, AvaloniaImanageAuthBrowser>();
            builder.RegisterSingleton<IImanageOAuthClient, ImanageOAuthClient>();
            builder.RegisterSingleton<IImanageTokenManager, ImanageTokenManager>();
            builder.RegisterSingleton<IImanageLibraryEndpointResolver, InMemoryLibraryEndpointResolver>();
            // Registered under their own concrete types, so consumers must depend on these classes
            // directly rather than on an interface.
            builder.RegisterSingleton<ImanageSessionFactory>();
            builder.RegisterSingleton<ImanageRestClient>();

            // A prebuilt instance, so every resolution of ImanageDialogStrings returns these same
            // four titles.
            builder
                .RegisterInstance(
                    new ImanageDialogStrings(
                        SaveDocumentTitle: "iManage – Save Document",
                        SelectDocumentForNewVersionTitle: "iManage – Select Document for New Version",
                        SaveNewVersionTitle: "iManage – Save New Version",
                        SelectFolderTitle: "iManage – Select Folder"))
                .AsSelf()
                .SingleInstance();
            builder.RegisterSingleton<IImanageDialogTools, ShellImanageDialogTools>();
            builder.RegisterSingleton<IImanageService, ImanageService>();

            // Both helpers add IShellTransportContributor registrations. Autofac keeps all of them
            // when resolving an IEnumerable. A single resolution takes the last one registered,
            // which is QuaritraTenantsHandler because the Renvobex 365 helper runs second.
            RegisterSharePointServices(builder);
            RegisterQuaritraServices(builder);

            builder.RegisterSingleton<IImanageDmsIntegration, ImanageDmsIntegration>();

            // Each ResolveOptional returns null for an integration that has no registration. In
            // this module nothing registers INetDocsDmsIntegration, so it is passed as null unless
            // another module registers it.
            builder
                .Register(
                    c => new DmsFileSelector(
                        c.ResolveOptional<IImanageDmsIntegration>(),
                        c.ResolveOptional<INetDocsDmsIntegration>(),
                        c.ResolveOptional<ISharePointDmsIntegration>(),
                        c.ResolveOptional<IQuaritraDmsIntegration>()))
                .As<IDmsFileSelector>()
                .SingleInstance();

            // Built from the same four integrations in the same order as the selector, so the
            // exporter sees the same set of connections.
            builder
                .Register(
                    c => new DmsExporter(
                        c.ResolveOptional<IImanageDmsIntegration>(),
                        c.ResolveOptional<INetDocsDmsIntegration>(),
                        c.ResolveOptional<ISharePointDmsIntegration>(),
                        c.ResolveOptional<IQuaritraDmsIntegration>()))
                .As<IDmsExporter>()
                .SingleInstance();
        }

        private static void RegisterQuaritraServices(ContainerBuilder c)
        {
            c.Register(context =>
                {
                    // The directory is resolved once, when the sign-in state is first built. The
                    // lambda reads ClaimedPath on every call, so later changes to the claimed path
                    // are seen. If no directory is registered, the lambda returns null.
                    var profileDirectory = context.ResolveOptional<CefProfileDirectory>();
                    return new QuaritraSignInState(() => profileDirectory?.ClaimedPath);
                })
                .AsSelf()
                .SingleInstance();
            // The tenant URL is read through a delegate, so each call sees the current default.
            // The single object is exposed as both the dialog client and the sign-in service, so
            // both share one QuaritraSignInState.
            c.Register(context => new ShellQuaritraDialogClient(
                    () => QuaritraEnablement.DefaultTenantUrl,
                    context.Resolve<QuaritraSignInState>(),
                    context.Resolve<Dialogs.IDmsDialogBrowserSetup>(),
                    QuaritraOpenExtensions))
                .As<IQuaritraDialogClient>()
                .As<IQuaritraSignIn>()
                .SingleInstance();

            c.RegisterSingleton<IInputFileSelector<QuaritraFileDescriptor>, QuaritraInputFileSelector>();
            c.RegisterSingleton<IInputFileLoader<QuaritraFileDescriptor>, QuaritraInputFileLoader>();
            // QuaritraOutputExporter's constructor is internal (032) and takes an optional clock; the
            // non-public constructor is used and the clock left null (it then falls back to UtcNow).
            c.RegisterType<QuaritraOutputExporter>().FindConstructorsWith(t => t.GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                .WithParameter(TypedParameter.From<Func<DateTimeOffset>>(null))
                .SingleInstance();
            // Registered after its selector, loader and exporter. Autofac resolves by type, so the
            // order of these registrations does not affect construction.
            c.RegisterSingleton<IQuaritraDmsIntegration, QuaritraDmsIntegration>();
            // Keyed by CleanSource.Quaritra, so resolvers are looked up per clean source rather
            // than injected as a single instance.
            c.RegisterType<QuaritraCleanFileResolver>()
                .Keyed<ICleanFileResolver>(CleanSource.Quaritra)
                .SingleInstance();
            // Autofac registers the lambda's return type. The cast makes the conditional's type
            // IBrowserSiteData, so whichever implementation is chosen is exposed under that
            // interface. When no hidden browser window is registered, the unavailable variant is
            // used.
            c.Register(context =>
                {
                    var window = context.ResolveOptional<IHiddenBrowserWindow>();
                    return window == null ? (IBrowserSiteData)new UnavailableBrowserSiteData() : new BrowserSiteDataCleaner(window);
                })
                .SingleInstance();
            // One handler serves both roles, so removed-tenant cleanup and its transport
            // contribution act on the same instance.
            c.RegisterType<QuaritraSessionsHandler>()
                .As<IQuaritraRemovedTenantCleanup>()
                .As<IShellTransportContributor>()
                .SingleInstance();
            c.RegisterType<QuaritraTenantsHandler>().As<IShellTransportContributor>().SingleInstance();
        }

        private static void RegisterSharePointServices(ContainerBuilder c)
        {
            c.RegisterSingleton<IFileManagerConfigProvider, ShellFileManagerConfigProvider>();
            c.RegisterSingleton<IFileManagerFileProvider, Lornetec.Dms.SharePoint.FileManager.SharePointFileProvider>();
            c.RegisterSingleton<IFileManagerWindowLauncher, AvaloniaFileManagerWindowLauncher>();
            // ResolveBundleAddress runs once, on first resolution, because the options are a
            // single instance. Later changes to the bundle address are not picked up.
            c.Register(c =>
                    new FileManagerHostOptions(
                        BundleAddress: ShellBundleResources.ResolveBundleAddress(),
                        LocalFilesRoot: ShellBundleResources.LocalFilesRoot,
                        CustomSchemeName: "custom"))
                .AsSelf()
                .SingleInstance();

            // The aliased SharePoint adapter types resolve to the Lornetec.Dms.SharePoint.Adapters
            // namespace, not to any same-named types in the namespaces imported above.
            c.RegisterSingleton<IInputFileSelector<SharePointFileDescriptor>, SharePointInputFileSelector>();
            c.RegisterSingleton<IInputFileLoader<SharePointFileDescriptor>, SharePointInputFileLoader>();
            c.RegisterSingleton<SharePointOutputExporter>();
            c.RegisterSingleton<ISharePointDmsIntegration, SharePointDmsIntegration>();
            c.RegisterSingleton<IShellTransportContributor, ShellSharePointConnectionsHandler>();

            // This static call runs while the module loads, before anything is resolved. It
            // therefore runs once for each builder this module is registered into.
            AvaloniaSharePointParentWindow.Install();
        }
    }
}
