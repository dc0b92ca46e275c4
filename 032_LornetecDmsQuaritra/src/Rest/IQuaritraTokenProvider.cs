using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// Supplies access tokens for Renvobex 365 resources.
    /// </summary>
    public interface IQuaritraTokenProvider
    {
        /// <summary>
        /// Returns a valid access token for the given tenant, or null when
        /// one is not available and cannot be obtained.
        /// </summary>
        string GetAccessToken(Uri tenantUrl);
    }

    /// <summary>
    /// Accepts access tokens and remembers them for the duration of the process.
    /// </summary>
    public interface IQuaritraTokenCache
    {
        /// <summary>
        /// Stores a token under the authority of its tenant.
        /// </summary>
        void Remember(QuaritraAccessToken token);
        /// <summary>
        /// True only while a token for the tenant is held and is not within its renewal window.
        /// </summary>
        bool HasToken(Uri tenantUrl);
        /// <summary>
        /// Drops the token held for the tenant's authority, if any.
        /// </summary>
        void Forget(Uri tenantUrl);
        void ForgetAll();
    }
}
