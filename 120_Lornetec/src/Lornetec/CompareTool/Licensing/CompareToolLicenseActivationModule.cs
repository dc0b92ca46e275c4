extern alias activation;
using System.Collections.Generic;
using Autofac;
using Lornetec.Ioc;
using activation::Lornetec.Licensing.Activation;
using activation::Lornetec.Licensing.Activation.Activator;

namespace Lornetec.CompareTool.Licensing
{
    /// <summary>
    /// Registers all Compare Tool licensing services into an Autofac
    /// container: offline validation (including third-party dependency
    /// gating) plus the activation service used to submit product
    /// keys.
    /// </summary>
    public class CompareToolLicenseActivationModule : BaseIocModule
    {
        public CompareToolLicenseActivationModule()
        {
            // The validation module is listed as a dependency so the validator config, path and
            // fingerprint providers exist whenever activation is registered.
            _dependencies = new BaseIocModule[]
            {
                new CompareToolLicenseValidationModule(),
                new LicenseActivationModule(),
            };
        }
        
        private readonly IReadOnlyCollection<BaseIocModule> _dependencies;
        public override IReadOnlyCollection<BaseIocModule> Dependencies => _dependencies;
        
        public override void Register(IocContainer container)
        {
            // Only the activator config is registered here; the activation services themselves
            // come from LicenseActivationModule.
            container.Builder.RegisterInstance(CompareToolLicensingConfiguration.CreateActivatorConfig());
        }
    }
}
