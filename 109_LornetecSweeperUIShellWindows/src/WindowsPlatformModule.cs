/*
 * Builds the Windows shell's Autofac registrations. Load first calls RegisterIpc, which ends by
 * calling RegisterHttpListener, and then registers the platform services and calls RegisterMip.
 * Nearly every service is SingleInstance, so all consumers in one container share one object and
 * Autofac disposes it with the container. For a service registered more than once, a plain Resolve
 * returns the last registration and IEnumerable returns all of them. Nothing is constructed here;
 * the registration lambdas run only on first resolve.
 */
using System;
using System.Runtime.Versioning;
using Autofac;
using Lornetec.HttpListener.Sweeper;
using Lornetec.Identity;
using Lornetec.Office.Mip;
using Lornetec.Platform;
using Lornetec.Platform.Email;
using Lornetec.Platform.Sync;
using Lornetec.Platform.Windows.Email;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.UI.Ipc.Handlers;
using Lornetec.Sweeper.UI.Ipc.Resolvers;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Sweeper.UI.Shell.Ipc;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Sweeper.UI.Shell.Windows.Dms;
using Lornetec.Sweeper.UI.Shell.Windows.Http;
using Lornetec.Sweeper.UI.Shell.Windows.Ipc;
using Lornetec.Sweeper.UI.Shell.Windows.Metadata;
using Lornetec.Sweeper.UI.Shell.Windows.Mip;
using Lornetec.Sweeper.UI.Shell.Windows.Setup;
using Lornetec.Sweeper.UI.Shell.Windows.Sync;
using Lornetec.Sweeper.UI.Shell.Windows.Telemetry;
using Lornetec.Sweeper.UI.Shell.Windows.Updater;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Ioc;
using Lornetec.Velopack;
using log4net;
using Velopack;
using Velopack.Locators;

namespace Lornetec.Sweeper.UI.Shell.Windows;

