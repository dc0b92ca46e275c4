/*
 * Builds the not-signed-in error for one tenant, with only the tenant's host in its message.
 */
namespace Lornetec.Dms.Quaritra.Rest
{
    public sealed partial class QuaritraNotAuthenticatedException
    {
        public QuaritraNotAuthenticatedException(System.Uri tenantUrl)
            : base("Not signed in to Renvobex 365 for " + tenantUrl.Host + ".")
        {
            // The full tenant URL is kept here, not only the host.
            this.tenantUrl = tenantUrl;
        }
    }
}
