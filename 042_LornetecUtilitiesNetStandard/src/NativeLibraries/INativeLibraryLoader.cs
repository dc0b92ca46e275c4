using System.Reflection;

namespace Lornetec.Utilities.NetStandard.NativeLibraries;

/// <summary>
/// Makes the native libraries shipped beside an assembly loadable by that assembly's P/Invoke
/// declarations. Implementations: <see cref="PathEnvironmentNativeLibraryLoader"/> here and the
/// DllImport-resolver based NativeLibraryLoader in Lornetec.Utilities.NetCore.
/// </summary>
public interface INativeLibraryLoader
{
    /// <param name="assembly">Assembly whose native libraries are loaded; the calling assembly when null.</param>
    void Initialize(Assembly? assembly = null);
}
