using Lornetec.Settings.Preferences;

namespace Lornetec.Settings.Backends;

/// <summary>
/// Key naming for the macOS CFPreferences store, where a structured settings namespace and key
/// share one flat preference name.
/// </summary>
public static class CFPreferencesBackend
{
    /// <summary>
    /// <c>Antares\Archive</c> + <c>AllowArchiveOverride</c> → <c>Antares.Archive.AllowArchiveOverride</c>.
    /// </summary>
    public static string FlattenKey(string keyNamespace, string key) => ManagedPreferences.Flatten(keyNamespace, key);
}
