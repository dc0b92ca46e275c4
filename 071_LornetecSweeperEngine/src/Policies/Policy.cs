/*
 * Decides the cleaning action for a metadata kind at a resource path by checking exact per-path
 * overrides, then per-family rules, then the fallback policy. Rules and overrides are registered
 * before lookups are made.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public class Policy : IPolicy
{
    private readonly Dictionary<(DocumentFamily Family, MetadataKind Kind), CleaningAction> _rules = new();
    private readonly Dictionary<(ResourcePath Resource, MetadataKind Kind), CleaningAction> _overrides = new();
    private readonly IPolicy _fallback;

    public Policy(IPolicy fallback)
    {
        _fallback = fallback;
    }

    public void AddRule(PolicyRule rule)
    {
        // A later rule with the same family and kind replaces the earlier action, and the same
        // holds for overrides.
        _rules[(rule.Family, rule.Kind)] = rule.Action;
    }

    public void AddOverride(PolicyOverride @override)
    {
        _overrides[(@override.Resource, @override.Kind)] = @override.Action;
    }

    public CleaningAction GetAction(ResourcePath path, MetadataKind kind)
    {
        if (_overrides.TryGetValue((path, kind), out var action))
        {
            return action;
        }

        // Family rules apply only to ResourceNode paths whose file extension maps to a family;
        // other paths, or a family with no rule for this kind, go to the fallback.
        if (path is ResourceNode node && node.FilePath.Extension.Family() is {} family)
        {
            if (_rules.TryGetValue((family, kind), out action))
            {
                return action;
            }
        }
        
        return _fallback.GetAction(path, kind);
    }
}
