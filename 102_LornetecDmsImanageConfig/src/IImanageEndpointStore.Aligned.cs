using System;
using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Single source of truth for all iManage endpoint configuration: policy
    /// endpoints, the legacy local endpoint, user endpoints and the selected endpoint.
    /// </summary>
    public interface IImanageEndpointStore
    {
        /// <summary>
        /// Policy endpoints are listed separately from user endpoints, and only user endpoints can
        /// be saved.
        /// </summary>
        bool IsPolicyEnforced { get; }

        IReadOnlyList<System.Uri>  GetPolicyEndpoints();
        System.Uri                 GetLegacyLocalEndpoint();
        IReadOnlyList<System.Uri>  GetUserEndpoints();
        void                       SaveUserEndpoints(IEnumerable<System.Uri> urls);
        /// <summary>
        /// The selected endpoint is stored apart from the lists, and DefaultCloudUrl gives a value
        /// that needs no configured endpoint.
        /// </summary>
        System.Uri                 GetSelectedEndpoint();
        void                       SetSelectedEndpoint(System.Uri url);
        System.Uri                 DefaultCloudUrl { get; }
    }
}
