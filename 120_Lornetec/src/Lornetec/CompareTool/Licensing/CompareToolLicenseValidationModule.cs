using System.Collections.Generic;
using Autofac;
using Lornetec.Ioc;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;
using Lornetec.ThirdParty.License;

namespace Lornetec.CompareTool.Licensing
{
    /// <summary>
    /// Registers the offline license validator configuration (the shared
    /// product/tier policy) together with the desktop path and
    /// fingerprint providers and the third-party dependency gating.
    /// </summary>
    public class CompareToolLicenseValidationModule : BaseIocModule
    {
        public CompareToolLicenseValidationModule()
        {
            // No dependencies: this module registers everything validation needs by itself, so it
            // can be used without activation.
            _dependencies = new BaseIocModule[0];
        }

        private readonly IReadOnlyCollection<BaseIocModule> _dependencies;

        public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;

        public override void Register(IocContainer container)
        {
            // Singletons, so every consumer resolves the same cache path and the same machine
            // fingerprint.
            container.RegisterSingleton<IPersistentLicensePathProvider, DesktopPersistentLicensePathProvider>();
            container.RegisterSingleton<ISystemFingerprintProvider, DesktopSystemFingerprintProvider>();

            container.Builder.RegisterInstance(CompareToolLicensingConfiguration.CreateOfflineValidatorConfig());
            // Third-party gating depends on IOfflineLicenseValidator, so it must be resolved from
            // the same container as the validator config above.
            container.RegisterSingleton<IThirdPartyLicenseAccessControl, ThirdPartyLicenseAccessControl>();
        }
    }
}
