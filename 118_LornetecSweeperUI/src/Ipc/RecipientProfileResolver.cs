using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lornetec.Sweeper.Types.Storage;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc;

// Given the recipients of an outgoing message, pick the Profile whose rules
// should drive the clean. For each recipient the most specific matching rule
// wins; ties go to the earlier rule. Recipient-outcome ranking lives in
// `RecipientOutcome.CompareTo`, pattern-specificity ranking in
// `CalculatePatternSpecificity`. Pure-static core for easy unit testing; the
// instance wrapper adapts the persistent stores.
internal sealed class RecipientProfileResolver
{
    private static readonly ILog s_logger = LogManager.GetLogger(typeof(RecipientProfileResolver));

    private const string WILDCARD = "*";
    private const string RULE_REASON_PREFIX = "rule:";
    private const string REASON_WILDCARD = "wildcard";
    private const string REASON_NO_RECIPIENTS = "no_recipients";
    private const string REASON_NO_MATCH = "no_match";
    private const string REASON_NO_RULES = "no_rules";

    private readonly ProfileStore _profileStore;
    private readonly DomainRulesStore _domainRulesStore;
    private readonly AddInSettingsStore _addInSettingsStore;

    public RecipientProfileResolver(
        ProfileStore profileStore,
        DomainRulesStore domainRulesStore,
        AddInSettingsStore addInSettingsStore)
    {
        _profileStore = profileStore;
        _domainRulesStore = domainRulesStore;
        _addInSettingsStore = addInSettingsStore;
    }

    public ResolveResult Resolve(IReadOnlyList<string> recipients, string? senderDomain)
    {
        // Add-in settings are passed as a loader, so they are read only when an override path
        // actually needs them.
        return ResolveCore(
            _domainRulesStore.Load(),
            _profileStore.Load().Profiles,
            _addInSettingsStore.Load,
            recipients);
    }

    // No store reads — every input flows in via parameters.
    internal static ResolveResult ResolveCore(
        DomainRulesConfig config,
        ProfileCollection collection,
        Func<AddInSettings> loadAddInSettings,
        IReadOnlyList<string> recipients)
    {
        // Raw recipient count and extracted domain count are checked separately. An empty
        // recipient list and a list with no usable domains take different override paths.
        var recipientDomains = NormalizeRecipientDomains(recipients);

        if (recipients.Count == 0)
        {
            // No recipients yet: honour the no-recipients override if one is
            // set, otherwise fall back to the default profile.
            return (PreSendOverride(collection, loadAddInSettings, preferUnmatchedOnMissing: true)
                    ?? DefaultFallback(collection, REASON_NO_RECIPIENTS))!;
        }

        if (recipientDomains.Count == 0)
        {
            // A false value here means a Skip override is ignored when recipients exist but yield
            // no domain. Only a Clean override can apply.
            var unmatchedOverride = PreSendOverride(collection, loadAddInSettings, preferUnmatchedOnMissing: false);
            if (unmatchedOverride is not null) return unmatchedOverride;
            s_logger.Warn(
                $"No domain could be extracted from {recipients.Count} recipient(s), falling back to default");
            return DefaultFallback(collection, REASON_NO_MATCH);
        }

        // Fall through to defaults when the user hasn't authored any rules.
        if (config.Rules.Count == 0)
        {
            return DefaultFallback(collection, REASON_NO_RULES);
        }

        // Evaluate every rule against every recipient; the outcome with the
        // lowest (rank, specificity) wins. Rank order: a clean profile beats
        // unmatched beats skip, so a message is only skipped when every
        // recipient matched a skip rule.
        var recipientOutcomes = recipientDomains.Select(domain => FindBestMatch(config.Rules, domain));
        // Min compares through RecipientOutcome.CompareTo, so a Clean outcome from any recipient
        // beats Unmatched, and Unmatched beats Skip. Within the same rank the lower specificity is
        // picked. The line 71 guard keeps this sequence non-empty, which Min on a struct sequence
        // requires.
        var best = recipientOutcomes.Min();

        // Match is null only when the lowest outcome is Unmatched. That covers every recipient
        // being unmatched and also a mix of unmatched and skip recipients, so such a message goes
        // to the default profile rather than being skipped.
        if (best.Match is null)
        {
            // No rules matched any recipient: fall back to the default profile.
            return DefaultFallback(collection, REASON_NO_MATCH);
        }

        var matchedRule = best.Match.Rule;
        // Only a rule whose single raw pattern is exactly "*" counts as the wildcard rule. A rule
        // that mixes "*" with other patterns reports its own name.
        var wildcard = matchedRule.Domains.Count == 1 && matchedRule.Domains[0] == WILDCARD;
        var reason = wildcard ? REASON_WILDCARD : $"{RULE_REASON_PREFIX}{matchedRule.Name}";
        var matchedRuleName = wildcard ? null : matchedRule.Name;

        return (best.Match.Target switch
        {
            CleaningTarget.Skip => SkipSentinel(reason, matchedRuleName),
            CleaningTarget.Clean clean => ProfileOrFallbackForRule(
                collection, matchedRule, clean, reason, matchedRuleName),
            _ => throw new UnreachableException(),
        })!;
    }

