namespace Lornetec.CDiff;

using Autofac;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard.NativeLibraries;


/// <summary>
/// Handles module registration with IoC container.
/// </summary>
public sealed class CDiffModule : BaseIocModule
{
    /// <inheritdoc/>
    public override void Register(IocContainer container)
    {
        // The callback runs when the container is built, so the native library loads before any
        // comparison service is resolved instead of on first use.
        container.RegisterBuilderCallback(
            scope =>
            {
                // Ensure that the shared library is loaded at DI-time.
                scope.Resolve<INativeLibraryLoader>().Initialize();
            });
    }
}
