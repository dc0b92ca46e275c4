/*
 * Fills a dependency container for the Shell process and starts it. Engine services load first,
 * then the shell's single-instance stores, exporters and gates are registered. The mode decides
 * which type answers for IProfileStore. The caller's callback runs last, before Start, and the
 * started container is returned.
 */
using System;
using Autofac;

using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Settings;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.UI.Shell.Licensing;
using Lornetec.Sweeper.UI.Shell.Metadata;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Ioc;

namespace Lornetec.Sweeper.UI.Shell
{
    internal static class ContainerBootstrap
    {
        /// <summary>
        /// Builds the shared registration set for the Shell process: Sweeper
        /// engine services come from the engine module, then the shell-owned
        /// stores are added and the caller registers its platform services.
        /// </summary>
        public static IocContainer Build(ShellAppMode mode, Action<IocContainer> registerPlatformServices)
        {
            var container = new IocContainer();
            var builder = container.Builder;

            container.Load(new SweeperEngineModule());

            builder.RegisterType<ArtefactRegistry>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<SessionActivityJournal>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<PdfConversionRunner>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<PdfBundleWriter>()
                .As<IPdfBundleWriter>()
                .SingleInstance();

            // The gate receives a delegate instead of a value, so
            // CleanMipSettings.MipSaveBehavior.Value is read each time the gate calls it. It sees
            // the current setting, not the one present when the container was built.
            builder.Register(_ => new MipExportGate(
                    () => CleanMipSettings.MipSaveBehavior.Value))
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<DomainRulesStore>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<AddInSettingsStore>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterType<ProfileStore>()
                .AsSelf()
                .SingleInstance();

            // In admin mode the admin workspace answers for IProfileStore. ProfileStore stays
            // registered as itself in both modes.
            if (mode == ShellAppMode.AdminProfileEditor)
            {
                // Admin profile editor: the admin workspace serves as the profile store.
                builder.RegisterType<AdminProfileWorkspace>()
                    .As<IProfileStore>()
                    .AsSelf()
                    .SingleInstance();
            }
            else
            {
                // This forwards IProfileStore to the ProfileStore singleton, so resolving either
                // returns the same instance.
                builder.Register(c => c.Resolve<ProfileStore>())
                    .As<IProfileStore>()
                    .SingleInstance();
            }

            builder.RegisterType<ShellLocalExporter>()
                .As<ILocalExporter>()
                .SingleInstance();

            builder.RegisterType<DmsExportGate>()
                .AsSelf()
                .SingleInstance();

            builder.RegisterModule(new ShellLicensingModule());
            builder.RegisterModule(new ShellTelemetryModule());

            // Platform registrations go in after every shell registration and before Start. A null
            // callback throws NullReferenceException here.
            registerPlatformServices.Invoke(container);

            container.Start();

            return container;
        }
    }
}
