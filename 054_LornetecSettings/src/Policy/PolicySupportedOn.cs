/*
 * Holds a supported-on entry's name, which policies reference, and its display-name key.
 */
namespace Lornetec.Settings.Policy;

public sealed class PolicySupportedOn(string name, string displayNameKey)
{
    public string Name { get; } = name;

    public string DisplayNameKey { get; } = displayNameKey;
}