    private static ResolveResult? PreSendOverride(
        ProfileCollection collection,
        Func<AddInSettings> loadAddInSettings,
        bool preferUnmatchedOnMissing)
    {
        var overrideValue = loadAddInSettings().NoRecipientsProfileId;
        // A null or empty setting means no override is configured. The caller then uses the
        // default profile.
        if (string.IsNullOrEmpty(overrideValue)) return null;

        var target = CleaningTarget.Parse(overrideValue);
        switch (target)
        {
            case CleaningTarget.Clean clean:
            {
                var profile = collection.Profiles.FirstOrDefault(p => p.Id == clean.ProfileId);
                if (profile is not null)
                {
                    return new ResolveResult(profile.Id, profile.Name, REASON_NO_RECIPIENTS, false, null);
                }
                s_logger.Warn(
                    $"No-recipients profile '{clean.ProfileId}' not found, falling back to default");
                return null;
            }
            // A Skip override reaching the default branch returns null, which sends the caller to
            // its default fallback.
            case CleaningTarget.Skip when preferUnmatchedOnMissing:
                // A skip override only applies when there are no recipients at all.
                return SkipSentinel(REASON_NO_RECIPIENTS);
            default:
                return null;
        }
    }

    private static RecipientOutcome FindBestMatch(List<DomainRule> rules, string domain)
    {
        DomainRule? best = null;
        // Starting at -1 lets a wildcard score of 0 still register as a match. The strict > keeps
        // the earlier rule when two rules score the same.
        var bestSpecificity = -1;

        foreach (var rule in rules)
        {
            var spec = CalculatePatternSpecificity(rule.Domains, domain);
            if (spec > bestSpecificity)
            {
                bestSpecificity = spec;
                best = rule;
            }
        }

        return best is not null
            ? RecipientOutcome.ForRule(best, bestSpecificity)
            : RecipientOutcome.Unmatched;
    }

    private static ResolveResult ProfileOrFallbackForRule(
        ProfileCollection collection,
        DomainRule rule,
        CleaningTarget.Clean target,
        string reason,
        string? matchedRuleName)
    {
        var profile = collection.Profiles.FirstOrDefault(p => p.Id == target.ProfileId);
        if (profile is not null)
        {
            return new ResolveResult(profile.Id, profile.Name, reason, false, matchedRuleName);
        }
        s_logger.Warn($"Rule '{rule.Name}' references missing profile '{target.ProfileId}', falling back to default");
        // The rule's reason is kept for traceability. RuleName is left null and Fallback is true,
        // because the profile actually used is the default.
        return DefaultFallback(collection, reason);
    }

    // Higher is more specific. Empty/normalized-away patterns score -1 (no match).
    // Wildcard `*` scores 0. For an exact or suffix match `.domain`, depth-weight is
    // (2 × label count); the exact-match form bumps by 1 to break ties at equal depth.
    private static int CalculatePatternSpecificity(List<string> patterns, string domain)
    {
        var bestSpecificity = -1;

        foreach (var rawPattern in patterns)
        {
            var pattern = DomainRulesStore.NormalizeDomain(rawPattern);
            if (string.IsNullOrEmpty(pattern)) continue;

            if (pattern == WILDCARD)
            {
                bestSpecificity = Math.Max(bestSpecificity, 0);
                continue;
            }

            // Depth weighting: more labels = more specific.
            var labelCount = pattern.Count(static c => c == '.') + 1;

            // Worked scores: pattern "mail.example.com" has 3 labels, so it scores 7 against
            // "mail.example.com" and 6 against "a.mail.example.com". Pattern "example.com" scores
            // 5 exact and 4 as a suffix, so deeper patterns always outrank shallower ones.
            if (string.Equals(domain, pattern, StringComparison.OrdinalIgnoreCase))
            {
                bestSpecificity = Math.Max(bestSpecificity, labelCount * 2 + 1);
            }
            else if (domain.EndsWith("." + pattern, StringComparison.OrdinalIgnoreCase))
            {
                bestSpecificity = Math.Max(bestSpecificity, labelCount * 2);
            }
        }

        return bestSpecificity;
    }

