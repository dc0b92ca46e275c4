/*
 * Registers the client, its cache and its config as singletons, so one cache and one config serve
 * every call.
 */
using Lornetec.Ioc;

namespace Lornetec.PDF.TablesApi
{  
    public class TablesApiModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<TablesApiClient>();
            container.RegisterSingleton<TablesApiCache>();
            container.RegisterSingleton<TablesApiConfig>();
        }
    }
}
