using System.Reflection;

namespace Lornetec.Settings.Preferences;

/// <summary>
/// Pure constants and path/key derivation for managed (policy-seeded) preferences.
/// No OS dependency.
/// </summary>
public static class ManagedPreferences
{
    /// <summary>HKLM root for Windows policy-seeded preferences.</summary>
    public const string PolicyRegistryRoot = @"Software\Policies\Lornetec";

    /// <summary>
    /// AssemblyMetadataAttribute key carrying the product's macOS CFPreferences
    /// domain.
    /// </summary>
    public const string DomainMetadataKey = "Lornetec.Settings.CFPreferencesDomain";

    /// <summary>
    /// The product's macOS CFPreferences domain, picked from the given assembly
    /// metadata. Null when absent.
    /// </summary>
    public static string? PickDomain(
        IEnumerable<AssemblyMetadataAttribute> metadata
    ) => metadata.FirstOrDefault(attribute => attribute.Key == DomainMetadataKey)?.Value;

    /// <summary>
    /// Flattens a structured settings namespace + key into one shared name
    /// (<c>Antares\Archive</c> + <c>AllowArchiveOverride</c> →
    /// <c>Antares.Archive.AllowArchiveOverride</c>).
    /// </summary>
    public static string Flatten(string keyNamespace, string key) =>
        keyNamespace.Replace(@"\", ".", StringComparison.Ordinal) + "." + key;

    /// <summary>
    /// Derives the structured namespace back from a registry key:
    /// <c>Software\Policies\Lornetec\Antares\Archive</c> → <c>Antares\Archive</c>.
    /// The product root itself → empty (root-level values).
    /// </summary>
    public static string NamespaceFromRegistryKey(string registryKey)
    {
        // Ordinal and case-sensitive, so a root path in different casing does not match here.
        if (string.Equals(registryKey, PolicyRegistryRoot, StringComparison.Ordinal))
        {
            return string.Empty;
        }

        const string prefix = PolicyRegistryRoot + @"\";
        // Keys outside the policy root come back as given, not as empty or an error.
        return registryKey.StartsWith(prefix, StringComparison.Ordinal)
            ? registryKey.Substring(prefix.Length)
            : registryKey;
    }
}
