using Autofac;
using Lornetec.Ioc;
using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Activation.Server;

namespace Lornetec.Licensing.Activation;

public class LicenseActivationModule : BaseIocModule
{
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies;
    public override IReadOnlyCollection<BaseIocModule> Dependencies
    {
        get { return _dependencies; }
    }

    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<ActivationApiClient>();
        container.RegisterSingleton<IHttpClientProvider, HttpClientProvider>();
        container.RegisterSingleton<ActivationRequestBuilder>();

        // LicenseActivator's constructors are not public, so Autofac is told to look at non-public
        // instance constructors; one singleton instance serves both ILicenseActivator and
        // ILicenseEvents.
        container.Builder.RegisterType<LicenseActivator>().FindConstructorsWith(t => t.GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
            .AsSelf()
            .As<ILicenseActivator>()
            .As<ILicenseEvents>()
            .SingleInstance();

        // Registered as an instance so consumers such as DailyLicenseCheck receive the system
        // clock through the container.
        container.Builder.RegisterInstance(TimeProvider.System);

        container.RegisterSingleton<DailyLicenseCheck>();
    }
}
