namespace Lornetec.Settings;

/// <summary>
/// Backing store interface used by the settings core.
/// </summary>
internal interface ISettingsBackend
{
    /// <summary>
    /// Reads the effective boolean value for the given key within the supplied
    /// tier-read window.
    /// </summary>
    bool TryReadBool(string keyNamespace, string key, TierScope scope, out bool value, out SettingTier tier);

    /// <summary>
    /// Reads the effective integer value for the given key.
    /// </summary>
    bool TryReadInt(string keyNamespace, string key, TierScope scope, out int value, out SettingTier tier);

    /// <summary>
    /// Reads the effective string value for the given key.
    /// </summary>
    bool TryReadString(string keyNamespace, string key, TierScope scope, out string value, out SettingTier tier);

    /// <summary>
    /// Writes a boolean user value.
    /// </summary>
    void WriteBool(string keyNamespace, string key, bool value);

    /// <summary>
    /// Writes an integer user value.
    /// </summary>
    void WriteInt(string keyNamespace, string key, int value);

    /// <summary>
    /// Writes a string user value.
    /// </summary>
    void WriteString(string keyNamespace, string key, string value);

    /// <summary>
    /// Reports whether an explicit value exists anywhere in the given tier window.
    /// </summary>
    bool HasExplicitValue(string keyNamespace, string key, TierScope scope);
}
