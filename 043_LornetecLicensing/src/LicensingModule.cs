/*
 * Registers the licensing services in the IoC container as singletons, so every resolve returns
 * one shared instance. The two API helper classes are registered under their own types rather than
 * behind an interface.
 */
using Lornetec.Ioc;

namespace Lornetec.Licensing
{
	public class LicensingModule : BaseIocModule
	{
		public override void Register(IocContainer container)
		{
			container.RegisterSingleton<ActivationApiClient>();
			container.RegisterSingleton<ActivationRequestBuilder>();
			container.RegisterSingleton<ILicenseSystemInfoGenerator, LicenseSystemInfoGenerator>();
			container.RegisterSingleton<ILicenseFileManager, LicenseFileManager>();
			container.RegisterSingleton<IActivationService, ActivationService>();
			container.RegisterSingleton<IEncryptionWrapper, EncryptionWrapper>();
		}
	}
}
