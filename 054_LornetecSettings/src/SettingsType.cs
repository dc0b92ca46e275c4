namespace Lornetec.Settings;

/// <summary>
/// Classification of where a <see cref="SettingsAttribute"/> reads and writes its value.
/// </summary>
public enum SettingsType
{
    /// <summary>
    /// Per-user setting persisted in app-local application settings.
    /// </summary>
    USER_SETTING,

    /// <summary>
    /// Per-user group policy value read from
    /// <c>HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\{AppminPolicyBaseKeyPath}</c>.
    /// </summary>
    USER_POLICY,

    /// <summary>
    /// Machine-wide group policy value read from
    /// <c>HKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\{AppminPolicyBaseKeyPath}</c>.
    /// Computer policy takes precedence over user policy when both are set.
    /// </summary>
    COMPUTER_POLICY,
}
