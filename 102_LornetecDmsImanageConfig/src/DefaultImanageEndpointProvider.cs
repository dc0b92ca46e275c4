/*
 * Picks the iManage server URL, or the list of URLs, from an endpoint store in priority order:
 * policy endpoints first, then user endpoints, then the store's default cloud URL. Before user
 * endpoints are read, RepairLegacySeed copies a legacy local URL into the user list and the
 * selection, so both public methods can write to the store. Returned URLs are canonical strings:
 * scheme, host, port and path, with no query, fragment or trailing slash.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms.Imanage.Config;

public sealed class DefaultImanageEndpointProvider(IImanageEndpointStore store) : IImanageEndpointProvider
{
    public string GetActiveServerUrl()
    {
        var policy = store.GetPolicyEndpoints();
        if (policy.Count > 0)
        {
            var selected = store.GetSelectedEndpoint();
            // A selected URL that is not in the policy list is ignored, and the first policy entry
            // is used instead.
            return Canon(Match(selected, policy) ?? policy[0]);
        }
        // Reached only when no policy endpoints exist, so the legacy seed never mixes with policy
        // endpoints.
        RepairLegacySeed();

        var urls = store.GetUserEndpoints();
        if (urls.Count > 0)
        {
            var selected = store.GetSelectedEndpoint();
            return Canon(Match(selected, urls) ?? urls[0]);
        }
        return Canon(store.DefaultCloudUrl);
    }

    public IReadOnlyList<string> GetAllServerUrls()
    {
        var policy = store.GetPolicyEndpoints();
        if (policy.Count > 0)
        {
            return policy.Select(Canon).ToList();
        }
        RepairLegacySeed();

        var urls = store.GetUserEndpoints();
        return urls.Count > 0 ? urls.Select(Canon).ToList() : new[] { Canon(store.DefaultCloudUrl) };
    }

    /// <summary>
    /// Backfill the user list from the legacy url when the list is missing it,
    /// and select the legacy url when nothing is selected yet.
    /// </summary>
    private void RepairLegacySeed()
    {
        var legacy = store.GetLegacyLocalEndpoint();
        if (legacy == null)
        {
            return;
        }

        var all = store.GetUserEndpoints().ToList();
        if (!all.Any(u => Same(u, legacy)))
        {
            all.Insert(0, legacy);
            store.SaveUserEndpoints(all);
        }
        if (store.GetSelectedEndpoint() == null)
        {
            store.SetSelectedEndpoint(legacy);
        }
    }

    /// <summary>
    /// Returns the list's own entry, not e, so the caller gets the stored form of the URL.
    /// </summary>
    private static Uri? Match(Uri? e, IReadOnlyList<Uri> urls) => e == null ? null : urls.FirstOrDefault(u => Same(u, e));

    private static bool Same(Uri u, Uri e) => string.Equals(Canon(u), Canon(e), StringComparison.OrdinalIgnoreCase);

    private static string Canon(Uri u) => u.GetLeftPart(UriPartial.Path).TrimEnd('/');
}
