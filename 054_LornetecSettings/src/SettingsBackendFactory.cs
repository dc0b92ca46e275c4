using System.Runtime.InteropServices;
using Lornetec.Settings.Backends;

namespace Lornetec.Settings;

internal static class SettingsBackendFactory
{
    /// <summary>
    /// Created once on first use and shared; Lazy makes that first creation thread-safe.
    /// </summary>
    private static readonly Lazy<ISettingsBackend> Lazy = new(() =>
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return new WindowsRegistryBackend();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            return new CFPreferencesBackend();

        // Any platform other than Windows or macOS fails here, and every later read of Current
        // rethrows the same exception.
        throw new PlatformNotSupportedException(
            "Lornetec.Settings supports Windows (registry) and macOS (CFPreferences). " +
            "Linux is not yet implemented."
        );
    });

    public static ISettingsBackend Current => Lazy.Value;
}
