using Lornetec.Dms.Imanage.Config;
using Lornetec.Settings;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// Reads iManage server URLs from the application settings.
/// </summary>
internal sealed class RegistryImanageEndpointProvider : IImanageEndpointProvider
{
    private static readonly SettingsNamespace Namespace = new("Clean\\iManage");

    /// <summary>
    /// Read per machine, so every user on the machine shares one URL; the default applies when
    /// nothing is configured.
    /// </summary>
    private static readonly StringSetting ServerUrlSetting = Namespace.LoadString(
        "ServerUrl",
        "https://cloudimanage.com",
        TierScope.AdminManaged,
        false);

    /// <summary>
    /// Gets the configured iManage server URL, normalized.
    /// </summary>
    public string GetActiveServerUrl() => ImanageServerUrls.Normalize(ServerUrlSetting.Value);

    /// <summary>
    /// Returns all configured server URLs (currently just one).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> GetAllServerUrls()
    {
        // The list always holds exactly one entry, the normalized active URL, so callers never get
        // an empty list.
        return new[] { GetActiveServerUrl() };
    }
}
