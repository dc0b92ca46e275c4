/*
 * Stores endpoint settings in the registry and reads them back as URI lists. Policy endpoints come
 * from the semicolon-separated CSV or, when that yields nothing, from a read-only legacy URL. User
 * endpoints come from the JSON list, healed and deduplicated. Every stored or compared URL passes
 * through TryParseEndpoint or Norm, so it is https and carries no query, fragment or trailing
 * slash. Reading user endpoints or the selection can fall back to the legacy URL, and
 * GetUserEndpoints can write to the registry as a side effect.
 */
using Lornetec.Dms.Imanage.Config;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Dms.Imanage.Config;

/// <summary>
/// Production <see cref="IImanageEndpointStore"/>. The user list is a JSON
/// array at <c>Feature.ImanageEndpointsJson</c>. A bare
/// <c>ImanageOnPremisesServerUrl</c> install (no JSON yet) is seeded on read by
/// <see cref="GetUserEndpoints"/>.
/// </summary>
public sealed class RegistryImanageEndpointStore(IImanageConfigurationRegistry reg) : IImanageEndpointStore
{
    public Uri DefaultCloudUrl => new("https://cloudimanage.com");

    /// <summary>
    /// True when the CSV is read-only and non-blank, or when the legacy URL is read-only and
    /// parses. A writable CSV is still returned by GetPolicyEndpoints but does not count as
    /// enforced here.
    /// </summary>
    public bool IsPolicyEnforced =>
        (reg.EndpointsCsvPolicyIsReadOnly && !string.IsNullOrWhiteSpace(reg.EndpointsCsvPolicy)) ||
        EnforcedSingleLegacyEndpoint() != null;

    public IReadOnlyList<Uri> GetPolicyEndpoints()
    {
        var csv = ParseCsv(reg.EndpointsCsvPolicy);
        if (csv.Count > 0)
        {
            return csv;
        }
        // If every CSV entry fails to parse, the list is empty, so the read-only legacy URL is
        // used instead.
        return EnforcedSingleLegacyEndpoint() is { } one ? new[] { one } : Array.Empty<Uri>();
    }

    /// <summary>
    /// A read-only legacy URL belongs to policy, so it is never offered as a local user endpoint.
    /// </summary>
    public Uri? GetLegacyLocalEndpoint() =>
        reg.LegacyOnPremUrlIsReadOnly ? null : TryParseEndpoint(reg.LegacyOnPremUrl, out var u) ? u : null;

    public IReadOnlyList<Uri> GetUserEndpoints()
    {
        var list = Dedup(ParseUserJson(reg.EndpointsJson));
        if (list.Count > 0)
        {
            return list;
        }
        // Bare legacy-OnPrem install with nothing in JSON yet: seed the list
        // from the legacy url and persist it.
        if (GetLegacyLocalEndpoint() is { } legacy)
        {
            // Persisting the list means later reads find the JSON and skip this branch.
            SaveUserEndpoints(new[] { legacy });
            if (string.IsNullOrWhiteSpace(reg.SelectedEndpointUrl))
            {
                SetSelectedEndpoint(legacy);
            }
            return new[] { legacy };
        }
        return Array.Empty<Uri>();
    }

    public void SaveUserEndpoints(IEnumerable<Uri> urls)
    {
        var dtos = Dedup(urls).Select((u, i) => new EndpointDto { Url = Norm(u), IsDefault = i == 0 }).ToList();
        reg.EndpointsJson = JsonConvert.SerializeObject(dtos);
    }

    /// <summary>
    /// An empty or unparsable stored selection falls back to the legacy URL.
    /// </summary>
    public Uri? GetSelectedEndpoint() =>
        TryParseEndpoint(reg.SelectedEndpointUrl, out var u) ? u : GetLegacyLocalEndpoint();

    public void SetSelectedEndpoint(Uri? url) => reg.SelectedEndpointUrl = url == null ? string.Empty : Norm(url);

    private Uri? EnforcedSingleLegacyEndpoint() =>
        reg.LegacyOnPremUrlIsReadOnly && TryParseEndpoint(reg.LegacyOnPremUrl, out var u) ? u : null;

    private static IReadOnlyList<Uri> ParseCsv(string? csv)
    {
        if (string.IsNullOrWhiteSpace(csv))
        {
            return Array.Empty<Uri>();
        }

        var list = new List<Uri>();
        foreach (var p in csv.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
        {
            if (TryParseEndpoint(p, out var e))
            {
                list.Add(e);
            }
        }
        return list;
    }

    private static IReadOnlyList<Uri> ParseUserJson(string json)
    {
        return ImanageServerUrls.HealedEndpoints(json).Select(e => new Uri(e.Url)).ToList();
    }

    private static List<Uri> Dedup(IEnumerable<Uri> e) =>
        e.GroupBy(Norm, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();

    private static bool TryParseEndpoint(string? raw, out Uri uri)
    {
        // https only, canonicalized through ImanageServerUrls.TryNormalizeEndpoint;
        // non-HTTPS and malformed entries are rejected outright.
        uri = null!;
        if (!ImanageServerUrls.TryNormalizeEndpoint(raw, out var normalized) ||
            !Uri.TryCreate(normalized, UriKind.Absolute, out var parsed))
        {
            return false;
        }
        uri = parsed;
        return true;
    }

    /// <summary>Scheme+host(+port)+path without a trailing slash — the
    /// canonical persisted endpoint form.</summary>
    private static string Norm(Uri e) => e.GetLeftPart(UriPartial.Path).TrimEnd('/');

    [JsonObject(MemberSerialization.OptIn)]
    private sealed class EndpointDto
    {
        [JsonProperty("Url")] public string Url { get; set; } = "";
        [JsonProperty("IsDefault")] public bool IsDefault { get; set; }
    }
}
