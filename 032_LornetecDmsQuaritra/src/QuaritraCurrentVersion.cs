using System;
using System.Globalization;
using Lornetec.Dms.Quaritra.Rest;
using log4net;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Stamps a Renvobex 365 descriptor with the document's current version, read from the hub.
/// </summary>
internal static class QuaritraCurrentVersion
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraCurrentVersion));

    /// <summary>
    /// Returns a copy of <paramref name="descriptor"/> carrying the document's latest version, or the
    /// descriptor as given when no token is held for its tenant, the lookup fails or finds no versions,
    /// or (with <paramref name="createdNotBefore"/>) the latest version was made before that moment and
    /// so is not the one just saved.
    /// </summary>
    public static QuaritraFileDescriptor Stamp(
        QuaritraFileDescriptor descriptor,
        IQuaritraTokenCache tokens,
        IQuaritraRestClient restClient,
        DateTimeOffset? createdNotBefore = null)
    {
        Uri? tenant = QuaritraTenantUrl.TryNormalize(descriptor.ReadField("tenantUrl"));
        string? url = descriptor.ReadField("url");
        if (tenant is null || string.IsNullOrWhiteSpace(url) || !tokens.HasToken(tenant))
        {
            return descriptor;
        }

        QuaritraLatestVersion? latest;
        try
        {
            latest = restClient.GetLatestVersion(tenant, url, descriptor.ReadField("siteUrl"));
        }
        catch (QuaritraRestException e)
        {
            // The descriptor stays usable without a version; only the lookup is lost.
            Log.Warn("Renvobex 365 version lookup failed on " + tenant.Host + ": " + e.Message);
            return descriptor;
        }

        if (latest is null)
        {
            return descriptor;
        }

        if (createdNotBefore is { } cutoff
            && DateTimeOffset.TryParse(latest.Created, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset created)
            && created < cutoff)
        {
            return descriptor;
        }

        return descriptor.WithVersion(latest);
    }
}