    /// <summary>
    /// Skip on the result is derived by parsing ProfileId. This id must remain one that
    /// CleaningTarget.Parse reads as Skip.
    /// </summary>
    private static ResolveResult SkipSentinel(string reason, string? ruleName = null) =>
        new(
            ProfileId: "built-in-skip",
            ProfileName: "Skip Cleaning",
            Reason: reason,
            Fallback: false,
            RuleName: ruleName);

    private static ResolveResult DefaultFallback(ProfileCollection collection, string reason)
    {
        // If the default id is missing, the first profile is used. Only an empty collection
        // reaches the empty-id result below.
        var target = collection.Profiles.FirstOrDefault(p => p.Id == collection.DefaultProfileId)
                     ?? collection.Profiles.FirstOrDefault();

        if (target is not null)
        {
            return new ResolveResult(
                ProfileId: target.Id,
                ProfileName: target.Name,
                Reason: reason,
                Fallback: true,
                RuleName: null);
        }

        // Defensive empty-collection path.
        s_logger.Error("No profiles available for resolution");
        return new ResolveResult(
            ProfileId: "",
            ProfileName: "",
            Reason: reason,
            Fallback: true,
            RuleName: null);
    }

    private static List<string> NormalizeRecipientDomains(IReadOnlyList<string> recipients)
    {
        var recipientDomains = new List<string>();
        foreach (var recipient in recipients)
        {
            var normalized = DomainRulesStore.NormalizeDomain(recipient);
            // A bare "*" recipient is dropped, so a recipient can never look like the wildcard
            // pattern. If every recipient is dropped, the line 71 path applies.
            if (normalized.Length > 0 && normalized != WILDCARD)
            {
                recipientDomains.Add(normalized);
            }
        }
        return recipientDomains;
    }

    public sealed record ResolveResult(
        string ProfileId,
        string ProfileName,
        string Reason,
        bool Fallback,
        string? RuleName)
    {
        // True when the resolved profile is the built-in "skip cleaning" sentinel.
        public bool Skip => CleaningTarget.Parse(ProfileId) is CleaningTarget.Skip;
    }

    // A matched rule together with its parsed cleaning target.
    private sealed record RuleMatch(DomainRule Rule, CleaningTarget Target);

    // The comparable shape of a per-recipient match: `Rank` and
    // `Specificity` decide the ordering (lowest wins); `Match` is the
    // payload carried with the pick. `Min()` returns the first of equal
    // outcomes, so remaining ties break by recipient order.
    private readonly record struct RecipientOutcome(
        OutcomeRank Rank,
        int Specificity,
        RuleMatch? Match) : IComparable<RecipientOutcome>
    {
        // No match for the recipient. Singleton because the data is
        // identical every time.
        public static RecipientOutcome Unmatched { get; } =
            new(OutcomeRank.Unmatched, 0, null);

        // Rank derives from the rule's target (`Skip` vs `Clean`);
        // specificity is the rule's pattern score against the recipient domain.
        public static RecipientOutcome ForRule(DomainRule rule, int specificity) =>
            new(
                CleaningTarget.Parse(rule.ProfileId) is CleaningTarget.Skip
                    ? OutcomeRank.Skip
                    : OutcomeRank.Clean,
                specificity,
                new RuleMatch(rule, CleaningTarget.Parse(rule.ProfileId)));

        public int CompareTo(RecipientOutcome other)
        {
            // Rank dominates. Specificity is compared only when ranks are equal.
            var rankComparison = Rank.CompareTo(other.Rank);
            return rankComparison != 0 ? rankComparison : Specificity.CompareTo(other.Specificity);
        }
    }

    // Declaration order is the ranking order.
    private enum OutcomeRank
    {
        /// <summary>
        /// Explicit values fix the precedence Clean &lt; Unmatched &lt; Skip used by CompareTo.
        /// Reordering them changes which recipient decides the profile.
        /// </summary>
        Clean = 0,
        Unmatched = 1,
        Skip = 2,
    }
}
