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

        // Any other platform (no registry, no CFPreferences) keeps the user tier in a JSON file
        // under local app data, over an in-memory backend that holds no policy values.
        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lornetec");
        Directory.CreateDirectory(dir);
        return new JsonFileUserTierBackend(Path.Combine(dir, "settings.json"), new InMemorySettingsBackend());
    });

    public static ISettingsBackend Current => Lazy.Value;
}
