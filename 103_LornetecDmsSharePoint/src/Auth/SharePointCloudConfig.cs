using System;
using Lornetec.Identity;
using Microsoft.Identity.Client;

namespace Lornetec.Dms.SharePoint.Auth
{
    /// <summary>
    /// SharePoint / MS Graph side of the Lornetec sovereign-cloud settings plumbing. The
    /// MSAL authority resolution lives in <see cref="AzureCloudConfig"/> (shared); this class
    /// adds the Graph-endpoint mapping and the SharePoint-specific URL tenant extraction.
    /// </summary>
    public static class SharePointCloudConfig
    {
        /// <summary>
        /// Resolves the configured cloud. Delegates to the shared
        /// <see cref="AzureCloudConfig"/> — the same <c>AzureCloudInstance</c> serves both MSAL
        /// authority selection and Graph endpoint routing.
        /// </summary>
        public static AzureCloudInstance ResolveCloudInstance() => AzureCloudConfig.ResolveCloudInstance();

        /// <summary>
        /// Maps the configured cloud instance to its Microsoft Graph v1.0 base URL.
        /// </summary>
        public static string ResolveGraphBaseUrl() => GraphBaseUrl(ResolveCloudInstance());

        /// <summary>
        /// Maps a specific instance (explicit for tests) to its Graph v1.0 base URL.
        /// </summary>
        public static string GraphBaseUrl(AzureCloudInstance cloud)
        {
            // Clouds without their own case, including the public cloud and any value added later,
            // fall through to the global Graph endpoint.
            switch (cloud)
            {
                case AzureCloudInstance.AzureUsGovernment:
                    return "https://graph.microsoft.us/v1.0";
                case AzureCloudInstance.AzureChina:
                    return "https://microsoftgraph.chinacloudapi.cn/v1.0";
                case AzureCloudInstance.AzureGermany:
                    return "https://graph.microsoft.de/v1.0";
                default:
                    return "https://graph.microsoft.com/v1.0";
            }
        }

        /// <summary>
        /// Extracts the tenant vanity name from a SharePoint URL whose host follows the
        /// <c>&lt;tenant&gt;.sharepoint.com</c> convention; returns null otherwise.
        /// </summary>
        public static string ExtractTenantFromUrl(string url)
        {
            // A null, relative or malformed URL throws inside Uri and is swallowed, so callers
            // only ever see a tenant name or null.
            try
            {
                var uri = new Uri(url);
                // Only hosts ending in .sharepoint.com yield a tenant; custom domains and
                // sovereign-cloud SharePoint hosts return null.
                if (uri.Host.EndsWith(".sharepoint.com", StringComparison.OrdinalIgnoreCase))
                {
                    // For "contoso.sharepoint.com" the split gives three parts and the first,
                    // "contoso", is the tenant; the bare "sharepoint.com" host is rejected because
                    // it does not end with ".sharepoint.com".
                    var parts = uri.Host.Split('.');
                    if (parts.Length >= 3)
                        return parts[0];
                }
            }
            catch
            {
                // Not a valid URI
            }
            return null;
        }
    }
}
