/*
 * Registers the settings dependency groups as singletons, each built by a lambda on first
 * resolution, along with the settings view-model factory that consumes them. The extern alias lets
 * the licensing activation types be named through the aliased activation assembly reference.
 */
extern alias activation;
using System;
using System.Collections.Generic;
using Autofac;
using Lornetec.CompareTool.SettingsUi.Settings;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.Ioc;

/// <summary>
/// Registers the settings graph in slices: core UI, licensing, redline, DMS and update
/// channel dependencies, plus the <see cref="SettingsViewModelFactory"/> that consumes them.
/// </summary>
public class SettingsModule : BaseIocModule
{
	public override void Register(IocContainer container)
	{
		// These four use Resolve, so each must be registered or building this group throws. The
		// other groups use ResolveOptional and receive null for any service that is missing.
		container.RegisterSingleton(c => new SettingsCoreDependencies(
			c.Resolve<Lornetec.CompareTool.Configuration.IDesktopSettingsProvider>(),
			c.Resolve<Lornetec.CompareTool.Configuration.IFrontendSettingsProvider>(),
			c.Resolve<Lornetec.CompareTool.WebFrameManagement.WebFrameHostFactory>(),
			c.Resolve<Lornetec.CompareTool.SettingsUi.SettingsState>()));

		// All four licensing services are optional, so on an unlicensed or stripped-down setup
		// this group can hold only nulls.
		container.RegisterSingleton(c => new LicenseDependencies(
			c.ResolveOptional<activation::Lornetec.Licensing.Activation.Activator.ILicenseActivator>(),
			c.ResolveOptional<Lornetec.Licensing.Validation.IOfflineLicenseValidator>(),
			c.ResolveOptional<Func<Lornetec.CompareTool.Activation.LicensedFeatures>>(),
			c.ResolveOptional<activation::Lornetec.Licensing.Activation.Activator.ILicenseEvents>()));

		container.RegisterSingleton(c => new RedlineDependencies(
			c.ResolveOptional<Lornetec.CompareTool.Profiles.IRedlineProfilesService>(),
			c.ResolveOptional<Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles.RedlineProfileExportImportService>()));

		// The exporter sequence comes from Autofac's implicit collection support and is empty, not
		// null, when no exporter is registered.
		container.RegisterSingleton(c => new DmsDependencies(
			c.ResolveOptional<Lornetec.Dms.Imanage.IImanageService>(),
			c.ResolveOptional<Lornetec.Dms.Imanage.Config.IImanageEndpointStore>(),
			c.ResolveOptional<Lornetec.Dms.NetDocuments.INetDocsSession>(),
			c.ResolveOptional<Lornetec.Dms.SharePoint.ISharePointService>(),
			c.ResolveOptional<Lornetec.Identity.IAuthCoordinator>(),
			// Null when no SharePoint connections controller factory is registered.
			c.ResolveOptional<Lornetec.Dms.SharePoint.Connections.SharePointConnectionsControllerFactory>(),
			c.Resolve<IEnumerable<Lornetec.Dms.IOutputExporter>>()));

		container.RegisterSingleton(c => new ChannelDependencies(
			c.ResolveOptional<Lornetec.Velopack.IChannelManager>()));

		// The factory is exposed only through its implemented interfaces, as one shared instance.
		container.RegisterSingletonAsImplementedInterfaces<SettingsViewModelFactory>();
	}
}
