using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Config
{
    // ConfigLoader is a stateful singleton, so register it as such
    public class ConfigLoaderModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            // Every resolve returns the same process-wide instance.
            container.RegisterSingleton(() => ConfigLoader.Instance);
        }
    }
}
