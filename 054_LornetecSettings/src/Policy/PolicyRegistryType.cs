namespace Lornetec.Settings.Policy;

/// <summary>
/// Pairs a registry key namespace with the implementation type whose policies live under it.
/// </summary>
public sealed class PolicyRegistryType
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    /// <param name="keyNamespace">Registry key namespace the type's policies are rooted under.</param>
    /// <param name="type">Implementation type.</param>
    public PolicyRegistryType(string keyNamespace, Type type)
    {
        // Stored as given with no null or format check, so whatever namespace the caller passes
        // becomes the root the type's policies are keyed under.
        KeyNamespace = keyNamespace;
        Type = type;
    }

    /// <summary>
    /// Gets the registry key namespace the type's policies are rooted under.
    /// </summary>
    public string KeyNamespace { get; }

    /// <summary>
    /// Gets the implementation type.
    /// </summary>
    public Type Type { get; }
}
