/*
 * Maps between the configured iManage server URLs and short host-name "tenant hints", so that a
 * stored hint can later pick its server back out of the provider's list. ForEndpointKey and
 * ForResourceUrl produce a hint only when more than one server URL is configured.
 * ResolveEndpointUrl turns a hint back into a configured URL and falls back to the provider's
 * active server. Hosts are compared case-insensitively, first exactly and then by dotted suffix.
 */
using Lornetec.Dms.Imanage.Config;

namespace Lornetec.Dms.Imanage;

public static class ImanageTenantHints
{
    public static string? ForEndpointKey(IImanageEndpointProvider provider, string endpointKey)
    {
        if (!ShouldPersistTenantHint(provider.GetAllServerUrls()))
        {
            return null;
        }

        try
        {
            // A key that is not a parseable absolute URI lands in the catch and is returned
            // unchanged as its own hint.
            return new Uri(endpointKey).Host;
        }
        catch
        {
            return endpointKey;
        }
    }

    public static string? ForResourceUrl(IImanageEndpointProvider provider, Uri resourceUri)
    {
        var configuredUrls = provider.GetAllServerUrls();
        if (!ShouldPersistTenantHint(configuredUrls))
        {
            return null;
        }

        var configuredHosts = configuredUrls
            .Select(HostFromUrl)
            .Where(host => host != null)
            .Select(host => host!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        var exactMatch = configuredHosts.FirstOrDefault(h => h.Equals(resourceUri.Host, StringComparison.OrdinalIgnoreCase));
        if (exactMatch != null)
        {
            return exactMatch;
        }

        // A suffix match is a configured host that ends in "." plus the resource host, e.g.
        // configured "a.b.c" for resource "b.c". Only a single such match is taken, because two
        // would be ambiguous.
        var suffixMatches = configuredHosts
            .Where(h => h.EndsWith("." + resourceUri.Host, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (suffixMatches.Count == 1)
        {
            return suffixMatches[0];
        }

        // With no exact match and no single suffix match, the resource's own host becomes the
        // hint.
        return resourceUri.Host;
    }

    public static string? ResolveEndpointUrl(IImanageEndpointProvider provider, string? tenantHint)
    {
        var configuredUrls = provider.GetAllServerUrls();
        if (configuredUrls == null || configuredUrls.Count == 0)
        {
            return null;
        }

        if (configuredUrls.Count == 1)
        {
            return configuredUrls[0];
        }

        // A hint that matches two or more URLs exactly falls through to the suffix test, and if
        // that fails too, to the active server.
        if (!string.IsNullOrWhiteSpace(tenantHint))
        {
            var exactMatches = configuredUrls
                .Where(url => HostMatches(url, tenantHint))
                .ToList();

            if (exactMatches.Count == 1)
            {
                return exactMatches[0];
            }

            var suffixMatches = configuredUrls
                .Where(url => HostSuffixMatches(url, tenantHint))
                .ToList();

            if (suffixMatches.Count == 1)
            {
                return suffixMatches[0];
            }
        }

        return provider.GetActiveServerUrl();
    }

    private static bool ShouldPersistTenantHint(IReadOnlyList<string>? configuredUrls)
    {
        // A null list or a single URL leaves only one possible server, so callers get null instead
        // of a hint.
        return configuredUrls is { Count: > 1 };
    }

    private static bool HostMatches(string url, string host)
    {
        return HostFromUrl(url)?.Equals(host, StringComparison.OrdinalIgnoreCase) ?? false;
    }

    private static bool HostSuffixMatches(string url, string host)
    {
        var urlHost = HostFromUrl(url);
        return urlHost != null && urlHost.EndsWith("." + host, StringComparison.OrdinalIgnoreCase);
    }

    private static string? HostFromUrl(string url)
    {
        // Relative or malformed URLs yield null, so they never match any hint.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return null;
        }

        return uri.Host;
    }
}
