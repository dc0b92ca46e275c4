using Lornetec.Settings;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Lornetec.Dms.Imanage.Config
{
    public interface IImanageConfig
    {
        string ClientId { get; }

        bool UsePersistentSessionCache { get; }
    }

    /// <summary>
    /// Registry view of the iManage URL settings: the enforced CSV policy, the user's
    /// endpoint list and selected URL, and the legacy on-prem URL.
    /// </summary>
    public interface IImanageConfigurationRegistry
    {
        string EndpointsCsvPolicy { get; }
        bool EndpointsCsvPolicyIsReadOnly { get; }
        /// <summary>
        /// Only the selected URL and the endpoint list can be written through this interface; the
        /// policy and legacy URL are read-only here.
        /// </summary>
        string SelectedEndpointUrl { get; set; }
        string EndpointsJson { get; set; }
        string LegacyOnPremUrl { get; }
        bool LegacyOnPremUrlIsReadOnly { get; }
    }
}
