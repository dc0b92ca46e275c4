/*
 * Wires licensing services into an IoC container: Register maps five service interfaces to desktop
 * or framework implementations, and the module lists no other modules as dependencies.
 */
using Lornetec.Licensing;
using Lornetec.Licensing.Desktop;
using Lornetec.ThirdParty.License;
using Lornetec.Ioc;
using System.Collections.Generic;

namespace Lornetec.CompareTool.Licensing
{
    public class CompareToolLicensingModule : BaseIocModule
    {
        /// <summary>
        /// Subset of dependencies required for licensing.
        /// </summary>
        private readonly IReadOnlyCollection<BaseIocModule> _dependencies = new BaseIocModule[]
        {
        };
        /// <summary>
        /// Returns the empty array built above, so this module declares no modules it depends on.
        /// </summary>
        public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

        public override void Register(IocContainer container)
        {
            // Each call pairs an interface with the concrete type the container supplies for it,
            // via singleton registration.
            container.RegisterSingleton<IHttpClientProvider, HttpClientProvider>();
            container.RegisterSingleton<IPersistentLicensePathProvider, DesktopPersistentLicensePathProvider>();
            container.RegisterSingleton<ISystemFingerprintProvider, DesktopSystemFingerprintProvider>();
            container.RegisterSingleton<IRsaProvider, FrameworkRsaProvider>();
            container.RegisterSingleton<IThirdPartyLicenseAccessControl, ThirdPartyLicenseAccessControl>();
        }
    }
}
