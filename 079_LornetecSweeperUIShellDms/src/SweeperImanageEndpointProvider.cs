using System.Collections.Generic;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Settings;

namespace Lornetec.Sweeper.UI.Shell.Dms;

/// <summary>
/// <see cref="IImanageEndpointProvider"/> for Sweeper.
/// Backed by the <c>ServerUrl</c> setting in the <c>Clean\iManage</c>
/// namespace. Defaults to <c>https://cloudimanage.com</c>.
/// </summary>
internal sealed class SweeperImanageEndpointProvider : IImanageEndpointProvider
{
    private static readonly SettingsNamespace iManageNamespace = new("Clean\\iManage");
    private static readonly StringSetting serverUrl = iManageNamespace.LoadString("ServerUrl", "https://cloudimanage.com");

    public string GetActiveServerUrl()
    {
        string value = serverUrl.Value;
        if (!string.IsNullOrWhiteSpace(value))
            return value.Trim().TrimEnd('/');
        return "https://cloudimanage.com";
    }

    /// <summary>
    /// Only one server is ever exposed, and it is the active one.
    /// </summary>
    public IReadOnlyList<string> GetAllServerUrls() => new[] { GetActiveServerUrl() };
}
