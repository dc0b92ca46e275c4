using System.Collections.Generic;
using System.Linq;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;

namespace Lornetec.Sweeper.Types.Storage {
/// <summary>
/// One row of <see cref="EnforcedCleaningRules.Rules"/> — pairs a <see cref="MetadataKind"/>
/// with the <see cref="CleaningAction"/> the policy system should force for it.
/// </summary>
public record EnforcedCleaningRule(MetadataKind Kind, CleaningAction Action);

/// <summary>
/// Versioned, immutable list of cleaning rules that consuming apps enforce.
/// </summary>
/// <remarks>
/// Storage is a plain <see cref="List{T}"/> for ergonomic record-init syntax. The
/// <see cref="Kind"/>-keyed lookup dictionary is built lazily on first read and cached for
/// subsequent calls — <see cref="Rules"/> is immutable after init so the cache can never go stale.
/// </remarks>
public class EnforcedCleaningRules {
    /// <summary>
    /// Schema version of the persisted payload.
    /// </summary>
    public int Version { get; init; } = 1;

    /// <summary>
    /// Kind ->  Action mappings to enforce. Order is preserved through deserialization
    /// but has no semantic effect; lookup happens through a cached keyed dictionary.
    /// </summary>
    public IReadOnlyList<EnforcedCleaningRule> Rules { get; init; } = new List<EnforcedCleaningRule>();

    /// <summary>
    /// Not thread-synchronized; concurrent first reads may each build the dictionary, which is
    /// harmless since the result is the same.
    /// </summary>
    private Dictionary<MetadataKind, CleaningAction>? rulesByKindCached;

    /// <summary>
    /// ToDictionary throws ArgumentException if two rules share a Kind, so duplicate kinds make
    /// every lookup method fail.
    /// </summary>
    private Dictionary<MetadataKind, CleaningAction> RulesByKind =>
        rulesByKindCached ??= Rules.ToDictionary(r => r.Kind, r => r.Action);

    /// <summary>Action enforced for <paramref name="kind"/>, or null when the kind is not governed.</summary>
    public CleaningAction? TryGetAction(MetadataKind kind) {
        // Returns null for ungoverned kinds, so callers can tell "no enforcement" apart from any
        // actual action value.
        return RulesByKind.TryGetValue(kind, out var action) ? action : null;
    }

    /// <summary>True when <paramref name="kind"/> has an enforced action.</summary>
    public bool IsEnforced(MetadataKind kind) {
        return RulesByKind.ContainsKey(kind);
    }

    /// <summary>All kinds this list governs, for quick filter checks.</summary>
    public IReadOnlySet<MetadataKind> EnforcedKinds => RulesByKind.Keys.ToHashSet();

    /// <summary>
    /// Shared instance with no rules: TryGetAction always returns null and IsEnforced always
    /// returns false.
    /// </summary>
    public static readonly EnforcedCleaningRules Empty = new EnforcedCleaningRules();
}
}
