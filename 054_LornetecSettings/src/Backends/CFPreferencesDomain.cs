using System.Reflection;
using Lornetec.Settings.Preferences;

namespace Lornetec.Settings.Backends;

/// <summary>
/// The product's macOS CFPreferences domain (application ID), taken from the entry assembly's
/// <see cref="ManagedPreferences.DomainMetadataKey"/> metadata.
/// </summary>
public static class CFPreferencesDomain
{
    private static readonly Lazy<string?> Domain = new(() =>
    {
        var entry = Assembly.GetEntryAssembly();
        return entry == null
            ? null
            : ManagedPreferences.PickDomain(entry.GetCustomAttributes<AssemblyMetadataAttribute>());
    });

    /// <summary>
    /// False when the running product declares no domain.
    /// </summary>
    public static bool TryResolve(out string domain)
    {
        domain = Domain.Value;
        return !string.IsNullOrWhiteSpace(domain);
    }
}
