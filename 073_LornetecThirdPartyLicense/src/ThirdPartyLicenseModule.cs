/*
 * Registers LicenseRepository with the IoC container through RegisterPerLifetime, so consumers can
 * resolve it.
 */
using Lornetec.Ioc;

namespace Lornetec.ThirdParty.License;

public class ThirdPartyLicenseModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterPerLifetime<LicenseRepository>();
    }
}
