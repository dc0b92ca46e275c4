/*
 * Holds two string key constants, one for the tenant URL and one for the version lookup.
 */
using Newtonsoft.Json;
using Lornetec.Dms.Quaritra.Rest;

namespace Lornetec.Dms.Quaritra
{
    public static class QuaritraFileLocation
    {
        public const string TenantUrl = "tenantUrl";
        public const string VersionLookup = "lornetecVersionLookup";
    }
}
