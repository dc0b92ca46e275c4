namespace Lornetec.Sweeper.Engine.Policies;

using System;
using Lornetec.Sweeper.Engine.Reports;

/// <summary>
/// Sentinel IPolicy that throws when a missing rule is accessed.
/// This eliminates the "remove as default" code path — all metadata
/// kinds should have explicit rules in every profile.
///
/// If this throws, it indicates a data completeness bug: a
/// MetadataKind+Family combination is missing from the profile.
/// </summary>
public class MissingRulePolicy : IPolicy
{
    /// <inheritdoc/>
    public CleaningAction GetAction(ResourcePath path, MetadataKind kind)
    {
        // This should never be reached because all profile×family×kind combos
        // should have explicit rules. If it throws, it's a data completeness bug.
        throw new InvalidOperationException(
            $"No policy rule found for metadata kind '{kind}'. " +
            "This indicates a profile completeness bug — all kind+family combos should have explicit rules.");
    }
}
