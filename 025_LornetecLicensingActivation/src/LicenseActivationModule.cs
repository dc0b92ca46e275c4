using Autofac;
using Lornetec.Ioc;
using Lornetec.Licensing.Activation.Activator;

namespace Lornetec.Licensing.Activation;

public class LicenseActivationModule : BaseIocModule
{
    // No module dependencies; an empty list, since the container walks Dependencies of every module.
    private readonly IReadOnlyCollection<BaseIocModule> _dependencies = Array.Empty<BaseIocModule>();
    public override IReadOnlyCollection<BaseIocModule> Dependencies
    {
        get { return _dependencies; }
    }

    public override void Register(IocContainer container)
    {
        // Qualified: Lornetec.Licensing (the outer namespace) has older types of the same names,
        // which would win over the using directive.
        container.RegisterSingleton<Server.ActivationApiClient>();
        container.RegisterSingleton<Server.IHttpClientProvider, Server.HttpClientProvider>();
        container.RegisterSingleton<Server.ActivationRequestBuilder>();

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
