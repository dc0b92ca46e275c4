/*
 * Binds INativeLibraryLoader to a single shared NativeLibraryLoader instance in the IoC container.
 */
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.Utilities.NetCore;

public sealed class NativeLibraryLoaderModule : BaseIocModule
{
    public override void Register(IocContainer container)
    {
        container.RegisterSingleton<INativeLibraryLoader, NativeLibraryLoader>();
    }
}
