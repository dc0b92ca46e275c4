using System;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Types.Extensions;

/// <summary>
/// Catch-all policy for kind+family combinations with no explicit rule.
/// Reaching it indicates a profile completeness bug.
/// </summary>
public class MissingRulePolicy: IPolicy
{
    /// <summary>
    /// This policy never returns an action, and neither path nor kind changes the outcome.
    /// </summary>
    public CleaningAction GetAction(ResourcePath path, MetadataKind kind)
    {
        // Throwing stops the run instead of guessing an action, so a kind and family combination
        // with no rule never silently keeps or strips data.
        throw new InvalidOperationException(
            $"No policy rule found for metadata kind '{kind}'. " +
            "This indicates a profile completeness bug — all kind+family combos should have explicit rules.");
    }
}
