using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Config
{
    /// <summary>
    /// Resolves which iManage Work URL to connect to.
    /// </summary>
    public interface IImanageEndpointProvider
    {
        /// <summary>
        /// Returns the URL to connect to right now.
        /// </summary>
        string GetActiveServerUrl();

        /// <summary>
        /// Returns all configured server URLs in preference order. Primary is first; failover is
        /// subsequent entries.
        /// </summary>
        IReadOnlyList<string> GetAllServerUrls();
    }
}
