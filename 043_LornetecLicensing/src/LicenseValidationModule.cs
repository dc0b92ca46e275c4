/*
 * Registers the licence validation services as singletons, so every consumer shares one system
 * info generator, licence store, activation verifier, encryption wrapper and offline validator.
 */
using Autofac;
using Lornetec.Ioc;
using Lornetec.Licensing.Store;
using Lornetec.Licensing.Validation;

namespace Lornetec.Licensing;

public class LicenseValidationModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<Validation.ILicenseSystemInfoGenerator, Validation.LicenseSystemInfoGenerator>();

        // The store is built by a factory from the resolved path provider rather than by
        // constructor injection.
        container.Builder.Register(ctx => FileLicenseStoreFactory.Create(ctx.Resolve<Store.IPersistentLicensePathProvider>()))
            .As<ILicenseStore>()
            .SingleInstance();

        container.RegisterSingleton<Validation.IActivationVerifier, ActivationVerifier>();
        container.RegisterSingleton<Validation.IEncryptionWrapper, Validation.EncryptionWrapper>();

        container.Builder.Register(ctx => new OfflineLicenseValidator(
                ctx.Resolve<ILicenseStore>(),
                ctx.Resolve<Validation.IActivationVerifier>(),
                ctx.Resolve<OfflineLicenseValidatorConfig>()))
            .As<IOfflineLicenseValidator>()
            .SingleInstance();
    }
}
