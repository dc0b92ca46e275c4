/*
 * Turns an admin-managed JSON string setting into the set of enforced cleaning rules, one per
 * metadata kind. Load is the entry point: it reads the setting and hands the text to Parse. Any
 * exception from Parse makes Load return EnforcedCleaningRules.Empty. Parse checks the version and
 * converts each rule object through TryBuildRule and FromStorageDto. A single bad rule is logged
 * and dropped without failing the rest.
 */
using Lornetec.Settings;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Storage;

public class EnforcedCleaningRulesStore
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(EnforcedCleaningRulesStore));

    private readonly StringSetting _setting;

    internal EnforcedCleaningRulesStore(StringSetting setting) { _setting = setting; }

    public EnforcedCleaningRules Load()
    {
        var json = _setting.Value;
        // A blank or whitespace-only setting means no policy. This is the same result as a parse
        // failure, but nothing is logged.
        if (string.IsNullOrWhiteSpace(json)) return EnforcedCleaningRules.Empty;
        try { return Parse(json); }
        catch (Exception ex)
        {
            Log.Error("Failed to parse enforced cleaning rules from registry; ignoring policy", ex);
            return EnforcedCleaningRules.Empty;
        }
    }

    internal static EnforcedCleaningRules Parse(string json)
    {
        var root = JObject.Parse(json);
        // A missing or null "version" counts as version 1. Any other number throws, and Load turns
        // that into an empty rule set.
        var version = root["version"]?.Value<int?>() ?? 1;
        if (version != 1) throw new JsonSerializationException($"Unknown enforced cleaning rules version: {version}");

        // A missing "rules" key, or one that is not an array, gives an empty rule set rather than
        // an error.
        var rulesArray = root["rules"] as JArray ?? new JArray();
        var rules = new List<EnforcedCleaningRule>();
        var registry = MetadataInfoRegistry.Registry;

        // Array entries that are not JSON objects, such as strings or numbers, are skipped without
        // a log line.
        foreach (var item in rulesArray.OfType<JObject>())
        {
            EnforcedCleaningRuleStorageDtoV1? dto;
            try { dto = item.ToObject<EnforcedCleaningRuleStorageDtoV1>(); }
            catch (Exception ex)
            {
                Log.Warn("Skipping malformed enforced rule: " + item.ToString(Formatting.None) + " — " + ex.Message);
                continue;
            }
            if (dto == null) { Log.Warn("Skipping null enforced rule: " + item.ToString(Formatting.None)); continue; }

            if (TryBuildRule(dto, registry, out var rule, out var reason)) rules.Add(rule!);
            else Log.Warn($"Skipping invalid enforced rule (kind='{dto.Kind}', action='{dto.Action?.Action}'): {reason}");
        }

        // Rules are keyed by kind, so two rules for the same kind collapse to the last one read.
        // For example, entries [A remove, A flatten] leave only "A flatten".
        var byKind = new Dictionary<MetadataKind, EnforcedCleaningRule>();
        foreach (var rule in rules)
        {
            if (byKind.ContainsKey(rule.Kind))
                Log.Warn($"Duplicate enforced rule for kind '{rule.Kind}' — later entry wins");
            byKind[rule.Kind] = rule;
        }

        return new EnforcedCleaningRules { Version = version, Rules = byKind.Values.ToList() };
    }

    /// <summary>
    /// Checks, in order, the kind name, registry membership, the action parse, the Preserve ban and
    /// the supported actions. It returns false with a reason at the first check that fails, and
    /// rule stays null then.
    /// </summary>
    private static bool TryBuildRule(
        EnforcedCleaningRuleStorageDtoV1 dto,
        IReadOnlyDictionary<MetadataKind, MetadataInfo> registry,
        out EnforcedCleaningRule? rule,
        out string reason)
    {
        rule = null;
        reason = "";

        MetadataKind kind;
        MetadataInfo info;
        try
        {
            // The kind text is wrapped in quotes so that Json.NET parses it as an enum string.
            kind = JsonConvert.DeserializeObject<MetadataKind>("\"" + dto.Kind + "\"");
        }
        catch (Exception ex)
        {
            reason = "unknown metadata kind (" + ex.Message + ")";
            return false;
        }
        if (!registry.TryGetValue(kind, out info!))
        {
            reason = "metadata kind not in registry";
            return false;
        }

        CleaningAction action;
        // A missing action object also ends up in this catch, because FromStorageDto dereferences
        // it.
        try { action = FromStorageDto(dto.Action); }
        catch (Exception ex)
        {
            reason = "invalid action (" + ex.Message + ")";
            return false;
        }

        // Preserve would only restate the default, so it is rejected as an enforced rule.
        if (action is CleaningAction.Preserve)
        {
            reason = "Preserve cannot be enforced";
            return false;
        }

        var actionKind = action.ToKind();
        if (!info.SupportedActions.Contains(actionKind))
        {
            reason = $"action '{actionKind}' not supported for this kind " +
                     $"(supported: {string.Join(", ", info.SupportedActions)})";
            return false;
        }

        rule = new EnforcedCleaningRule(kind, action);
        return true;
    }

    /// <summary>
    /// A "string-replace" action with no value becomes an empty replacement string. An unrecognised
    /// action name throws.
    /// </summary>
    private static CleaningAction FromStorageDto(CleaningActionStorageDtoV1 dto) => dto.Action switch
    {
        "preserve" => new CleaningAction.Preserve(),
        "remove" => new CleaningAction.Remove(),
        "string-replace" => new CleaningAction.StringReplace(dto.Value ?? ""),
        "image-replace" => new CleaningAction.ImageReplace(),
        "flatten" => new CleaningAction.Flatten(),
        _ => throw new ArgumentException("unknown cleaning action: " + dto.Action)
    };
}
