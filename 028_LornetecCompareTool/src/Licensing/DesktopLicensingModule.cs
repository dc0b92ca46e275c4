/*
 * Registers desktop licensing services in the IoC container: HttpClientProvider as the single
 * IHttpClientProvider instance, and Validator as a singleton.
 */
using Lornetec.Licensing;
using Lornetec.Ioc;

namespace Lornetec.CompareTool.Licensing
{
    public class DesktopLicensingModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<IHttpClientProvider, HttpClientProvider>();
            container.RegisterSingleton<Validator>();
        }
    }
}
