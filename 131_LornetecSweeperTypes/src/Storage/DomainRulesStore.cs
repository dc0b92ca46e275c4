#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// Registry-backed store for per-domain cleaning-profile routing rules, stored as a JSON string —
/// see DomainRulesRegistry for the registry paths, which match DLP's domain_rules.json.
/// </summary>
public class DomainRulesStore {
    private static readonly ILog logger = LogManager.GetLogger(typeof(DomainRulesStore));

    private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
    };

    /// <summary>
    /// Loads the current domain rules, returning defaults if none are configured or parsing fails.
    /// </summary>
    public DomainRulesConfig Load() {
        try {
            // Value may be null or whitespace when nothing is configured at either scope; both are
            // treated as "no rules".
            string? raw = DomainRulesRegistry.DomainRulesJson.Value;

            if (string.IsNullOrWhiteSpace(raw)) {
                logger.Info("No domain rules in registry, returning defaults");
                return new DomainRulesConfig();
            }

            DomainRulesConfig? config = Parse(raw);

            // Deserializing the JSON literal "null" returns null without throwing, so it is
            // handled separately from malformed input.
            if (config == null) {
                logger.Warn("Domain rules parse returned null, returning defaults");
                return new DomainRulesConfig();
            }

            logger.Info($"Loaded domain rules: {config.Rules.Count} rules");
            return config;
        }
        catch (Exception ex) {
            logger.Error("Failed to load domain rules from registry", ex);
            return new DomainRulesConfig();
        }
    }

    /// <summary>
    /// Saves the entire domain rules configuration to the registry.
    /// </summary>
    public void Save(DomainRulesConfig config) {
        try {
            // Camel-case names keep the stored shape identical to what Parse reads back, e.g.
            // ProfileId is written as "profileId".
            string json = JsonConvert.SerializeObject(config, Formatting.None, jsonSettings);
            DomainRulesRegistry.DomainRulesJson.Value = json;
            logger.Info($"Saved domain rules: {config.Rules.Count} rules");
        }
        catch (Exception ex) {
            logger.Error("Failed to save domain rules to registry", ex);
        }
    }

    /// <summary>
    /// True when the registry key is enforced by compliance (read-only). Rules must be managed
    /// centrally via compliance JSON.
    /// </summary>
    public bool IsReadOnly => DomainRulesRegistry.DomainRulesJson.IsReadOnly;

    /// <summary>
    /// Parses the registry JSON string into DomainRulesConfig.
    /// </summary>
    internal static DomainRulesConfig? Parse(string json) {
        return JsonConvert.DeserializeObject<DomainRulesConfig>(json, jsonSettings);
    }

    /// <summary>
    /// Domains across rules flagged <see cref="DomainRule.IsInternal"/>, for use by webhost.
    /// Excludes "*" wildcards.
    /// </summary>
    public IReadOnlyList<string> InternalDomains() {
        return InternalDomains(Load());
    }

    /// <summary>
    /// Domains across rules flagged <see cref="DomainRule.IsInternal"/>, for use by webhost.
    /// Excludes "*" wildcards. Pure overload so callers can pass a config without a registry read.
    /// </summary>
    public static IReadOnlyList<string> InternalDomains(DomainRulesConfig config) {
        // Domains are normalized before filtering, so "*.example.com" becomes "example.com" and is
        // kept, while a bare "*" or blank entry is dropped. Result is de-duplicated and sorted
        // ordinally for a stable order.
        return config.Rules
            .Where(r => r.IsInternal)
            .SelectMany(r => r.Domains)
            .Select(NormalizeDomain)
            .Where(d => d.Length > 0 && d != "*")
            .Distinct(StringComparer.Ordinal)
            .OrderBy(d => d, StringComparer.Ordinal)
            .ToList();
    }

    public static string NormalizeDomain(string input) {
        if (string.IsNullOrWhiteSpace(input)) {
            return "";
        }

        input = input.Trim();

        // strip "user@" prefix
        int nb = input.LastIndexOf('@');

        if (nb >= 0) {
            input = input.Substring(nb + 1).Trim();
        }

        // strip "*." — a wildcard subdomain is still the same domain
        if (input.StartsWith("*.", StringComparison.Ordinal)) {
            // Only one leading "*." is removed; "*.*.x.com" becomes "*.x.com".
            input = input.Substring(2);
        }

        return input.ToLowerInvariant();
    }
}
}
