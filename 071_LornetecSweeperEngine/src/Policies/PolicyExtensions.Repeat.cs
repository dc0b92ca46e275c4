/*
 * Lets callers pass a whole metadata entry; only its Kind reaches the policy lookup.
 */
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Policies;

public static class PolicyExtensions
{
    public static CleaningAction GetAction(this IPolicy policy, ResourcePath path, MetadataEntry entry)
    {
        return policy.GetAction(path, entry.Kind);
    }
}
