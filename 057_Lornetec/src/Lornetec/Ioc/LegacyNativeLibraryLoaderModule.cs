using Lornetec.Utilities.NetStandard.NativeLibraries;

namespace Lornetec.Ioc;

/// <summary>
/// Registers the legacy <see cref="PathEnvironmentNativeLibraryLoader"/> implementation of
/// <see cref="INativeLibraryLoader"/>.
/// </summary>
public sealed class LegacyNativeLibraryLoaderModule : BaseIocModule
{
    #region BaseIocModule Overrides

    /// <inheritdoc cref="BaseIocModule.Register" />
    public override void Register(IocContainer container)
    {
        // Singleton: one loader shared by the whole container tree.
        container.RegisterSingleton<INativeLibraryLoader, PathEnvironmentNativeLibraryLoader>();
    }

    #endregion
}
