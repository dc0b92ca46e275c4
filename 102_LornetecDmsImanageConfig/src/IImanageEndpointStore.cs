using System;
using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Low-level storage for the iManage URL list and selected-URL setting, drawing on three
    /// layers: the read-only CSV policy
    /// (<see cref="IImanageConfigurationRegistry.EndpointsCsvPolicy"/>), the user endpoints,
    /// and the legacy on-prem URL.
    /// </summary>
    public interface IImanageEndpointStore
    {
        bool IsPolicyEnforced { get; }
        /// <summary>
        /// Policy URLs have no save counterpart; only the user endpoints and the selected URL can
        /// be written through this store.
        /// </summary>
        IReadOnlyList<Uri> GetPolicyEndpoints();
        /// <summary>
        /// Wrapped single URL from <see cref="IImanageConfigurationRegistry.LegacyOnPremUrl"/>,
        /// or <c>null</c> if none/empty.
        /// </summary>
        Uri GetLegacyLocalEndpoint();
        /// <summary>
        /// These are Uri values, while the registry holds the user list and the selected URL as
        /// strings.
        /// </summary>
        IReadOnlyList<Uri> GetUserEndpoints();
        void SaveUserEndpoints(IEnumerable<Uri> urls);
        /// <summary>
        /// Current selected URL.
        /// </summary>
        Uri GetSelectedEndpoint();
        /// <summary>
        /// Writes the selected-URL value.
        /// </summary>
        void SetSelectedEndpoint(Uri url);
        /// <summary>
        /// The default cloud URL.
        /// </summary>
        Uri DefaultCloudUrl { get; }
    }
}