/// <summary>
/// Windows shell platform module.
///
/// Overrides shell-specific Autofac bindings that need WebView / CEF — all MetaClean IPC (including pipe),
/// singleton-instance gate, registry-based installation/registration shims, and <c>.eml</c> export.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsPlatformModule : Module
{
    private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Add or override shell-specific Autofac bindings on the builder before the container is finalized.
    /// </summary>
    protected override void Load(ContainerBuilder builder)
    {
        RegisterIpc(builder);

        // This must stay a singleton: the gate keeps the mutex handles it acquires in a list, so
        // Release and Dispose only free handles taken through this same instance.
        builder.RegisterType<EventWaitHandleSingleInstanceGate>()
            .As<ISingleInstanceGate>()
            .SingleInstance();

        // Kind = "windows".
        builder.RegisterType<RegistrySystemInfoExtras>()
            .As<ISystemInfoExtras>()
            .SingleInstance();

        // Windows registry cache locations for the Cache/clear step.
        builder.RegisterType<RegistryAddinCacheCleaner>()
            .As<IAddinCacheCleaner>()
            .SingleInstance();

        builder.RegisterType<EmlEmailExporter>()
            .As<IEmailExporter>()
            .SingleInstance();

        // The startup task catches and logs its own failures, so a shell registration error does
        // not abort startup.
        builder.RegisterType<WindowsShellStartupTasks>()
            .As<IPlatformStartupTasks>()
            .SingleInstance();

        // MsiInstallInfo returns null for both values unless the installer type is MSI.
        builder.RegisterType<MsiInstallInfo>()
            .As<IMsiInstallInfo>()
            .SingleInstance();

        RegisterMip(builder);

        // ChannelManager is built by hand because it needs a WindowsVelopackLocator. The lambda
        // runs once, on first resolve.
        builder.Register(_ => new ChannelManager(new WindowsVelopackLocator(null, new Log4NetLoggerWrapper())))
            .As<IChannelManager>()
            .SingleInstance();

        // This registration has no lifetime call, so Autofac creates a new handler for every
        // resolve.
        builder.RegisterType<ShellExtensionHandler>()
            .As<IPlatformTransportHandlers>();

        // Only registrations exist at this point, so this message does not mean any service has
        // started.
        _log.Info(
            "WindowsPlatformModule loaded (MetaClean pipe IPC, single-instance gate, registry shims, .eml email export).");
    }

    /// <summary>
    /// Registration for MIP IPC:
    /// · auth coordinator + decrypt service,
    /// · MipDocumentGate, per-buffer lifetime (MipBytesGate), 041-strip visibility (MipStrippedOutputs).
    /// </summary>
    private static void RegisterMip(ContainerBuilder builder)
    {
        // Client ID and authority are passed as lambdas, so the coordinator reads the setting
        // values when it calls them, not when the container is built. The "mip" name lets the next
        // two registrations pick this exact instance.
        builder.Register(_ => MipComposition.CreateAuthCoordinator(() => CleanMipSettings.MipClientId.Value, () => CleanMipSettings.MipAuthority.Value))
            .Named<IAuthCoordinator>("mip")
            .SingleInstance();

        // Unlike the coordinator, the client ID is read once here. The service is a singleton, so
        // a later change to the setting does not reach it.
        builder.Register(ctx => MipComposition.CreateDecryptService(
                ctx.ResolveNamed<IAuthCoordinator>("mip"),
                CleanMipSettings.MipClientId.Value,
                Directories.ZaldeRexAppData.Child("mip")))
            .As<IMipDecryptService>()
            .SingleInstance();

        builder.RegisterSingleton<UsedTempFilesSink>();

        // Resolving Func<IMipDecryptService> gives an Autofac factory, so the decrypt service, and
        // with it the named coordinator, is built only when the gate first invokes it. MipEnabled
        // is re-read on each call of its lambda.
        builder.Register(ctx => new MipDocumentGate(
                ctx.Resolve<Func<Lornetec.Office.Mip.IMipDecryptService>>(),
                () => CleanMipSettings.MipEnabled.Value,
                ctx.Resolve<UsedTempFilesSink>()))
            .AsSelf()
            .SingleInstance();

        // Shares the single MipDocumentGate, so byte-level and document-level MIP handling go
        // through one gate and one temp-file sink.
        builder.Register(ctx => new MipBytesGate(
                ctx.Resolve<MipDocumentGate>(),
                () => CleanMipSettings.MipSaveBehavior.Value))
            .AsSelf()
            .SingleInstance();

        builder.Register(ctx =>
            {
                // Lazy defers resolving the telemetry sink until the first stripped output is
                // reported, so building MipStrippedOutputs does not force telemetry to be
                // constructed.
                var lazyTelemetry = ctx.Resolve<Lazy<IShellTelemetrySink>>();

                return new MipStrippedOutputs(() =>
                {
                    ShellTelemetryBuilder.TrackMipProtectionRemovedAddIn(lazyTelemetry.Value);
                });
            })
            .AsSelf()
            .SingleInstance();

        // The cast requires the "mip" coordinator to also implement IInteractiveSignInController;
        // otherwise resolving MipInteractiveSignIn throws InvalidCastException.
        builder.Register(ctx => new MipInteractiveSignIn(
                (IInteractiveSignInController)ctx.ResolveNamed<IAuthCoordinator>("mip")))
            .AsSelf()
            .SingleInstance();

        // AsSelf plus the interface on one SingleInstance registration means both service types
        // resolve to the same object.
        builder.RegisterType<MipFileNotices>()
            .AsSelf()
            .As<IMipFileNotices>()
            .SingleInstance();

        builder.RegisterSingleton<IShellTransportContributor, MipTransportContributor>();

        builder.RegisterSingleton<IMipPrologue, WindowsMipPrologue>();
    }

    private static void RegisterIpc(ContainerBuilder builder)
    {
        builder.RegisterType<AvaloniaUiDispatcher>()
            .As<IUiDispatcher>()
            .SingleInstance();

        // ICleanFileResolver bindings for the file-based sources. `Resolver/CleanFileResolverFactory` reads these via Autofac.Features.Indexed.
        builder.RegisterType<LocalPathResolver>()
            .Keyed<ICleanFileResolver>(CleanSource.Local)
            .SingleInstance();

        builder.RegisterType<ImanageFileDownloader>()
            .As<IImanageFileDownloader>()
            .SingleInstance();

        builder.RegisterType<ImanageFileResolver>()
            .Keyed<ICleanFileResolver>(CleanSource.Imanage)
            .SingleInstance();

        builder.RegisterType<NetdocsFileDownloader>()
            .As<INetdocsFileDownloader>()
            .SingleInstance();

        builder.RegisterType<NetdocsFileResolver>()
            .Keyed<ICleanFileResolver>(CleanSource.NetDocs)
            .SingleInstance();

        // Exposes the keyed resolvers as a lookup delegate. For example, CleanSource.Imanage
        // yields the ImanageFileResolver singleton, and any source with no keyed registration
        // yields null instead of throwing, so callers must check for null.
        builder.Register(ctx =>
            {
                // The index is resolved once, when this singleton delegate is built, and the
                // delegate keeps using it.
                var resolvers = ctx.Resolve<Autofac.Features.Indexed.IIndex<CleanSource, ICleanFileResolver>>();
                return new Func<CleanSource, ICleanFileResolver>(source => resolvers.TryGetValue(source, out var resolver) ? resolver : null);
            })
            .SingleInstance();

        builder.RegisterType<ShellMainWindowActivator>()
            .As<IMainWindowActivator>()
            .SingleInstance();

        builder.RegisterType<ShellMetadataFileSink>()
            .As<IMetadataFileSink>()
            .SingleInstance();

        builder.RegisterType<DmsReadyGate>()
            .As<IDmsReadyGate>()
            .SingleInstance();

        builder.RegisterType<ShellDmsStartupInitializer>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<CleanRequestHandler>()
            .AsSelf()
            .SingleInstance();

        _ = builder.RegisterType<IpcMessageRouter>()
            .As<Lornetec.CompareTool.Ipc.NamedPipe.IIpcMessageHandler>()
            .SingleInstance();

        builder.RegisterType<MetaCleanPipeShellServer>()
            .As<IShellPipeServer>()
            .SingleInstance();

        builder.RegisterType<MetaCleanPipeShellClient>()
            .As<IShellPipeClient>()
            .SingleInstance();

        // HTTP listener registrations are nested here, so calling RegisterIpc also brings in the
        // listener, its port provider and the background services.
        RegisterHttpListener(builder);
    }

    /// <summary>
    /// Localhost HTTP listener surface: the port provider, the export↔sync bookkeeping joint (<see cref="CleanOriginStore" />,
    /// <see cref="RecipientProfileResolver" />, <see cref="IAddinDmsUploader" />), the GET/POST dispatch singleton, the export announcer, and the background services. Nothing here 
    /// composes until it is Autofac-registered and resolved (CONTRIBUTING: no new code lands without composition).
    /// </summary>
    private static void RegisterHttpListener(ContainerBuilder builder)
    {
        builder.RegisterType<RecipientProfileResolver>().AsSelf().SingleInstance();
        // The store receives its clock as a delegate returning UTC time, so each time stamp it
        // records comes from one explicit source.
        builder.Register(_ => new CleanOriginStore(() => DateTime.UtcNow)).AsSelf().SingleInstance();
        builder.RegisterType<AddinDmsUploader>().As<IAddinDmsUploader>().SingleInstance();

        builder.RegisterType<SweeperServiceIpcMessageHandler>().AsSelf().SingleInstance();
        builder.RegisterType<ShellDesktopPortProvider>().As<IPortProvider>().SingleInstance();
        builder.RegisterType<DesktopExportAnnouncer>().As<IDesktopExportAnnouncer>().SingleInstance();

        builder.RegisterType<SweeperDmsUploadTargetsProvider>().As<IDmsUploadTargetsProvider>().SingleInstance();

        // Both background services share one service type. Consumers needing both must resolve
        // IEnumerable<IShellBackgroundService>; a single Resolve returns only
        // ShellHttpListenerHost, the last one registered.
        _ = builder.RegisterType<SweeperServicePipeShellServer>().As<IShellBackgroundService>().SingleInstance();
        _ = builder.RegisterType<ShellHttpListenerHost>().As<IShellBackgroundService>().SingleInstance();
    }
}
