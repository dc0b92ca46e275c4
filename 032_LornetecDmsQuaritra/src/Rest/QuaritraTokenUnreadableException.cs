using System;

namespace Lornetec.Dms.Quaritra.Rest
{
    /// <summary>
    /// The sign-in dialog reported that it holds no token it can hand over for the tenant.
    /// </summary>
    public sealed class QuaritraTokenUnreadableException : Exception
    {
        public QuaritraTokenUnreadableException(Uri tenantUrl)
            : base("Renvobex 365 sign-in for " + tenantUrl.Host + " returned no readable token.")
        {
            TenantUrl = tenantUrl;
        }

        public Uri TenantUrl { get; }
    }
}
