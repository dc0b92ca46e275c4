using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Service contract for resolving the active iManage endpoint and listing all
    /// configured endpoints.
    /// </summary>
    public interface IImanageEndpointProvider
    {
        /// <summary>
        /// Returns plain strings rather than URIs, so callers parse the values themselves.
        /// </summary>
        string GetActiveServerUrl();

        IReadOnlyList<string> GetAllServerUrls();
    }
}
